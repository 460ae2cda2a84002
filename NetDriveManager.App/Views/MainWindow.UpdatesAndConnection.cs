/*
 * Handles the main window's update banner and its drive-connection workflow. The startup check
 * loads the configuration and builds the update service kept in _updater. It then either reports a
 * build not installed by Velopack, applies an update automatically, or shows the manual button
 * that OnUpdate later uses. Connecting runs the platform orchestrator up to three times and
 * refreshes the rows after each pass. The _connecting flag blocks a second run until the finally
 * block restores the controls and lists the drives that failed.
 */
using System.Linq;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using NetDriveManager.Core;
using NetDriveManager.Core.Models;

namespace NetDriveManager.App.Views;

public sealed partial class MainWindow : Window
{
    private async System.Threading.Tasks.Task StartupUpdateCheckAsync()
    {
        try
        {
            UpdateGuard.ClearIfReached(AppVersion.Current);
            var config = await new ConfigStore(ConfigStore.DefaultPath()).LoadAsync();
            _updater = new UpdateService(config.UpdateFeedUrl, config.BetaChannel);
            if (!_updater.IsInstalled)
            {
                // Build non installé par Velopack (dotnet run) : on le dit clairement, sans chercher de mise à jour.
                UpdateText.Text = Tr("Msg_UpdateDev");
                UpdateButton.IsVisible = false;
                UpdateBanner.IsVisible = true;
                return;
            }
            var status = await _updater.CheckAsync();
            if (status.Available && status.Version is not null)
            {
                if (config.AutoUpdate)
                {
                    // If an earlier recorded attempt for this version did not take effect, the
                    // download is skipped and the manual button is offered instead, so each start
                    // does not retry the same update.
                    if (UpdateGuard.WouldLoop(status.Version, AppVersion.Current))
                    {
                        AppLog.Error($"Mise à jour {status.Version} non appliquée (tentative précédente sans effet — dossier verrouillé ?) : bascule en mise à jour manuelle.");
                        UpdateText.Text = Tr("Msg_UpdateAutoBlocked", status.Version);
                        UpdateButton.IsVisible = true;
                        UpdateButton.IsEnabled = true;
                        UpdateBanner.IsVisible = true;
                    }
                    else
                    {
                        // The attempt is recorded before downloading, so a later start still on
                        // the old version can detect the loop in the check above.
                        UpdateGuard.RecordAttempt(status.Version);
                        AppLog.Info($"Mise à jour automatique vers la version {status.Version}…");
                        UpdateButton.IsVisible = false;
                        UpdateText.Text = Tr("Msg_UpdateAuto", status.Version);
                        UpdateBanner.IsVisible = true;
                        await _updater.DownloadAndApplyAsync();
                    }
                }
                else
                {
                    UpdateButton.IsVisible = true;
                    UpdateText.Text = Tr("Msg_UpdateAvailable", status.Version);
                    UpdateBanner.IsVisible = true;
                }
            }
        }
        catch (System.Exception ex)
        {
            AppLog.Error($"Échec de la mise à jour automatique : {ex.Message}");
            UpdateText.Text = Tr("Msg_UpdateFailed");
            // Sans service créé (flux ou configuration illisible), le bouton ne pourrait rien faire.
            UpdateButton.IsVisible = _updater is not null;
            UpdateButton.IsEnabled = true;
            UpdateBanner.IsVisible = true;
        }
    }

    private async System.Threading.Tasks.Task ConnectAllAsync()
    {
        // Returns early when there are no targets or a run is already in progress, so double
        // clicks cannot start overlapping runs.
        if (_targets.Count == 0 || _connecting) return;

        AppLog.Info("Connexion des lecteurs réseau demandée.");
        _connecting = true;
        // These fields are set before the first refresh and updated on each pass before UpdateHero
        // runs.
        _connectMax = 3;
        _connectAttempt = 1;
        ConnectButton.IsEnabled = false;
        // The progress indicator stays hidden when reduced motion is requested.
        HeroProgress.IsVisible = !AppAccessibility.ReduceMotion;
        WarningBanner.IsVisible = false;
        StatusText.Text = string.Empty;
        await RefreshAsync();

        try
        {
            var config = await new ConfigStore(ConfigStore.DefaultPath()).LoadAsync();
            var orchestrator = _platform.CreateOrchestrator();

            // For example, if a drive is still down after pass 1, the method waits 4 s and
            // retries. After pass 3 it stops without waiting, so the worst case adds 8 s of delay.
            for (int attempt = 1; attempt <= _connectMax; attempt++)
            {
                _connectAttempt = attempt;
                UpdateHero();
                RememberResults(await orchestrator.ConnectAllAsync(config.Targets, config.Credentials));
                await RefreshAsync();

                // All returns true on an empty row list, so no rows also ends the loop.
                if (_rows.All(r => r.IsConnected)) break;
                if (attempt < _connectMax) await System.Threading.Tasks.Task.Delay(System.TimeSpan.FromSeconds(4));
            }
        }
        finally
        {
            // This block runs even if loading the config or connecting throws, so the button is
            // re-enabled and the flag cleared; the exception still propagates afterwards.
            _connecting = false;
            HeroProgress.IsVisible = false;
            ConnectButton.IsEnabled = true;
            await RefreshAsync();
            bool allConnected = _rows.All(r => r.IsConnected);
            // The warning appears only when at least one row is not connected, and its text is
            // rebuilt from _failures.
            WarningBanner.IsVisible = !allConnected;
            if (!allConnected) UpdateWarningText();

            StatusText.Text = string.Empty;
        }
    }

    /// <summary>Le message général, puis chaque lecteur en échec nommé avec sa raison.</summary>
    private void UpdateWarningText()
        => WarningText.Text = string.Join("\n", _rows.Where(r => !r.IsConnected && _failures.ContainsKey(r.Id))
            .Select(r => Tr("Notify_DriveFailed", r.Label, _failures[r.Id])).Prepend(Tr("Msg_SomeDrivesFailed")));

    private async void OnConfigBack()
    {
        Config.IsVisible = false;
        MainView.IsVisible = true;
        // Focus moves back to the main view after the config panel is hidden, so keyboard input
        // lands on the visible view.
        MainView.Focus();
        await RefreshAsync();
    }

    private async void OnUpdate(object? sender, RoutedEventArgs e)
    {
        // _updater stays null when the startup check failed before creating the service.
        if (_updater is null) return;
        // The button is disabled during the download and re-enabled only on failure, which blocks
        // repeated clicks.
        UpdateButton.IsEnabled = false;
        UpdateText.Text = Tr("Msg_UpdateDownloading");
        AppLog.Info("Mise à jour manuelle déclenchée depuis l'écran principal.");
        try
        {
            await _updater.DownloadAndApplyAsync();
        }
        catch (System.Exception ex)
        {
            AppLog.Error($"Échec de la mise à jour manuelle : {ex.Message}");
            UpdateText.Text = Tr("Msg_UpdateFailed");
            UpdateButton.IsEnabled = true;
        }
    }
}
