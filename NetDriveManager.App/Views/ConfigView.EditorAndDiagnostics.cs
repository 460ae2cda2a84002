/*
 * Handles the editing and upkeep side of the configuration screen. It fills and checks the drive
 * and account editor, and writes account secrets to the platform vault before it changes the
 * in-memory configuration. It also removes drives and accounts after a confirmation, saves the
 * configuration file, installs or removes the automatic remount trigger, runs connectivity
 * diagnostics and loads performance settings. Most handlers change the shared _config lists and
 * then call a refresh method so the lists on screen follow. _editingId and _mode, set when the
 * editor opens, tell the save path whether it is adding or replacing and which form it reads.
 * Failures mostly become text in the editor, the status line or the diagnostic panel.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using NetDriveManager.Core;
using NetDriveManager.Core.Abstractions;
using NetDriveManager.Core.Models;

namespace NetDriveManager.App.Views
{
    public sealed partial class ConfigView : UserControl
    {
        // ===== Lecteurs =====

        private void OnEditDriveClick(object? sender, RoutedEventArgs e)
        {
            // The drive's Id travels in the clicked button's Tag. A sender that is not such a
            // button, or an Id no longer in Targets, leaves the editor closed.
            if (sender is not Button { Tag: string id }) return;
            var t = _config.Targets.FirstOrDefault(x => x.Id == id);
            if (t is null) return;

            // Keeping the original Id lets SaveDrive remove the old entry even when host or share
            // change, which also changes the derived Id.
            _editingId = id;
            // The account list is rebuilt each time the editor opens, so accounts added since the
            // last edit are offered. With no accounts the combo box is disabled and the hint is
            // shown, and SaveDrive then refuses to save because no account is selected.
            var creds = _config.Credentials.Select(c => c.Id).ToList();
            TgtCredential.ItemsSource = creds;
            NoAccountHint.IsVisible = creds.Count == 0;
            TgtCredential.IsEnabled = creds.Count > 0;
            TgtLabel.Text = t.Label;
            TgtHost.Text = t.Host;
            TgtShare.Text = t.Share;
            TgtPinnedIp.Text = t.PinnedIp;
            PopulateDriveSuggestions(t.DriveLetter);
            TgtAutoMount.IsChecked = t.AutoMount;
            // Set after ItemsSource so the drive's account can be matched among the listed Ids.
            TgtCredential.SelectedItem = t.CredentialId;
            OpenEditor(EditorMode.Drive, Tr("Msg_EditDrive"));
        }

        // ===== Comptes =====

        private void OnAddAccountClick(object? sender, RoutedEventArgs e)
        {
            // A null _editingId marks the editor as adding rather than editing.
            _editingId = null;
            CredId.Text = CredUser.Text = CredPassword.Text = CredDomain.Text = string.Empty;
            CredId.IsEnabled = true;
            // Manual is the default kind, and ApplyKindUi then shows the password block to match.
            KindManual.IsChecked = true;
            ApplyKindUi();
            OpenEditor(EditorMode.Account, Tr("Msg_NewAccount"));
        }

        /// <summary>
        /// Session wins if checked, then Domain. If neither radio is checked, the kind falls back
        /// to Manual.
        /// </summary>
        private CredentialKind SelectedKind()
        {
            if (KindSession.IsChecked == true)
                return CredentialKind.Session;
            return KindDomainManual.IsChecked == true ? CredentialKind.Domain : CredentialKind.Manual;
        }

        private void OnKindChanged(object? sender, RoutedEventArgs e) => ApplyKindUi();

        /// <summary>Affiche le mot de passe seulement pour les comptes enregistrés :
        /// un compte « Session » n'emporte pas le secret.</summary>
        private void ApplyKindUi()
        {
            if (CredPasswordBlock is null) return; // construction initiale
            // Only Session hides the password block and shows the hint; Domain and Manual both
            // show the password.
            var session = SelectedKind() == CredentialKind.Session;
            CredPasswordBlock.IsVisible = !session;
            CredSessionHint.IsVisible = session;
            CredUser.Watermark = session ? Tr("Msg_CredUserSessionWatermark") : Tr("Msg_CredUserWatermark");
        }

        private async void OnEditorSave(object? sender, RoutedEventArgs e)
        {
            // _mode, set when the editor opened, picks which form is read. Only the account path
            // awaits the vault.
            if (_mode == EditorMode.Drive) SaveDrive();
            else
            {
                // Un coffre qui refuse l'écriture ou la suppression laisse l'éditeur ouvert avec son erreur.
                try { await SaveAccountAsync(); }
                catch (Exception ex) { ShowError(ex.Message); }
            }
        }

        private void SaveDrive()
        {
            // Validation fails if the label, host, share or account is missing, or is empty after
            // trimming.
            var label = TgtLabel.Text?.Trim();
            var host = TgtHost.Text?.Trim();
            var share = TgtShare.Text?.Trim();
            var credentialId = TgtCredential.SelectedItem as string;
            if (string.IsNullOrEmpty(label) || string.IsNullOrEmpty(host) || string.IsNullOrEmpty(share) || string.IsNullOrEmpty(credentialId))
            {
                ShowError(Tr("Msg_DriveFieldsRequired"));
                return;
            }

            // The Id is derived from host and share. For example, host "NAS Bureau" and share
            // "Docs" give "NAS Bureau-Docs", which is lowered to "nas bureau-docs" and then
            // becomes "nas-bureau-docs". A blank pinned IP is stored as null, and an unset
            // auto-mount box counts as true.
            var target = new MountTarget
            {
                Id = $"{host}-{share}".ToLowerInvariant().Replace(' ', '-'),
                Label = label,
                Host = host,
                Share = share,
                DriveLetter = SelectedDriveLetter(),
                PinnedIp = string.IsNullOrWhiteSpace(TgtPinnedIp.Text) ? null : TgtPinnedIp.Text!.Trim(),
                CredentialId = credentialId,
                AutoMount = TgtAutoMount.IsChecked ?? true,
            };

            var isNew = _editingId is null;
            // Removes both the entry being edited and any other drive already holding the derived
            // Id. Editing a drive onto an existing host and share therefore replaces that drive
            // rather than adding a duplicate. When adding, _editingId is null, so the derived Id
            // is what decides.
            _config.Targets.RemoveAll(t => t.Id == _editingId || t.Id == target.Id);
            _config.Targets.Add(target);
            RefreshDrives();
            // The editor is hidden only after a successful save; a validation error returns
            // earlier and leaves it open with the message.
            Editor.IsVisible = false;
            AppLog.Info($"Lecteur « {target.Label} » ({target.Host}/{target.Share}) {(isNew ? "ajouté" : "modifié")}.");
            StatusText.Text = Tr("Msg_DriveSaved", target.Label);
        }

        private async Task SaveAccountAsync()
        {
            var id = CredId.Text?.Trim();
            // The user becomes empty rather than null, and the domain becomes null when blank, so
            // the kind checks below can test both with IsNullOrEmpty.
            var user = CredUser.Text?.Trim() ?? string.Empty;
            var domain = string.IsNullOrWhiteSpace(CredDomain.Text) ? null : CredDomain.Text!.Trim();
            // The password is not trimmed, so leading or trailing spaces are kept as typed.
            var password = CredPassword.Text;
            var kind = SelectedKind();

            // Every kind needs an Id. Beyond that, Session needs nothing more, Domain needs
            // domain, user and password, and Manual needs user and password.
            if (string.IsNullOrEmpty(id))
            {
                ShowError(Tr("Msg_LogicalIdRequired"));
                return;
            }
            if (kind == CredentialKind.Session)
            {
                // Aucun champ obligatoire : pas de mot de passe à vérifier.
            }
            else if (kind == CredentialKind.Domain)
            {
                if (string.IsNullOrEmpty(domain) || string.IsNullOrEmpty(user) || string.IsNullOrEmpty(password))
                {
                    ShowError(Tr("Msg_DomainFieldsRequired"));
                    return;
                }
            }
            else if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(password))
            {
                ShowError(Tr("Msg_UserPasswordRequired"));
                return;
            }

            // The Credential object carries no password; the secret goes only to the vault through
            // StoreAsync.
            var credential = new Credential { Id = id, Kind = kind, Domain = domain, Username = user };
            // The vault is written before the in-memory list changes, so if StoreAsync or
            // DeleteAsync throws the list still holds the previous account and the editor stays
            // open, showing the error (OnEditorSave).
            if (kind == CredentialKind.Session)
            {
                // Un compte « Session » ne porte aucun secret : inutile de
                // l'écrire dans le coffre, et un reliquat d'un compte réécrit
                // avec un autre type doit disparaître avec lui.
                await _platform.Vault.DeleteAsync(id);
                StatusText.Text = Tr("Msg_AccountSavedSession", id);
            }
            else
            {
                await _platform.Vault.StoreAsync(credential, password);
                StatusText.Text = Tr("Msg_AccountSavedVault", id);
            }

            // Removing by Id before adding means an account saved under an existing Id, whether
            // new or edited, replaces that entry instead of sitting beside it.
            _config.Credentials.RemoveAll(c => c.Id == id);
            _config.Credentials.Add(credential);
            RefreshAccounts();
            Editor.IsVisible = false;
            AppLog.Info($"Compte « {id} » enregistré (type : {kind}).");
        }

        private void ShowError(string message)
        {
            // The message stays in the editor, which remains open because the callers return
            // before hiding it.
            EditorError.Text = message;
            EditorError.IsVisible = true;
        }

        private void OnRemoveDriveClick(object? sender, RoutedEventArgs e)
        {
            if (sender is not Button { Tag: string id }) return;
            // Falls back to the raw Id for the prompt if the drive is no longer listed.
            var label = _config.Targets.FirstOrDefault(t => t.Id == id)?.Label ?? id;
            // Nothing is removed until the confirmation callback runs; declining leaves Targets
            // unchanged.
            AskConfirm(Tr("Msg_RemoveDriveConfirm", label), Tr("Settings_Remove"), () =>
            {
                _config.Targets.RemoveAll(t => t.Id == id);
                RefreshDrives();
                AppLog.Info($"Lecteur « {id} » retiré.");
                StatusText.Text = Tr("Msg_DriveRemoved");
            });
        }

        private void OnRemoveAccountClick(object? sender, RoutedEventArgs e)
        {
            if (sender is not Button { Tag: string id }) return;
            // The task is discarded: RemoveAccountAsync shows a failing vault delete itself.
            AskConfirm(Tr("Msg_RemoveAccountConfirm", id), Tr("Settings_Remove"), () => _ = RemoveAccountAsync(id));
        }

        private async Task RemoveAccountAsync(string id)
        {
            // The vault entry is deleted first. If DeleteAsync throws, the account stays in the
            // list and the error appears in the status line. Drives whose CredentialId names this
            // account are not changed here.
            try { await _platform.Vault.DeleteAsync(id); }
            catch (Exception ex)
            {
                StatusText.Text = ex.Message;
                return;
            }
            _config.Credentials.RemoveAll(c => c.Id == id);
            RefreshAccounts();
            AppLog.Info($"Compte « {id} » retiré.");
            StatusText.Text = Tr("Msg_AccountRemoved", id);
        }

        // ===== Sauvegarde / remontage automatique =====

        private async void OnSaveClick(object? sender, RoutedEventArgs e)
        {
            // Setting TechnicianMode before the write makes it part of the saved configuration; it
            // stays set in memory even if the write fails.
            _config.TechnicianMode = true;
            if (!await TrySaveConfigAsync()) return;
            AppLog.Info($"Configuration enregistrée ({_config.Targets.Count} lecteur(s), {_config.Credentials.Count} compte(s)).");
            StatusText.Text = Tr("Msg_ConfigSaved");
        }

        /// <summary>Écrit la configuration ; un fichier verrouillé ou sans droit d'écriture
        /// s'affiche en ligne d'état au lieu de fermer l'appli.</summary>
        private async Task<bool> TrySaveConfigAsync()
        {
            try
            {
                // ConfigureAwait(true) resumes on the UI thread, which the StatusText updates need
                // after the await.
                await _store.SaveAsync(_config).ConfigureAwait(true);
                return true;
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                // Only IO and access errors become a status message and a false result; any other
                // exception propagates to the caller.
                StatusText.Text = Tr("Msg_ConfigSaveFailed", ex.Message);
                return false;
            }
        }

        private async void OnInstallTriggerClick(object? sender, RoutedEventArgs e)
        {
            // ProcessPath gives the running executable, which is what InstallAsync registers. When
            // it is null or empty, nothing is installed.
            var exe = Environment.ProcessPath;
            if (string.IsNullOrEmpty(exe))
            {
                StatusText.Text = Tr("Msg_ExePathNotFound");
                return;
            }
            try
            {
                await _platform.Trigger.InstallAsync(exe);
                // Reloading after both success and failure rereads the trigger state, so the view
                // does not assume the change took effect.
                await ReloadAsync();
                StatusText.Text = Tr("Msg_AutoRemountEnabled");
            }
            catch (Exception ex)
            {
                AppLog.Error("Échec de l'activation du remontage automatique : " + ex.Message);
                StatusText.Text = Tr("Msg_AutoRemountChangeFailed", ex.Message);
                await ReloadAsync();
            }
        }

        private async void OnUninstallTriggerClick(object? sender, RoutedEventArgs e)
        {
            try
            {
                // Follows the same pattern as install: it reloads on both outcomes and reports
                // failures in the log and the status line.
                await _platform.Trigger.UninstallAsync();
                await ReloadAsync();
                StatusText.Text = Tr("Msg_AutoRemountDisabled");
            }
            catch (Exception ex)
            {
                AppLog.Error("Échec de la désactivation du remontage automatique : " + ex.Message);
                StatusText.Text = Tr("Msg_AutoRemountChangeFailed", ex.Message);
                await ReloadAsync();
            }
        }

        // ===== Diagnostic =====

        private void ShowDiagMessage(string message)
        {
            DiagMessage.Text = message;
            DiagMessage.IsVisible = true;
        }

        /// <summary>Met à jour le badge d'état du fichier hôtes pour la cible en cours
        /// de diagnostic.</summary>
        private async Task RefreshHostsStatusAsync()
        {
            if (_diagTarget is null) return;

            // The lookup result for the target's host is compared with the drive's pinned IP to
            // pick the badge.
            var status = await _platform.Hosts.LookupAsync(_diagTarget.Host).ConfigureAwait(true);
            var wanted = _diagTarget.PinnedIp;
            var (tone, label) = (status.Source, wanted) switch
            {
                (HostsMappingSource.None, _) => (Tone.Neutral, Tr("Msg_DiagHostsNone")),
                (HostsMappingSource.Managed, _) when wanted is null || status.CurrentIp == wanted =>
                    (Tone.Ok, Tr("Msg_DiagHostsManagedOk", status.CurrentIp)),
                (HostsMappingSource.Managed, _) => (Tone.Warn, Tr("Msg_DiagHostsManagedWarn", status.CurrentIp)),
                (HostsMappingSource.External, _) when wanted is null || status.CurrentIp == wanted =>
                    (Tone.Ok, Tr("Msg_DiagHostsExternalOk", status.CurrentIp)),
                _ => (Tone.Bad, Tr("Msg_DiagHostsConflict", status.CurrentIp)),
            };
            SetBadge(DiagHostsBadge, DiagHostsText, tone, label);
        }

        /// <summary>Vérifie la faisabilité du montage d'un lecteur avant d'échouer sur un
        /// message peu clair de Windows/macOS — utile pour localiser un conflit d'IP
        /// ou un pare-feu qui coupe SMB.</summary>
        private async Task RunConnectivityTestAsync()
        {
            if (_diagTarget is null) return;
            // Every badge is reset to the ellipsis first. A step that throws leaves its badge and
            // the later ones in that state, and the error goes to DiagMessage.
            DiagMessage.IsVisible = false;
            SetBadge(DiagResolveBadge, DiagResolveText, Tone.Neutral, Tr("Msg_DiagEllipsis"));
            SetBadge(DiagPingBadge, DiagPingText, Tone.Neutral, Tr("Msg_DiagEllipsis"));
            SetBadge(DiagPortBadge, DiagPortText, Tone.Neutral, Tr("Msg_DiagEllipsis"));

            try
            {
                var host = _diagTarget.Host;
                var pinned = _diagTarget.PinnedIp;
                // IP à sonder : l'IP figée si configurée, sinon l'hôte.
                var probe = string.IsNullOrEmpty(pinned) ? host : pinned!;

                // Resolution always uses the host name, even when the ping and port tests use the
                // pinned IP.
                var resolved = await DiagnosticsService.ResolveAsync(host).ConfigureAwait(true);
                if (resolved is null)
                {
                    // A failed lookup is only a warning when an IP is pinned, because the probes
                    // below still target that IP.
                    var tone = string.IsNullOrEmpty(pinned) ? Tone.Bad : Tone.Warn;
                    SetBadge(DiagResolveBadge, DiagResolveText, tone, Tr("Msg_DiagResolveKo"));
                }
                else if (IsLoopback(resolved))
                {
                    // Une résolution sur l'adresse de bouclage n'est pas un conflit d'IP.
                    SetBadge(DiagResolveBadge, DiagResolveText, Tone.Ok, Tr("Msg_DiagResolveLocal"));
                }
                else
                {
                    var same = string.IsNullOrEmpty(pinned) || resolved == pinned;
                    var tone = same ? Tone.Ok : Tone.Warn;
                    var label = same
                        ? Tr("Msg_DiagResolveOk", resolved)
                        : Tr("Msg_DiagResolveDiff", resolved);
                    SetBadge(DiagResolveBadge, DiagResolveText, tone, label);
                }

                var (pingOk, rtt) = await DiagnosticsService.PingAsync(probe).ConfigureAwait(true);
                SetBadge(DiagPingBadge, DiagPingText,
                    pingOk ? Tone.Ok : Tone.Bad,
                    pingOk ? Tr("Msg_DiagPingOk", rtt) : Tr("Msg_DiagPingKo"));

                // Port 445 is the port SMB uses; the check runs against the same probe address as
                // the ping.
                var smbOpen = await DiagnosticsService.IsPortOpenAsync(probe, 445).ConfigureAwait(true);
                SetBadge(DiagPortBadge, DiagPortText,
                    smbOpen ? Tone.Ok : Tone.Bad,
                    smbOpen ? Tr("Msg_DiagPortOk", probe) : Tr("Msg_DiagPortKo", probe));

                AppLog.Info($"Diagnostic « {host} » : résolu={resolved ?? "non"}, ping={(pingOk ? "ok" : "ko")}, SMB445={(smbOpen ? "ouvert" : "fermé")} (test sur {probe}).");
                // The hosts badge is refreshed last, inside the try, so a lookup failure there
                // also ends in DiagMessage.
                await RefreshHostsStatusAsync().ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                ShowDiagMessage(Tr("Msg_DiagError", ex.Message));
            }
        }

        private async void OnDiagOpenHostsClick(object? sender, RoutedEventArgs e)
        {
            // Only InvalidOperationException and IOException are turned into a diagnostic message.
            try { await _platform.Hosts.OpenAsync().ConfigureAwait(true); }
            catch (Exception ex) when (ex is InvalidOperationException or IOException)
            {
                ShowDiagMessage(ex.Message);
            }
        }

        private void OnDiagCloseClick(object? sender, RoutedEventArgs e) => Diagnostics.IsVisible = false;

        private enum Tone { Ok, Warn, Bad, Neutral }

        private static void SetBadge(Border badge, TextBlock text, Tone tone, string label)
        {
            // Any tone other than Ok, Warn and Bad, Neutral included, takes the neutral colours.
            text.Text = label;
            (var fg, var bg) = tone switch
            {
                Tone.Ok => (OkFg, OkBg),
                Tone.Warn => (WarnFg, WarnBg),
                Tone.Bad => (BadFg, BadBg),
                _ => (NeutralFg, NeutralBg),
            };
            text.Foreground = fg;
            badge.Background = bg;
        }

        // ===== Réglages de performance =====

        private async void OnPerfOpenClick(object? sender, RoutedEventArgs e)
        {
            PerfMessage.IsVisible = false;
            // On an unsupported platform the panel still opens but shows only the message; no
            // settings are loaded.
            if (!_platform.Tuner.IsSupported)
            {
                ShowPerf(Tr("Msg_PerfUnsupported"));
                PerfPanel.IsVisible = true;
                return;
            }
            PerfPanel.IsVisible = true;
            await LoadPerfAsync().ConfigureAwait(true);
        }

        /// <summary>Recharge la liste des réglages de la plateforme.</summary>
        private async Task LoadPerfAsync()
        {
            // The rows are cleared before the await, so the list stays empty until
            // GetSettingsAsync returns. It is then refilled in the order the settings come back.
            _perfRows.Clear();
            var settings = await _platform.Tuner.GetSettingsAsync().ConfigureAwait(true);
            foreach (var s in settings)
                _perfRows.Add(new SettingRow(s));
        }

        private async void OnPerfRevertClick(object? sender, RoutedEventArgs e)
        {
            ShowPerf(Tr("Msg_PerfReverting"));
            var result = await _platform.Tuner.RevertAsync().ConfigureAwait(true);
            // A message from the tuner is preferred; the generic success or failure text is used
            // only when Message is null. The list is then reloaded to show the settings after the
            // revert.
            ShowPerf(result.Message ?? (result.Ok ? Tr("Msg_PerfRevertOk") : Tr("Msg_PerfRevertKo")));
            await LoadPerfAsync().ConfigureAwait(true);
        }

        private void OnPerfCloseClick(object? sender, RoutedEventArgs e) => PerfPanel.IsVisible = false;

        private void ShowPerf(string message)
        {
            PerfMessage.Text = message;
            PerfMessage.IsVisible = true;
        }

        // ===== Points d'entrée des visuels =====

        /// <summary>Ouvre l'éditeur d'ajout de lecteur, comme un clic sur le bouton
        /// d'ajout. Point d'entrée réservé aux visuels.</summary>
        internal void PreviewAddDrive() => OnAddDriveClick(this, new RoutedEventArgs());

        /// <summary>Point d'entrée visuel : bascule simplement dans l'onglet « Profils ».</summary>
        internal void PreviewProfiles() => MainTabs.SelectedIndex = 2;

        /// <summary>Envoie directement sur l'onglet « Profils » — appel par la coque
        /// principale quand l'utilisateur clique « Profils » dans le menu hamburger.</summary>
        public void ShowProfilesTab() => MainTabs.SelectedIndex = 2;

        /// <summary>Envoie sur l'onglet « Système ».</summary>
        public void ShowSystemTab() => MainTabs.SelectedIndex = 3;

        /// <summary>Affiche le catalogue des réglages de l'OS courant, sans état
        /// appliqué et sans toucher au système. Point d'entrée réservé aux visuels.</summary>
        internal void PreviewPerf()
        {
            _perfRows.Clear();
            // Any OS other than Windows gets the Mac catalog. Each definition becomes a row with a
            // null state, so nothing is read from the system.
            var defs = OperatingSystem.IsWindows()
                ? Core.Performance.PerformanceCatalog.Windows
                : Core.Performance.PerformanceCatalog.Mac;
            foreach (var def in defs)
                _perfRows.Add(new SettingRow(Core.Performance.PerformanceSetting.From(def, null)));
            PerfPanel.IsVisible = true;
        }

        /// <summary>Ouvre le diagnostic du premier lecteur, comme un clic sur le bouton
        /// « Diagnostiquer » de sa ligne.</summary>
        internal void PreviewDiagnose()
        {
            // With no drives configured, the method does nothing.
            var target = _config.Targets.FirstOrDefault();
            if (target is not null)
            {
                // A throwaway button carries the Id in Tag, matching what OnDiagnosticClicked
                // pulls from a real row button.
                OnDiagnosticClicked(new Button { Tag = target.Id }, new RoutedEventArgs());
            }
        }
    }
}
