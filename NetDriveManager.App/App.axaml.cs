using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Threading;
using NetDriveManager.App.Localization;
using NetDriveManager.App.Views;
using NetDriveManager.Core;

namespace NetDriveManager.App;

/// <summary>
/// Démarrage : configuration, thème, langue, accessibilité, fenêtre principale et icône de la zone
/// de notification. L'appli continue de tourner fenêtre masquée : l'icône est le chemin du retour.
/// </summary>
public partial class App : Application
{
    private PlatformServices _platform = null!;
    internal MainWindow Window { get; private set; } = null!;

    public override void Initialize() => AvaloniaXamlLoader.Load(this);

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            desktop.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            desktop.MainWindow = Start();
            desktop.MainWindow.Show();
        }
        base.OnFrameworkInitializationCompleted();
    }

    /// <summary>Configuration, thème, langue et accessibilité, puis la fenêtre et l'icône de notification.</summary>
    internal MainWindow Start()
    {
        var config = new ConfigStore(ConfigStore.DefaultPath()).Load();
        ThemeService.Apply(config.Theme);
        LanguageService.Apply(config.Language);
        _platform = PlatformServices.Create();
        AppAccessibility.Apply(_platform.Accessibility, this);
        Window = new MainWindow();
        CreateTrayIcon();
        if (OperatingSystem.IsWindows())
            WindowsSingleInstance.StartListening(() => Dispatcher.UIThread.Post(Window.ShowAndActivate));
        return Window;
    }

    private void CreateTrayIcon()
    {
        NativeMenuItem Item(string key, EventHandler onClick)
        {
            // Liée à la langue : le menu suit un changement fait dans les réglages.
            var item = new NativeMenuItem();
            item.Bind(NativeMenuItem.HeaderProperty, (IBinding)new TrExtension(key).ProvideValue(null!));
            item.Click += onClick;
            return item;
        }
        var tray = new TrayIcon
        {
            Icon = new WindowIcon(new Bitmap(AssetLoader.Open(new Uri("avares://NetDriveManager/Assets/appicon.png")))),
            ToolTipText = "NetDriveManager",
            Menu = new NativeMenu
            {
                Item("Tray_Open", (_, _) => Window.ShowAndActivate()),
                Item("Tray_ReconnectAll", async (_, _) => await ReconnectAllAsync()),
                new NativeMenuItemSeparator(),
                Item("Tray_Quit", (_, _) => Quit()),
            },
        };
        tray.Clicked += (_, _) => Window.ShowAndActivate();
        TrayIcon.SetIcons(this, new TrayIcons { tray });
    }

    /// <summary>« Tout reconnecter » depuis l'icône : chaque lecteur par l'orchestrateur, puis la
    /// fenêtre se met à jour. Avec les notifications natives, chaque résultat part au système.</summary>
    internal async Task ReconnectAllAsync()
    {
        var config = await new ConfigStore(ConfigStore.DefaultPath()).LoadAsync();
        var results = await _platform.CreateOrchestrator().ConnectAllAsync(config.Targets, config.Credentials);
        await Window.RefreshFromTrayAsync();
        if (!config.NativeNotifications) return;
        foreach (var r in results)
        {
            var text = string.Format(Localizer.Instance[r.Ok ? "Notify_DriveConnected" : "Notify_DriveFailed"], r.Target.Label, r.Message);
            try { await _platform.Notifier.NotifyAsync("NetDriveManager", text); }
            catch (Exception ex) { AppLog.Warn("Notification impossible : " + ex.Message); }
        }
    }

    internal void Quit()
    {
        Window.AllowClose = true;
        Window.Close();
        (ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.Shutdown();
    }
}
