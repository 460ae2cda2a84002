using NetDriveManager.Core;

namespace NetDriveManager.MacOS;

/// <summary>Scripts passés à osascript : citations shell et AppleScript, élévation par la boîte
/// d'administrateur du système (une seule demande par appel).</summary>
internal static class MacScript
{
    /// <summary>Argument shell entre apostrophes.</summary>
    public static string Sh(string text) => "'" + text.Replace("'", "'\\''") + "'";

    /// <summary>Littéral de chaîne AppleScript.</summary>
    public static string Str(string text) => "\"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";

    /// <summary>Lance <paramref name="shellCommand"/> en administrateur ; un échec (refus, annulation,
    /// erreur de la commande) lève une exception avec le texte d'erreur.</summary>
    public static async Task RunElevatedAsync(string shellCommand)
    {
        var r = await ProcessRunner.RunAsync("osascript", ["-e", $"do shell script {Str(shellCommand)} with administrator privileges"]);
        if (!r.Ok) throw new InvalidOperationException(r.StdErr.Trim() is { Length: > 0 } e ? e : $"osascript a échoué (code {r.ExitCode}).");
    }

    /// <summary>Remplace <paramref name="destination"/> (fichier système) par <paramref name="content"/>
    /// en une élévation : le contenu passe par un fichier temporaire copié en place, puis le fichier est
    /// laissé lisible par tous (0644 ; le temporaire est en 0600 et un nouveau fichier en prendrait le mode).</summary>
    public static async Task WriteElevatedAsync(string destination, string content)
    {
        var tmp = Path.GetTempFileName();
        try
        {
            await File.WriteAllTextAsync(tmp, content);
            await RunElevatedAsync($"cp {Sh(tmp)} {Sh(destination)} && chmod 644 {Sh(destination)}");
        }
        finally { File.Delete(tmp); }
    }
}
