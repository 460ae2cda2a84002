using System.ComponentModel;
using System.Globalization;

namespace NetDriveManager.App.Localization;

/// <summary>
/// Textes de l'interface dans la langue courante. Le français est la langue par défaut et de
/// repli ; une clé inconnue se rend telle quelle pour que le trou se voie à l'écran.
/// </summary>
public sealed class Localizer : INotifyPropertyChanged
{
    public static Localizer Instance { get; } = new();

    private bool _english;

    public event PropertyChangedEventHandler? PropertyChanged;

    public string this[string key] =>
        Strings.All.TryGetValue(key, out var text) ? (_english ? text.En : text.Fr) : key;

    /// <summary>
    /// Bascule la langue ("en" pour l'anglais, tout le reste donne le français) et la culture
    /// des formats, puis prévient les liaisons "[Clé]" pour que les textes suivent.
    /// </summary>
    public void SetCulture(string twoLetter)
    {
        _english = twoLetter == "en";
        var culture = CultureInfo.GetCultureInfo(_english ? "en-US" : "fr-FR");
        // Par les valeurs par défaut, car CurrentCulture posée dans un gestionnaire async serait
        // annulée à son premier await (elle suit le contexte d'exécution). Un thread qui a fixé sa
        // propre culture ne suit pas ces valeurs : on la lui impose alors directement.
        CultureInfo.DefaultThreadCurrentCulture = culture;
        CultureInfo.DefaultThreadCurrentUICulture = culture;
        if (!Equals(CultureInfo.CurrentCulture, culture)) CultureInfo.CurrentCulture = culture;
        if (!Equals(CultureInfo.CurrentUICulture, culture)) CultureInfo.CurrentUICulture = culture;
        // Les liaisons d'Avalonia 11.3 sur un indexeur réagissent au nom "Item" ; "Item[]" est
        // la convention courante des autres écouteurs : les deux sont levés.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item"));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
    }
}
