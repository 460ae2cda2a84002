using Avalonia;
using Avalonia.Styling;
using NetDriveManager.Core.Models;

namespace NetDriveManager.App;

/// <summary>Applique le thème tout de suite : clair, sombre ou celui du système.</summary>
public static class ThemeService
{
    public static void Apply(AppTheme theme)
    {
        if (Application.Current is not { } app) return;
        app.RequestedThemeVariant = theme switch
        {
            AppTheme.Light => ThemeVariant.Light,
            AppTheme.Dark => ThemeVariant.Dark,
            _ => ThemeVariant.Default,
        };
    }
}
