/*
 * Headless Avalonia tests of the configuration screen. Each one saves an AppConfig, opens
 * MainWindow, shows ConfigView with Ctrl+comma, drives its controls through the Ui helpers and
 * checks both the screen and what ConfigStore reloads from disk. They cover the drive and account
 * editors with their validation messages, account renaming with its vault secret, profiles, the
 * system toggles and the visibility of every tab and section. Write failures are caused by
 * replacing the config or keychain file with a directory for one action and restoring it in
 * finally. The shared "config" collection keeps these tests from running in parallel with others
 * that use the same files.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Styling;
using NetDriveManager.App;
using NetDriveManager.App.Localization;
using NetDriveManager.App.Views;
using NetDriveManager.Core;
using NetDriveManager.Core.Models;

namespace NetDriveManager.Tests.App;

/// <summary>L'écran de configuration, ouvert dans la fenêtre principale (Ctrl+,).</summary>
[Collection("config")]
public sealed class ConfigViewTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so the environment is set up again before every
    /// test.
    /// </summary>
    public ConfigViewTests() => TestEnvironment.Init();

    /// <summary>
    /// StateOverride is static; clearing it keeps a forced mount state from reaching the next test.
    /// </summary>
    public void Dispose() => MainWindow.StateOverride = null;

    /// <summary>
    /// Forcing Connected keeps the window from mounting anything at start. A non-empty footer
    /// version is the sign that the view has loaded. Tab indexes are 0 drives, 1 accounts, 2
    /// profiles, 3 system, as the tab check at the end of the class shows.
    /// </summary>
    private static async Task<ConfigView> Settings(AppConfig config, int tab = 0)
    {
        MainWindow.StateOverride = _ => MountState.Connected; // pas de connexion au démarrage
        var w = await Ui.Open(config);
        var v = Ui.Get<ConfigView>(w, "Config");
        w.KeyPressQwerty(PhysicalKey.Comma, RawInputModifiers.Control);
        await Ui.Until(() => v.IsVisible && v.FooterVersion.Text is { Length: > 0 });
        v.MainTabs.SelectedIndex = tab;
        return v;
    }

    /// <summary>
    /// ItemsSource is untyped and assumed non-null and to hold strings, such as drive letters,
    /// hosts or profile names.
    /// </summary>
    private static IEnumerable<string> Items(System.Collections.IEnumerable? items) => items!.Cast<string>();

    [AvaloniaFact]
    public async Task Drive_added_with_suggestions_edited_removed_on_confirmation_and_saved()
    {
        // The existing target takes E, so the letter list starts with "none", D: and F:. Host and
        // pinned IP suggestions come from that target, and the only account, "bureau", is
        // preselected.
        var v = await Settings(new AppConfig { Credentials = { Ui.Manual("bureau") },
            Targets = { new() { Id = "srv-commun", Label = "Commun", Host = "srv", Share = "commun", PinnedIp = "10.0.0.5", DriveLetter = "E", CredentialId = "bureau" } } });
        Ui.Click(Ui.Btn(v, "Settings_AddDrive"));
        Assert.True(Ui.Shown(v.TgtHost));
        Assert.Equal([Ui.Tr("Settings_DriveLetterNone"), "D:", "F:", "srv", "10.0.0.5", "bureau"], // E: est pris
            [..Items(v.TgtDrive.ItemsSource).Take(3), ..Items(v.TgtHost.ItemsSource), ..Items(v.TgtPinnedIp.ItemsSource), (string)v.TgtCredential.SelectedItem!]);
        // Typing the host in another case still fills the pinned IP of the known host "srv".
        v.TgtHost.Text = "SRV";
        Assert.Equal("10.0.0.5", v.TgtPinnedIp.Text);

        v.TgtLabel.Text = "Compta";
        // The share is still empty, so saving is refused and the editor stays open with the
        // required-fields message.
        Ui.Click(Ui.Btn(v.Editor, "Save"));
        Assert.True(v.Editor.IsVisible && v.EditorError.IsVisible && v.EditorError.Text == Ui.Tr("Msg_DriveFieldsRequired"));
        v.TgtShare.Text = "compta";
        v.TgtDrive.SelectedItem = "F:";
        Ui.Click(Ui.Btn(v.Editor, "Save"));
        // The new target's id is built from host and share: SRV plus compta gives "srv-compta",
        // the tag used on the next line and checked at the end.
        Assert.True(!v.Editor.IsVisible && v.DrivesList.ItemCount == 2);

        Ui.Click(Ui.Btn(v, "Settings_Edit", "srv-compta"));
        Assert.Equal(("Compta", "F:", "bureau"), (v.TgtLabel.Text, v.TgtDrive.SelectedItem, v.TgtCredential.SelectedItem));
        v.TgtLabel.Text = "Comptabilité";
        Ui.Click(Ui.Btn(v.Editor, "Save"));

        // Cancel on the confirmation keeps the drive; only the confirm button removes it.
        Ui.Click(Ui.Btn(v, "Settings_Remove", "srv-commun"));
        Ui.Click(Ui.Btn(v.ConfirmOverlay, "Cancel"));
        Assert.Equal(2, v.DrivesList.ItemCount);
        Ui.Click(Ui.Btn(v, "Settings_Remove", "srv-commun"));
        Ui.Click(v.ConfirmButton);
        Assert.Equal(1, v.DrivesList.ItemCount);
        // All edits so far live only in the view; the store still holds the original target.
        Assert.Equal("srv-commun", Assert.Single(Ui.Store.Load().Targets).Id); // rien n'est écrit avant « Enregistrer »

        // Un fichier de configuration impossible à écrire : l'échec s'affiche, l'appli reste ouverte.
        var path = ConfigStore.DefaultPath();
        // A directory at the config path makes the save fail; the finally block always puts the
        // file back.
        File.Move(path, path + ".ok");
        Directory.CreateDirectory(path);
        try
        {
            Ui.Click(Ui.Btn(v, "Save"));
            // Formatting the message with an empty argument gives its fixed prefix, so StartsWith
            // matches any error detail.
            await Ui.Until(() => v.StatusText.Text!.StartsWith(Ui.Tr("Msg_ConfigSaveFailed", "")));
        }
        finally
        {
            Directory.Delete(path);
            File.Move(path + ".ok", path);
        }
        Ui.Click(Ui.Btn(v, "Save"));
        // TechnicianMode reading true is what the test waits for as the sign that the second save
        // reached disk.
        await Ui.Until(() => Ui.Store.Load().TechnicianMode);
        var t = Assert.Single(Ui.Store.Load().Targets);
        Assert.Equal(("srv-compta", "Comptabilité", "SRV", "10.0.0.5", "F"), (t.Id, t.Label, t.Host, t.PinnedIp, t.DriveLetter));
    }

    /// <summary>
    /// Rows: an empty id, a manual account without password and a domain account without domain are
    /// refused; valid manual, domain and session accounts are accepted, the session one with no
    /// user or password.
    /// </summary>
    [AvaloniaTheory]
    [InlineData(CredentialKind.Manual, "", "alice", "pw", "", "Msg_LogicalIdRequired")]
    [InlineData(CredentialKind.Manual, "compte", "alice", "", "", "Msg_UserPasswordRequired")]
    [InlineData(CredentialKind.Domain, "compte", "alice", "pw", "", "Msg_DomainFieldsRequired")]
    [InlineData(CredentialKind.Manual, "compte", "alice", "pw", "", null)]
    [InlineData(CredentialKind.Domain, "compte", "alice", "pw", "CORP", null)]
    [InlineData(CredentialKind.Session, "compte", "", "", "", null)]
    public async Task Account_added_by_kind_a_missing_required_field_refused(
        CredentialKind kind, string id, string user, string password, string domain, string? error)
    {
        // A secret already stored under "compte" shows what saving does to it: replaced by the new
        // password, or removed for a session account.
        var vault = PlatformServices.Create().Vault;
        await vault.StoreAsync(Ui.Manual("compte"), "ancien");
        var v = await Settings(new AppConfig(), tab: 1);
        Ui.Click(Ui.Btn(v, "Settings_AddAccount"));
        var session = kind == CredentialKind.Session;
        (session ? v.KindSession : kind == CredentialKind.Domain ? v.KindDomainManual : v.KindManual).IsChecked = true;
        // A session account hides the password block and shows its hint instead.
        Assert.Equal((!session, session), (v.CredPasswordBlock.IsVisible, v.CredSessionHint.IsVisible));
        (v.CredId.Text, v.CredUser.Text, v.CredPassword.Text, v.CredDomain.Text) = (id, user, password, domain);

        Ui.Click(Ui.Btn(v.Editor, "Save"));
        // Either outcome ends the wait: the editor closing means accepted, a visible error means
        // refused.
        await Ui.Until(() => !v.Editor.IsVisible || v.EditorError.IsVisible);
        if (error is not null)
        {
            // On refusal, the error text, the still open editor and an empty account list are
            // checked together.
            Assert.Equal((Ui.Tr(error), true, 0), (v.EditorError.Text, v.Editor.IsVisible, v.AccountsList.ItemCount));
            return;
        }
        // The editor only changes the view; the main Save button writes the config.
        Ui.Click(Ui.Btn(v, "Save"));
        await Ui.Until(() => Ui.Store.Load().Credentials.Count == 1);
        var c = Ui.Store.Load().Credentials[0];
        // A missing domain is compared as "" so the same row data covers all kinds.
        Assert.Equal((id, kind, user, domain), (c.Id, c.Kind, c.Username, c.Domain ?? ""));
        // Pas de secret pour un compte de session : l'ancien disparaît.
        Assert.Equal(session ? null : password, await vault.RetrieveAsync(id));
    }

    [AvaloniaFact]
    public async Task Account_renamed_with_its_drives_and_secret_then_removed_on_confirmation()
    {
        var vault = PlatformServices.Create().Vault;
        // Only "bureau" has a secret; the test checks that it follows the rename.
        await vault.StoreAsync(Ui.Manual("bureau"), "pw");
        var v = await Settings(new AppConfig { Credentials = { Ui.Manual("bureau"), Ui.Manual("autre") }, Targets = { Ui.Target("t") } }, tab: 1);

        Ui.Click(Ui.Btn(v, "Settings_Rename", "bureau"));
        // Both an empty name and "AUTRE", which differs from the existing "autre" only in case,
        // must be refused with their own message.
        foreach (var (name, error) in new[] { ("", Ui.Tr("Msg_NameRequired")), ("AUTRE", Ui.Tr("Msg_AccountAlreadyExists", "AUTRE")) })
        {
            v.RenameBox.Text = name;
            Ui.Click(Ui.Btn(v.RenameOverlay, "Settings_Rename"));
            await Ui.Until(() => v.RenameError.IsVisible && v.RenameError.Text == error);
        }
        v.RenameBox.Text = "compta";
        Ui.Click(Ui.Btn(v.RenameOverlay, "Settings_Rename"));
        // The rename is written at once, with no main Save, as the reload below shows.
        await Ui.Until(() => !v.RenameOverlay.IsVisible);
        var saved = Ui.Store.Load();
        // The target that referenced "bureau" now points to "compta", and the account keeps its
        // position in the list.
        Assert.Equal(["compta", "autre", "compta"], [..saved.Credentials.Select(c => c.Id), saved.Targets[0].CredentialId]);
        // The secret moves to the new id and nothing is left under the old one.
        Assert.Equal(("pw", null), (await vault.RetrieveAsync("compta"), await vault.RetrieveAsync("bureau")));

        Ui.Click(Ui.Btn(v, "Settings_Remove", "compta"));
        Ui.Click(v.ConfirmButton);
        await Ui.Until(() => v.AccountsList.ItemCount == 1);
        // Removing an account also deletes its secret from the vault.
        Assert.Null(await vault.RetrieveAsync("compta"));

        // Un coffre qui refuse l'écriture : l'éditeur reste ouvert avec son erreur, rien n'est ajouté.
        var keychain = Path.Combine(new MacOS.MacStubs().State, "keychain.json");
        File.Move(keychain, keychain + ".ok");
        Directory.CreateDirectory(keychain);
        try
        {
            Ui.Click(Ui.Btn(v, "Settings_AddAccount"));
            (v.CredId.Text, v.CredUser.Text, v.CredPassword.Text) = ("neuf", "alice", "pw");
            Ui.Click(Ui.Btn(v.Editor, "Save"));
            await Ui.Until(() => v.EditorError.IsVisible);
            Assert.True(v.Editor.IsVisible && v.EditorError.Text!.StartsWith("Trousseau") && v.AccountsList.ItemCount == 1);
        }
        finally
        {
            Directory.Delete(keychain);
            File.Move(keychain + ".ok", keychain);
        }
    }

    [AvaloniaFact]
    public async Task Profiles_are_saved_loaded_renamed_and_deleted()
    {
        // Profiles are stored in a "profiles" directory beside the config file; it is emptied so
        // the test starts with none.
        var dir = Path.Combine(Path.GetDirectoryName(ConfigStore.DefaultPath())!, "profiles");
        if (Directory.Exists(dir)) Directory.Delete(dir, true);
        var v = await Settings(new AppConfig { Credentials = { Ui.Manual("bureau") }, Targets = { Ui.Target("t") } }, tab: 2);
        // With no saved profile, the saved-profiles section stays hidden.
        Assert.False(v.SavedProfilesSection.IsVisible);

        Ui.Click(Ui.Btn(v, "Settings_ProfileSave"));
        Assert.Equal(Ui.Tr("Msg_ProfileNameRequired"), v.ProfileMessage.Text);
        // A name containing "/" is refused with a message that quotes it, and the active profile
        // name stays null.
        v.ProfileNameBox.Text = "Site/B"; // refusé à l'écran, rien d'écrit
        Ui.Click(Ui.Btn(v, "Settings_ProfileSave"));
        await Ui.Until(() => v.ProfileMessage.Text!.Contains("« Site/B »"));
        Assert.Null(Ui.Store.Load().ProfileName);
        v.ProfileNameBox.Text = "Bureau";
        Ui.Click(Ui.Btn(v, "Settings_ProfileSave"));
        await Ui.Until(() => v.SavedProfilesSection.IsVisible);
        // The combo lists the one saved profile, and the store records it as the active one.
        Assert.Equal(["Bureau", "Bureau"], [..Items(v.ProfilesCombo.ItemsSource), Ui.Store.Load().ProfileName!]);

        // The drive is removed in the view only, so loading the profile back must restore its
        // single drive.
        v.MainTabs.SelectedIndex = 0;
        Ui.Click(Ui.Btn(v, "Settings_Remove", "t"));
        Ui.Click(v.ConfirmButton);
        Assert.Equal(0, v.DrivesList.ItemCount);
        v.MainTabs.SelectedIndex = 2;
        Ui.Click(Ui.Btn(v, "Settings_ProfileLoad"));
        await Ui.Until(() => v.DrivesList.ItemCount == 1);

        Ui.Click(Ui.Btn(v, "Settings_Rename"));
        v.RenameBox.Text = "Siège";
        Ui.Click(Ui.Btn(v.RenameOverlay, "Settings_Rename"));
        await Ui.Until(() => Items(v.ProfilesCombo.ItemsSource).SequenceEqual(["Siège"]));
        // Renaming the saved profile also renames the active profile recorded in the config.
        Assert.Equal("Siège", Ui.Store.Load().ProfileName); // le profil actif suit

        Ui.Click(Ui.Btn(v, "Settings_Delete"));
        Ui.Click(v.ConfirmButton);
        Assert.Empty(Items(v.ProfilesCombo.ItemsSource));
        // Deleting the last profile empties the combo, hides the section and leaves no file in the
        // profiles directory.
        Assert.False(v.SavedProfilesSection.IsVisible || Directory.EnumerateFiles(dir).Any());
    }

    [AvaloniaFact]
    public async Task Theme_language_live_and_update_beta_notification_toggles_saved()
    {
        // French is forced so the expected button texts are known; finally returns language and
        // theme to System for later tests.
        LanguageService.Apply(AppLanguage.Fr);
        try
        {
            var v = await Settings(new AppConfig { AutoUpdate = true }, tab: 3);
            var back = Ui.Btn(v, "Settings_Back");
            // Le bouton cliqué s'applique, pas celui qui était coché avant lui.
            Ui.MouseClick(v.ThemeDark);
            Assert.Equal(ThemeVariant.Dark, Application.Current!.ActualThemeVariant);
            Ui.MouseClick(v.ThemeLight);
            Assert.Equal(ThemeVariant.Light, Application.Current!.ActualThemeVariant);
            Ui.MouseClick(v.LangEn);
            // The back button, found before the switch, is relabelled at once in the new language.
            Assert.Equal(Strings.All["Settings_Back"].En, back.Content);
            Ui.MouseClick(v.LangFr);
            Assert.Equal(Strings.All["Settings_Back"].Fr, back.Content);
            // Each box must start in the opposite state (AutoUpdate true from the config, the
            // others off); flipping it shows its status message, and all three are then found in
            // the saved config.
            foreach (var (box, on, message) in new[] { (v.AutoUpdateCheck, false, "Msg_AutoUpdateOff"), (v.BetaCheck, true, "Msg_BetaOn"), (v.NotificationsCheck, true, "Msg_NotificationsOn") })
            {
                Assert.NotEqual(on, box.IsChecked);
                box.IsChecked = on;
                await Ui.Until(() => v.StatusText.Text == Ui.Tr(message));
            }
            Assert.True(Ui.Store.Load() is { Theme: AppTheme.Light, Language: AppLanguage.Fr, AutoUpdate: false, BetaChannel: true, NativeNotifications: true });
        }
        finally
        {
            LanguageService.Apply(AppLanguage.System);
            ThemeService.Apply(AppTheme.System);
        }
    }

    [AvaloniaFact]
    public async Task Every_tab_and_system_section_shows_its_controls_and_the_log_is_refreshed_and_cleared()
    {
        // Logged before the view opens, so the log box already holds it when first shown.
        AppLog.Info("repère-1");
        var v = await Settings(new AppConfig());
        // Each inner array holds the controls of one tab or section, in index order.
        Control[][] tabs = [[v.DrivesEmpty], [v.AccountsEmpty], [v.ProfileNameBox], [v.SystemSections]];
        Control[][] sections = [[v.ThemeDark, v.LangEn], [v.StartupCheck], [v.InstallTriggerButton], [v.UpdateCheckButton, v.BetaCheck],
            [v.NotificationsCheck], [v.AnalyticsCheck, v.SendDiagnosticButton], [v.LogBox]];
        foreach (var (list, groups) in new (SelectingItemsControl, Control[][])[] { (v.MainTabs, tabs), (v.SystemSections, sections) })
            for (var i = 0; i < groups.Length; i++)
            {
                list.SelectedIndex = i;
                // For every selected index i, only group i may be shown and every other group must
                // be hidden.
                for (var k = 0; k < groups.Length; k++) Assert.All(groups[k], c => Assert.Equal(i == k, Ui.Shown(c)));
            }

        Assert.Contains("repère-1", v.LogBox.Text);
        AppLog.Info("repère-2");
        // The log box does not follow the log live; only the refresh button loads new lines.
        Assert.DoesNotContain("repère-2", v.LogBox.Text);
        Ui.Click(Ui.Btn(v, "Settings_LogRefresh"));
        Assert.Contains("repère-2", v.LogBox.Text);
        Ui.Click(Ui.Btn(v, "Settings_LogClear"));
        // After clearing, the box shows the empty-log message rather than an empty text.
        Assert.Equal(Ui.Tr("Msg_LogEmpty"), v.LogBox.Text);
    }
}
