using Avalonia;
using Avalonia.Controls;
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
    public ConfigViewTests() => TestEnvironment.Init();

    public void Dispose() => MainWindow.StateOverride = null;

    private static Credential Manual(string id) => new() { Id = id, Kind = CredentialKind.Manual, Username = "alice" };

    private static async Task<(MainWindow, ConfigView)> Settings(AppConfig config, int tab = 0)
    {
        MainWindow.StateOverride = _ => MountState.Connected; // pas de connexion au démarrage
        var w = await Ui.Open(config);
        var view = Ui.Get<ConfigView>(w, "Config");
        w.KeyPressQwerty(PhysicalKey.Comma, RawInputModifiers.Control);
        await Ui.Until(() => view.IsVisible && view.FooterVersion.Text is { Length: > 0 });
        view.MainTabs.SelectedIndex = tab;
        return (w, view);
    }

    private static IEnumerable<string> Items(System.Collections.IEnumerable? items) => items!.Cast<string>();

    [AvaloniaFact]
    public async Task A_drive_is_added_with_suggestions_edited_removed_after_confirmation_and_saved()
    {
        var (_, v) = await Settings(new AppConfig
        {
            Credentials = { Manual("bureau") },
            Targets = { new() { Id = "srv-commun", Label = "Commun", Host = "srv", Share = "commun", PinnedIp = "10.0.0.5", DriveLetter = "E", CredentialId = "bureau" } },
        });
        Ui.Click(Ui.Btn(v, "Settings_AddDrive"));
        Assert.True(Ui.Shown(v.TgtHost) && !v.AccountForm.IsVisible);
        Assert.Equal([Ui.Tr("Settings_DriveLetterNone"), "D:", "F:"], Items(v.TgtDrive.ItemsSource).Take(3)); // E: est pris
        Assert.Equal(["srv"], Items(v.TgtHost.ItemsSource));
        Assert.Equal(["10.0.0.5"], Items(v.TgtPinnedIp.ItemsSource));
        Assert.Equal("bureau", v.TgtCredential.SelectedItem);
        v.TgtHost.Text = "SRV";
        Assert.Equal("10.0.0.5", v.TgtPinnedIp.Text);

        v.TgtLabel.Text = "Compta";
        Ui.Click(Ui.Btn(v.Editor, "Save"));
        Assert.True(v.Editor.IsVisible && v.EditorError.IsVisible);
        Assert.Equal(Ui.Tr("Msg_DriveFieldsRequired"), v.EditorError.Text);
        v.TgtShare.Text = "compta";
        v.TgtDrive.SelectedItem = "F:";
        Ui.Click(Ui.Btn(v.Editor, "Save"));
        Assert.False(v.Editor.IsVisible);
        Assert.Equal(2, v.DrivesList.ItemCount);

        Ui.Click(Ui.Btn(v, "Settings_Edit", "srv-compta"));
        Assert.Equal(("Compta", "F:", "bureau"), (v.TgtLabel.Text, v.TgtDrive.SelectedItem, v.TgtCredential.SelectedItem));
        v.TgtLabel.Text = "Comptabilité";
        Ui.Click(Ui.Btn(v.Editor, "Save"));

        Ui.Click(Ui.Btn(v, "Settings_Remove", "srv-commun"));
        Assert.Equal(Ui.Tr("Msg_RemoveDriveConfirm", "Commun"), v.ConfirmMessage.Text);
        Ui.Click(Ui.Btn(v.ConfirmOverlay, "Cancel"));
        Assert.Equal(2, v.DrivesList.ItemCount);
        Ui.Click(Ui.Btn(v, "Settings_Remove", "srv-commun"));
        Ui.Click(v.ConfirmButton);
        Assert.Equal(1, v.DrivesList.ItemCount);
        Assert.Equal("srv-commun", Assert.Single(Ui.Store.Load().Targets).Id); // rien n'est écrit avant « Enregistrer »

        Ui.Click(Ui.Btn(v, "Save"));
        await Ui.Until(() => Ui.Store.Load().TechnicianMode);
        var t = Assert.Single(Ui.Store.Load().Targets);
        Assert.Equal(("srv-compta", "Comptabilité", "SRV", "compta", "10.0.0.5", "F", "bureau"),
            (t.Id, t.Label, t.Host, t.Share, t.PinnedIp, t.DriveLetter, t.CredentialId));
    }

    [AvaloniaTheory]
    [InlineData(CredentialKind.Manual, "", "alice", "pw", "", "Msg_LogicalIdRequired")]
    [InlineData(CredentialKind.Manual, "compte", "alice", "", "", "Msg_UserPasswordRequired")]
    [InlineData(CredentialKind.Domain, "compte", "alice", "pw", "", "Msg_DomainFieldsRequired")]
    [InlineData(CredentialKind.Manual, "compte", "alice", "pw", "", null)]
    [InlineData(CredentialKind.Domain, "compte", "alice", "pw", "CORP", null)]
    [InlineData(CredentialKind.Session, "compte", "", "", "", null)]
    public async Task An_account_is_added_by_kind_and_a_missing_required_field_is_refused(
        CredentialKind kind, string id, string user, string password, string domain, string? error)
    {
        var vault = PlatformServices.Create().Vault;
        await vault.StoreAsync(Manual("compte"), "ancien");
        var (_, v) = await Settings(new AppConfig(), tab: 1);
        Ui.Click(Ui.Btn(v, "Settings_AddAccount"));
        (kind switch { CredentialKind.Session => v.KindSession, CredentialKind.Domain => v.KindDomainManual, _ => v.KindManual }).IsChecked = true;
        Assert.Equal(kind != CredentialKind.Session, v.CredPasswordBlock.IsVisible);
        Assert.Equal(kind == CredentialKind.Session, v.CredSessionHint.IsVisible);
        (v.CredId.Text, v.CredUser.Text, v.CredPassword.Text, v.CredDomain.Text) = (id, user, password, domain);

        Ui.Click(Ui.Btn(v.Editor, "Save"));
        await Ui.Until(() => !v.Editor.IsVisible || v.EditorError.IsVisible);
        if (error is not null)
        {
            Assert.Equal(Ui.Tr(error), v.EditorError.Text);
            Assert.True(v.Editor.IsVisible && v.AccountsList.ItemCount == 0);
            return;
        }
        Ui.Click(Ui.Btn(v, "Save"));
        await Ui.Until(() => Ui.Store.Load().Credentials.Count == 1);
        var c = Ui.Store.Load().Credentials[0];
        Assert.Equal((id, kind, user, domain == "" ? null : domain), (c.Id, c.Kind, c.Username, c.Domain));
        // Un compte de session n'a pas de secret : l'ancien disparaît avec lui.
        Assert.Equal(kind == CredentialKind.Session ? null : password, await vault.RetrieveAsync(id));
    }

    [AvaloniaFact]
    public async Task An_account_renamed_takes_its_drives_and_secret_along_and_is_removed_after_confirmation()
    {
        var vault = PlatformServices.Create().Vault;
        await vault.StoreAsync(Manual("bureau"), "pw");
        var (_, v) = await Settings(new AppConfig { Credentials = { Manual("bureau"), Manual("autre") }, Targets = { Ui.Target("t") } }, tab: 1);

        Ui.Click(Ui.Btn(v, "Settings_Rename", "bureau"));
        Assert.Equal("bureau", v.RenameBox.Text);
        foreach (var (name, error) in new[] { ("", Ui.Tr("Msg_NameRequired")), ("AUTRE", Ui.Tr("Msg_AccountAlreadyExists", "AUTRE")) })
        {
            v.RenameBox.Text = name;
            Ui.Click(Ui.Btn(v.RenameOverlay, "Settings_Rename"));
            await Ui.Until(() => v.RenameError.IsVisible && v.RenameError.Text == error);
        }
        v.RenameBox.Text = "compta";
        Ui.Click(Ui.Btn(v.RenameOverlay, "Settings_Rename"));
        await Ui.Until(() => !v.RenameOverlay.IsVisible);
        var saved = Ui.Store.Load();
        Assert.Equal(["compta", "autre"], saved.Credentials.Select(c => c.Id));
        Assert.Equal("compta", Assert.Single(saved.Targets).CredentialId);
        Assert.Equal(("pw", null), (await vault.RetrieveAsync("compta"), await vault.RetrieveAsync("bureau")));

        Ui.Click(Ui.Btn(v, "Settings_Remove", "compta"));
        Assert.True(v.ConfirmOverlay.IsVisible);
        Ui.Click(v.ConfirmButton);
        await Ui.Until(() => v.AccountsList.ItemCount == 1);
        Assert.Null(await vault.RetrieveAsync("compta"));
    }

    [AvaloniaFact]
    public async Task Profiles_are_saved_loaded_renamed_and_deleted()
    {
        var dir = Path.Combine(Path.GetDirectoryName(ConfigStore.DefaultPath())!, "profiles");
        if (Directory.Exists(dir)) Directory.Delete(dir, true);
        var (w, v) = await Settings(new AppConfig { Credentials = { Manual("bureau") }, Targets = { Ui.Target("t") } }, tab: 2);
        Assert.False(v.SavedProfilesSection.IsVisible);

        Ui.Click(Ui.Btn(v, "Settings_ProfileSave"));
        Assert.Equal(Ui.Tr("Msg_ProfileNameRequired"), v.ProfileMessage.Text);
        v.ProfileNameBox.Text = "Bureau";
        Ui.Click(Ui.Btn(v, "Settings_ProfileSave"));
        await Ui.Until(() => v.SavedProfilesSection.IsVisible);
        Assert.Equal(["Bureau"], Items(v.ProfilesCombo.ItemsSource));
        Assert.Equal("Bureau", Ui.Store.Load().ProfileName);

        v.MainTabs.SelectedIndex = 0;
        Ui.Click(Ui.Btn(v, "Settings_Remove", "t"));
        Ui.Click(v.ConfirmButton);
        Assert.Equal(0, v.DrivesList.ItemCount);
        v.MainTabs.SelectedIndex = 2;
        Ui.Click(Ui.Btn(v, "Settings_ProfileLoad"));
        await Ui.Until(() => v.DrivesList.ItemCount == 1);
        Assert.Equal(Ui.Tr("Msg_ProfileLoaded", "Bureau"), v.ProfileMessage.Text);

        Ui.Click(Ui.Btn(v, "Settings_Rename"));
        v.RenameBox.Text = "Siège";
        Ui.Click(Ui.Btn(v.RenameOverlay, "Settings_Rename"));
        await Ui.Until(() => Items(v.ProfilesCombo.ItemsSource).SequenceEqual(["Siège"]));
        Assert.Equal("Siège", Ui.Store.Load().ProfileName); // le profil actif suit

        Ui.Click(Ui.Btn(v, "Settings_Delete"));
        Ui.Click(v.ConfirmButton);
        Assert.Empty(Items(v.ProfilesCombo.ItemsSource));
        Assert.False(v.SavedProfilesSection.IsVisible || Directory.EnumerateFiles(dir).Any());

        Ui.Click(Ui.Btn(v, "Settings_Back"));
        await Ui.Until(() => Ui.Get<TextBlock>(w, "ProfileChipText").Text == "Siège");
    }

    [AvaloniaFact]
    public async Task Theme_and_language_switch_live_and_are_saved()
    {
        LanguageService.Apply(AppLanguage.Fr);
        try
        {
            var (_, v) = await Settings(new AppConfig(), tab: 3);
            var back = Ui.Btn(v, "Settings_Back");
            v.ThemeDark.IsChecked = true;
            Assert.Equal(ThemeVariant.Dark, Application.Current!.ActualThemeVariant);
            v.LangEn.IsChecked = true;
            Assert.Equal(Strings.All["Settings_Back"].En, back.Content);
            await Ui.Until(() => Ui.Store.Load() is { Theme: AppTheme.Dark, Language: AppLanguage.En });
        }
        finally
        {
            LanguageService.Apply(AppLanguage.System);
            ThemeService.Apply(AppTheme.System);
        }
    }

    [AvaloniaFact]
    public async Task The_auto_update_beta_and_notification_toggles_are_saved()
    {
        var (_, v) = await Settings(new AppConfig { AutoUpdate = true }, tab: 3);
        foreach (var (box, on, message) in new[] { (v.AutoUpdateCheck, false, "Msg_AutoUpdateOff"), (v.BetaCheck, true, "Msg_BetaOn"), (v.NotificationsCheck, true, "Msg_NotificationsOn") })
        {
            Assert.NotEqual(on, box.IsChecked); // reflète la config
            box.IsChecked = on;
            await Ui.Until(() => v.StatusText.Text == Ui.Tr(message));
        }
        Assert.True(Ui.Store.Load() is { AutoUpdate: false, BetaChannel: true, NativeNotifications: true });
    }

    [AvaloniaFact]
    public async Task Every_tab_and_system_section_shows_its_controls()
    {
        var (_, v) = await Settings(new AppConfig());
        Control[][] tabs = [[v.DrivesCount, v.DrivesEmpty], [v.AccountsCount, v.AccountsEmpty], [v.ProfileNameBox], [v.SystemSections]];
        Control[][] sections =
        [
            [v.ThemeDark, v.LangEn], [v.StartupCheck], [v.InstallTriggerButton, v.TriggerStatusText],
            [v.UpdateCheckButton, v.AutoUpdateCheck, v.BetaCheck], [v.NotificationsCheck], [v.AnalyticsCheck, v.SendDiagnosticButton], [v.LogBox],
        ];
        for (var i = 0; i < tabs.Length; i++)
        {
            v.MainTabs.SelectedIndex = i;
            for (var k = 0; k < tabs.Length; k++) Assert.All(tabs[k], c => Assert.Equal(i == k, Ui.Shown(c)));
        }
        for (var i = 0; i < sections.Length; i++)
        {
            v.SystemSections.SelectedIndex = i;
            for (var k = 0; k < sections.Length; k++) Assert.All(sections[k], c => Assert.Equal(i == k, Ui.Shown(c)));
        }
    }

    [AvaloniaFact]
    public async Task The_log_is_shown_refreshed_and_cleared()
    {
        AppLog.Info("repère-1");
        var (_, v) = await Settings(new AppConfig(), tab: 3);
        v.SystemSections.SelectedIndex = 6;
        Assert.Contains("repère-1", v.LogBox.Text);
        AppLog.Info("repère-2");
        Assert.DoesNotContain("repère-2", v.LogBox.Text);
        Ui.Click(Ui.Btn(v, "Settings_LogRefresh"));
        Assert.Contains("repère-2", v.LogBox.Text);
        Ui.Click(Ui.Btn(v, "Settings_LogClear"));
        Assert.Equal(Ui.Tr("Msg_LogEmpty"), v.LogBox.Text);
    }
}
