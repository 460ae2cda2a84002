using NetDriveManager.Core.Models;
using NetDriveManager.Core.Mounting;
using NetDriveManager.Tests.Doubles;

namespace NetDriveManager.Tests.CoreTests;

/// <summary>The orchestrator logs through AppLog: same collection as the log tests.</summary>
[Collection("config")]
public sealed class MountingTests
{
    private readonly FakeVault _vault = new();
    private readonly FakeMounter _mounter = new();
    private readonly FakeHosts _hosts = new();
    private readonly List<Credential> _accounts =
    [
        new() { Id = "manual", Kind = CredentialKind.Manual, Username = "bob" },
        new() { Id = "session", Kind = CredentialKind.Session },
    ];

    private MountOrchestrator Orchestrator => new(_vault, _mounter, _hosts);

    private static MountTarget Target(string account, string? pinnedIp = null)
        => new() { Id = account, Label = account, Host = "srv", Share = "docs", CredentialId = account, PinnedIp = pinnedIp };

    [Fact]
    public async Task Connect_UsesAccountSecretFromVault()
    {
        _vault.Secrets["manual"] = "p@ss w;rd";
        var result = await Orchestrator.ConnectAsync(Target("manual"), _accounts, silentOnly: true);

        Assert.True(result.Ok);
        var m = Assert.Single(_mounter.Mounts);
        Assert.Equal(("srv", "bob", "p@ss w;rd"), (m.Address, m.Credential.Username, m.Secret));
    }

    [Fact]
    public async Task Connect_SessionAccount_MountsWithoutSecret()
    {
        _vault.Secrets["session"] = "ignored";
        Assert.True((await Orchestrator.ConnectAsync(Target("session"), _accounts, silentOnly: true)).Ok);
        Assert.Null(Assert.Single(_mounter.Mounts).Secret);
    }

    [Fact]
    public async Task Connect_PinnedIp_IsTheMountedAddress()
    {
        _hosts.Content = "10.9.9.9 srv";
        await Orchestrator.ConnectAsync(Target("session", " 10.0.0.5 "), _accounts, silentOnly: true);
        Assert.Equal("10.0.0.5", Assert.Single(_mounter.Mounts).Address);
    }

    [Theory]
    [InlineData("nobody", false)] // compte absent
    [InlineData("manual", false)] // pas de secret dans le coffre
    [InlineData("manual", true)]  // coffre en erreur
    public async Task Connect_Fails_WithoutCallingMounter(string account, bool vaultBroken)
    {
        if (vaultBroken) _vault.Error = new InvalidOperationException("coffre verrouillé");
        var result = await Orchestrator.ConnectAsync(Target(account), _accounts, silentOnly: true);

        Assert.Equal(MountState.Failed, result.State);
        Assert.False(string.IsNullOrWhiteSpace(result.Message));
        Assert.Empty(_mounter.Mounts);
    }

    [Fact]
    public async Task ConnectAll_OneResultPerTarget()
    {
        var targets = new[] { Target("session"), Target("nobody"), Target("session", "10.0.0.5") };
        var results = await Orchestrator.ConnectAllAsync(targets, _accounts);

        Assert.Equal(targets, results.Select(r => r.Target));
        Assert.Equal([true, false, true], results.Select(r => r.Ok));
    }

    [Theory]
    [InlineData(@"CORP\bob", "bob", true)]
    [InlineData("bob@corp.local", "BOB", true)]
    [InlineData(@"corp\Bob", "bob@CORP", true)]
    [InlineData(@"CORP\alice", "bob", false)]
    public void AccountMatch_IgnoresFormAndCase(string mounted, string expected, bool match)
        => Assert.Equal(match, AccountMatch.UsersMatch(mounted, expected));
}
