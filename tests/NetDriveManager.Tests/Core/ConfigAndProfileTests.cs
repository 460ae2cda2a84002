using System.Text.Json;
using NetDriveManager.Core;
using NetDriveManager.Core.Models;

namespace NetDriveManager.Tests.CoreTests;

public sealed class ConfigAndProfileTests : IDisposable
{
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "ndm-core-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        if (Directory.Exists(_dir)) Directory.Delete(_dir, recursive: true);
    }

    private static AppConfig Sample(string label = "Compta") => new()
    {
        Targets = { new MountTarget { Id = "t1", Label = label, Host = "srv", Share = "docs", DriveLetter = "Z", PinnedIp = "10.0.0.5", CredentialId = "a1", AutoMount = false } },
        Credentials = { new Credential { Id = "a1", Kind = CredentialKind.Domain, Domain = "CORP", Username = "bob" } },
        Theme = AppTheme.Dark, AutoUpdate = false, TechnicianMode = true, InstallId = "id", WindowWidth = 900, WindowHeight = 640,
    };

    [Fact]
    public async Task Config_SavedAndLoadedBack()
    {
        var store = new ConfigStore(Path.Combine(_dir, "sub", "config.json"));
        await store.SaveAsync(Sample());

        var c = await store.LoadAsync();

        var t = Assert.Single(c.Targets);
        Assert.Equal(("Compta", "srv", "docs", "Z", "10.0.0.5", "a1", false), (t.Label, t.Host, t.Share, t.DriveLetter, t.PinnedIp, t.CredentialId, t.AutoMount));
        var a = Assert.Single(c.Credentials);
        Assert.Equal((CredentialKind.Domain, "CORP", "bob"), (a.Kind, a.Domain, a.Username));
        Assert.Equal((AppTheme.Dark, false, true, 900d, 640d), (c.Theme, c.AutoUpdate, c.TechnicianMode, c.WindowWidth, c.WindowHeight));
    }

    [Fact]
    public async Task Config_MissingFile_GivesDefaults()
    {
        var c = await new ConfigStore(Path.Combine(_dir, "none.json")).LoadAsync();
        Assert.Empty(c.Targets);
        Assert.True(c.AutoUpdate);
    }

    [Fact]
    public void Sanitized_DropsEntriesWithEmptyId()
    {
        var c = Sample();
        c.Targets.Add(new MountTarget { Id = " " });
        c.Credentials.Add(new Credential { Id = "" });
        var s = c.Sanitized();
        Assert.Equal("t1", Assert.Single(s.Targets).Id);
        Assert.Equal("a1", Assert.Single(s.Credentials).Id);
    }

    [Fact]
    public async Task Profiles_SavedListedLoadedDeleted()
    {
        var pm = new ProfileManager(_dir);
        await pm.SaveAsync("Maison", Sample("M"));
        await pm.SaveAsync("bureau", Sample("B"));
        Assert.Equal(["bureau", "Maison"], pm.List());

        Assert.Equal("M", Assert.Single((await pm.LoadAsync("Maison")).Targets).Label);

        pm.Delete("Maison");
        pm.Reload(new AppConfig());
        Assert.Equal(["bureau"], pm.List());
    }

    [Fact]
    public async Task Profile_Renamed()
    {
        var pm = new ProfileManager(_dir);
        await pm.SaveAsync("a", Sample("A"));
        await pm.RenameAsync("a", "b");
        Assert.Equal(["b"], pm.List());
        Assert.Equal("A", Assert.Single((await pm.LoadAsync("b")).Targets).Label);
    }

    [Theory]
    [InlineData("a", "b")]      // nom déjà pris
    [InlineData("absent", "c")] // profil inexistant
    [InlineData("a", "x/y")]    // nom de fichier invalide
    public async Task Profile_RenameRefused(string from, string to)
    {
        var pm = new ProfileManager(_dir);
        await pm.SaveAsync("a", Sample("A"));
        await pm.SaveAsync("b", Sample("B"));
        await Assert.ThrowsAsync<InvalidOperationException>(() => pm.RenameAsync(from, to));
        Assert.Equal(["a", "b"], pm.List());
        Assert.Equal("B", Assert.Single((await pm.LoadAsync("b")).Targets).Label);
    }

    [Fact]
    public async Task Config_ExportedAndImported_WithoutInstallId()
    {
        var path = Path.Combine(Directory.CreateDirectory(_dir).FullName, "export.json");
        await ProfileManager.ExportAsync(Sample(), path);

        var c = await ProfileManager.ImportAsync(path);

        Assert.Equal("Compta", Assert.Single(c.Targets).Label);
        Assert.Null(c.InstallId);
    }

    [Theory]
    [InlineData("[1,2]")]
    [InlineData("pas du json")]
    [InlineData("null")]
    public async Task Import_NotAConfig_Refused(string content)
    {
        var path = Path.Combine(Directory.CreateDirectory(_dir).FullName, "x.json");
        await File.WriteAllTextAsync(path, content);
        await Assert.ThrowsAsync<JsonException>(() => ProfileManager.ImportAsync(path));
    }
}
