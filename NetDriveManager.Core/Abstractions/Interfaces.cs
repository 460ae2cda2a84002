using NetDriveManager.Core.Models;

namespace NetDriveManager.Core.Abstractions;

/// <summary>Coffre du système (Trousseau macOS, Gestionnaire d'identification Windows) : un secret par compte.</summary>
public interface ICredentialVault
{
    Task StoreAsync(Credential credential, string secret);
    Task<string?> RetrieveAsync(string id);
    Task DeleteAsync(string id);
}

/// <summary>Montage SMB de la plateforme. Ne demande jamais rien à l'utilisateur.</summary>
public interface IMounter
{
    /// <summary>Monte <paramref name="target"/> en joignant <paramref name="address"/> (nom ou IP figée).
    /// <paramref name="secret"/> est null pour un compte Session.</summary>
    Task<MountResult> MountAsync(MountTarget target, string address, Credential credential, string? secret);
    Task<MountState> ProbeAsync(MountTarget target);
    Task OpenAsync(MountTarget target);
    Task<MountResult> UnmountAsync(MountTarget target);
    /// <summary>Compte sous lequel le partage est monté, ou null s'il n'est pas lisible.</summary>
    Task<string?> GetMountedUserAsync(MountTarget target);
}

public interface IInventory
{
    /// <summary>Lettres de lecteur déjà prises sur le poste (vide là où il n'y en a pas).</summary>
    IEnumerable<char> UsedDriveLetters();
}

public interface IHostsManager
{
    Task<HostsEntryStatus> LookupAsync(string host);
    Task AddEntryElevatedAsync(string ip, string host, CancellationToken cancellationToken);
    Task OpenAsync();
    string? LastBackupPath { get; }
}

/// <summary>Remontage des lecteurs à l'ouverture de session (<c>&lt;exe&gt; --mount</c>).</summary>
public interface ILogonTrigger
{
    Task InstallAsync(string exePath);
    Task UninstallAsync();
    Task<bool> IsInstalledAsync();
}

/// <summary>Démarrage de l'application à l'ouverture de session.</summary>
public interface IStartupLauncher
{
    Task InstallAsync(string exePath);
    Task UninstallAsync();
    Task<bool> IsInstalledAsync();
}

public interface IAccessibilitySettings
{
    bool ReduceMotion();
    double TextScale();
}

/// <summary>Notifications natives du système.</summary>
public interface INotifier
{
    Task NotifyAsync(string title, string message);
}
