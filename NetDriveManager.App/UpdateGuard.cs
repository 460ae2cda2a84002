using NetDriveManager.Core;
using Velopack;

namespace NetDriveManager.App;

/// <summary>
/// Garde contre la boucle de mise à jour (1.3.9) : retient dans un petit fichier, à côté de la
/// configuration, la version dont l'installation a été tentée. Si l'appli redémarre sans l'avoir
/// atteinte, la même version n'est pas retentée automatiquement.
/// </summary>
public static class UpdateGuard
{
    private static string FilePath => Path.Combine(ConfigStore.DataDirectory(), "update-attempt.txt");

    /// <summary>Oublie la tentative dès que la version en cours l'a atteinte (ou dépassée).</summary>
    public static void ClearIfReached(string current)
    {
        var attempted = Recorded();
        if (attempted is not null && Compare(current, attempted) >= 0)
            File.Delete(FilePath);
    }

    /// <summary>Vrai si <paramref name="target"/> a déjà été tentée et que la version en cours ne l'a pas atteinte.</summary>
    public static bool WouldLoop(string target, string current)
    {
        var attempted = Recorded();
        return attempted is not null && Compare(attempted, target) == 0 && Compare(current, target) < 0;
    }

    public static void RecordAttempt(string version)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
        File.WriteAllText(FilePath, version);
    }

    private static string? Recorded() => File.Exists(FilePath) ? File.ReadAllText(FilePath).Trim() : null;

    // Comparaison sémantique (1.3.10 > 1.3.9) ; une version illisible ne vaut rien (comparée comme 0.0.0).
    private static int Compare(string a, string b) => Parse(a).CompareTo(Parse(b));

    private static SemanticVersion Parse(string v) => SemanticVersion.TryParse(v, out var s) ? s : SemanticVersion.Parse("0.0.0");
}
