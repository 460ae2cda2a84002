using NetDriveManager.App;

namespace NetDriveManager.Tests.App;

[Collection("config")]
public sealed class UpdateGuardTests
{
    public UpdateGuardTests()
    {
        TestEnvironment.Init();
        UpdateGuard.ClearIfReached("999.0.0");
    }

    [Theory]
    [InlineData(null, "1.3.10", "1.3.11", false)]      // aucune tentative enregistrée
    [InlineData("1.3.11", "1.3.10", "1.3.11", true)]   // tentative restée sans effet : pas de nouvel essai
    [InlineData("1.3.10", "1.3.9", "1.3.10", true)]    // comparaison sémantique, pas de chaînes
    [InlineData("1.3.11", "1.3.10", "1.3.12", false)]  // une autre version n'est pas bloquée
    public void An_attempt_that_left_the_version_unchanged_is_not_repeated(string? recorded, string current, string target, bool loops)
    {
        if (recorded is not null) UpdateGuard.RecordAttempt(recorded);
        UpdateGuard.ClearIfReached(current);
        Assert.Equal(loops, UpdateGuard.WouldLoop(target, current));
    }

    [Fact]
    public void The_attempt_is_forgotten_once_its_version_runs()
    {
        UpdateGuard.RecordAttempt("1.3.11");
        UpdateGuard.ClearIfReached("1.3.11");
        Assert.False(UpdateGuard.WouldLoop("1.3.11", "1.3.10"));
    }
}

[Collection("config")]
public sealed class UpdateServiceTests
{
    [Fact]
    public async Task A_build_Velopack_did_not_install_says_so_and_finds_nothing()
    {
        TestEnvironment.Init(); // CheckAsync écrit dans le journal, à côté de la configuration
        var feed = Directory.CreateTempSubdirectory("feed-").FullName;
        var updater = new UpdateService(feed, beta: false);
        Assert.False(updater.IsInstalled);
        Assert.Equal(new UpdateStatus(false, null), await updater.CheckAsync());
        await Assert.ThrowsAsync<InvalidOperationException>(updater.DownloadAndApplyAsync);
    }
}
