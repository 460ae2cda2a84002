/*
 * Code-behind for the settings view that covers notification and analytics toggles, named
 * profiles, JSON import and export of the configuration, the rename and confirm overlays, the log
 * viewer, and the drive and account lists with the new-drive form. Handlers change the shared
 * _config, save it through TrySaveConfigAsync, and then rebuild the _drives and _accounts
 * collections from it with RefreshDrives and RefreshAccounts. The rename and confirm overlays keep
 * their pending work in fields (_renameKind, _renameOldName, _confirmAction), so each Open or Ask
 * call must come before the matching confirm handler. Drive-letter suggestions combine the letters
 * the platform inventory reports as used with those of the other configured targets.
 */
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using NetDriveManager.Core;
using NetDriveManager.Core.Models;

namespace NetDriveManager.App.Views;

public sealed partial class ConfigView : UserControl
{
    /// <summary>Bascule les notifications système (opt-in, persistée dans <c>config.json</c>).</summary>
    private async void OnNotificationsToggled(object? sender, RoutedEventArgs e)
    {
        // While the suppress flag is set, the handler returns without touching the config or
        // saving it.
        if (_suppressNotificationsToggle) return;

        // IsChecked is a nullable bool, so an indeterminate state counts as off.
        _config.NativeNotifications = NotificationsCheck.IsChecked == true;
        // If the save fails, the handler stops before logging or updating the status text, but the
        // in-memory flag keeps its new value.
        if (!await TrySaveConfigAsync()) return;
        AppLog.Info("Notifications natives " + (_config.NativeNotifications ? "activées" : "désactivées") + ".");
        StatusText.Text = _config.NativeNotifications ? Tr("Msg_NotificationsOn") : Tr("Msg_NotificationsOff");
    }

    private async void OnAnalyticsToggled(object? sender, RoutedEventArgs e)
    {
        // While the suppress flag is set, the handler returns before the config, the install id or
        // telemetry are touched.
        if (_suppressAnalyticsToggle) return;

        var optIn = AnalyticsCheck.IsChecked == true;
        _config.AnalyticsOptIn = optIn;
        if (optIn)
        {
            // An install id that is still valid is kept across opt-in toggles, and a new one is
            // generated only when the current value fails validation.
            if (!NetDriveManager.Core.Telemetry.InstallIdentity.IsValid(_config.InstallId))
            {
                _config.InstallId = NetDriveManager.Core.Telemetry.InstallIdentity.New();
            }
        }
        else
        {
            // Opting out drops the install id, so a later opt-in starts from an invalid id and
            // gets a new one.
            _config.InstallId = null;
        }

        if (!await TrySaveConfigAsync()) return;
        AppLog.Info("Statistiques d'usage " + (optIn ? "activées (opt-in)" : "désactivées") + ".");
        StatusText.Text = optIn ? Tr("Msg_AnalyticsOn") : Tr("Msg_AnalyticsOff");
        if (optIn)
        {
            // The usage report is sent only after the config with the opt-in and install id has
            // been saved.
            await TelemetryCoordinator.SendUsageIfOptedInAsync(_config).ConfigureAwait(true);
        }
    }

    private async void OnPrivacyPolicyClick(object? sender, PointerPressedEventArgs e)
    {
        // Without a top-level window there is no launcher, and the click does nothing.
        var top = TopLevel.GetTopLevel(this);
        if (top is not null)
        {
            await top.Launcher.LaunchUriAsync(new Uri(TelemetryCoordinator.PrivacyPolicy)).ConfigureAwait(true);
        }
    }

    private void ShowCurrentVersion()
    {
        // The badge, the hint text and the footer all go back to the running version, and the
        // apply button is hidden until a newer version is offered.
        SetBadge(UpdateBadge, UpdateBadgeText, Tone.Neutral, "v" + AppVersion.Current);
        UpdateVersionText.Text = Tr("Msg_UpdateCheckHint");
        UpdateApplyButton.IsVisible = false;
        FooterVersion.Text = "v" + AppVersion.Current;
    }

    // --- Liens : pied de page + carte « Créé par » (À propos) ---
    private async void OnGarrarixLinkClick(object? sender, PointerPressedEventArgs e)
    {
        // The link is opened with the platform's shell command, and on platforms other than macOS
        // and Windows the click does nothing.
        if (OperatingSystem.IsMacOS())
        {
            await ProcessRunner.RunAsync("open", new[] { "https://garrarix.com" }).ConfigureAwait(true);
        }
        else if (OperatingSystem.IsWindows())
        {
            await ProcessRunner.RunAsync("explorer", new[] { "https://garrarix.com" }).ConfigureAwait(true);
        }
    }

    private void RefreshProfiles()
    {
        // The list is built once so that the combo source and the visibility count come from the
        // same snapshot.
        var profiles = _profiles.List().ToList();
        ProfilesCombo.ItemsSource = profiles;
        SavedProfilesSection.IsVisible = profiles.Count > 0;
    }

    private void OnSystemSectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (SecAppearance is null)
        {
            // Before initialization finishes the panel fields are null, and indexing them would
            // throw.
            return; // déclenché avant la fin de InitializeComponent
        }

        // The panel order must match the item order of SystemSections, because the selected index
        // picks the one visible panel; an index of -1 hides them all.
        var panels = new Control[] { SecAppearance, SecStartup, SecAutoRemount, SecUpdates, SecNotifications, SecPrivacy, SecNetworkPerf };
        for (var i = 0; i < panels.Length; i++)
        {
            panels[i].IsVisible = i == SystemSections.SelectedIndex;
        }
    }

    private async void OnProfileSaveClick(object? sender, RoutedEventArgs e)
    {
        var name = ProfileNameBox.Text?.Trim();
        if (string.IsNullOrEmpty(name))
        {
            ShowProfile(Tr("Msg_ProfileNameRequired"));
            return;
        }

        // The previous name is kept so the in-memory config can be restored if the profile store
        // rejects the save.
        var previous = _config.ProfileName;
        _config.ProfileName = name;
        try
        {
            await _profiles.SaveAsync(name, _config).ConfigureAwait(true);
        }
        catch (Exception ex) when (ex is InvalidOperationException or IOException)
        {
            _config.ProfileName = previous;
            ShowProfile(ex.Message);
            return;
        }
        // The active profile name is also written to the main config, and the save result does not
        // stop the list refresh and the messages.
        await TrySaveConfigAsync();
        RefreshProfiles();
        ProfilesCombo.SelectedItem = name;
        ProfileNameBox.Text = string.Empty;
        AppLog.Info($"Profil « {name} » enregistré et activé.");
        ShowProfile(Tr("Msg_ProfileSaved", name));
    }

    private async void OnProfileLoadClick(object? sender, RoutedEventArgs e)
    {
        if (ProfilesCombo.SelectedItem is not string name)
        {
            ShowProfile(Tr("Msg_ProfileSelectToLoad"));
            return;
        }

        // The loaded profile replaces the whole in-memory config, so the drive and account lists
        // are rebuilt from it just after.
        _config = await _profiles.LoadAsync(name).ConfigureAwait(true);
        _config.ProfileName = name; // le profil chargé reste actif (persisté via la sauvegarde ci-dessous)
        await TrySaveConfigAsync();
        RefreshDrives();
        RefreshAccounts();
        AppLog.Info($"Profil « {name} » chargé et activé ({_config.Targets.Count} lecteur(s), {_config.Credentials.Count} compte(s)).");
        ShowProfile(Tr("Msg_ProfileLoaded", name));
    }

    private void OnProfileDeleteClick(object? sender, RoutedEventArgs e)
    {
        if (ProfilesCombo.SelectedItem is not string name)
        {
            ShowProfile(Tr("Msg_ProfileSelectToDelete"));
            return;
        }

        // Deletion is deferred to the confirm overlay, and the lambda captures the name selected
        // at click time.
        AskConfirm(Tr("Msg_ProfileDeleteConfirm", name), Tr("Settings_Delete"), () =>
        {
            _profiles.Delete(name);
            RefreshProfiles();
            AppLog.Info($"Profil « {name} » supprimé.");
            ShowProfile(Tr("Msg_ProfileDeleted", name));
        });
    }

    private async void OnConfigExportClick(object? sender, RoutedEventArgs e)
    {
        // Without a top-level window or storage provider, the export is skipped silently.
        var provider = TopLevel.GetTopLevel(this)?.StorageProvider;
        if (provider is null)
        {
            return;
        }

        var file = await provider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = Tr("Msg_ExportConfigTitle"),
            SuggestedFileName = "netdrivemanager-config.json",
            DefaultExtension = "json",
            FileTypeChoices = new[] { new FilePickerFileType(Tr("Msg_ConfigJsonType")) { Patterns = new[] { "*.json" } } },
        }).ConfigureAwait(true);

        // A cancelled picker gives a null file, and a file with no local path is also skipped, so
        // nothing is written in either case.
        if (file?.TryGetLocalPath() is { } path)
        {
            await ProfileManager.ExportAsync(_config, path).ConfigureAwait(true);
            AppLog.Info("Configuration exportée (sans mot de passe).");
            ShowProfile(Tr("Msg_ConfigExported", path));
        }
    }

    private async void OnConfigImportClick(object? sender, RoutedEventArgs e)
    {
        var provider = TopLevel.GetTopLevel(this)?.StorageProvider;
        if (provider is null)
        {
            return;
        }

        var files = await provider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = Tr("Msg_ImportConfigTitle"),
            AllowMultiple = false,
            FileTypeFilter = new[] { new FilePickerFileType(Tr("Msg_ConfigJsonType")) { Patterns = new[] { "*.json" } } },
        }).ConfigureAwait(true);

        // An empty result means the picker was cancelled.
        if (files.Count == 0 || files[0].TryGetLocalPath() is not { } path)
        {
            return;
        }

        try
        {
            // The config is replaced only when ImportAsync returns, so a JSON or IO failure leaves
            // the current config and lists as they were.
            _config = await ProfileManager.ImportAsync(path).ConfigureAwait(true);
            await TrySaveConfigAsync();
            RefreshDrives();
            RefreshAccounts();
            AppLog.Info($"Configuration importée et activée ({_config.Targets.Count} lecteur(s), {_config.Credentials.Count} compte(s)).");
            ShowProfile(Tr("Msg_ConfigImported"));
        }
        catch (Exception ex) when (ex is JsonException or IOException)
        {
            ShowProfile(Tr("Msg_ImportFailed", ex.Message));
        }
    }

    private void ShowProfile(string message)
    {
        ProfileMessage.Text = message;
        ProfileMessage.IsVisible = true;
    }

    // --- Renommage (profil / compte) ---
    private void OpenRename(RenameKind kind, string oldName, string title, string label)
    {
        // The kind and the old name stay in fields until OnRenameConfirm reads them to choose the
        // profile or account path.
        _renameKind = kind;
        _renameOldName = oldName;
        RenameTitle.Text = title;
        RenameLabel.Text = label;
        RenameBox.Text = oldName;
        RenameError.IsVisible = false;
        RenameOverlay.IsVisible = true;
        // The box is pre-filled with the old name and fully selected, so typing replaces it at
        // once.
        RenameBox.Focus();
        RenameBox.SelectAll();
    }

    private void OnRenameCancel(object? sender, RoutedEventArgs e) => RenameOverlay.IsVisible = false;

    private void OnProfileRenameClick(object? sender, RoutedEventArgs e)
    {
        if (ProfilesCombo.SelectedItem is not string name)
        {
            ShowProfile(Tr("Msg_ProfileSelectToRename"));
            return;
        }

        OpenRename(RenameKind.Profile, name, Tr("Msg_RenameProfileTitle"), Tr("Msg_RenameProfileLabel"));
    }

    private void OnRenameAccountClick(object? sender, RoutedEventArgs e)
    {
        // The account id comes from the button's Tag, and a button without a string Tag is
        // ignored.
        if (sender is Button { Tag: string account })
        {
            OpenRename(RenameKind.Account, account, Tr("Msg_RenameAccountTitle"), Tr("Msg_RenameAccountLabel"));
        }
    }

    private async void OnRenameConfirm(object? sender, RoutedEventArgs e)
    {
        var newName = RenameBox.Text?.Trim() ?? string.Empty;
        // A name made only of whitespace trims to empty and is refused here, before either rename
        // path runs.
        if (string.IsNullOrEmpty(newName))
        {
            RenameError.Text = Tr("Msg_NameRequired");
            RenameError.IsVisible = true;
            return;
        }

        var success = _renameKind == RenameKind.Profile
            ? await RenameProfileAsync(_renameOldName, newName).ConfigureAwait(true)
            : await RenameAccountAsync(_renameOldName, newName).ConfigureAwait(true);

        // On failure the overlay stays open, so the error that the rename method set stays
        // visible.
        if (success)
        {
            RenameOverlay.IsVisible = false;
        }
    }

    private async Task<bool> RenameProfileAsync(string oldName, string newName)
    {
        try
        {
            await _profiles.RenameAsync(oldName, newName).ConfigureAwait(true);
        }
        catch (Exception ex) when (ex is InvalidOperationException or IOException)
        {
            RenameError.Text = ex.Message;
            RenameError.IsVisible = true;
            return false;
        }

        // The active profile name follows the rename only when it matches the old name exactly
        // (ordinal).
        if (string.Equals(_config.ProfileName, oldName, StringComparison.Ordinal))
        {
            _config.ProfileName = newName; // persisté pour que le profil actif suive le renommage
            await TrySaveConfigAsync();
        }

        RefreshProfiles();
        ProfilesCombo.SelectedItem = newName;
        AppLog.Info($"Profil « {oldName} » renommé en « {newName} ».");
        ShowProfile(Tr("Msg_ProfileRenamed", newName));
        return true;
    }

    private async Task<bool> RenameAccountAsync(string oldId, string newId)
    {
        // An identical id counts as success, so the overlay closes without touching the vault or
        // the config.
        if (string.Equals(oldId, newId, StringComparison.Ordinal))
        {
            return true; // aucun changement
        }

        // This duplicate test ignores case, so a rename that only changes letter case, such as bob
        // to Bob, matches the account itself and is refused.
        if (_config.Credentials.Any(c => string.Equals(c.Id, newId, StringComparison.OrdinalIgnoreCase)))
        {
            RenameError.Text = Tr("Msg_AccountAlreadyExists", newId);
            RenameError.IsVisible = true;
            return false;
        }

        // The lookup uses ordinal equality, unlike the case-insensitive duplicate test above.
        var cred = _config.Credentials.FirstOrDefault(c => c.Id == oldId);
        if (cred is null)
        {
            RenameError.Text = Tr("Msg_AccountNotFound");
            RenameError.IsVisible = true;
            return false;
        }

        // Déplace le mot de passe du coffre (les sessions SSO n'en ont pas).
        if (cred.Kind != CredentialKind.Session)
        {
            // The secret is copied under the new id before the old entry is deleted. If no secret
            // is found, the old id is still deleted and nothing is stored under the new one. A vault
            // that refuses keeps the account as it was and shows its error in the dialog.
            try
            {
                var secret = await _platform.Vault.RetrieveAsync(oldId).ConfigureAwait(true);
                if (secret is not null)
                {
                    await _platform.Vault.StoreAsync(new Credential { Id = newId, Kind = cred.Kind, Domain = cred.Domain, Username = cred.Username }, secret).ConfigureAwait(true);
                }

                await _platform.Vault.DeleteAsync(oldId).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                RenameError.Text = ex.Message;
                RenameError.IsVisible = true;
                return false;
            }
        }

        // The id and the drive links are changed in memory only after the vault step succeeds, so
        // a vault error leaves the config untouched.
        cred.Id = newId;
        // Targets are matched to the old id with ordinal equality, the same as the credential
        // lookup.
        foreach (var t in _config.Targets.Where(t => t.CredentialId == oldId))
        {
            t.CredentialId = newId; // lie les lecteurs au nouveau nom de compte
        }

        // The result still returns true when the save fails, so the overlay closes, and only the
        // success status text is skipped.
        var saved = await TrySaveConfigAsync();
        RefreshAccounts();
        RefreshDrives();
        AppLog.Info($"Compte « {oldId} » renommé en « {newId} » (lecteurs liés mis à jour).");
        if (saved) StatusText.Text = Tr("Msg_AccountRenamed", newId);
        return true;
    }

    private void AskConfirm(string message, string confirmLabel, Action onConfirm)
    {
        ConfirmMessage.Text = message;
        ConfirmButton.Content = confirmLabel;
        // Only one pending action is kept, so a second AskConfirm before an answer replaces the
        // first.
        _confirmAction = onConfirm;
        ConfirmOverlay.IsVisible = true;
    }

    private void OnConfirmCancel(object? sender, RoutedEventArgs e)
    {
        ConfirmOverlay.IsVisible = false;
        _confirmAction = null;
    }

    private void OnConfirmYes(object? sender, RoutedEventArgs e)
    {
        // The field is cleared and the overlay hidden before the action runs, so an action that
        // opens a new confirmation keeps its own pending action.
        var action = _confirmAction;
        _confirmAction = null;
        ConfirmOverlay.IsVisible = false;
        action?.Invoke();
    }

    private void RefreshLog()
    {
        var content = AppLog.ReadRecent(1000);
        // The placeholder text is shown when the log content is null or empty.
        LogBox.Text = string.IsNullOrEmpty(content) ? Tr("Msg_LogEmpty") : content;
        // The caret goes to the end of the text, after the placeholder check, so the box shows the
        // end of the log.
        LogBox.CaretIndex = LogBox.Text.Length; // les nouvelles lignes restent visibles
    }

    private void OnLogRefreshClick(object? sender, RoutedEventArgs e) => RefreshLog();

    private void OnLogClearClick(object? sender, RoutedEventArgs e)
    {
        // The log is cleared first and then reloaded, so the box shows the empty-log placeholder
        // at once.
        AppLog.Clear();
        RefreshLog();
    }

    private async void OnLogOpenClick(object? sender, RoutedEventArgs e)
    {
        var path = AppLog.LogFilePath;
        // The log file opens with open on macOS and notepad on Windows, and on other platforms
        // nothing happens.
        if (OperatingSystem.IsMacOS())
        {
            await ProcessRunner.RunAsync("open", new[] { path }).ConfigureAwait(true);
        }
        else if (OperatingSystem.IsWindows())
        {
            await ProcessRunner.RunAsync("notepad", new[] { path }).ConfigureAwait(true);
        }
    }

    private void RefreshDrives()
    {
        _drives.Clear();
        foreach (var target in _config.Targets)
        {
            // The UNC path is built from host and share, for example host nas and share docs give
            // \\nas\docs.
            var unc = "\\\\" + target.Host + "\\" + target.Share;
            // With a drive letter the second line gets that letter, a colon and two spaces before
            // the path, for example Z:  \\nas\docs.
            var secondary = string.IsNullOrEmpty(target.DriveLetter) ? unc : target.DriveLetter + ":  " + unc;
            _drives.Add(new DriveRow(target.Id, target.Label, secondary));
        }

        DrivesEmpty.IsVisible = _drives.Count == 0;
        DrivesList.IsVisible = _drives.Count != 0;
        DrivesCount.Text = _drives.Count == 0 ? Tr("Msg_DrivesCountNone") : Tr("Msg_DrivesCount", _drives.Count);
    }

    private void RefreshAccounts()
    {
        _accounts.Clear();
        foreach (var cred in _config.Credentials)
        {
            string detail;
            if (cred.Kind == CredentialKind.Session)
            {
                // Session accounts show a fixed label instead of domain and user.
                detail = Tr("Msg_AccountSessionSso");
            }
            else
            {
                detail = !string.IsNullOrEmpty(cred.Domain) ? cred.Domain + "\\" + cred.Username : cred.Username;
            }

            // The avatar letter is the first character of the id in upper case, for example alice
            // gives A.
            _accounts.Add(new AccountRow(cred.Id, detail, cred.Id[..1].ToUpperInvariant()));
        }

        AccountsEmpty.IsVisible = _accounts.Count == 0;
        AccountsList.IsVisible = _accounts.Count != 0;
        AccountsCount.Text = _accounts.Count == 0 ? Tr("Msg_AccountsCountNone") : Tr("Msg_AccountsCount", _accounts.Count);
    }

    // --- Éditeur (lecteur / compte) ---
    private void OpenEditor(EditorMode mode, string title)
    {
        // The mode picks which form is visible and is kept in _mode for later handlers.
        _mode = mode;
        EditorTitle.Text = title;
        DriveForm.IsVisible = mode == EditorMode.Drive;
        AccountForm.IsVisible = mode == EditorMode.Account;
        EditorError.IsVisible = false;
        Editor.IsVisible = true;
    }

    private void OnEditorCancel(object? sender, RoutedEventArgs e) => Editor.IsVisible = false;

    // --- Formulaire « Nouveau lecteur » ---

    private void OnAddDriveClick(object? sender, RoutedEventArgs e)
    {
        // A null editing id marks a new drive, so in AvailableDriveLetters no target is skipped
        // and every configured letter counts as taken.
        _editingId = null;
        // The chained assignment clears label, host, share and pinned IP together.
        TgtLabel.Text = TgtHost.Text = TgtShare.Text = TgtPinnedIp.Text = string.Empty;
        TgtAutoMount.IsChecked = true;
        PopulateDriveSuggestions(currentLetter: null);

        var accounts = _config.Credentials.Select(c => c.Id).ToList();
        TgtCredential.ItemsSource = accounts;
        // The first account is selected by default, and when there are none the combo is disabled
        // and a hint is shown.
        TgtCredential.SelectedItem = accounts.FirstOrDefault();
        NoAccountHint.IsVisible = accounts.Count == 0;
        TgtCredential.IsEnabled = accounts.Count != 0;

        OpenEditor(EditorMode.Drive, Tr("Msg_NewDrive"));
    }

    /// <summary>
    /// Alimente les listes de suggestion dérivées de la config : hôtes déjà utilisés, IP épinglées
    /// existantes et lettres de lecteur disponibles (sans les lettres déjà prises).
    /// </summary>
    private void PopulateDriveSuggestions(string? currentLetter)
    {
        // Drive letters are offered only on Windows.
        DriveLetterPanel.IsVisible = OperatingSystem.IsWindows();

        // Hosts and pinned IPs are distinct without regard to case and sorted the same way, with
        // blank values dropped.
        TgtHost.ItemsSource = _config.Targets.Select(t => t.Host)
            .Where(h => !string.IsNullOrWhiteSpace(h))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(h => h, StringComparer.OrdinalIgnoreCase)
            .ToList();

        TgtPinnedIp.ItemsSource = _config.Targets.Where(t => !string.IsNullOrWhiteSpace(t.PinnedIp))
            .Select(t => t.PinnedIp)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(ip => ip, StringComparer.OrdinalIgnoreCase)
            .ToList();

        var letters = AvailableDriveLetters(currentLetter);
        TgtDrive.ItemsSource = letters;
        // Index 0 always holds the no-letter entry, so a new drive starts with no letter; an
        // existing letter such as e is shown as E:, which AvailableDriveLetters always keeps in
        // the list.
        TgtDrive.SelectedItem = string.IsNullOrEmpty(currentLetter) ? letters[0] : $"{char.ToUpperInvariant(currentLetter[0])}:";
    }

    private System.Collections.Generic.List<string> AvailableDriveLetters(string? currentLetter)
    {
        // Letters the system already uses come first; the other targets' letters are then added,
        // leaving out the drive being edited so its own letter stays free.
        var used = new System.Collections.Generic.HashSet<char>(_platform.Inventory.UsedDriveLetters());
        foreach (var t in _config.Targets)
        {
            if (t.Id != _editingId && !string.IsNullOrEmpty(t.DriveLetter))
            {
                used.Add(char.ToUpperInvariant(t.DriveLetter[0]));
            }
        }

        var letters = new System.Collections.Generic.List<string> { Tr("Settings_DriveLetterNone") };
        // Only D through Z are offered, each free letter in the form X:.
        for (var letter = 'D'; letter <= 'Z'; letter++)
        {
            if (!used.Contains(letter))
            {
                letters.Add($"{letter}:");
            }
        }

        if (!string.IsNullOrEmpty(currentLetter))
        {
            var current = $"{char.ToUpperInvariant(currentLetter[0])}:";
            if (!letters.Contains(current))
            {
                // If the edited drive's letter is already taken, for example because it is
                // mounted, it is put back just after the no-letter entry.
                letters.Insert(1, current); // lettre déjà utilisée par ce lecteur : reste proposée
            }
        }

        return letters;
    }

    /// <summary>
    /// Suggestion assistée : si l'hôte saisi correspond à un lecteur déjà configuré avec une IP
    /// épinglée, elle est pré-remplie (jamais écrasée — l'utilisateur garde le dernier mot).
    /// </summary>
    private void SuggestPinnedIpForHost()
    {
        var host = TgtHost.Text?.Trim();
        // A pinned IP that the user has already typed is never replaced, and an empty host gives
        // no lookup.
        if (string.IsNullOrEmpty(host) || !string.IsNullOrWhiteSpace(TgtPinnedIp.Text))
        {
            return;
        }

        // The first target in config order with the same host (ignoring case) and a pinned IP
        // supplies the value.
        var match = _config.Targets.FirstOrDefault(t =>
            string.Equals(t.Host, host, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(t.PinnedIp));
        if (match is not null)
        {
            TgtPinnedIp.Text = match.PinnedIp;
        }
    }

    /// <summary>
    /// Plage strictement réservée aux tests d'intégration : un loopback comme serveur épinglé
    /// court-circuite la résolution DNS et fait pointer le montage réel sur le service SMB
    /// éphémère de la suite. Aucune IP réseau réelle ne tombe dans cette plage.
    /// </summary>
    private static bool IsLoopback(string ip) =>
        ip == "::1" || ip == "0:0:0:0:0:0:0:1" || ip.StartsWith("127.", StringComparison.Ordinal);

    /// <summary>
    /// Lettre choisie dans l'ordre de priorité (dernier mot de l'interface) : null = neutralisée
    /// en config ou plateforme sans lettres de lecteur.
    /// </summary>
    private string? SelectedDriveLetter()
    {
        // The no-letter entry is found by comparing with the same translated text used to build
        // the list.
        if (TgtDrive.SelectedItem is not string item || item == Tr("Settings_DriveLetterNone"))
        {
            return null;
        }

        // The colon is trimmed off, so E: gives E.
        return item.Trim().TrimEnd(':');
    }
}
