using Avalonia.Data;
using Avalonia.Markup.Xaml;

namespace NetDriveManager.App.Localization;

/// <summary>
/// <c>{loc:Tr Clé}</c> en axaml, ou <c>new TrExtension(clé).ProvideValue(null!)</c> depuis le code :
/// une liaison sur <c>Localizer.Instance[Clé]</c>, qui suit les changements de langue.
/// </summary>
public sealed class TrExtension : MarkupExtension
{
    public TrExtension(string key) => Key = key;

    public string Key { get; set; }

    // Le fournisseur de services n'est pas lu : le code l'appelle avec null.
    public override object ProvideValue(IServiceProvider serviceProvider) =>
        new Binding($"[{Key}]") { Source = Localizer.Instance, Mode = BindingMode.OneWay };
}
