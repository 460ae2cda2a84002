namespace NetDriveManager.Core.Models;

/// <summary>Un compte. Le mot de passe n'est jamais ici : il reste dans le coffre du système.</summary>
public sealed class Credential
{
    public string Id { get; set; } = string.Empty;
    public CredentialKind Kind { get; set; }
    public string? Domain { get; set; }
    public string Username { get; set; } = string.Empty;
}
