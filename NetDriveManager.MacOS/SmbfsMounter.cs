/*
 * Mounts SMB shares with mount_smbfs into one folder per drive under a root directory, and reads
 * their state back from the output of mount on every query; nothing is cached. FindAsync parses
 * each smbfs line of that output and matches it to the target by server (host name or pinned IP)
 * and share name, ignoring case. MountAsync builds a //user@server/share URL from escaped parts,
 * while unmounting and opening use the path that mount reports. MacInventory reports no drive
 * letters.
 */
using System.Text.RegularExpressions;
using NetDriveManager.Core;
using NetDriveManager.Core.Abstractions;
using NetDriveManager.Core.Models;

namespace NetDriveManager.MacOS;

/// <summary>Montage par <c>mount_smbfs</c> dans un dossier par lecteur (par défaut
/// ~/NetDriveManager/&lt;id du lecteur&gt;) ; l'état se lit dans la sortie de <c>mount</c>.</summary>
public sealed partial class SmbfsMounter(string? mountRoot = null) : IMounter
{
    /// <summary>
    /// Without a given root, mounts go under a NetDriveManager folder in the user's home directory.
    /// </summary>
    private readonly string _root = mountRoot
        ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "NetDriveManager");

    /// <summary>
    /// User keeps the unescaped "DOMAIN;user" form found in the mount line.
    /// </summary>
    private sealed record SmbMount(string User, string Server, string Share, string Path);

    // //user@serveur/partage on /chemin (smbfs, nodev, nosuid, mounted by user)
    [GeneratedRegex(@"^//(?:(?<user>[^@/]*)@)?(?<server>[^/]+)/(?<share>\S+) on (?<path>.+) \(smbfs[,)]")]
    private static partial Regex MountLine();

    private string MountPointOf(MountTarget target)
    {
        // Un dossier par lecteur (son id) : deux partages de même nom sur deux serveurs ne se gênent pas.
        var name = string.IsNullOrWhiteSpace(target.Id) ? target.Share : target.Id;
        // Slashes are trimmed and inner ones replaced, so "a/b/" becomes "a_b" and the name stays
        // one folder level.
        return Path.Combine(_root, name.Trim('/').Replace('/', '_'));
    }

    public async Task<MountResult> MountAsync(MountTarget target, string address, Credential credential, string? secret)
    {
        // An existing mount counts as connected whatever account it was made with; nothing is
        // remounted.
        if (await FindAsync(target) is not null)
            return new MountResult(target, MountState.Connected, "Déjà connecté.");

        // Compte Session : l'utilisateur du poste, sans mot de passe ; -N : jamais d'invite.
        var user = credential.Kind == CredentialKind.Session ? Environment.UserName : credential.Username;
        // Escaping keeps '@', ':', ';' or '/' in names and passwords from splitting the URL, e.g.
        // "p@ss" becomes "p%40ss".
        var userInfo = Uri.EscapeDataString(user);
        if (credential.Kind == CredentialKind.Domain && !string.IsNullOrWhiteSpace(credential.Domain))
            userInfo = Uri.EscapeDataString(credential.Domain) + ";" + userInfo;
        // A null secret adds no password part, and -N keeps mount_smbfs from prompting for one.
        if (credential.Kind != CredentialKind.Session && secret is not null)
            userInfo += ":" + Uri.EscapeDataString(secret);

        var mountPoint = MountPointOf(target);
        // The folder is created before mounting and left in place when the mount fails.
        Directory.CreateDirectory(mountPoint);
        var url = $"//{userInfo}@{address}/{Uri.EscapeDataString(target.Share.Trim('/'))}";
        var r = await ProcessRunner.RunAsync("mount_smbfs", ["-N", url, mountPoint]);
        if (r.Ok) return new MountResult(target, MountState.Connected, $"Monté sur {mountPoint}.");
        // Both streams are joined so an error printed on either one reaches the result.
        var error = (r.StdErr + r.StdOut).Trim();
        return new MountResult(target, MountState.Failed, error.Length > 0 ? error : $"mount_smbfs a échoué (code {r.ExitCode}).");
    }

    public async Task<MountState> ProbeAsync(MountTarget target)
        => await FindAsync(target) is null ? MountState.Disconnected : MountState.Connected;

    /// <summary>
    /// "CORP;alice" from the mount line is returned as "CORP\alice"; null when nothing is mounted.
    /// </summary>
    public async Task<string?> GetMountedUserAsync(MountTarget target)
        => (await FindAsync(target))?.User.Replace(';', '\\');

    public async Task OpenAsync(MountTarget target)
    {
        // When the share is not mounted, the expected mount folder is opened instead.
        var path = (await FindAsync(target))?.Path ?? MountPointOf(target);
        var r = await ProcessRunner.RunAsync("open", [path]);
        if (!r.Ok) AppLog.Warn($"Ouverture de {path} impossible : {r.StdErr.Trim()}");
    }

    public async Task<MountResult> UnmountAsync(MountTarget target)
    {
        var mount = await FindAsync(target);
        // A share that is not mounted is reported as disconnected, not as a failure.
        if (mount is null) return new MountResult(target, MountState.Disconnected, "Le lecteur n'était pas connecté.");
        var r = await ProcessRunner.RunAsync("umount", [mount.Path]);
        return r.Ok
            ? new MountResult(target, MountState.Disconnected, "Lecteur déconnecté.")
            : new MountResult(target, MountState.Failed, r.StdErr.Trim());
    }

    /// <summary>Le montage SMB du partage de <paramref name="target"/>, sur son nom ou son IP figée.</summary>
    private static async Task<SmbMount?> FindAsync(MountTarget target)
    {
        var r = await ProcessRunner.RunAsync("mount", []);
        foreach (var line in r.StdOut.Split('\n'))
        {
            // The share is taken up to the first whitespace and then unescaped, so "Mes%20Docs"
            // matches a share named "Mes Docs".
            var m = MountLine().Match(line.Trim());
            if (!m.Success) continue;
            var mount = new SmbMount(Uri.UnescapeDataString(m.Groups["user"].Value), m.Groups["server"].Value,
                                     Uri.UnescapeDataString(m.Groups["share"].Value), m.Groups["path"].Value);
            // A null PinnedIp never matches, so only the host name is compared then.
            var sameServer = mount.Server.Equals(target.Host, StringComparison.OrdinalIgnoreCase)
                             || mount.Server.Equals(target.PinnedIp?.Trim(), StringComparison.OrdinalIgnoreCase);
            if (sameServer && mount.Share.Equals(target.Share.Trim('/'), StringComparison.OrdinalIgnoreCase)) return mount;
        }
        return null;
    }
}

/// <summary>macOS n'a pas de lettres de lecteur.</summary>
public sealed class MacInventory : IInventory
{
    /// <summary>
    /// Always empty.
    /// </summary>
    public IEnumerable<char> UsedDriveLetters() => [];
}
