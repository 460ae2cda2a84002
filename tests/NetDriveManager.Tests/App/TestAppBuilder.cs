using Avalonia;
using Avalonia.Headless;

[assembly: AvaloniaTestApplication(typeof(NetDriveManager.Tests.App.TestAppBuilder))]

namespace NetDriveManager.Tests.App;

/// <summary>La vraie classe App, sans affichage, sur l'hôte macOS de remplacement (stubs/macos/bin).</summary>
public static class TestAppBuilder
{
    public static AppBuilder BuildAvaloniaApp()
    {
        _ = new MacOS.MacStubs();
        Environment.SetEnvironmentVariable("NETDRIVEMANAGER_PLATFORM", "macos");
        return AppBuilder.Configure<NetDriveManager.App.App>()
            .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = true });
    }
}
