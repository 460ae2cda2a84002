/*
 * Main window of a network-drive app: it reads the stored configuration, probes each mount target
 * through the platform services, and fills an observable list of DriveRow cards bound to
 * DrivesList. On load it focuses the main view, refreshes, and then either shows the first-run
 * assistant or connects any drives that are not connected and checks for updates. Each user action
 * (connect one or all, open, disconnect, fix an account conflict) calls the platform mounter or
 * orchestrator and then RefreshAsync. RefreshAsync rebuilds the rows and the target lookup from
 * scratch and redraws the status hero, banners and context chips. Connection failures are kept in
 * _failures across refreshes, so a drive that stays unmounted after a failed connect keeps showing
 * as failed.
 */
using System.Collections.ObjectModel;
using NetDriveManager.App.Localization;
using NetDriveManager.Core;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Notifications;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using NetDriveManager.Core.Models;
using Notification = Avalonia.Controls.Notifications.Notification;

namespace NetDriveManager.App.Views;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// When false, a close requested by the user (reason WindowClosing) is cancelled and the window
    /// is only hidden. Other close reasons always go through.
    /// </summary>
    public bool AllowClose { get; set; }

    /// <summary>
    /// Bound once as DrivesList.ItemsSource in the constructor. RefreshAsync clears and refills it,
    /// so rows are replaced on each refresh, never updated in place.
    /// </summary>
    private readonly ObservableCollection<DriveRow> _rows = new();
    private readonly PlatformServices _platform = PlatformServices.Create();
    /// <summary>
    /// Id-to-target lookup used by the card handlers, whose sender Tag holds the id. It is rebuilt
    /// together with _rows, so an id missing from the last loaded configuration makes those
    /// handlers return early.
    /// </summary>
    private readonly Dictionary<string, MountTarget> _targets = new();
    private UpdateService? _updater;
    /// <summary>
    /// Read by RefreshAsync, which skips the account-conflict check and passes it to each DriveRow,
    /// and by UpdateHero to choose the blue "connecting" state.
    /// </summary>
    private bool _connecting;
    /// <summary>
    /// Together with _connectMax, this shows up in the hero subtitle only when _connectMax &gt; 1
    /// and _connectAttempt &gt; 0.
    /// </summary>
    private int _connectAttempt;
    private int _connectMax;
    /// <summary>
    /// Stays null until Loaded runs, so Toast calls made before that show nothing.
    /// </summary>
    private WindowNotificationManager? _notify;
    /// <summary>Dernier échec de connexion par lecteur (id → message) : la carte affiche « Échec » et la raison.</summary>
    private readonly Dictionary<string, string> _failures = new();

    /// <summary>Diagnostic : permet de simuler les états de montage sans montage réel.</summary>
    internal static Func<MountTarget, MountState>? StateOverride;

    public MainWindow()
    {
        InitializeComponent();
        VersionLink.Text = $"v{AppVersion.Current}";
        DrivesList.ItemsSource = _rows;
        // Config and Onboarding are child views; their events bring control back to this window.
        Config.BackRequested += OnConfigBack;
        Onboarding.Finished += OnOnboardingFinished;
        Onboarding.Skipped += OnOnboardingSkipped;
        // Runs before the window is shown, so a saved size is applied before the first layout.
        RestoreWindowSize();
        Closing += OnWindowClosing;
        // Tunnel routing lets OnKeyDown see keys before the focused child, so Escape and the Ctrl
        // shortcuts work whatever has focus.
        AddHandler(InputElement.KeyDownEvent, OnKeyDown, RoutingStrategies.Tunnel);

        Loaded += async (_, _) =>
        {
            _notify = new WindowNotificationManager(this)
            {
                Position = NotificationPosition.TopRight,
                MaxItems = 3
            };
            // Focus initial pour que les raccourcis clavier fonctionnent
            // sans obliger l'utilisateur à cliquer une première fois.
            MainView.Focus();
            await RefreshAsync();
            // When the assistant is shown, the automatic connect and the update check are skipped;
            // OnOnboardingFinished connects once the assistant is done.
            if (await MaybeShowOnboardingAsync())
            {
                return; // l'assistant reprend le relais ; la connexion démarre à la fin
            }
            // Auto-connect runs only when at least one drive is not connected, so a start with
            // everything already mounted makes no connection attempt.
            if (_rows.Count > 0 && _rows.Any(r => !r.IsConnected))
            {
                await ConnectAllAsync();
            }
            await StartupUpdateCheckAsync();
        };
    }

    /// <summary>Affiche l'assistant de premier démarrage s'il n'a encore jamais été fini.</summary>
    private async Task<bool> MaybeShowOnboardingAsync()
    {
        var config = await new ConfigStore(ConfigStore.DefaultPath()).LoadAsync();
        // Any one of these counts as an existing setup: the completion flag, a stored credential
        // or a stored target.
        if (config.OnboardingCompleted || config.Credentials.Count > 0 || config.Targets.Count > 0)
        {
            return false; // configuration déjà en place
        }

        Onboarding.Reset();
        Onboarding.IsVisible = true;
        return true;
    }

    /// <summary>Enregistre le compte + le lecteur saisis dans l'assistant, puis connecte.</summary>
    private async void OnOnboardingFinished(object? sender, OnboardingResult result)
    {
        // This is an async void event handler, so every exception must be caught here. On failure
        // the error is logged, the assistant is hidden and no connection is attempted.
        try
        {
            var store = new ConfigStore(ConfigStore.DefaultPath());
            var config = await store.LoadAsync();
            config.Language = result.Language;

            var credential = new Credential
            {
                Id = result.AccountId,
                Kind = result.Kind,
                Domain = result.Domain,
                Username = result.Username
            };
            // A Session account has no password, so any secret stored in the vault under this id
            // is deleted rather than written.
            if (result.Kind == CredentialKind.Session)
            {
                await _platform.Vault.DeleteAsync(credential.Id);
            }
            else
            {
                await _platform.Vault.StoreAsync(credential, result.Password);
            }
            // Remove-then-add replaces an entry with the same id, so running the assistant again
            // does not duplicate the account.
            config.Credentials.RemoveAll(c => c.Id == credential.Id);
            config.Credentials.Add(credential);

            // The id is built from host and share, lower-cased, with spaces turned into dashes.
            // For example "NAS" and "My Docs" give "nas-my-docs". The same pair always maps to the
            // same target, which the RemoveAll below replaces.
            var target = new MountTarget
            {
                Id = $"{result.Host}-{result.Share}".ToLowerInvariant().Replace(' ', '-'),
                Label = result.Label,
                Host = result.Host,
                Share = result.Share,
                CredentialId = credential.Id,
                AutoMount = true
            };
            config.Targets.RemoveAll(t => t.Id == target.Id);
            config.Targets.Add(target);

            // The flag is saved together with the account and drive, so MaybeShowOnboardingAsync
            // returns false on the next start.
            config.OnboardingCompleted = true;
            await store.SaveAsync(config);
            AppLog.Info($"Onboarding terminé : compte « {credential.Id} », lecteur « {target.Label} ».");

            // RefreshAsync has to run before ConnectAllAsync so that _rows and _targets contain
            // the new drive.
            Onboarding.IsVisible = false;
            await RefreshAsync();
            await ConnectAllAsync();
        }
        catch (Exception ex)
        {
            AppLog.Error("Échec de l'onboarding : " + ex.Message);
            Onboarding.IsVisible = false;
        }
    }

    /// <summary>
    /// Skipping marks the assistant as completed so it does not come back. If saving fails, the
    /// flag is not persisted and the assistant is shown again on the next start; it is hidden in
    /// both cases.
    /// </summary>
    private async void OnOnboardingSkipped(object? sender, EventArgs e)
    {
        try
        {
            var store = new ConfigStore(ConfigStore.DefaultPath());
            var config = await store.LoadAsync();
            config.OnboardingCompleted = true;
            await store.SaveAsync(config);
        }
        catch (Exception ex)
        {
            AppLog.Warn("Onboarding ignoré, sauvegarde impossible : " + ex.Message);
        }

        Onboarding.IsVisible = false;
    }

    private void OnKeyDown(object? sender, KeyEventArgs e)
    {
        // Echap : fermer un overlay ouvert OU revenir de la config, dans tous les cas.
        if (e.Key == Key.Escape)
        {
            // The overlays are closed one per key press, in this order of priority.
            if (ChangelogOverlay.IsVisible)
            {
                ChangelogOverlay.IsVisible = false;
            }
            else if (DiagOverlay.IsVisible)
            {
                DiagOverlay.IsVisible = false;
            }
            else if (Config.IsVisible)
            {
                // L'écran de configuration affiche une définition/une URL par-dessus :
                // Echap les ferme d'abord, et ne quitte la configuration qu'à vide.
                if (!Config.TryCloseTopOverlay())
                {
                    OnConfigBack(this, EventArgs.Empty);
                }
            }
            else
            {
                // With nothing to close, Escape is left unhandled so other handlers can still
                // receive it.
                return;
            }
            e.Handled = true;
            return;
        }

        // The shortcuts below need either Control or Meta; any other key without one of these
        // modifiers is ignored.
        if (!e.KeyModifiers.HasFlag(KeyModifiers.Control)
            && !e.KeyModifiers.HasFlag(KeyModifiers.Meta))
        {
            return;
        }

        // Ctrl+R reconnects only from the main view; the task is started without awaiting so the
        // key handler returns at once.
        if (e.Key == Key.R && MainView.IsVisible)
        {
            _ = ConnectAllAsync();
            e.Handled = true;
        }
        else if (e.Key == Key.OemComma)
        {
            // Ctrl+comma toggles: it leaves the configuration if that is open, and otherwise opens
            // it.
            if (Config.IsVisible)
            {
                OnConfigBack(this, EventArgs.Empty);
            }
            else
            {
                OnSettingsClick(this, new Avalonia.Interactivity.RoutedEventArgs());
            }
            e.Handled = true;
        }
    }

    /// <summary>
    /// Entry point for the tray, which cannot call the private RefreshAsync.
    /// </summary>
    public async Task RefreshFromTrayAsync() => await RefreshAsync();

    /// <summary>
    /// Brings the window back from both the hidden state (see OnWindowClosing) and the minimized
    /// state, then gives it focus.
    /// </summary>
    public void ShowAndActivate()
    {
        if (!IsVisible)
        {
            Show();
        }
        if (WindowState == WindowState.Minimized)
        {
            WindowState = WindowState.Normal;
        }
        Activate();
    }

    private void OnWindowClosing(object? sender, WindowClosingEventArgs e)
    {
        // The size is saved before deciding whether to hide or close, so it is also kept when the
        // window is only hidden.
        SaveWindowSize();
        if (!AllowClose && e.CloseReason == WindowCloseReason.WindowClosing)
        {
            e.Cancel = true;
            Hide();
        }
    }

    private void RestoreWindowSize()
    {
        try
        {
            var config = new ConfigStore(ConfigStore.DefaultPath()).Load();
            // A saved size smaller than MinWidth or MinHeight is ignored, and the default size
            // from the layout is kept.
            if (config.WindowWidth >= MinWidth && config.WindowHeight >= MinHeight)
            {
                Width = config.WindowWidth;
                Height = config.WindowHeight;
            }
        }
        catch
        {
            // Pas critique : taille par défaut conservée.
        }
    }

    private void SaveWindowSize()
    {
        // Only a normal-state size is saved, so restoring never opens the window at a maximized
        // size.
        if (WindowState != WindowState.Normal)
        {
            return; // ne pas enregistrer une fenêtre maximisée / minimisée
        }

        try
        {
            var store = new ConfigStore(ConfigStore.DefaultPath());
            var config = store.Load();
            config.WindowWidth = Width;
            config.WindowHeight = Height;
            store.Save(config);
        }
        catch
        {
            // Pas critique.
        }
    }

    /// <summary>
    /// Targets are probed one after another with await, so a refresh takes as long as all the
    /// probes together.
    /// </summary>
    private async Task RefreshAsync()
    {
        var config = await new ConfigStore(ConfigStore.DefaultPath()).LoadAsync();
        _rows.Clear();
        _targets.Clear();

        foreach (var target in config.Targets)
        {
            _targets[target.Id] = target;
            // StateOverride est un hook de diagnostic : on ne probe que quand il n'y a PAS d'override.
            var state = StateOverride is { } ov ? ov(target) : await _platform.Mounter.ProbeAsync(target);
            // Un lecteur resté démonté après un échec de connexion s'affiche « Échec », pas « Déconnecté ».
            if (state == MountState.Connected) _failures.Remove(target.Id);
            else if (state == MountState.Disconnected && _failures.ContainsKey(target.Id)) state = MountState.Failed;

            // Conflit de montage : un *autre* compte a déjà ouvert cette ressource
            // (une autre auth écrase la nôtre). Vérifié seulement hors connexion en
            // cours et pour les comptes non Kerberos.
            string? conflictUser = null;
            string? expectedUser = null;
            // The mounted account is queried only for rows actually probed as connected, outside a
            // connect run and without the diagnostic override.
            if (state == MountState.Connected && StateOverride is null && !_connecting)
            {
                var cred = config.Credentials.FirstOrDefault(c => c.Id == target.CredentialId);
                if (cred is { Kind: not CredentialKind.Session })
                {
                    var mounted = await _platform.Mounter.GetMountedUserAsync(target);
                    // A conflict is recorded only when the mounted user is known and UsersMatch
                    // rejects it against the configured username; otherwise both values stay null.
                    if (mounted is not null && !Core.Mounting.AccountMatch.UsersMatch(mounted, cred.Username))
                    {
                        conflictUser = mounted;
                        expectedUser = cred.Username;
                    }
                }
            }
            // The last failure message, or null if there is none, goes to the card so that it can
            // show why the drive failed.
            _rows.Add(new DriveRow(target, state, _connecting, conflictUser, expectedUser, _failures.GetValueOrDefault(target.Id)));
        }

        // Masquer le bandeau d'avertissement one-shot dès que tous les lecteurs sont
        // enfin connectés.
        if (_rows.Count > 0 && _rows.All(r => r.IsConnected))
        {
            WarningBanner.IsVisible = false;
        }

        // One conflict uses the singular text; for example 3 conflicts give the plural text
        // formatted with 3.
        var conflicts = _rows.Count(r => r.HasConflict);
        ConflictBanner.IsVisible = conflicts > 0;
        if (conflicts > 0)
        {
            ConflictText.Text = conflicts == 1
                ? Tr("Msg_ConflictSingular")
                : Tr("Msg_ConflictPlural", conflicts);
        }

        var hasTargets = _rows.Count > 0;
        EmptyState.IsVisible = !hasTargets;
        StatusHero.IsVisible = hasTargets;
        ConnectButton.IsVisible = hasTargets;
        UpdateHero();
        StatusText.Text = hasTargets ? string.Empty : Tr("Main_EmptyTitle");

        // Barre de contexte : profil actif + état du démarrage automatique.
        ProfileChip.IsVisible = !string.IsNullOrWhiteSpace(config.ProfileName);
        ProfileChipText.Text = config.ProfileName ?? string.Empty;
        // The autostart chip reflects whether the platform trigger is installed, and is checked
        // again on each refresh.
        var onStartup = await _platform.Trigger.IsInstalledAsync();
        AutostartChipText.Text = onStartup ? Tr("Msg_AutostartOn") : Tr("Msg_AutostartOff");
        AutostartDot.Fill = onStartup ? Green : Gray;
    }

    /// <summary>
    /// The icon key must exist in the application resources; a missing key causes an exception
    /// here.
    /// </summary>
    private static Geometry Geo(string key) =>
        (Geometry)Application.Current!.FindResource(key)!;

    /// <summary>
    /// Chooses one of three hero states. For example, with _connecting set and 2 of 3 drives
    /// connected, it shows blue "connecting" with an attempt counter when the maximum is above 1.
    /// With 3 of 3 it shows green even during a connect run, and otherwise amber with the count of
    /// disconnected drives.
    /// </summary>
    private void UpdateHero()
    {
        if (_rows.Count == 0)
        {
            return;
        }

        var connected = _rows.Count(r => r.IsConnected);
        var total = _rows.Count;

        if (_connecting && connected < total)
        {
            HeroBadge.Background = BlueBg;
            HeroIcon.Data = Geo("IconRefresh");
            HeroIcon.Fill = Blue;
            HeroTitle.Text = Tr("Msg_Connecting");
            HeroSubtitle.Text = _connectMax > 1 && _connectAttempt > 0
                ? Tr("Msg_HeroSubAttempt", connected, total, _connectAttempt, _connectMax)
                : Tr("Msg_HeroSubWait", connected, total);
        }
        else if (connected == total)
        {
            HeroBadge.Background = GreenBg;
            HeroIcon.Data = Geo("IconCheck");
            HeroIcon.Fill = Green;
            HeroTitle.Text = Tr("Msg_AllConnected");
            HeroSubtitle.Text = Tr("Msg_DrivesAccessible", total);
        }
        else
        {
            HeroBadge.Background = AmberBg;
            HeroIcon.Data = Geo("IconAlert");
            HeroIcon.Fill = Amber;
            HeroTitle.Text = Tr("Msg_DrivesDisconnected", total - connected);
            HeroSubtitle.Text = Tr("Msg_HeroSubReconnect", connected, total);
        }
    }

    private void OnDriveRowPressed(object? sender, PointerPressedEventArgs e)
    {
        // The card's Tag holds the drive id that RefreshAsync put into the row.
        if (sender is Border { Tag: string id })
        {
            _ = ActOnDriveAsync(id);
        }
    }

    private void OnDriveRowKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter || e.Key == Key.Space)
        {
            if (sender is Border { Tag: string id })
            {
                _ = ActOnDriveAsync(id);
                e.Handled = true;
            }
        }
    }

    /// <summary>
    /// A connected row opens the drive, and that includes a row with a conflict. Any other state,
    /// such as disconnected or failed, starts a connection.
    /// </summary>
    private async Task ActOnDriveAsync(string id)
    {
        var row = _rows.FirstOrDefault(r => r.Id == id);
        if (row is { IsConnected: true } && _targets.TryGetValue(id, out var target))
        {
            AppLog.Info($"Ouverture du lecteur « {target.Label} ».");
            await _platform.Mounter.OpenAsync(target);
        }
        else
        {
            await ConnectOneAsync(id);
        }
    }

    private async Task ConnectOneAsync(string id)
    {
        if (!_targets.TryGetValue(id, out var target))
        {
            return;
        }

        StatusText.Text = Tr("Msg_ConnectingDrive", target.Label);
        // Credentials are loaded again from disk so that changes made in the configuration screen
        // are used.
        var config = await new ConfigStore(ConfigStore.DefaultPath()).LoadAsync();
        var result = await _platform.CreateOrchestrator()
            .ConnectAsync(target, config.Credentials, silentOnly: true);
        // This records the result before the refresh, so a failed drive is shown as failed and not
        // as disconnected.
        RememberResults([result]);
        StatusText.Text = result.Message;
        Toast(result.Ok
            ? Tr("Msg_DriveConnected", target.Label)
            : Tr("Msg_DriveConnectFailed", result.Message),
            result.Ok ? NotificationType.Success : NotificationType.Error);
        await RefreshAsync();
        // The warning text is rewritten only while its banner is already visible.
        if (WarningBanner.IsVisible) UpdateWarningText();
    }

    /// <summary>Corrige un conflit de compte : remonte le lecteur sous le bon compte.</summary>
    private async void OnDriveFixConflictClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (sender is not Button { Tag: string id } || !_targets.TryGetValue(id, out var target))
        {
            return;
        }

        AppLog.Info($"Correction de conflit : remontage de « {target.Label} » avec le compte configuré.");
        // Un partage déjà monté n'est pas remonté : démonter d'abord celui de l'autre compte.
        await _platform.Mounter.UnmountAsync(target);
        // ConnectOneAsync affiche déjà le résultat en ligne d'état.
        await ConnectOneAsync(id);
    }

    /// <summary>Corrige tous les lecteurs en conflit en une seule action.</summary>
    private async void OnFixAllConflictsClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // The ids are copied into a list first, because the refresh inside ConnectAllAsync
        // replaces _rows.
        var ids = _rows.Where(r => r.HasConflict).Select(r => r.Id).ToList();
        if (ids.Count == 0)
        {
            return;
        }

        AppLog.Info($"Correction de {ids.Count} conflit(s) de montage (écrasement).");
        StatusText.Text = Tr("Msg_FixingConflicts");

        // Démonter d'abord tous les conflits, puis un seul « Tout connecter » remonte
        // tout sous les bons comptes.
        foreach (var conflictId in ids)
        {
            if (_targets.TryGetValue(conflictId, out var target))
            {
                await _platform.Mounter.UnmountAsync(target);
            }
        }

        await ConnectAllAsync();
    }

    private void OnDriveConnectClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (sender is Button { Tag: string id })
        {
            _ = ConnectOneAsync(id);
        }
    }

    private void OnDriveOpenClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (sender is Button { Tag: string id } && _targets.TryGetValue(id, out var target))
        {
            AppLog.Info($"Ouverture du lecteur « {target.Label} ».");
            // The open is started without awaiting, so the click handler returns at once.
            _ = _platform.Mounter.OpenAsync(target);
        }
    }

    private async void OnDriveDisconnectClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (sender is not Button { Tag: string id } || !_targets.TryGetValue(id, out var target))
        {
            return;
        }

        StatusText.Text = Tr("Msg_DisconnectingDrive", target.Label);
        var result = await _platform.Mounter.UnmountAsync(target);
        // The stored failure is cleared whatever the unmount result, so the card shows the probed
        // state and not "Failed".
        _failures.Remove(id);
        AppLog.Info($"Déconnexion de « {target.Label} » : {result.Message}");
        StatusText.Text = result.Message;
        // Only a Failed state counts as an error; any other resulting state shows the
        // informational "disconnected" toast.
        var failed = result.State == MountState.Failed;
        Toast(failed
            ? Tr("Msg_DriveDisconnectFailed", result.Message)
            : Tr("Msg_DriveDisconnected", target.Label),
            failed ? NotificationType.Error : NotificationType.Information);
        await RefreshAsync();
    }

    private async void OnConnectClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        => await ConnectAllAsync();

    /// <summary>Retient le dernier échec de chaque lecteur ; une réussite l'efface.</summary>
    private void RememberResults(IEnumerable<MountResult> results)
    {
        foreach (var r in results)
        {
            // Entries are keyed by target id. A success removes the entry and a failure overwrites
            // it, so only the latest message is kept.
            if (r.Ok) _failures.Remove(r.Target.Id);
            else _failures[r.Target.Id] = r.Message;
        }
    }

    private static string Tr(string key) => Localizer.Instance[key];

    /// <summary>
    /// Formats with the current culture. For example Tr("Msg_ConflictPlural", 3) puts 3 into the
    /// localized template.
    /// </summary>
    private static string Tr(string key, params object[] args)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, Localizer.Instance[key], args);

    private void Toast(string message, NotificationType type = NotificationType.Information)
    {
        // Toasts have no title and close after 3 seconds; the manager shows at most 3 at a time.
        _notify?.Show(new Notification(null, message, type, TimeSpan.FromSeconds(3)));
    }

    private async void OnSettingsClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        AppLog.Info("Ouverture de l'écran Configuration.");
        // The main view is hidden before the configuration is activated, so the two screens are
        // never both visible.
        MainView.IsVisible = false;
        Config.IsVisible = true;
        await Config.ActivateAsync();
    }

    /// <summary>Cliquer la barre de contexte ouvre Settings sur l'onglet concerné.</summary>
    private async void OnProfileChipClick(object? sender, PointerPressedEventArgs e)
    {
        MainView.IsVisible = false;
        Config.IsVisible = true;
        await Config.ActivateAsync();
        // The tab is selected after ActivateAsync has finished, so the activation does not reset
        // the chosen tab.
        Config.ShowProfilesTab();
    }

    private async void OnAutostartChipClick(object? sender, PointerPressedEventArgs e)
    {
        MainView.IsVisible = false;
        Config.IsVisible = true;
        await Config.ActivateAsync();
        Config.ShowSystemTab();
    }
}
