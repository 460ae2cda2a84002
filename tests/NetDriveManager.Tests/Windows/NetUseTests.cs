/*
 * Tests NetUseMounter's parsing of `net use` listings, its argument building and error-text
 * flattening, as well as WindowsMountPathResolver. Every test uses fixed text and objects, and no
 * command is run.
 */
using NetDriveManager.Core;
using NetDriveManager.Core.Models;
using NetDriveManager.Core.Mounting;
using NetDriveManager.Windows;

namespace NetDriveManager.Tests.Windows;

public class NetUseTests
{
    /// <summary>
    /// The listing includes three statuses, a connection with no local letter, and a remote name
    /// long enough to push the network column onto the next line.
    /// </summary>
    private const string List = """
        New connections will not be remembered.


        Status       Local     Remote                    Network

        -------------------------------------------------------------------------------
        OK           Z:        \\nas\data                Microsoft Windows Network
        Unavailable  Y:        \\files\compta            Microsoft Windows Network
        Disconnected X:        \\10.0.0.9\photos         Microsoft Windows Network
        OK                     \\nas\Mes Documents       Microsoft Windows Network
        OK           W:        \\archive.example.lan\historique
                                                         Microsoft Windows Network
        The command completed successfully.
        """;

    private static MountTarget Target(string host, string share, string? letter = null, string? ip = null)
        => new() { Host = host, Share = share, DriveLetter = letter, PinnedIp = ip };

    /// <summary>
    /// Letters and hosts match case-insensitively, and a pinned IP can match the remote address. A
    /// target with no letter matches the entry without a local name. A different letter, a share
    /// that is only a prefix ("Mes" for "Mes Documents") or another host yields null.
    /// </summary>
    public static TheoryData<MountTarget, MountState?> Probes => new()
    {
        { Target("nas", "data", "z"), MountState.Connected },
        { Target("files", "compta", "Y"), MountState.Unavailable },
        // L'IP figée est l'adresse montée : elle correspond aussi.
        { Target("photos-srv", "photos", "X", "10.0.0.9"), MountState.Disconnected },
        { Target("nas", "Mes Documents"), MountState.Connected },
        { Target("ARCHIVE.example.lan", "historique", "W"), MountState.Connected },
        // Même partage sous une autre lettre : ce n'est pas ce lecteur.
        { Target("nas", "data", "Q"), null },
        { Target("nas", "Mes"), null },
        { Target("other", "data", "Z"), null },
    };

    [Theory]
    [MemberData(nameof(Probes))]
    public void EntryState_MatchesRemoteOnHostOrPinnedIpAndLetter(MountTarget target, MountState? expected)
        => Assert.Equal(expected, NetUseMounter.EntryState(List.Replace("\n", "\r\n"), target));

    [Fact]
    public void EntryState_ReadsFrenchStatuses()
    {
        // Because "Non disponible" is two words, the Y: entry starts at a different offset from
        // the header's Local column, so the parser cannot rely on header positions.
        const string french = """
            État         Local     Distant                   Réseau
            -------------------------------------------------------------------------------
            Non disponible Y:      \\files\compta            Réseau Microsoft Windows
            OK           Z:        \\nas\data                Réseau Microsoft Windows
            """;
        Assert.Equal(MountState.Unavailable, NetUseMounter.EntryState(french, Target("files", "compta", "Y")));
        Assert.Equal(MountState.Connected, NetUseMounter.EntryState(french, Target("nas", "data", "Z")));
    }

    [Fact]
    public void MountArguments_PassPasswordAsOneArgumentWithDomainUser()
    {
        var account = new Credential { Kind = CredentialKind.Domain, Domain = "CORP", Username = "alice" };
        Assert.Equal(["use", "Z:", @"\\nas\data", "p@ss \"w0rd\" & ^%x", @"/user:CORP\alice", "/persistent:no"],
                     NetUseMounter.MountArguments("Z:", @"\\nas\data", account, "p@ss \"w0rd\" & ^%x"));
    }

    [Fact]
    public void MountArguments_SessionAccountHasNoPasswordNorUser()
    {
        // A Session credential adds neither a password nor /user even when Username is set, and a
        // null local name is left out entirely.
        var session = new Credential { Kind = CredentialKind.Session, Username = "ignored" };
        Assert.Equal(["use", @"\\10.0.0.9\photos", "/persistent:no"],
                     NetUseMounter.MountArguments(null, @"\\10.0.0.9\photos", session, null));
    }

    /// <summary>
    /// The blank lines and CRLFs in stderr collapse into single spaces, giving one line.
    /// </summary>
    [Fact]
    public void ErrorText_KeepsNetUseMessageOnOneLine()
        => Assert.Equal("System error 86 has occurred. The specified network password is not correct.",
                        NetUseMounter.ErrorText(new ProcessResult(2, "", "System error 86 has occurred.\r\n\r\nThe specified network password is not correct.\r\n\r\n")));

    /// <summary>
    /// A lowercase letter is normalised to "Z:" and opened as "Z:\". Without a letter, a UNC path
    /// is built from the pinned IP in place of the host. A whitespace-only letter counts as no
    /// letter and falls back to the host.
    /// </summary>
    [Theory]
    [InlineData("z", null, "Z:", @"Z:\")]
    [InlineData(null, "10.0.0.9", null, @"\\10.0.0.9\data")]
    [InlineData(" ", null, null, @"\\nas\data")]
    public void PathResolver_LetterOrUncPath(string? letter, string? ip, string? local, string open)
    {
        var resolver = new WindowsMountPathResolver();
        var target = Target("nas", "data", letter, ip);
        Assert.Equal(local, resolver.LocalName(target));
        Assert.Equal(open, resolver.OpenPath(target));
    }
}
