/*
 * Reads the hosts file without privileges and adds an entry with a single administrator prompt
 * through osascript. Before writing, it saves the current content as a timestamped copy under the
 * configuration data directory. Lookup and add both read through ReadAsync, which treats a missing
 * file as empty text. Adding saves the copy first and records it in LastBackupPath, then writes
 * HostsFile.WithEntry's result over the hosts path in one elevated step.
 */
using NetDriveManager.Core;
using NetDriveManager.Core.Abstractions;

namespace NetDriveManager.MacOS;

/// <summary>/etc/hosts : lecture libre, écriture en une élévation (osascript) après une copie de
/// sauvegarde dans le dossier de configuration (hosts-backups).</summary>
public sealed class MacHostsManager(string hostsPath = "/etc/hosts") : IHostsManager
{
    public string? LastBackupPath { get; private set; }

    public async Task<HostsEntryStatus> LookupAsync(string host)
        => HostsFile.Lookup(await ReadAsync(), host);

    public async Task AddEntryElevatedAsync(string ip, string host, CancellationToken cancellationToken)
    {
        var content = await ReadAsync();
        // Cancellation is checked only here, before the backup; the token is not passed to the
        // elevated write.
        cancellationToken.ThrowIfCancellationRequested();

        var backupDir = Path.Combine(ConfigStore.DataDirectory(), "hosts-backups");
        Directory.CreateDirectory(backupDir);
        // The name has one-second resolution, so two adds within the same second write to the same
        // file and the later one replaces it.
        var backup = Path.Combine(backupDir, $"hosts-{DateTime.Now:yyyyMMdd-HHmmss}");
        await File.WriteAllTextAsync(backup, content, cancellationToken);
        // Set before the elevated write, so it still names this copy if that write then fails.
        LastBackupPath = backup;
        AppLog.Info($"Sauvegarde de {hostsPath} : {backup}");

        await MacScript.WriteElevatedAsync(hostsPath, HostsFile.WithEntry(content, ip, host));
        AppLog.Info($"Entrée hosts ajoutée : {ip} {host}");
    }

    public async Task OpenAsync()
    {
        var r = await ProcessRunner.RunAsync("open", ["-e", hostsPath]);
        if (!r.Ok) AppLog.Warn($"Ouverture de {hostsPath} impossible : {r.StdErr.Trim()}");
    }

    private async Task<string> ReadAsync()
        => File.Exists(hostsPath) ? await File.ReadAllTextAsync(hostsPath) : string.Empty;
}
