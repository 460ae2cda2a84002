using NetDriveManager.Core;
using NetDriveManager.Core.Abstractions;
using NetDriveManager.Core.Models;

namespace NetDriveManager.Tests.Doubles;

/// <summary>In-memory vault: <see cref="Secrets"/> by account id; <see cref="Error"/> makes every call throw.</summary>
public sealed class FakeVault : ICredentialVault
{
    public Dictionary<string, string> Secrets { get; } = new();
    public Exception? Error { get; set; }

    public Task StoreAsync(Credential credential, string secret)
    {
        if (Error is not null) throw Error;
        Secrets[credential.Id] = secret;
        return Task.CompletedTask;
    }

    public Task<string?> RetrieveAsync(string id)
        => Error is not null ? throw Error : Task.FromResult(Secrets.GetValueOrDefault(id));

    public Task DeleteAsync(string id)
    {
        if (Error is not null) throw Error;
        Secrets.Remove(id);
        return Task.CompletedTask;
    }
}

/// <summary>Records every mount; answers <see cref="State"/> (Connected unless set).</summary>
public sealed class FakeMounter : IMounter
{
    public List<(MountTarget Target, string Address, Credential Credential, string? Secret)> Mounts { get; } = new();
    public MountState State { get; set; } = MountState.Connected;
    public string? MountedUser { get; set; }

    public Task<MountResult> MountAsync(MountTarget target, string address, Credential credential, string? secret)
    {
        Mounts.Add((target, address, credential, secret));
        return Task.FromResult(new MountResult(target, State, State.ToString()));
    }

    public Task<MountState> ProbeAsync(MountTarget target) => Task.FromResult(State);
    public Task OpenAsync(MountTarget target) => Task.CompletedTask;
    public Task<MountResult> UnmountAsync(MountTarget target)
        => Task.FromResult(new MountResult(target, MountState.Disconnected, "Disconnected"));
    public Task<string?> GetMountedUserAsync(MountTarget target) => Task.FromResult(MountedUser);
}

/// <summary>Hosts file held as text, read with the real <see cref="HostsFile"/> rules.</summary>
public sealed class FakeHosts : IHostsManager
{
    public string Content { get; set; } = string.Empty;
    public string? LastBackupPath { get; set; }

    public Task<HostsEntryStatus> LookupAsync(string host) => Task.FromResult(HostsFile.Lookup(Content, host));

    public Task AddEntryElevatedAsync(string ip, string host, CancellationToken cancellationToken)
    {
        LastBackupPath = "hosts.bak";
        Content = HostsFile.WithEntry(Content, ip, host);
        return Task.CompletedTask;
    }

    public Task OpenAsync() => Task.CompletedTask;
}
