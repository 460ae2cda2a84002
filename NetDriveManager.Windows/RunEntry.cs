/*
 * Installs, removes and checks a value under the current user's Run key, so Windows starts the
 * executable at logon without administrator rights. Each subclass fixes the value name and
 * optional argument: one registers the silent remount with --mount, the other the plain
 * application start. Installing overwrites any value of the same name, and removing or checking
 * treats a missing key or value as already absent.
 */
using System.Runtime.Versioning;
using Microsoft.Win32;
using NetDriveManager.Core;
using NetDriveManager.Core.Abstractions;

namespace NetDriveManager.Windows;

/// <summary>Une valeur de HKCU\…\CurrentVersion\Run : lancée à l'ouverture de session de
/// l'utilisateur, sans droits d'administrateur.</summary>
public abstract class RunEntry(string valueName, string? argument)
{
    private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

    [SupportedOSPlatform("windows")]
    public Task InstallAsync(string exePath)
    {
        // Opens the key for writing, creating it first when it does not exist.
        using var key = Registry.CurrentUser.CreateSubKey(RunKey);
        key.SetValue(valueName, CommandLine(exePath, argument), RegistryValueKind.String);
        AppLog.Info($"Lancement à l'ouverture de session installé ({valueName}).");
        return Task.CompletedTask;
    }

    [SupportedOSPlatform("windows")]
    public Task UninstallAsync()
    {
        using var key = Registry.CurrentUser.OpenSubKey(RunKey, writable: true);
        // A missing key leaves key null and a missing value is ignored; the log line is written
        // either way.
        key?.DeleteValue(valueName, throwOnMissingValue: false);
        AppLog.Info($"Lancement à l'ouverture de session retiré ({valueName}).");
        return Task.CompletedTask;
    }

    [SupportedOSPlatform("windows")]
    public Task<bool> IsInstalledAsync()
    {
        using var key = Registry.CurrentUser.OpenSubKey(RunKey);
        // Any value under this name counts as installed, whatever command it holds.
        return Task.FromResult(key?.GetValue(valueName) is not null);
    }

    /// <summary><c>"C:\…\NetDriveManager.exe" --mount</c> : le chemin entre guillemets (espaces).</summary>
    internal static string CommandLine(string exePath, string? argument)
        => argument is null ? $"\"{exePath}\"" : $"\"{exePath}\" {argument}";
}

/// <summary>Remontage silencieux des lecteurs à l'ouverture de session.</summary>
[SupportedOSPlatform("windows")]
public sealed class WindowsRegistryLogonTrigger() : RunEntry("NetDriveManagerMount", "--mount"), ILogonTrigger;

/// <summary>Démarrage de l'application à l'ouverture de session.</summary>
[SupportedOSPlatform("windows")]
public sealed class WindowsStartupLauncher() : RunEntry("NetDriveManager", null), IStartupLauncher;
