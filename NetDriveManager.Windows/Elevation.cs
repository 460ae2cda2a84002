/*
 * Runs a cmd /c command through the runas verb so Windows shows one UAC prompt, waits for it and
 * returns its exit code. A cancelled prompt becomes an InvalidOperationException with a readable
 * message, while other start failures propagate unchanged. Quote wraps a path in double quotes for
 * cmd and escapes nothing.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Versioning;
using NetDriveManager.Core;

namespace NetDriveManager.Windows;

/// <summary>Une commande <c>cmd /c</c> lancée en administrateur : une seule invite UAC.</summary>
internal static class Elevation
{
    /// <summary>
    /// Native error code the exception filter treats as a refused prompt.
    /// </summary>
    private const int ErrorCancelled = 1223;

    [SupportedOSPlatform("windows")]
    internal static async Task<int> RunCmdAsync(string command, CancellationToken cancellationToken = default)
    {
        // UseShellExecute must be true for the runas verb, so output cannot be redirected and only
        // the exit code comes back.
        var psi = new ProcessStartInfo("cmd.exe", "/c " + command)
        {
            UseShellExecute = true,
            Verb = "runas",
            WindowStyle = ProcessWindowStyle.Hidden,
        };
        try
        {
            using var process = Process.Start(psi) ?? throw new InvalidOperationException("Impossible de lancer la commande administrateur.");
            // Cancelling stops only the wait, with OperationCanceledException; the elevated
            // command is not stopped.
            await process.WaitForExitAsync(cancellationToken);
            return process.ExitCode;
        }
        catch (Win32Exception ex) when (ex.NativeErrorCode == ErrorCancelled)
        {
            AppLog.Warn("Élévation refusée : l'invite administrateur (UAC) a été annulée.");
            throw new InvalidOperationException("Opération annulée : l'autorisation administrateur a été refusée.");
        }
    }

    /// <summary>Un chemin entre guillemets pour <c>cmd</c>.</summary>
    internal static string Quote(string path) => "\"" + path + "\"";
}
