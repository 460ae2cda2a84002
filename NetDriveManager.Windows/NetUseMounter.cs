using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text;
using NetDriveManager.Core;
using NetDriveManager.Core.Abstractions;
using NetDriveManager.Core.Models;
using NetDriveManager.Core.Mounting;

namespace NetDriveManager.Windows;

/// <summary>Montage par <c>net use</c>, sans jamais d'invite : les arguments passent en liste, un
/// compte Session se connecte avec la session du poste (ni mot de passe ni /user).</summary>
public sealed class NetUseMounter : IMounter
{
    private readonly WindowsMountPathResolver _paths;

    [SupportedOSPlatform("windows")]
    public NetUseMounter(WindowsMountPathResolver paths) => _paths = paths;

    public async Task<MountResult> MountAsync(MountTarget target, string address, Credential credential, string? secret)
    {
        var local = _paths.LocalName(target);
        var remote = _paths.RemotePath(target, address);
        var existing = EntryState((await NetAsync("use")).StdOut, target);
        if (existing == MountState.Connected)
            return new MountResult(target, MountState.Connected, $"« {target.Label} » est déjà connecté.");
        // Une ancienne connexion du même partage (non disponible, déconnectée) bloquerait la lettre.
        if (existing is not null)
            await NetAsync("use", local ?? remote, "/delete", "/y");

        var result = await NetAsync(MountArguments(local, remote, credential, secret));
        return result.Ok
            ? new MountResult(target, MountState.Connected, $"« {target.Label} » connecté ({local ?? remote}).")
            : new MountResult(target, MountState.Failed, ErrorText(result));
    }

    public async Task<MountState> ProbeAsync(MountTarget target)
        => EntryState((await NetAsync("use")).StdOut, target) ?? MountState.Disconnected;

    public Task OpenAsync(MountTarget target)
    {
        var psi = new ProcessStartInfo("explorer.exe") { UseShellExecute = false };
        psi.ArgumentList.Add(_paths.OpenPath(target));
        Process.Start(psi)?.Dispose();
        return Task.CompletedTask;
    }

    public async Task<MountResult> UnmountAsync(MountTarget target)
    {
        var result = await NetAsync("use", ConnectionName(target), "/delete", "/y");
        return result.Ok
            ? new MountResult(target, MountState.Disconnected, $"« {target.Label} » déconnecté.")
            : new MountResult(target, MountState.Failed, ErrorText(result));
    }

    /// <summary>Le compte de la connexion, lu par <c>WNetGetUser</c> (le détail de <c>net use</c> ne le
    /// donne pas) ; null sans connexion.</summary>
    public Task<string?> GetMountedUserAsync(MountTarget target)
    {
        var name = ConnectionName(target);
        var length = 256;
        var user = new StringBuilder(length);
        var error = WNetGetUser(name, user, ref length);
        if (error == ErrorMoreData)
        {
            user.Capacity = length;
            error = WNetGetUser(name, user, ref length);
        }
        return Task.FromResult(error == 0 ? user.ToString() : null);
    }

    private const int ErrorMoreData = 234;

    [DllImport("mpr.dll", EntryPoint = "WNetGetUserW", CharSet = CharSet.Unicode)]
    private static extern int WNetGetUser(string name, StringBuilder userName, ref int length);

    /// <summary>La lettre du lecteur, sinon le chemin UNC monté (IP figée ou nom).</summary>
    private string ConnectionName(MountTarget target)
        => _paths.LocalName(target) ?? _paths.RemotePath(target, string.IsNullOrWhiteSpace(target.PinnedIp) ? target.Host : target.PinnedIp.Trim());

    private static Task<ProcessResult> NetAsync(params string[] args) => ProcessRunner.RunAsync("net.exe", args);

    /// <summary><c>use [Z:] \\adresse\partage [motdepasse /user:DOMAINE\user] /persistent:no</c>.</summary>
    internal static string[] MountArguments(string? localName, string remotePath, Credential credential, string? secret)
    {
        var args = new List<string> { "use" };
        if (localName is not null) args.Add(localName);
        args.Add(remotePath);
        if (credential.Kind != CredentialKind.Session)
        {
            if (secret is not null) args.Add(secret);
            args.Add("/user:" + (string.IsNullOrWhiteSpace(credential.Domain) ? credential.Username : $@"{credential.Domain}\{credential.Username}"));
        }
        args.Add("/persistent:no");
        return args.ToArray();
    }

    private static readonly string[] Networks = ["Microsoft Windows Network", "Réseau Microsoft Windows"];

    /// <summary>État de la connexion du lecteur dans la liste de <c>net use</c>, null s'il n'y est pas.
    /// Le chemin distant correspond sur le nom ou l'IP figée ; avec une lettre, la lettre aussi.</summary>
    internal static MountState? EntryState(string netUseList, MountTarget target)
    {
        var remotes = new[] { target.Host, target.PinnedIp }
            .Where(a => !string.IsNullOrWhiteSpace(a))
            .Select(a => $@"\\{a!.Trim()}\{target.Share}".TrimEnd('\\'));
        var letter = string.IsNullOrWhiteSpace(target.DriveLetter) ? null : char.ToUpperInvariant(target.DriveLetter.Trim()[0]) + ":";
        foreach (var line in netUseList.Split('\n'))
        {
            var start = line.IndexOf(@"\\", StringComparison.Ordinal);
            if (start < 0) continue;
            // Le chemin va jusqu'aux espaces de la colonne suivante (un nom de partage peut contenir
            // un espace) ; un chemin long ne laisse qu'un espace avant le nom du réseau.
            var rest = line[start..].TrimEnd();
            var gap = rest.IndexOf("  ", StringComparison.Ordinal);
            var remote = gap >= 0 ? rest[..gap] : rest;
            foreach (var network in Networks)
                if (remote.EndsWith(" " + network, StringComparison.OrdinalIgnoreCase)) remote = remote[..^(network.Length + 1)];
            remote = remote.TrimEnd('\\');
            var head = line[..start].Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries).ToList();
            string? local = null;
            if (head.Count > 0 && head[^1].Length == 2 && head[^1][1] == ':')
            {
                local = head[^1].ToUpperInvariant();
                head.RemoveAt(head.Count - 1);
            }
            if (!remotes.Contains(remote, StringComparer.OrdinalIgnoreCase) || (letter is not null && local != letter)) continue;
            // « OK », « Unavailable » / « Non disponible », « Disconnected » / « Déconnecté »…
            var status = string.Join(' ', head);
            if (status.Equals("OK", StringComparison.OrdinalIgnoreCase)) return MountState.Connected;
            if (status.Contains("unavailable", StringComparison.OrdinalIgnoreCase) || status.Contains("disponible", StringComparison.OrdinalIgnoreCase))
                return MountState.Unavailable;
            return MountState.Disconnected;
        }
        return null;
    }

    /// <summary>Le texte d'erreur de <c>net use</c> sur une ligne (« Erreur système 86… »).</summary>
    internal static string ErrorText(ProcessResult result)
    {
        var text = string.IsNullOrWhiteSpace(result.StdErr) ? result.StdOut : result.StdErr;
        var lines = text.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        return lines.Length > 0 ? string.Join(' ', lines) : $"net use a échoué (code {result.ExitCode}).";
    }
}
