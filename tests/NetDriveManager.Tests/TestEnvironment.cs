namespace NetDriveManager.Tests;

/// <summary>
/// Points XDG_CONFIG_HOME and HOME at a fresh temp folder, once per process, so that
/// ConfigStore.DefaultPath(), AppLog and the profiles never touch the real user's files.
/// Call <see cref="Init"/> before touching them; tests sharing those files go in [Collection("config")].
/// </summary>
public static class TestEnvironment
{
    private static readonly Lazy<string> Root = new(() =>
    {
        var dir = Path.Combine(Path.GetTempPath(), "ndm-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(dir, "config"));
        Environment.SetEnvironmentVariable("HOME", dir);
        return dir;
    });

    /// <summary>The temp folder standing in for the user's home.</summary>
    public static string Init() => Root.Value;
}

/// <summary>Tests sharing the config/log files: never run in parallel with each other, and the
/// temp environment is set before the first one runs.</summary>
[CollectionDefinition("config")]
public sealed class ConfigCollection : ICollectionFixture<ConfigCollection.Env>
{
    public sealed class Env
    {
        public Env() => TestEnvironment.Init();
    }
}
