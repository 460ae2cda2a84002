using System.Collections.ObjectModel;
using System.Globalization;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using NetDriveManager.App.Localization;
using NetDriveManager.Core;
using NetDriveManager.Core.Models;

namespace NetDriveManager.App.Views;

/// <summary>
/// Écran de configuration des lecteurs réseau. Liste les lecteurs et les
/// comptes et permet d'ajouter, modifier, tester et supprimer une cible.
/// Regroupe aussi les réglages de l'application (apparence, langue,
/// démarrage, mises à jour).
/// </summary>
public sealed partial class ConfigView : UserControl
{
    private readonly ConfigStore _store;
    private readonly ProfileManager _profiles;
    private readonly ObservableCollection<DriveRow> _drives = [];
    private readonly ObservableCollection<AccountRow> _accounts = [];
    private readonly ObservableCollection<SettingRow> _perfRows = [];

    private AppConfig _config = new();
    private EditorMode _mode;
    private string? _editingId;
    private MountTarget? _diagTarget;
    private bool _suppressLanguageToggle;
    private bool _suppressStartupToggle;
    private bool _suppressThemeToggle;
    private bool _suppressAutoUpdateToggle;
    private bool _suppressBetaToggle;
    private bool _suppressNotificationsToggle;
    private bool _suppressAnalyticsToggle;
    private UpdateService? _updater;
    private RenameKind _renameKind;
    private string _renameOldName = string.Empty;
    private Action? _confirmAction;
    /// <summary>Demandé quand l'utilisateur quitte l'écran.</summary>
    public event EventHandler? BackRequested;
    private readonly PlatformServices _platform;

    // Le code généré déclare tous les contrôles nommés (x:Name du XAML) comme
    // champs internes et les assigne dans InitializeComponent.
#pragma warning disable CS8618 // controls assigned by Avalonia's InitializeComponent (generated)
    public ConfigView()
    {
        _store = new ConfigStore(ConfigStore.DefaultPath());
        _profiles = new ProfileManager();
        _platform = PlatformServices.Create();
        InitializeComponent();
        DrivesList.ItemsSource = _drives;
        AccountsList.ItemsSource = _accounts;
        PerfList.ItemsSource = _perfRows;
        AccountsList.ItemTemplate = new Avalonia.Controls.Templates.FuncDataTemplate<object>((_, _) => BuildAccountRow());
        // L'autocomplétion suggère les serveurs connus mais saisit librement :
        // on ouvre la liste dès le focus, et l'IP est pré-remplie depuis les
        // serveurs déjà vus.
        TgtHost.TextChanged += (_, _) => SuggestPinnedIpForHost();
        // Both fields show their suggestions on focus, before the user types anything.
        TgtHost.GotFocus += (_, _) => OpenSuggestions(TgtHost);
        TgtPinnedIp.GotFocus += (_, _) => OpenSuggestions(TgtPinnedIp);
    }
#pragma warning restore CS8618

    /// <summary>
    /// Ouvre la liste de suggestions dès que le champ reçoit le focus.
    /// </summary>
    private static void OpenSuggestions(AutoCompleteBox box)
    {
        // Opens only when there is at least one suggestion, so an empty dropdown never appears.
        if (box.ItemsSource is { } items && items.Cast<object>().Any())
        {
            box.IsDropDownOpen = true;
        }
    }

    private static string Tr(string key) => Localizer.Instance[key];

    /// <summary>
    /// Formats with the current culture, so numbers in messages follow the active language.
    /// </summary>
    private static string Tr(string key, params object[] args) => string.Format(CultureInfo.CurrentCulture, Localizer.Instance[key], args);

    /// <summary>
    /// Point d'entrée exposé à l'hôte (MainWindow) quand l'utilisateur
    /// navigue vers cet écran : recharge la configuration et rafraîchit
    /// l'affichage avant qu'il ne devienne visible.
    /// </summary>
    public Task ActivateAsync() => ReloadAsync();

    private void OnBackClick(object? sender, RoutedEventArgs e) => BackRequested?.Invoke(this, EventArgs.Empty);

    /// <summary>
    /// Ferme la dernière surcouche ouverte (confirmation, renommage,
    /// éditeur, etc.) si l'une est visible. Appelé par l'hôte sur Echap
    /// avant de retourner à l'écran précédent, pour ne pas annuler un
    /// formulaire par accident.
    /// </summary>
    /// <returns>Vrai si une surcouche a été fermée, faux sinon.</returns>
    public bool TryCloseTopOverlay()
    {
        // Order sets priority: confirmation and rename dialogs close before the editor,
        // diagnostics and perf panels. Only one overlay closes per call, so repeated Escape
        // presses peel them off one at a time.
        foreach (var overlay in new Border[] { ConfirmOverlay, RenameOverlay, Editor, Diagnostics, PerfPanel })
        {
            if (overlay.IsVisible)
            {
                overlay.IsVisible = false;
                return true;
            }
        }

        return false;
    }

    private async Task ReloadAsync()
    {
        // The loaded config is sanitized before anything renders from it, so every view below
        // reads the same cleaned values.
        _config = (await _store.LoadAsync()).Sanitized();
        // A profile failure is shown but does not abort the reload; profiles and the startup
        // toggle are still rendered from the config already loaded.
        try
        {
            _profiles.Reload(_config);
        }
        catch (Exception ex)
        {
            ProfileMessage.Text = Tr("Msg_ProfilesLoadFailed", ex.Message);
        }

        // Renders everything (lists, profiles, startup and trigger state, toggles); its status
        // line replaces any status left from a previous visit to this screen.
        await OnLoaded(this, new RoutedEventArgs());
    }

    private async void OnLanguageChanged(object? sender, RoutedEventArgs e)
    {
        // Radio buttons in a group raise this for both the one being unchecked and the one being
        // checked; reacting only to the checked sender saves and logs once per change. The
        // suppress flag lets code set the buttons without writing the config back.
        if (_suppressLanguageToggle || sender is RadioButton { IsChecked: not true })
        {
            return;
        }

        // Anything other than En or Fr falls back to System, so a group with none checked still
        // yields a valid value.
        var language = LangEn.IsChecked == true ? AppLanguage.En
            : LangFr.IsChecked == true ? AppLanguage.Fr
            : AppLanguage.System;

        _config.Language = language;
        LanguageService.Apply(language);
        if (!await TrySaveConfigAsync()) return;
        AppLog.Info($"Langue changée : {language}.");
    }

    private async void OnStartupToggled(object? sender, RoutedEventArgs e)
    {
        if (_suppressStartupToggle)
        {
            return;
        }

        // Without a process path there is nothing to register for startup; the toggle is left as
        // the user set it and nothing is shown.
        var executablePath = Environment.ProcessPath;
        if (string.IsNullOrEmpty(executablePath))
        {
            return;
        }

        try
        {
            if (StartupCheck.IsChecked == true)
            {
                await _platform.Startup.InstallAsync(executablePath);
            }
            else
            {
                await _platform.Startup.UninstallAsync();
            }

            // Read after the await, so the message reflects the checkbox state at the time it
            // completes.
            var enabled = StartupCheck.IsChecked == true;
            AppLog.Info($"Démarrage à l'ouverture de session {(enabled ? "activé" : "désactivé")}.");
            StatusText.Text = enabled ? Tr("Msg_StartupOn") : Tr("Msg_StartupOff");
        }
        catch (Exception ex)
        {
            StatusText.Text = Tr("Msg_StartupChangeFailed", ex.Message);
        }
    }

    private async void OnThemeChanged(object? sender, RoutedEventArgs e)
    {
        // Same single-fire guard as the language group: only the newly checked radio proceeds.
        if (_suppressThemeToggle || sender is RadioButton { IsChecked: not true })
        {
            return;
        }

        var theme = ThemeDark.IsChecked == true ? AppTheme.Dark
            : ThemeLight.IsChecked == true ? AppTheme.Light
            : AppTheme.System;

        _config.Theme = theme;
        // The theme is applied before saving, so it shows even if the save then fails; such a
        // failure is shown on the status line.
        ThemeService.Apply(theme);
        if (!await TrySaveConfigAsync()) return;
        AppLog.Info($"Apparence changée : {theme}.");
    }

    private async void OnAutoUpdateToggled(object? sender, RoutedEventArgs e)
    {
        if (_suppressAutoUpdateToggle)
        {
            return;
        }

        // Null (indeterminate) counts as off.
        _config.AutoUpdate = AutoUpdateCheck.IsChecked == true;
        if (!await TrySaveConfigAsync()) return;
        AppLog.Info($"Mise à jour automatique {(_config.AutoUpdate ? "activée" : "désactivée")}.");
        StatusText.Text = _config.AutoUpdate ? Tr("Msg_AutoUpdateOn") : Tr("Msg_AutoUpdateOff");
    }

    private async void OnBetaToggled(object? sender, RoutedEventArgs e)
    {
        if (_suppressBetaToggle)
        {
            return;
        }

        _config.BetaChannel = BetaCheck.IsChecked == true;
        if (!await TrySaveConfigAsync()) return;
        AppLog.Info($"Canal Beta {(_config.BetaChannel ? "activé" : "désactivé")}.");
        StatusText.Text = _config.BetaChannel ? Tr("Msg_BetaOn") : Tr("Msg_BetaOff");
    }
}
