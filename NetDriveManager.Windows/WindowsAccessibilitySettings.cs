using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Microsoft.Win32;
using NetDriveManager.Core.Abstractions;

namespace NetDriveManager.Windows;

/// <summary>Préférences d'accessibilité de Windows : « Effets d'animation » et « Taille du texte ».</summary>
[SupportedOSPlatform("windows")]
public sealed class WindowsAccessibilitySettings : IAccessibilitySettings
{
    private const uint SpiGetClientAreaAnimation = 0x1042;

    [DllImport("user32.dll", EntryPoint = "SystemParametersInfoW", SetLastError = true)]
    private static extern bool SystemParametersInfo(uint action, uint param, out int value, uint winIni);

    /// <summary>Animations désactivées dans les paramètres de Windows.</summary>
    public bool ReduceMotion()
        => SystemParametersInfo(SpiGetClientAreaAnimation, 0, out var enabled, 0) && enabled == 0;

    /// <summary>TextScaleFactor (100 à 225 %) en facteur ; 1,0 sans réglage.</summary>
    public double TextScale()
    {
        using var key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Accessibility");
        return key?.GetValue("TextScaleFactor") is int percent and > 0 ? percent / 100.0 : 1.0;
    }
}
