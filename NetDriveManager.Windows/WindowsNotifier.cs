using System.Runtime.Versioning;
using System.Text;
using NetDriveManager.Core;
using NetDriveManager.Core.Abstractions;

namespace NetDriveManager.Windows;

/// <summary>Notification native (toast) par Windows PowerShell et l'API Windows.UI.Notifications,
/// sans paquet supplémentaire.</summary>
public sealed class WindowsNotifier : INotifier
{
    // Identifiant d'application de Windows PowerShell, toujours enregistré : un identifiant
    // inconnu ne montrerait rien.
    private const string AppId = @"{1AC14E77-02E7-4E5D-B744-2EB1AE5198B7}\WindowsPowerShell\v1.0\powershell.exe";

    [SupportedOSPlatform("windows")]
    public WindowsNotifier() { }

    public async Task NotifyAsync(string title, string message)
    {
        var result = await ProcessRunner.RunAsync("powershell.exe", Arguments(title, message));
        if (!result.Ok) AppLog.Warn($"Notification non affichée : {result.StdErr.Trim()}");
    }

    /// <summary>Le script passe encodé (-EncodedCommand) : aucun guillemet à échapper.</summary>
    internal static string[] Arguments(string title, string message)
        => ["-NoProfile", "-NonInteractive", "-EncodedCommand", Convert.ToBase64String(Encoding.Unicode.GetBytes(Script(title, message)))];

    internal static string Script(string title, string message)
        => "[Windows.UI.Notifications.ToastNotificationManager, Windows.UI.Notifications, ContentType = WindowsRuntime] | Out-Null\n"
         + "[Windows.Data.Xml.Dom.XmlDocument, Windows.Data.Xml.Dom.XmlDocument, ContentType = WindowsRuntime] | Out-Null\n"
         + "$xml = New-Object Windows.Data.Xml.Dom.XmlDocument\n"
         + $"$xml.LoadXml('<toast><visual><binding template=\"ToastGeneric\"><text>{Escape(title)}</text><text>{Escape(message)}</text></binding></visual></toast>')\n"
         + $"[Windows.UI.Notifications.ToastNotificationManager]::CreateToastNotifier('{AppId}').Show([Windows.UI.Notifications.ToastNotification]::new($xml))\n";

    /// <summary>Échappement XML, apostrophes comprises (’ aussi : PowerShell y voit une fin de chaîne).</summary>
    internal static string Escape(string text)
    {
        var sb = new StringBuilder();
        foreach (var c in text)
            sb.Append(c switch
            {
                '&' => "&amp;",
                '<' => "&lt;",
                '>' => "&gt;",
                '"' => "&quot;",
                '\'' or '‘' or '’' or '‚' or '‛' => $"&#{(int)c};",
                _ => c.ToString(),
            });
        return sb.ToString();
    }
}
