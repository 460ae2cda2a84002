using NetDriveManager.Core.Models;

namespace NetDriveManager.Core.Mounting;

/// <summary>Chemins Windows d'un lecteur : nom local (« Z: ») et chemin UNC.</summary>
public sealed class WindowsMountPathResolver
{
    /// <summary>« Z: » pour la lettre du lecteur, null sans lettre.</summary>
    public string? LocalName(MountTarget target)
        => string.IsNullOrWhiteSpace(target.DriveLetter) ? null : char.ToUpperInvariant(target.DriveLetter.Trim()[0]) + ":";

    /// <summary>\\adresse\partage, l'adresse étant le nom du serveur ou l'IP figée.</summary>
    public string RemotePath(MountTarget target, string address) => $@"\\{address}\{target.Share}";

    /// <summary>Ce qu'on ouvre dans l'Explorateur : la racine du lecteur, sinon le chemin UNC.</summary>
    public string OpenPath(MountTarget target)
        => LocalName(target) is { } local ? local + @"\" : RemotePath(target, string.IsNullOrWhiteSpace(target.PinnedIp) ? target.Host : target.PinnedIp!.Trim());
}
