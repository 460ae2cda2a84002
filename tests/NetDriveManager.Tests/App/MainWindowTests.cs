using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using NetDriveManager.App;
using NetDriveManager.App.Localization;
using NetDriveManager.App.Views;
using NetDriveManager.Core;
using NetDriveManager.Core.Models;

namespace NetDriveManager.Tests.App;

/// <summary>Petits outils des tests d'écran : config, fenêtre, clics, attentes bornées.</summary>
internal static class Ui
{
    public static ConfigStore Store => new(ConfigStore.DefaultPath());

    public static string Tr(string key, params object[] args) => string.Format(CultureInfo.CurrentCulture, Localizer.Instance[key], args);

    public static Task Until(Func<bool> done, int seconds = 10) => Until(() => Task.FromResult(done()), seconds);

    /// <summary>Attente bornée ; une config lue pendant son écriture (fichier encore vide) compte pour « pas encore ».</summary>
    public static async Task Until(Func<Task<bool>> done, int seconds = 10)
    {
        async Task<bool> Done() { try { return await done(); } catch (System.Text.Json.JsonException) { return false; } }
        for (var i = 0; i < seconds * 20 && !await Done(); i++) await Task.Delay(50);
        Assert.True(await done());
    }

    /// <summary>Un clic sur l'entrée du menu de l'icône de notification.</summary>
    public static void Tray(Application app, string key) => ((INativeMenuItemExporterEventsImplBridge)TrayIcon.GetIcons(app)![0].Menu!.Items
        .OfType<NativeMenuItem>().First(i => i.Header == Tr(key))).RaiseClicked();

    /// <summary>Fenêtre ouverte sur cette config, une fois Loaded fini (bandeau du build non installé).</summary>
    public static async Task<MainWindow> Open(AppConfig config)
    {
        config.OnboardingCompleted = true;
        Store.Save(config);
        var w = new MainWindow();
        w.Show();
        await Until(() => Get<Border>(w, "UpdateBanner").IsVisible);
        return w;
    }

    public static T Get<T>(Window w, string name) where T : Control => w.FindControl<T>(name)!;

    public static void Click(Button b) => b.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    public static void Press(Control c) => c.RaiseEvent(new PointerPressedEventArgs(c, new Pointer(0, PointerType.Mouse, true),
        (Visual)TopLevel.GetTopLevel(c)!, default, 0, new PointerPointProperties(RawInputModifiers.None, PointerUpdateKind.LeftButtonPressed), KeyModifiers.None));

    /// <summary>Le bouton affiché sous <paramref name="root"/> dont le texte est celui de la clé (et l'identifiant de ligne).</summary>
    public static Button Btn(Visual root, string key, string? tag = null)
    {
        Dispatcher.UIThread.RunJobs();
        return root.GetVisualDescendants().OfType<Button>().First(b => Equals(b.Content, Localizer.Instance[key]) && (tag is null || Equals(b.Tag, tag)));
    }

    public static bool Shown(Control c)
    {
        Dispatcher.UIThread.RunJobs();
        return c.GetVisualRoot() is not null && c.IsEffectivelyVisible;
    }

    public static MountTarget Target(string id, string label = "Commun", string credential = "bureau")
        => new() { Id = id, Label = label, Host = "127.0.0.1", Share = "partage", CredentialId = credential };

    /// <summary>Le partage du serveur Samba local, avec son compte et le mot de passe au coffre.</summary>
    public static async Task<(AppConfig, MountTarget, PlatformServices)> StubDriveAsync()
    {
        var platform = PlatformServices.Create();
        var credential = new Credential { Id = "bureau", Kind = CredentialKind.Manual, Username = "alice" };
        await platform.Vault.StoreAsync(credential, MacOS.MacStubs.Password);
        var target = Target("local-partage", "Partage");
        await platform.Mounter.UnmountAsync(target);
        return (new AppConfig { Credentials = { credential }, Targets = { target } }, target, platform);
    }
}

[Collection("config")]
public sealed class MainWindowTests : IDisposable
{
    public MainWindowTests() => TestEnvironment.Init();

    public void Dispose() => MainWindow.StateOverride = null;

    [AvaloniaFact]
    public async Task The_window_opens_on_the_drives_of_the_config_with_their_state()
    {
        MainWindow.StateOverride = _ => MountState.Connected;
        var w = await Ui.Open(new AppConfig
        {
            ProfileName = "Bureau",
            Targets = { Ui.Target("a", "Commun"), Ui.Target("b", "Compta"), Ui.Target("c", "Archives") },
        });
        Assert.Equal(Ui.Tr("Msg_AllConnected"), Ui.Get<TextBlock>(w, "HeroTitle").Text);
        Assert.Equal(Ui.Tr("Msg_DrivesAccessible", 3), Ui.Get<TextBlock>(w, "HeroSubtitle").Text);
        Assert.True(Ui.Get<Border>(w, "ProfileChip").IsVisible);
        Assert.Equal("Bureau", Ui.Get<TextBlock>(w, "ProfileChipText").Text);
        var autostart = await PlatformServices.Create().Trigger.IsInstalledAsync();
        Assert.Equal(Ui.Tr(autostart ? "Msg_AutostartOn" : "Msg_AutostartOff"), Ui.Get<TextBlock>(w, "AutostartChipText").Text);

        var states = new Dictionary<string, MountState> { ["a"] = MountState.Connected, ["b"] = MountState.Failed, ["c"] = MountState.Unavailable };
        MainWindow.StateOverride = t => states[t.Id];
        await w.RefreshFromTrayAsync();
        Assert.Equal(Ui.Tr("Msg_DrivesDisconnected", 2), Ui.Get<TextBlock>(w, "HeroTitle").Text);
        w.UpdateLayout();
        foreach (var (id, label, status) in new[] { ("a", "Commun", "Msg_RowConnected"), ("b", "Compta", "Msg_RowFailed"), ("c", "Archives", "Msg_RowUnavailable") })
        {
            var card = Ui.Get<ItemsControl>(w, "DrivesList").GetVisualDescendants().OfType<Border>().First(b => Equals(b.Tag, id));
            var texts = card.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text).ToList();
            Assert.Contains(label, texts);
            Assert.Contains(Ui.Tr(status), texts);
            Assert.Equal(id != "a", Ui.Shown(Ui.Btn(card, "Common_Connect")));
            Assert.Equal(id == "a", Ui.Shown(Ui.Btn(card, "Common_Open")));
        }

        Ui.Store.Save(new AppConfig { OnboardingCompleted = true });
        await w.RefreshFromTrayAsync();
        Assert.True(Ui.Get<StackPanel>(w, "EmptyState").IsVisible);
        Assert.False(Ui.Get<Border>(w, "StatusHero").IsVisible || Ui.Get<Button>(w, "ConnectButton").IsVisible || Ui.Get<Border>(w, "ProfileChip").IsVisible);
    }

    [AvaloniaFact]
    public async Task The_version_link_shows_the_changelog_and_Escape_closes_it()
    {
        var w = await Ui.Open(new AppConfig());
        var overlay = Ui.Get<Border>(w, "ChangelogOverlay");

        Ui.Press(Ui.Get<TextBlock>(w, "VersionLink"));
        Assert.True(Ui.Shown(overlay));
        Assert.Equal(Changelog.Entries.Count, Ui.Get<ItemsControl>(w, "ChangelogList").ItemCount);

        w.KeyPressQwerty(PhysicalKey.Escape, RawInputModifiers.None);
        Assert.False(overlay.IsVisible);
    }

    [AvaloniaFact]
    public async Task The_settings_open_from_the_gear_and_the_chips_on_their_tab_and_go_back()
    {
        var w = await Ui.Open(new AppConfig { ProfileName = "Bureau" });
        var main = Ui.Get<DockPanel>(w, "MainView");
        var view = Ui.Get<ConfigView>(w, "Config");
        var gear = main.GetVisualDescendants().OfType<Button>().First(b => Equals(ToolTip.GetTip(b), Ui.Tr("Common_Settings")));

        foreach (var (open, tab) in new (Action, int)[]
                 {
                     (() => Ui.Click(gear), 0),
                     (() => Ui.Press(Ui.Get<Border>(w, "ProfileChip")), 2),
                     (() => Ui.Press(Ui.Get<Border>(w, "AutostartChip")), 3),
                 })
        {
            open();
            await Ui.Until(() => view.IsVisible && !main.IsVisible && view.MainTabs.SelectedIndex == tab);
            Ui.Click(Ui.Btn(view, "Settings_Back"));
            Assert.True(main.IsVisible && !view.IsVisible);
            view.MainTabs.SelectedIndex = 0;
        }
    }

    [AvaloniaFact]
    public async Task Shortcuts_toggle_the_settings_close_one_layer_per_Escape_and_Ctrl_R_reconnects()
    {
        var (config, target, platform) = await Ui.StubDriveAsync();
        try
        {
            var w = await Ui.Open(config);
            var view = Ui.Get<ConfigView>(w, "Config");
            // Au démarrage, le lecteur absent est connecté tout seul.
            await Ui.Until(async () => await platform.Mounter.ProbeAsync(target) == MountState.Connected);
            await platform.Mounter.UnmountAsync(target);

            w.KeyPressQwerty(PhysicalKey.Comma, RawInputModifiers.Control);
            await Ui.Until(() => view.IsVisible && view.FooterVersion.Text is { Length: > 0 });
            w.KeyPressQwerty(PhysicalKey.R, RawInputModifiers.Control); // ignoré sur l'écran de configuration
            Ui.Click(Ui.Btn(view, "Settings_AddDrive"));
            w.KeyPressQwerty(PhysicalKey.Escape, RawInputModifiers.None);
            Assert.True(view.IsVisible && !view.Editor.IsVisible);
            w.KeyPressQwerty(PhysicalKey.Escape, RawInputModifiers.None);
            Assert.False(view.IsVisible);
            await Task.Delay(1000);
            Assert.NotEqual(MountState.Connected, await platform.Mounter.ProbeAsync(target));

            w.KeyPressQwerty(PhysicalKey.Comma, RawInputModifiers.Control);
            Assert.True(view.IsVisible);
            w.KeyPressQwerty(PhysicalKey.Comma, RawInputModifiers.Control);
            Assert.False(view.IsVisible);

            w.KeyPressQwerty(PhysicalKey.R, RawInputModifiers.Meta);
            await Ui.Until(async () => await platform.Mounter.ProbeAsync(target) == MountState.Connected);
            await Ui.Until(() => Ui.Get<TextBlock>(w, "HeroTitle").Text == Ui.Tr("Msg_AllConnected"));
        }
        finally
        {
            await platform.Mounter.UnmountAsync(target);
        }
    }

    [AvaloniaFact]
    public async Task Closing_hides_to_the_tray_which_brings_the_window_back_or_quits_and_the_size_is_kept()
    {
        Ui.Store.Save(new AppConfig { OnboardingCompleted = true, WindowWidth = 300, WindowHeight = 200 });
        Assert.Equal(720, new MainWindow().Width); // plus petite que le minimum : ignorée
        Ui.Store.Save(new AppConfig { OnboardingCompleted = true, WindowWidth = 900, WindowHeight = 700 });
        var app = (global::NetDriveManager.App.App)Application.Current!;
        var w = app.Start();
        Assert.Equal((900, 700), (w.Width, w.Height));

        w.Show();
        (w.Width, w.Height) = (800, 600);
        w.Close();
        Assert.False(w.IsVisible);
        Assert.Equal((800, 600), (Ui.Store.Load().WindowWidth, Ui.Store.Load().WindowHeight));
        Ui.Tray(app, "Tray_Open");
        Assert.True(w.IsVisible);

        var closed = false;
        w.Closed += (_, _) => closed = true;
        Ui.Tray(app, "Tray_Quit");
        Assert.True(closed && !w.IsVisible);
        Assert.Equal(800, new MainWindow().Width);
    }

    [AvaloniaFact]
    public async Task The_tray_reconnects_every_drive_and_notifies_each_result()
    {
        var (config, target, platform) = await Ui.StubDriveAsync();
        config.NativeNotifications = true;
        config.OnboardingCompleted = true;
        Ui.Store.Save(config);
        var stubs = new MacOS.MacStubs();
        var before = stubs.Log("notifications.log").Length;
        try
        {
            var app = (global::NetDriveManager.App.App)Application.Current!;
            var w = app.Start(); // fenêtre masquée : seule l'icône agit
            Ui.Tray(app, "Tray_ReconnectAll");
            await Ui.Until(() => Ui.Get<TextBlock>(w, "HeroTitle").Text == Ui.Tr("Msg_AllConnected")
                && stubs.Log("notifications.log")[before..].Contains(Ui.Tr("Notify_DriveConnected", target.Label, "")));
            Assert.Equal(MountState.Connected, await platform.Mounter.ProbeAsync(target));
        }
        finally
        {
            await platform.Mounter.UnmountAsync(target);
        }
    }
}
