/*
 * Reads the Windows hosts file without privileges and adds an entry with one UAC prompt.
 * AddEntryElevatedAsync saves the current content as a timestamped .bak in the data directory. It
 * then writes HostsFile.WithEntry's result to a temporary file and copies that over the hosts file
 * with an elevated copy /y. A non-zero exit code raises an error, and the temporary file is
 * deleted in every case.
 */
using System.Diagnostics;
using System.Runtime.Versioning;
using NetDriveManager.Core;
using NetDriveManager.Core.Abstractions;

namespace NetDriveManager.Windows;

/// <summary>Fichier hosts de Windows : lecture libre, écriture en une seule élévation (UAC)
/// après une sauvegarde à côté de la configuration.</summary>
public sealed class WindowsHostsManager : IHostsManager
{
    [SupportedOSPlatform("windows")]
    public WindowsHostsManager(string? hostsPath = null)
        => HostsPath = hostsPath ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "drivers", "etc", "hosts");

    public string HostsPath { get; }

    public string? LastBackupPath { get; private set; }

    public async Task<HostsEntryStatus> LookupAsync(string host)
        => HostsFile.Lookup(await ReadAsync(), host);

    [SupportedOSPlatform("windows")]
    public async Task AddEntryElevatedAsync(string ip, string host, CancellationToken cancellationToken)
    {
        var content = await ReadAsync();
        // The name has one-second resolution, so two adds within the same second write to the same
        // backup file.
        var backup = Path.Combine(ConfigStore.DataDirectory(), $"hosts.{DateTime.Now:yyyyMMdd-HHmmss}.bak");
        Directory.CreateDirectory(Path.GetDirectoryName(backup)!);
        await File.WriteAllTextAsync(backup, content, cancellationToken);
        // Set before the elevated copy, so it names this backup even when the copy then fails.
        LastBackupPath = backup;

        // Elevation only takes a command line, so the new content reaches the elevated copy
        // through this file.
        var temp = Path.GetTempFileName();
        try
        {
            await File.WriteAllTextAsync(temp, HostsFile.WithEntry(content, ip, host), cancellationToken);
            // The token stops only the wait; cmd's copy result is known only through its exit
            // code.
            var code = await Elevation.RunCmdAsync(CopyCommand(temp, HostsPath), cancellationToken);
            if (code != 0)
                throw new InvalidOperationException($"Écriture du fichier hosts impossible (code {code}).");
            AppLog.Info($"Entrée hosts ajoutée : {ip} {host} (sauvegarde : {backup}).");
        }
        finally
        {
            // Runs after the elevated copy has ended, failed or been cancelled.
            File.Delete(temp);
        }
    }

    public Task OpenAsync()
    {
        // With UseShellExecute false, ArgumentList passes the path as one argument even if it
        // contains spaces.
        var psi = new ProcessStartInfo("notepad.exe") { UseShellExecute = false };
        psi.ArgumentList.Add(HostsPath);
        Process.Start(psi)?.Dispose();
        return Task.CompletedTask;
    }

    private async Task<string> ReadAsync()
        => File.Exists(HostsPath) ? await File.ReadAllTextAsync(HostsPath) : string.Empty;

    /// <summary>La copie du nouveau contenu par-dessus le fichier hosts, pour <c>cmd /c</c>.</summary>
    internal static string CopyCommand(string source, string hosts)
        => $"copy /y {Elevation.Quote(source)} {Elevation.Quote(hosts)}";
}
