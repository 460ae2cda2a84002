using System.Net;
using System.Net.Sockets;
using NetDriveManager.Core;
using NetDriveManager.Core.Performance;

namespace NetDriveManager.Tests.CoreTests;

[Collection("config")]
public sealed class DiagnosticsAndLogTests
{
    [Theory]
    [InlineData("localhost", "127.0.0.1")]
    [InlineData("10.1.2.3", "10.1.2.3")] // une IP n'est pas résolue
    [InlineData(" ", null)]
    public async Task Resolve(string host, string? expected)
        => Assert.Equal(expected, await DiagnosticsService.ResolveAsync(host));

    [Fact]
    public async Task PortOpen_WhileListening_ClosedAfter()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;

        Assert.True(await DiagnosticsService.IsPortOpenAsync("127.0.0.1", port));
        listener.Stop();
        Assert.False(await DiagnosticsService.IsPortOpenAsync("127.0.0.1", port));
    }

    [Fact]
    public void Log_WrittenReadBackAndCleared()
    {
        TestEnvironment.Init();
        AppLog.Info("ligne de test é");
        Assert.EndsWith("[INFO] ligne de test é", AppLog.ReadRecent(1));

        AppLog.Clear();
        Assert.Equal(string.Empty, AppLog.ReadRecent(10));
    }

    [Fact]
    public void Catalog_SecuritySettingsNeverPreselected()
    {
        foreach (var list in new[] { PerformanceCatalog.Windows, PerformanceCatalog.Mac })
        {
            Assert.Equal(list.Count, list.Select(d => d.Key).Distinct().Count());
            Assert.Contains(list, d => d.SecurityImpact);
            Assert.All(list.Where(d => d.SecurityImpact), d => Assert.False(d.RecommendedByDefault));
        }
    }
}
