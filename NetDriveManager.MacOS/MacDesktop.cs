using NetDriveManager.Core;
using NetDriveManager.Core.Abstractions;

namespace NetDriveManager.MacOS;

/// <summary>Réduction des animations (Accessibilité → Affichage). macOS n'a pas d'échelle de texte
/// globale que les applis lisent : 1.</summary>
public sealed class MacAccessibilitySettings : IAccessibilitySettings
{
    public bool ReduceMotion()
    {
        // Hors du fil de l'interface : attendre ici une suite postée sur ce fil le bloquerait.
        var r = Task.Run(() => ProcessRunner.RunAsync("defaults", ["read", "com.apple.universalaccess", "reduceMotion"])).GetAwaiter().GetResult();
        return r.Ok && r.StdOut.Trim() == "1";
    }

    public double TextScale() => 1.0;
}

/// <summary>Notification du Centre de notifications par AppleScript.</summary>
public sealed class MacNotifier : INotifier
{
    public async Task NotifyAsync(string title, string message)
    {
        var r = await ProcessRunner.RunAsync("osascript", ["-e", $"display notification {MacScript.Str(message)} with title {MacScript.Str(title)}"]);
        if (!r.Ok) AppLog.Warn($"Notification impossible : {r.StdErr.Trim()}");
    }
}
