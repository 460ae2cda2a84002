using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using NetDriveManager.App;
using NetDriveManager.App.Localization;
using NetDriveManager.App.Views;
using NetDriveManager.Core;
using NetDriveManager.Core.Models;

namespace NetDriveManager.Tests.App;

/// <summary>L'assistant de premier démarrage, tel que MainWindow l'affiche et l'enregistre.</summary>
[Collection("config")]
public sealed class OnboardingTests
{
    private readonly ConfigStore _store;

    public OnboardingTests()
    {
        TestEnvironment.Init();
        _store = new ConfigStore(ConfigStore.DefaultPath());
        _store.Save(new AppConfig()); // nouvel utilisateur : ni compte, ni lecteur
    }

    private static Task Until(Func<bool> done, int seconds = 20) => Until(() => Task.FromResult(done()), seconds);

    private static async Task Until(Func<Task<bool>> done, int seconds = 20)
    {
        for (var i = 0; i < seconds * 20 && !await done(); i++) await Task.Delay(50);
        Assert.True(await done());
    }

    private static async Task<(MainWindow, OnboardingView)> StartAsync()
    {
        var window = new MainWindow();
        window.Show();
        var view = window.FindControl<OnboardingView>("Onboarding")!;
        await Until(() => view.IsVisible);
        return (window, view);
    }

    private static void Click(Button button) => button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    private static void Fill(OnboardingView v, string id, string user, string password, string label, string host, string share)
    {
        v.AccountIdBox.Text = id;
        v.UserBox.Text = user;
        v.PasswordText.Text = password;
        v.LabelBox.Text = label;
        v.HostBox.Text = host;
        v.ShareBox.Text = share;
    }

    [AvaloniaFact]
    public async Task Skip_hides_the_assistant_and_it_does_not_come_back()
    {
        var (_, view) = await StartAsync();

        Click(view.SkipButton);
        await Until(() => !view.IsVisible && _store.Load().OnboardingCompleted);

        var next = new MainWindow();
        next.Show();
        await Until(() => next.FindControl<StackPanel>("EmptyState")!.IsVisible);
        await Task.Delay(500);
        Assert.False(next.FindControl<OnboardingView>("Onboarding")!.IsVisible);
    }

    [AvaloniaFact]
    public async Task Finishing_with_a_manual_account_saves_both_and_connects_the_drive()
    {
        var (window, view) = await StartAsync();
        Fill(view, "bureau-alice", "alice", MacOS.MacStubs.Password, "Partage", "127.0.0.1", "partage");

        Click(view.FinishButton);
        await Until(() => !view.IsVisible);

        var config = _store.Load();
        Assert.True(config.OnboardingCompleted);
        var credential = Assert.Single(config.Credentials);
        Assert.Equal((CredentialKind.Manual, "alice"), (credential.Kind, credential.Username));
        var target = Assert.Single(config.Targets);
        Assert.Equal(("Partage", "127.0.0.1", "partage", "bureau-alice"), (target.Label, target.Host, target.Share, target.CredentialId));

        var platform = PlatformServices.Create();
        Assert.Equal(MacOS.MacStubs.Password, await platform.Vault.RetrieveAsync("bureau-alice"));
        var connect = window.FindControl<Button>("ConnectButton")!;
        try
        {
            await Until(async () => connect.IsEnabled && await platform.Mounter.ProbeAsync(target) == MountState.Connected, 40);
        }
        finally
        {
            await platform.Mounter.UnmountAsync(target);
        }
    }

    [AvaloniaFact]
    public async Task A_session_account_asks_no_password()
    {
        var (window, view) = await StartAsync();

        view.KindSession.IsChecked = true;
        Assert.False(view.PasswordBlock.IsVisible);
        Assert.True(view.SessionHint.IsVisible);
        Fill(view, "poste", "", "", "Partage", "127.0.0.1", "partage");
        Click(view.FinishButton);
        await Until(() => !view.IsVisible);

        var credential = Assert.Single(_store.Load().Credentials);
        Assert.Equal(CredentialKind.Session, credential.Kind);
        Assert.Null(await PlatformServices.Create().Vault.RetrieveAsync("poste"));
        // La session du poste n'est pas un utilisateur du serveur : la connexion échoue et le dit.
        await Until(() => window.FindControl<Border>("WarningBanner")!.IsVisible, 40);
    }

    [AvaloniaTheory]
    [InlineData(CredentialKind.Manual, "", "alice", "pw", "", "partage", "Msg_LogicalIdRequired")]
    [InlineData(CredentialKind.Manual, "a", "alice", "", "", "partage", "Msg_UserPasswordRequired")]
    [InlineData(CredentialKind.Domain, "a", "alice", "pw", "", "partage", "Msg_DomainFieldsRequired")]
    [InlineData(CredentialKind.Domain, "a", "alice", "pw", "CORP", "", "Msg_DriveFieldsRequired")]
    public async Task An_empty_required_field_is_refused_with_its_message(
        CredentialKind kind, string id, string user, string password, string domain, string share, string messageKey)
    {
        var (_, view) = await StartAsync();
        var finished = false;
        view.Finished += (_, _) => finished = true;

        view.KindDomain.IsChecked = kind == CredentialKind.Domain;
        Fill(view, id, user, password, "Partage", "127.0.0.1", share);
        view.DomainBox.Text = domain;
        Click(view.FinishButton);

        Assert.False(finished);
        Assert.True(view.IsVisible && view.ErrorBanner.IsVisible);
        Assert.Equal(Localizer.Instance[messageKey], view.ErrorText.Text);
    }
}
