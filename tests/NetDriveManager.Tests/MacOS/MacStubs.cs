using System.Runtime.CompilerServices;
using NetDriveManager.Core;

namespace NetDriveManager.Tests.MacOS;

/// <summary>Les tests macOS changent PATH et l'environnement du processus : seuls, en série.</summary>
[CollectionDefinition("macos", DisableParallelization = true)]
public sealed class MacCollection : ICollectionFixture<MacStubs>;

/// <summary>Programmes de remplacement macOS (stubs/macos/bin) en tête du PATH, leur état dans un
/// dossier temporaire, et le serveur Samba local lancé.</summary>
public sealed class MacStubs
{
    public const string Password = "S3cret!pa$$";
    private static readonly Lazy<string> Shared = new(Setup);
    public string State => Shared.Value;

    /// <summary>Une seule mise en place par processus : les tests macOS et ceux de l'appli la partagent.</summary>
    public MacStubs() => _ = Shared.Value;

    private static string Setup()
    {
        TestEnvironment.Init();
        var state = Temp();
        var repo = RepoRoot();
        Environment.SetEnvironmentVariable("NDM_STUB_STATE", state);
        PrependPath(Path.Combine(repo, "stubs", "macos", "bin"));
        var samba = ProcessRunner.RunAsync(Path.Combine(repo, "stubs", "samba", "start-samba.sh"), []).GetAwaiter().GetResult();
        Assert.True(samba.Ok, samba.StdErr);
        return state;
    }

    public static void PrependPath(string dir)
        => Environment.SetEnvironmentVariable("PATH", dir + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));

    public static string Temp() => Directory.CreateTempSubdirectory("ndm-mac-").FullName;

    public string Log(string name) => File.Exists(Path.Combine(State, name)) ? File.ReadAllText(Path.Combine(State, name)) : "";

    // Le dépôt d'après l'emplacement de ce fichier source : les binaires de test peuvent être ailleurs.
    private static string RepoRoot([CallerFilePath] string file = "")
        => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file)!, "..", "..", ".."));
}
