using Avalonia.Controls;
using Avalonia.Interactivity;
using NetDriveManager.App.Localization;
using NetDriveManager.Core.Models;

namespace NetDriveManager.App.Views;

/// <summary>
/// Assistant de premier démarrage : la langue, le premier compte et le premier lecteur.
/// MainWindow l'affiche, l'enregistre et connecte à la fin (Finished) ; Skipped le ferme sans rien créer.
/// </summary>
public sealed partial class OnboardingView : UserControl
{
    /// <summary>Le compte et le lecteur saisis, validés.</summary>
    public event EventHandler<OnboardingResult>? Finished;

    /// <summary>L'utilisateur passe l'assistant.</summary>
    public event EventHandler? Skipped;

    // Vrai pendant le chargement et Reset : les choix par défaut sont cochés sans appliquer de langue.
    private bool _resetting = true;

    public OnboardingView()
    {
        InitializeComponent();
        _resetting = false;
    }

    private static string Tr(string key) => Localizer.Instance[key];

    /// <summary>Vide les champs et le message, et revient aux choix par défaut.</summary>
    public void Reset()
    {
        _resetting = true;
        LangSystem.IsChecked = true;
        KindManual.IsChecked = true;
        _resetting = false;
        AccountIdBox.Text = DomainBox.Text = UserBox.Text = PasswordText.Text = string.Empty;
        LabelBox.Text = HostBox.Text = ShareBox.Text = string.Empty;
        ErrorBanner.IsVisible = false;
        ApplyKindUi();
    }

    private AppLanguage SelectedLanguage()
        => LangFr.IsChecked == true ? AppLanguage.Fr
            : LangEn.IsChecked == true ? AppLanguage.En
            : AppLanguage.System;

    private CredentialKind SelectedKind()
        => KindSession.IsChecked == true ? CredentialKind.Session
            : KindDomain.IsChecked == true ? CredentialKind.Domain
            : CredentialKind.Manual;

    private void OnLanguageChanged(object? sender, RoutedEventArgs e)
    {
        // Branché sur Click : le groupe est à jour (l'ancien bouton est déjà décoché).
        if (_resetting || sender is RadioButton { IsChecked: not true })
        {
            return;
        }
        LanguageService.Apply(SelectedLanguage());
    }

    private void OnKindChanged(object? sender, RoutedEventArgs e) => ApplyKindUi();

    /// <summary>Domaine pour un compte de domaine ; pas de mot de passe pour la session du poste.</summary>
    private void ApplyKindUi()
    {
        // Les boutons radio lèvent l'événement pendant le chargement du XAML, avant ces contrôles.
        if (PasswordBlock is null || DomainBlock is null || SessionHint is null)
        {
            return;
        }
        var kind = SelectedKind();
        DomainBlock.IsVisible = kind == CredentialKind.Domain;
        PasswordBlock.IsVisible = kind != CredentialKind.Session;
        SessionHint.IsVisible = kind == CredentialKind.Session;
    }

    private void OnSkipClick(object? sender, RoutedEventArgs e) => Skipped?.Invoke(this, EventArgs.Empty);

    private void OnFinishClick(object? sender, RoutedEventArgs e)
    {
        var id = AccountIdBox.Text?.Trim() ?? string.Empty;
        var kind = SelectedKind();
        var domain = kind == CredentialKind.Domain ? DomainBox.Text?.Trim() ?? string.Empty : string.Empty;
        var user = UserBox.Text?.Trim() ?? string.Empty;
        var password = kind == CredentialKind.Session ? string.Empty : PasswordText.Text ?? string.Empty;
        var label = LabelBox.Text?.Trim() ?? string.Empty;
        var host = HostBox.Text?.Trim() ?? string.Empty;
        var share = ShareBox.Text?.Trim() ?? string.Empty;

        // Mêmes règles que l'éditeur de compte des réglages : la session n'exige que l'identifiant.
        var error =
            id.Length == 0 ? Tr("Msg_LogicalIdRequired")
            : kind == CredentialKind.Domain && (domain.Length == 0 || user.Length == 0 || password.Length == 0) ? Tr("Msg_DomainFieldsRequired")
            : kind == CredentialKind.Manual && (user.Length == 0 || password.Length == 0) ? Tr("Msg_UserPasswordRequired")
            : label.Length == 0 || host.Length == 0 || share.Length == 0 ? Tr("Msg_DriveFieldsRequired")
            : null;
        if (error is not null)
        {
            ErrorText.Text = error;
            ErrorBanner.IsVisible = true;
            // Dans une petite fenêtre le formulaire défile : le message doit rester sous les yeux.
            ErrorBanner.BringIntoView();
            return;
        }

        ErrorBanner.IsVisible = false;
        Finished?.Invoke(this, new OnboardingResult(
            SelectedLanguage(), id, kind, domain, user, password, label, host, share));
    }
}
