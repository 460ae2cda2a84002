/*
 * Stores, reads and deletes account secrets in the user's keychain by running the security tool,
 * with one generic password per credential Id under a fixed service name. Exit code 44 is handled
 * as "no such item": retrieving then returns null without a warning, and deleting counts as done.
 */
using NetDriveManager.Core;
using NetDriveManager.Core.Abstractions;
using NetDriveManager.Core.Models;

namespace NetDriveManager.MacOS;

/// <summary>Trousseau de session (outil <c>security</c>) : un mot de passe générique par compte,
/// service « NetDriveManager ».</summary>
public sealed class MacKeychainVault : ICredentialVault
{
    private const string Service = "NetDriveManager";
    private const int NotFound = 44;

    public async Task StoreAsync(Credential credential, string secret)
    {
        // -U updates the existing item for the same service and account instead of failing on a
        // duplicate.
        var r = await ProcessRunner.RunAsync("security", ["add-generic-password", "-U", "-s", Service, "-a", credential.Id, "-w", secret]);
        if (!r.Ok) throw new InvalidOperationException($"Trousseau : enregistrement impossible ({r.StdErr.Trim()}).");
    }

    public async Task<string?> RetrieveAsync(string id)
    {
        var r = await ProcessRunner.RunAsync("security", ["find-generic-password", "-s", Service, "-a", id, "-w"]);
        // With -w the tool prints only the password plus a newline; one trailing '\n' is cut, so
        // "abc\n" gives "abc".
        if (r.Ok) return r.StdOut.EndsWith('\n') ? r.StdOut[..^1] : r.StdOut;
        // Any other failure is logged but still reported as null, the same result as a missing
        // item.
        if (r.ExitCode != NotFound) AppLog.Warn($"Trousseau : lecture du compte « {id} » impossible ({r.StdErr.Trim()}).");
        return null;
    }

    public async Task DeleteAsync(string id)
    {
        var r = await ProcessRunner.RunAsync("security", ["delete-generic-password", "-s", Service, "-a", id]);
        if (!r.Ok && r.ExitCode != NotFound) throw new InvalidOperationException($"Trousseau : suppression impossible ({r.StdErr.Trim()}).");
    }
}
