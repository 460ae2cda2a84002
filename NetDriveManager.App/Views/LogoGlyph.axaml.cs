/*
 * Avalonia user control whose content is loaded from its matching XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace NetDriveManager.App.Views;

public sealed partial class LogoGlyph : UserControl
{
    public LogoGlyph()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
