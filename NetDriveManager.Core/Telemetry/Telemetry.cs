namespace NetDriveManager.Core.Telemetry;

/// <summary>Identifiant anonyme d'installation (opt-in) : un GUID aléatoire, sans lien avec le poste.</summary>
public static class InstallIdentity
{
    public static string New() => Guid.NewGuid().ToString("D");

    public static bool IsValid(string? id) => Guid.TryParseExact(id, "D", out var g) && g != Guid.Empty;
}

/// <summary>État d'un lecteur envoyé avec un diagnostic.</summary>
public sealed record DriveStatus(string Label, bool Mounted);
