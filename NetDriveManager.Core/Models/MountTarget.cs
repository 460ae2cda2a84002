namespace NetDriveManager.Core.Models;

/// <summary>Un partage SMB à monter, tel qu'il est enregistré dans la configuration.</summary>
public sealed class MountTarget
{
    public string Id { get; set; } = string.Empty;
    public string Label { get; set; } = string.Empty;
    public string Host { get; set; } = string.Empty;
    public string Share { get; set; } = string.Empty;
    /// <summary>Lettre de lecteur (Windows), sans « : » ; null = aucune.</summary>
    public string? DriveLetter { get; set; }
    /// <summary>IP figée : montée à la place du nom, sans passer par le DNS.</summary>
    public string? PinnedIp { get; set; }
    public string CredentialId { get; set; } = string.Empty;
    public bool AutoMount { get; set; } = true;
}
