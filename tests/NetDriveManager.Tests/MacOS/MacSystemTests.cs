using System.Xml.Linq;
using NetDriveManager.Core;
using NetDriveManager.Core.Models;
using NetDriveManager.Core.Performance;
using NetDriveManager.MacOS;
using static NetDriveManager.Tests.MacOS.MacStubs;

namespace NetDriveManager.Tests.MacOS;

[Collection("macos")]
public sealed class MacSystemTests(MacStubs stubs)
{
    private const string Hosts = "127.0.0.1\tlocalhost\n10.0.0.1 nas # NetDriveManager\n10.0.0.9 srv\n";

    [Theory]
    [InlineData("nas", "10.0.0.1", HostsMappingSource.Managed)]
    [InlineData("SRV", "10.0.0.9", HostsMappingSource.External)]
    [InlineData("autre", "", HostsMappingSource.None)]
    public async Task Hosts_LookupReadsTheFile(string host, string ip, HostsMappingSource source)
    {
        var path = Path.Combine(Temp(), "hosts");
        File.WriteAllText(path, Hosts);

        var status = await new MacHostsManager(path).LookupAsync(host);

        Assert.Equal((ip, source), (status.CurrentIp, status.Source));
    }

    [Fact]
    public async Task Hosts_AddEntry_BacksUpThenWritesElevated()
    {
        var path = Path.Combine(Temp(), "hosts");
        File.WriteAllText(path, Hosts);
        var hosts = new MacHostsManager(path);

        await hosts.AddEntryElevatedAsync("10.0.0.5", "nas", CancellationToken.None);

        Assert.Equal(Hosts, File.ReadAllText(hosts.LastBackupPath!));
        Assert.StartsWith(ConfigStore.DataDirectory(), hosts.LastBackupPath);
        Assert.Equal("10.0.0.5", (await hosts.LookupAsync("nas")).CurrentIp);
        Assert.Equal(HostsMappingSource.External, (await hosts.LookupAsync("srv")).Source);
        // Une entrée d'ailleurs pour le même nom ne masque pas celle de l'appli.
        await hosts.AddEntryElevatedAsync("10.0.0.7", "srv", CancellationToken.None);
        Assert.Equal(("10.0.0.7", HostsMappingSource.Managed), ((await hosts.LookupAsync("srv")).CurrentIp, (await hosts.LookupAsync("srv")).Source));
    }

    [Fact]
    public async Task Hosts_AddEntry_ElevatedFailure_Throws()
    {
        var hosts = new MacHostsManager(Path.Combine(Temp(), "absent", "hosts"));

        var ex = await Assert.ThrowsAsync<InvalidOperationException>(() => hosts.AddEntryElevatedAsync("10.0.0.5", "nas", CancellationToken.None));

        Assert.Contains("No such file", ex.Message);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    [System.Runtime.Versioning.UnsupportedOSPlatform("windows")]
    public async Task Nsmb_ApplyThenRevert_RestoresTheOriginal(bool existed)
    {
        var conf = Path.Combine(Temp(), "nsmb.conf");
        var (a, b) = (PerformanceCatalog.Mac[0], PerformanceCatalog.Mac[1]);
        var original = $"[default]\n{a.Key}=ancien\n\n[srv]\n{b.Key}=garde\n";
        if (existed) File.WriteAllText(conf, original);
        var tuner = new MacPerformanceTuner(conf);
        string? Current(IReadOnlyList<PerformanceSetting> s, PerformanceDefinition d) => s.Single(x => x.Key == d.Key).CurrentValue;

        Assert.False((await tuner.RevertAsync()).Ok);
        var before = await tuner.GetSettingsAsync();
        Assert.Equal((existed ? "ancien" : null, (string?)null), (Current(before, a), Current(before, b)));

        var result = await tuner.ApplyAsync([a.Key, b.Key]);
        await tuner.ApplyAsync([a.Key]);

        Assert.All(result.Items, i => Assert.True(i.Success));
        // Lisible par tous, même créé par l'appli : les montages et le panneau le lisent.
        Assert.Equal(UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.GroupRead | UnixFileMode.OtherRead, File.GetUnixFileMode(conf));
        var after = await tuner.GetSettingsAsync();
        Assert.Equal((a.RecommendedValue, b.RecommendedValue), (Current(after, a), Current(after, b)));
        if (existed) Assert.Contains($"[srv]\n{b.Key}=garde", File.ReadAllText(conf));
        Assert.True((await tuner.RevertAsync()).Ok);
        Assert.Equal(existed ? original : null, File.Exists(conf) ? File.ReadAllText(conf) : null);
    }

    private static IEnumerable<string> ProgramArguments(string plist)
        => XDocument.Load(plist).Descendants("array").Elements("string").Select(e => e.Value);

    [Fact]
    public async Task LaunchAgent_InstallWritesAndLoadsPlist_UninstallUnloads()
    {
        var dir = Temp();
        var agent = new MacLaunchAgent(dir);
        const string exe = "/Applications/R&D/NetDriveManager";

        await agent.InstallAsync(exe);
        await agent.InstallAsync(exe);

        var plist = Path.Combine(dir, "com.netdrivemanager.mount.plist");
        Assert.Equal([exe, "--mount"], ProgramArguments(plist));
        Assert.Contains("<key>RunAtLoad</key>\n    <true/>", File.ReadAllText(plist));
        Assert.Contains("com.netdrivemanager.mount", stubs.Log("launchctl.tsv"));
        Assert.True(await agent.IsInstalledAsync());
        await agent.UninstallAsync();
        Assert.False(await agent.IsInstalledAsync());
        Assert.DoesNotContain("com.netdrivemanager.mount", stubs.Log("launchctl.tsv"));
    }

    [Fact]
    public async Task StartupLauncher_WritesPlistWithoutLoading()
    {
        var dir = Temp();
        var launcher = new MacStartupLauncher(dir);

        await launcher.InstallAsync("/Applications/NetDriveManager");

        Assert.Equal(["/Applications/NetDriveManager"], ProgramArguments(Path.Combine(dir, "com.netdrivemanager.startup.plist")));
        Assert.True(await launcher.IsInstalledAsync());
        Assert.DoesNotContain("startup", stubs.Log("launchctl.tsv"));
        await launcher.UninstallAsync();
        Assert.False(await launcher.IsInstalledAsync());
    }

    [Fact]
    public async Task Keychain_StoresUpdatesRetrievesAndDeletes()
    {
        var vault = new MacKeychainVault();
        var credential = new Credential { Id = "compte-1", Username = "alice" };

        await vault.StoreAsync(credential, "ancien");
        await vault.StoreAsync(credential, Password + " ");
        Assert.Equal(Password + " ", await vault.RetrieveAsync("compte-1"));

        await vault.DeleteAsync("compte-1");
        await vault.DeleteAsync("compte-1");
        Assert.Null(await vault.RetrieveAsync("compte-1"));
    }

    [Fact]
    public async Task Notifier_KeepsQuotesAndBackslashes()
    {
        await new MacNotifier().NotifyAsync("Lecteur \"Compta\"", @"Échec sur \\srv\partage ""P:""");

        Assert.EndsWith("Lecteur \"Compta\"\t" + @"Échec sur \\srv\partage ""P:""" + "\n", stubs.Log("notifications.log"));
    }

    [Fact]
    public async Task ReduceMotion_FollowsUniversalAccessDefaults()
    {
        var settings = new MacAccessibilitySettings();
        Assert.False(settings.ReduceMotion());

        await ProcessRunner.RunAsync("defaults", ["write", "com.apple.universalaccess", "reduceMotion", "-bool", "true"]);

        Assert.True(settings.ReduceMotion());
    }
}
