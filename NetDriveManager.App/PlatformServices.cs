/*
 * Chooses one set of operating-system implementations and exposes them through Core interfaces, so
 * shared code can use credentials, mounting, inventory, hosts, the logon trigger, tuning, the
 * startup launcher, accessibility and notifications without testing the OS. Create is the only way
 * to build an instance. CreateOrchestrator then wires three of these services into a
 * MountOrchestrator.
 */
using NetDriveManager.Core;
using NetDriveManager.Core.Abstractions;
using NetDriveManager.Core.Mounting;
using NetDriveManager.Core.Performance;

namespace NetDriveManager.App;

// Fabrique : choisit les implémentations plateforme. Le code partagé n'a aucun `if OS`.
public sealed class PlatformServices
{
    public ICredentialVault Vault { get; }
    public IMounter Mounter { get; }
    public IInventory Inventory { get; }
    public IHostsManager Hosts { get; }
    public ILogonTrigger Trigger { get; }
    public IPerformanceTuner Tuner { get; }
    public IStartupLauncher Startup { get; }
    public IAccessibilitySettings Accessibility { get; }
    public INotifier Notifier { get; }

    /// <summary>
    /// The constructor is private, so every instance comes from Create, and its nine services are
    /// fixed for the life of that instance.
    /// </summary>
    private PlatformServices(ICredentialVault vault, IMounter mounter, IInventory inventory,
                             IHostsManager hosts, ILogonTrigger trigger, IPerformanceTuner tuner,
                             IStartupLauncher startup, IAccessibilitySettings accessibility,
                             INotifier notifier)
    { Vault = vault; Mounter = mounter; Inventory = inventory; Hosts = hosts; Trigger = trigger; Tuner = tuner; Startup = startup; Accessibility = accessibility; Notifier = notifier; }

    public static PlatformServices Create()
    {
        // Windows is tested first, so the NETDRIVEMANAGER_PLATFORM override only matters on hosts
        // that are not Windows. On any other OS, setting it to "macos" selects the macOS services.
        if (OperatingSystem.IsWindows())
            return new PlatformServices(
                new Windows.WinCredentialVault(),
                new Windows.NetUseMounter(new WindowsMountPathResolver()),
                new Windows.WindowsInventory(),
                new Windows.WindowsHostsManager(),
                new Windows.WindowsRegistryLogonTrigger(),
                new Windows.WindowsPerformanceTuner(),
                new Windows.WindowsStartupLauncher(),
                new Windows.WindowsAccessibilitySettings(),
                new Windows.WindowsNotifier());
        // NETDRIVEMANAGER_PLATFORM=macos : services macOS sur un hôte de remplacement (programmes de stubs/macos/bin).
        if (OperatingSystem.IsMacOS() || Environment.GetEnvironmentVariable("NETDRIVEMANAGER_PLATFORM") == "macos")
            return new PlatformServices(
                new MacOS.MacKeychainVault(),
                new MacOS.SmbfsMounter(),
                new MacOS.MacInventory(),
                new MacOS.MacHostsManager(),
                new MacOS.MacLaunchAgent(),
                new MacOS.MacPerformanceTuner(),
                new MacOS.MacStartupLauncher(),
                new MacOS.MacAccessibilitySettings(),
                new MacOS.MacNotifier());
        // Any other host throws, so callers must be ready for the exception. RunSilentMountAsync,
        // for instance, catches it and returns exit code 2.
        throw new PlatformNotSupportedException("OS non supporté (Windows / macOS uniquement).");
    }

    /// <summary>
    /// Each call builds a new orchestrator that shares this instance's vault, mounter and hosts
    /// manager.
    /// </summary>
    public MountOrchestrator CreateOrchestrator()
        => new(Vault, Mounter, Hosts);
}
