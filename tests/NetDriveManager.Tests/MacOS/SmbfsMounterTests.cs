/*
 * Exercises SmbfsMounter against the stub commands provided by the MacStubs fixture, which the
 * test class receives through its constructor. The first two tests run a full cycle: mount, probe,
 * read the mounted user, open, and unmount. The last test puts a fake `mount` script at the front
 * of PATH so that probing and user lookup parse fixed macOS mount lines, and it restores PATH
 * afterwards.
 */
using NetDriveManager.Core.Models;
using NetDriveManager.MacOS;
using static NetDriveManager.Tests.MacOS.MacStubs;

namespace NetDriveManager.Tests.MacOS;

[Collection("macos")]
public sealed class SmbfsMounterTests(MacStubs stubs)
{
    private static MountTarget Target(string share, string host = "nas.local", string? pinnedIp = "127.0.0.1")
        => new() { Id = "t1", Label = "Partage", Host = host, PinnedIp = pinnedIp, Share = share };

    [Theory]
    [InlineData(CredentialKind.Manual, null, "alice")]
    [InlineData(CredentialKind.Domain, "WORKGROUP", @"WORKGROUP\alice")]
    public async Task RightPassword_MountsProbesOpensAndUnmounts(CredentialKind kind, string? domain, string mountedUser)
    {
        var root = Temp();
        var mounter = new SmbfsMounter(root);
        var target = Target("partage");
        var credential = new Credential { Id = "c1", Kind = kind, Domain = domain, Username = "alice" };

        var result = await mounter.MountAsync(target, "127.0.0.1", credential, Password);

        Assert.Equal(MountState.Connected, result.State);
        Assert.Equal(MountState.Connected, await mounter.ProbeAsync(target));
        Assert.Equal(mountedUser, await mounter.GetMountedUserAsync(target));
        await mounter.OpenAsync(target);
        // The open stub logs the path it received followed by a newline, so the mounter is
        // expected to open the folder named after the target Id under its root.
        Assert.EndsWith(Path.Combine(root, target.Id) + "\n", stubs.Log("opened.log"));
        // After unmounting, the probe must no longer find the share among the mounts.
        Assert.Equal(MountState.Disconnected, (await mounter.UnmountAsync(target)).State);
        Assert.Equal(MountState.Disconnected, await mounter.ProbeAsync(target));
    }

    /// <summary>
    /// A wrong password and an unknown share must both fail, carry the server's refusal text in
    /// Message, and leave nothing mounted.
    /// </summary>
    [Theory]
    [InlineData("partage", "mauvais", "Authentication error")]
    [InlineData("inconnu", Password, "No such file")]
    public async Task Refused_FailsWithServerMessage(string share, string secret, string message)
    {
        var mounter = new SmbfsMounter(Temp());
        var target = Target(share);

        var result = await mounter.MountAsync(target, "127.0.0.1", new Credential { Id = "c1", Username = "alice" }, secret);

        Assert.Equal(MountState.Failed, result.State);
        Assert.Contains(message, result.Message);
        Assert.Equal(MountState.Disconnected, await mounter.ProbeAsync(target));
    }

    /// <summary>
    /// The cases cover a direct match, a host matched case-insensitively on a share mounted outside
    /// the mounter root, a %20-encoded share with a domain given as DOMAIN; and matched through its
    /// pinned IP, a share that is absent, and a matching share on another host with no pinned IP.
    /// </summary>
    [Theory]
    [InlineData("partage", "nas.local", null, "alice")]
    [InlineData("autre", "nas.local", null, "bob")]
    [InlineData("Docs Compta", "srv", "10.0.0.5", @"CORP\jdoe")]
    [InlineData("absent", "nas.local", null, null)]
    [InlineData("partage", "srv", null, null)]
    public async Task ProbeAndUser_ReadMacMountLines(string share, string host, string? pinnedIp, string? user)
    {
        // Un `mount` qui sort des lignes au format macOS, devant les programmes de remplacement.
        var bin = Temp();
        var mount = Path.Combine(bin, "mount");
        // The trailing blank line gives EOF a final newline, so the heredoc terminates.
        File.WriteAllText(mount, """
            #!/bin/sh
            cat <<'EOF'
            /dev/disk3s1s1 on / (apfs, sealed, local, read-only, journaled)
            //alice@nas.local/partage on /Users/alice/NetDriveManager/partage (smbfs, nodev, nosuid, mounted by alice)
            //bob@NAS.local/autre on /Volumes/autre (smbfs, nodev, nosuid, mounted by alice)
            //CORP;jdoe@10.0.0.5/Docs%20Compta on /Volumes/Docs Compta (smbfs, nodev, nosuid, mounted by alice)
            EOF

            """);
        // The script must be executable before a PATH lookup will run it.
        await NetDriveManager.Core.ProcessRunner.RunAsync("chmod", ["+x", mount]);
        // PATH is saved first so the finally block can put it back; otherwise later tests would
        // keep resolving the fake `mount`.
        var path = Environment.GetEnvironmentVariable("PATH");
        PrependPath(bin);
        try
        {
            var mounter = new SmbfsMounter(Temp());
            var target = Target(share, host, pinnedIp);
            Assert.Equal(user is null ? MountState.Disconnected : MountState.Connected, await mounter.ProbeAsync(target));
            Assert.Equal(user, await mounter.GetMountedUserAsync(target));
        }
        finally { Environment.SetEnvironmentVariable("PATH", path); }
    }
}
