using NetDriveManager.Core.Abstractions;
using NetDriveManager.Core.Models;

namespace NetDriveManager.Core.Mounting;

/// <summary>
/// Relie lecteur, compte, coffre et montage : le secret vient du coffre, un compte Session monte
/// sans mot de passe, une IP figée est l'adresse montée (sans DNS). Ne demande jamais rien.
/// </summary>
public sealed class MountOrchestrator(ICredentialVault vault, IMounter mounter, IHostsManager hosts)
{
    public async Task<MountResult> ConnectAsync(MountTarget target, IReadOnlyList<Credential> credentials, bool silentOnly)
    {
        var credential = credentials.FirstOrDefault(c => c.Id == target.CredentialId);
        if (credential is null)
            return Log(new MountResult(target, MountState.Failed, $"Compte « {target.CredentialId} » introuvable pour « {target.Label} »."));

        MountResult result;
        // Un coffre ou un hosts illisible donne un échec pour ce lecteur, jamais une exception :
        // ConnectAllAsync rend un résultat par lecteur.
        try
        {
            string? secret = null;
            if (credential.Kind != CredentialKind.Session)
            {
                secret = await vault.RetrieveAsync(credential.Id);
                // En silencieux, pas de secret = échec explicite : aucune invite ne s'ouvre.
                if (secret is null && silentOnly)
                    return Log(new MountResult(target, MountState.Failed, $"Aucun mot de passe enregistré pour le compte « {credential.Id} »."));
            }

            var address = string.IsNullOrWhiteSpace(target.PinnedIp) ? target.Host : target.PinnedIp!.Trim();
            if (address != target.Host)
            {
                var entry = await hosts.LookupAsync(target.Host);
                if (entry.Source != HostsMappingSource.None && entry.CurrentIp != address)
                    AppLog.Warn($"« {target.Host} » pointe vers {entry.CurrentIp} dans hosts ; montage sur l'IP figée {address}.");
            }

            result = await mounter.MountAsync(target, address, credential, secret);
        }
        catch (Exception ex)
        {
            result = new MountResult(target, MountState.Failed, ex.Message);
        }
        return Log(result);
    }

    public async Task<IReadOnlyList<MountResult>> ConnectAllAsync(IEnumerable<MountTarget> targets, IReadOnlyList<Credential> credentials)
    {
        var results = new List<MountResult>();
        foreach (var target in targets)
            results.Add(await ConnectAsync(target, credentials, silentOnly: true));
        return results;
    }

    private static MountResult Log(MountResult r)
    {
        if (r.Ok) AppLog.Info($"Lecteur « {r.Target.Label} » connecté.");
        else AppLog.Error($"Lecteur « {r.Target.Label} » : {r.Message}");
        return r;
    }
}
