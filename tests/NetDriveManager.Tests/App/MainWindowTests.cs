/*
 * Holds the Ui helpers shared by the App tests and the headless tests of MainWindow itself. Ui
 * saves an AppConfig at ConfigStore's default path, opens the window and waits for its Loaded
 * work, finds controls by name or by localized button text, and simulates clicks, presses, keys
 * and tray-menu choices; Until polls a condition for about ten seconds. MainWindowTests cover
 * drive cards and status chips, the changelog overlay, opening and leaving settings, keyboard
 * shortcuts, fixing a share mounted under another user, and the tray icon with window size kept.
 * Tests that mount the local share unmount it in finally.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using static Avalonia.Input.RawInputModifiers;
using NetDriveManager.App;
using NetDriveManager.App.Localization;
using NetDriveManager.App.Views;
using NetDriveManager.Core;
using NetDriveManager.Core.Models;

namespace NetDriveManager.Tests.App;

internal static class Ui
{
    /// <summary>
    /// A new store on each access, so every Load reads the file as it is on disk now.
    /// </summary>
    public static ConfigStore Store => new(ConfigStore.DefaultPath());

    /// <summary>
    /// Example: Tr("Msg_DrivesDisconnected", 2) formats the localized text with 2.
    /// </summary>
    public static string Tr(string key, params object[] args) => string.Format(Localizer.Instance[key], args);

    public static Task Until(Func<bool> done) => Until(() => Task.FromResult(done()));

    /// <summary>Une config lue en pleine écriture (fichier vide) compte pour « pas encore ».</summary>
    public static async Task Until(Func<Task<bool>> done)
    {
        // A JsonException means the config was read while being written, so that attempt only
        // counts as not done yet.
        async Task<bool> Done() { try { return await done(); } catch (System.Text.Json.JsonException) { return false; } }
        // Up to 200 tries 50 ms apart, about ten seconds in all.
        for (var i = 0; i < 200 && !await Done(); i++) await Task.Delay(50);
        // One final call, without catching, turns a timeout into a failed assertion.
        Assert.True(await done());
    }

    /// <summary>Fenêtre montrée sur la config, Loaded fini (bandeau du build non installé).</summary>
    public static async Task<MainWindow> Open(AppConfig config)
    {
        // Onboarding is marked done and the config saved before the window is created, so the
        // window reads it from disk.
        config.OnboardingCompleted = true;
        Store.Save(config);
        var w = new MainWindow();
        w.Show();
        // The update banner shown for a build that is not installed is the sign that Loaded has
        // finished.
        await Until(() => Get<Border>(w, "UpdateBanner").IsVisible);
        return w;
    }

    public static T Get<T>(Window w, string name) where T : Control => w.FindControl<T>(name)!;

    public static string? Text(Window w, string name) => Get<TextBlock>(w, name).Text;

    /// <summary>
    /// Raises the Click routed event directly, with no pointer input.
    /// </summary>
    public static void Click(Button b) => b.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    /// <summary>Un clic de souris au milieu du contrôle, comme l'utilisateur (un bouton radio se coche).</summary>
    public static void MouseClick(Control c)
    {
        // Pending jobs run first so layout is done and Bounds hold real sizes; the centre point is
        // then moved into top-level coordinates.
        Dispatcher.UIThread.RunJobs();
        var top = TopLevel.GetTopLevel(c)!;
        var p = c.TranslatePoint(new Point(c.Bounds.Width / 2, c.Bounds.Height / 2), top)!.Value;
        top.MouseDown(p, MouseButton.Left);
        top.MouseUp(p, MouseButton.Left);
    }

    /// <summary>
    /// Raises a left-button press on the control itself, for text blocks and borders that react to
    /// a press rather than to a click.
    /// </summary>
    public static void Press(Control c) => c.RaiseEvent(new PointerPressedEventArgs(c, new Pointer(0, PointerType.Mouse, true),
        (Visual)TopLevel.GetTopLevel(c)!, default, 0, new PointerPointProperties(None, PointerUpdateKind.LeftButtonPressed), KeyModifiers.None));

    /// <summary>
    /// Takes the menu of the application's first tray icon and clicks the item whose header is the
    /// translated key.
    /// </summary>
    public static void Tray(Application app, string key) => ((INativeMenuItemExporterEventsImplBridge)TrayIcon.GetIcons(app)![0].Menu!.Items
        .OfType<NativeMenuItem>().First(i => i.Header == Tr(key))).RaiseClicked();

    /// <summary>Le bouton affiché au texte de la clé (et à l'identifiant de ligne).</summary>
    public static Button Btn(Visual root, string key, string? tag = null)
    {
        Dispatcher.UIThread.RunJobs();
        // Matches the localized text of the key and, when a tag is given, the row id stored in
        // Tag; First throws if no button matches.
        return root.GetVisualDescendants().OfType<Button>().First(b => Equals(b.Content, Localizer.Instance[key]) && (tag is null || Equals(b.Tag, tag)));
    }

    public static bool Shown(Control c)
    {
        Dispatcher.UIThread.RunJobs();
        // A control counts as shown only when it is attached to a visual root and it and all its
        // ancestors are visible.
        return c.GetVisualRoot() is not null && c.IsEffectivelyVisible;
    }

    /// <summary>
    /// A manual account for user "alice"; no secret is stored here.
    /// </summary>
    public static Credential Manual(string id) => new() { Id = id, Kind = CredentialKind.Manual, Username = "alice" };

    /// <summary>
    /// Every target uses the local host, the share "partage" and the account "bureau".
    /// </summary>
    public static MountTarget Target(string id, string label = "Commun")
        => new() { Id = id, Label = label, Host = "127.0.0.1", Share = "partage", CredentialId = "bureau" };

    /// <summary>Le partage du Samba local, son compte, le mot de passe au coffre.</summary>
    public static async Task<(AppConfig, MountTarget, PlatformServices)> StubDriveAsync()
    {
        var platform = PlatformServices.Create();
        // The password is stored for "bureau" so that mounts can authenticate.
        await platform.Vault.StoreAsync(Manual("bureau"), MacOS.MacStubs.Password);
        var target = Target("local-partage", "Partage");
        // Unmounting first makes every caller start from an unmounted share.
        await platform.Mounter.UnmountAsync(target);
        return (new AppConfig { Credentials = { Manual("bureau") }, Targets = { target } }, target, platform);
    }
}

[Collection("config")]
public sealed class MainWindowTests : IDisposable
{
    public MainWindowTests() => TestEnvironment.Init();

    public void Dispose() => MainWindow.StateOverride = null;

    [AvaloniaFact]
    public async Task Opens_on_the_config_drives_with_their_state_and_chips()
    {
        // Every target is forced Connected, so the hero shows the all-connected title.
        MainWindow.StateOverride = _ => MountState.Connected;
        var w = await Ui.Open(new AppConfig { ProfileName = "Bureau", Targets = { Ui.Target("a"), Ui.Target("b", "Compta"), Ui.Target("c", "Archives") } });
        // The expected autostart chip text follows the real trigger state.
        var autostart = await PlatformServices.Create().Trigger.IsInstalledAsync();
        Assert.Equal((Ui.Tr("Msg_AllConnected"), true, "Bureau", Ui.Tr(autostart ? "Msg_AutostartOn" : "Msg_AutostartOff")),
            (Ui.Text(w, "HeroTitle"), Ui.Get<Border>(w, "ProfileChip").IsVisible, Ui.Text(w, "ProfileChipText"), Ui.Text(w, "AutostartChipText")));

        // With b failed and c unavailable, two drives count as disconnected, and only card a hides
        // its Connect button.
        MainWindow.StateOverride = t => t.Id == "b" ? MountState.Failed : t.Id == "c" ? MountState.Unavailable : MountState.Connected;
        await w.RefreshFromTrayAsync();
        Assert.Equal(Ui.Tr("Msg_DrivesDisconnected", 2), Ui.Text(w, "HeroTitle"));
        foreach (var (id, label, status) in new[] { ("a", "Commun", "Msg_RowConnected"), ("b", "Compta", "Msg_RowFailed"), ("c", "Archives", "Msg_RowUnavailable") })
        {
            Dispatcher.UIThread.RunJobs();
            // Each drive card is the Border whose Tag is the target id.
            var card = Ui.Get<ItemsControl>(w, "DrivesList").GetVisualDescendants().OfType<Border>().First(b => Equals(b.Tag, id));
            var texts = card.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text).ToList();
            Assert.True(texts.Contains(label) && texts.Contains(Ui.Tr(status)));
            Assert.Equal(id != "a", Ui.Shown(Ui.Btn(card, "Common_Connect")));
        }

        // An empty config, once refreshed, shows the empty state and hides the status hero and
        // profile chip.
        Ui.Store.Save(new AppConfig { OnboardingCompleted = true });
        await w.RefreshFromTrayAsync();
        Assert.True(Ui.Get<StackPanel>(w, "EmptyState").IsVisible);
        Assert.False(Ui.Get<Border>(w, "StatusHero").IsVisible || Ui.Get<Border>(w, "ProfileChip").IsVisible);
    }

    [AvaloniaFact]
    public async Task Version_link_shows_the_changelog_Escape_closes_it()
    {
        var w = await Ui.Open(new AppConfig());
        var overlay = Ui.Get<Border>(w, "ChangelogOverlay");
        Ui.Press(Ui.Get<TextBlock>(w, "VersionLink"));
        Assert.True(Ui.Shown(overlay));
        // The overlay lists one row for each changelog entry.
        Assert.Equal(Changelog.Entries.Count, Ui.Get<ItemsControl>(w, "ChangelogList").ItemCount);
        w.KeyPressQwerty(PhysicalKey.Escape, None);
        Assert.False(overlay.IsVisible);
    }

    [AvaloniaFact]
    public async Task Settings_open_from_gear_and_chips_on_their_tab_and_go_back()
    {
        var w = await Ui.Open(new AppConfig { ProfileName = "Bureau" });
        var (main, view) = (Ui.Get<DockPanel>(w, "MainView"), Ui.Get<ConfigView>(w, "Config"));
        // The gear button has no text, so it is found by its tooltip.
        var gear = main.GetVisualDescendants().OfType<Button>().First(b => Equals(ToolTip.GetTip(b), Ui.Tr("Common_Settings")));
        // The gear opens tab 0, the profile chip tab 2 and the autostart chip tab 3; Back returns
        // to the main view each time.
        foreach (var (open, tab) in new (Action, int)[]
                 { (() => Ui.Click(gear), 0), (() => Ui.Press(Ui.Get<Border>(w, "ProfileChip")), 2), (() => Ui.Press(Ui.Get<Border>(w, "AutostartChip")), 3) })
        {
            open();
            await Ui.Until(() => view.IsVisible && !main.IsVisible && view.MainTabs.SelectedIndex == tab);
            Ui.Click(Ui.Btn(view, "Settings_Back"));
            Assert.True(main.IsVisible && !view.IsVisible);
        }
    }

    [AvaloniaFact]
    public async Task Shortcuts_toggle_settings_Escape_closes_one_layer_Ctrl_R_reconnects()
    {
        var (config, target, platform) = await Ui.StubDriveAsync();
        try
        {
            // No StateOverride is set, so the window connects the unmounted drive on start, as the
            // next probe shows.
            var w = await Ui.Open(config); // le lecteur absent est connecté au démarrage
            var view = Ui.Get<ConfigView>(w, "Config");
            Assert.Equal(MountState.Connected, await platform.Mounter.ProbeAsync(target));
            // Unmounted again so that a reconnect by a later shortcut can be seen.
            await platform.Mounter.UnmountAsync(target);

            void Key(PhysicalKey k, RawInputModifiers m = None) => w.KeyPressQwerty(k, m);
            Key(PhysicalKey.Comma, RawInputModifiers.Control);
            await Ui.Until(() => view.IsVisible && view.FooterVersion.Text is { Length: > 0 });
            // Ctrl+R on the config screen must not reconnect; the probe after the one-second wait
            // shows the drive still not connected.
            Key(PhysicalKey.R, RawInputModifiers.Control); // ignoré sur l'écran de configuration
            Ui.Click(Ui.Btn(view, "Settings_AddDrive"));
            // The first Escape closes only the editor, the second the settings screen.
            Key(PhysicalKey.Escape);
            Assert.True(view.IsVisible && !view.Editor.IsVisible);
            Key(PhysicalKey.Escape);
            Assert.False(view.IsVisible);
            await Task.Delay(1000);
            Assert.NotEqual(MountState.Connected, await platform.Mounter.ProbeAsync(target));

            // Ctrl+comma opens and closes the settings alternately.
            Key(PhysicalKey.Comma, RawInputModifiers.Control);
            Assert.True(view.IsVisible);
            Key(PhysicalKey.Comma, RawInputModifiers.Control);
            Assert.False(view.IsVisible);
            // Meta+R from the main view reconnects the drive.
            Key(PhysicalKey.R, Meta);
            await Ui.Until(() => Ui.Text(w, "HeroTitle") == Ui.Tr("Msg_AllConnected"));
            Assert.Equal(MountState.Connected, await platform.Mounter.ProbeAsync(target));
        }
        finally
        {
            await platform.Mounter.UnmountAsync(target);
        }
    }

    [AvaloniaFact]
    public async Task Fix_remounts_a_drive_mounted_under_another_account_with_the_configured_one()
    {
        var (config, target, platform) = await Ui.StubDriveAsync();
        try
        {
            // Le partage est déjà monté par « bob » (table du remplaçant mount_smbfs).
            File.AppendAllText(Path.Combine(new MacOS.MacStubs().State, "mounts.tsv"), $"127.0.0.1\tpartage\tbob\t{Path.GetTempPath()}ndm-bob\n");
            var w = await Ui.Open(config);
            var banner = Ui.Get<Border>(w, "ConflictBanner");
            await Ui.Until(() => banner.IsVisible);
            // The Fix button of the target's row remounts it as "alice", and the conflict banner
            // then goes away.
            Ui.Click(Ui.Btn(w, "Common_Fix", target.Id));
            await Ui.Until(async () => await platform.Mounter.GetMountedUserAsync(target) == "alice" && !banner.IsVisible);
        }
        finally
        {
            await platform.Mounter.UnmountAsync(target);
        }
    }

    [AvaloniaFact]
    public async Task Tray_reconnects_and_notifies_close_hides_to_it_it_shows_or_quits_size_kept()
    {
        var (config, target, platform) = await Ui.StubDriveAsync();
        (config.NativeNotifications, config.OnboardingCompleted, config.WindowWidth, config.WindowHeight) = (true, true, 900, 700);
        Ui.Store.Save(config);
        var stubs = new MacOS.MacStubs();
        // The current log length is taken so that only notifications written by this test are
        // checked.
        var before = stubs.Log("notifications.log").Length;
        var app = (global::NetDriveManager.App.App)Application.Current!;
        try
        {
            // Start creates the window without showing it; its size comes from the saved config.
            var w = app.Start(); // fenêtre pas encore montrée : seule l'icône agit
            Assert.Equal((900, 700), (w.Width, w.Height));
            Ui.Tray(app, "Tray_ReconnectAll");
            // Reconnecting from the tray must give the all-connected title and a notification
            // naming the drive.
            await Ui.Until(() => Ui.Text(w, "HeroTitle") == Ui.Tr("Msg_AllConnected")
                && stubs.Log("notifications.log")[before..].Contains(Ui.Tr("Notify_DriveConnected", target.Label, "")));

            w.Show();
            (w.Width, w.Height) = (800, 600);
            // Closing hides the window and saves its current size.
            w.Close();
            Assert.False(w.IsVisible);
            Assert.Equal((800, 600), (Ui.Store.Load().WindowWidth, Ui.Store.Load().WindowHeight));
            Ui.Tray(app, "Tray_Open");
            Assert.True(w.IsVisible);
            var closed = false;
            w.Closed += (_, _) => closed = true;
            // Quit closes the window for real, which raises Closed.
            Ui.Tray(app, "Tray_Quit");
            Assert.True(closed && !w.IsVisible);
            // A new window opens at the width saved when the window was closed.
            Assert.Equal(800, new MainWindow().Width);
        }
        finally
        {
            await platform.Mounter.UnmountAsync(target);
        }
    }
}
