using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using NetDriveManager.App;
using NetDriveManager.Core;
using NetDriveManager.Core.Models;
using NetDriveManager.Core.Performance;
using NetDriveManager.Core.Telemetry;

namespace NetDriveManager.App.Views;

public sealed partial class ConfigView : UserControl
{
    /// <summary>
    /// Ligne de réglage de performance : case cochée selon la recommandation par défaut,
    /// avec une ligne d'état (valeur actuelle / valeur recommandée).
    /// </summary>
    private sealed class SettingRow
    {
        public SettingRow(PerformanceSetting s)
        {
            Key = s.Key;
            Label = s.Label;
            Description = s.Description;
            SecurityImpact = s.SecurityImpact;
            // A null current value is shown as the "not set" text.
            StateLine = ConfigView.Tr("Msg_PerfStateLine", s.CurrentValue ?? ConfigView.Tr("Msg_PerfNotSet"), s.RecommendedValue);
            IsChecked = s.RecommendedByDefault;
        }

        public string Key { get; }
        public string Label { get; }
        public string Description { get; }
        public bool SecurityImpact { get; }
        public string StateLine { get; }
        public bool IsChecked { get; set; }
    }

    /// <summary>Ligne de la liste : lecteur configuré + chemin.</summary>
    private sealed record DriveRow(string Id, string Label, string Detail);

    /// <summary>Ligne de la liste : compte + initiale.</summary>
    private sealed record AccountRow(string Id, string UserLabel, string Initial);

    /// <summary>Envoie un diagnostic avec l'état courant de chaque lecteur.</summary>
    private async void OnSendDiagnosticClicked(object? sender, RoutedEventArgs e)
    {
        DiagnosticStatusText.IsVisible = true;
        // Without opt-in nothing is sent, and the status only says that analytics are off.
        if (!_config.AnalyticsOptIn)
        {
            DiagnosticStatusText.Text = Tr("Analytics_NotEnabled");
            return;
        }

        // Disabled during the send so that reports cannot overlap. The finally block re-enables it
        // even on error.
        SendDiagnosticButton.IsEnabled = false;
        DiagnosticStatusText.Text = Tr("Msg_DiagSending");
        try
        {
            // État des lecteurs : on re-sonde pour l'instantané.
            var statuses = new List<DriveStatus>();
            foreach (var t in _config.Targets)
            {
                // Targets are probed one after another. Any state other than Connected is reported
                // as not mounted.
                var state = await _platform.Mounter.ProbeAsync(t);
                statuses.Add(new DriveStatus(t.Label, state == MountState.Connected));
            }
            var ok = await TelemetryCoordinator.SendDiagnosticAsync(_config, statuses);
            DiagnosticStatusText.Text = ok ? Tr("Msg_DiagSentOk") : Tr("Msg_DiagSentKo");
        }
        catch (Exception ex)
        {
            DiagnosticStatusText.Text = Tr("Msg_DiagSendError", ex.Message);
        }
        finally
        {
            SendDiagnosticButton.IsEnabled = true;
        }
    }

    /// <summary>
    /// Ouvre la carte de diagnostic pour une cible : affiche l'hôte et l'IP épinglée,
    /// rafraîchit l'état de <c>hosts</c> puis lance le test de connectivité.
    /// </summary>
    private async void OnDiagnosticClicked(object? sender, RoutedEventArgs e)
    {
        // The assignment inside the condition sets _diagTarget to null when no target has this Id.
        // It is left untouched when the sender is not a Button carrying a string Tag.
        if (sender is not Button { Tag: string id } || (_diagTarget = _config.Targets.FirstOrDefault(t => t.Id == id)) is null)
        {
            return;
        }

        DiagTitle.Text = Tr("Msg_DiagTitleFor", _diagTarget.Label);
        DiagHost.Text = _diagTarget.Host;
        DiagPinned.Text = string.IsNullOrEmpty(_diagTarget.PinnedIp) ? Tr("Msg_DiagNoPinned") : _diagTarget.PinnedIp;
        // Badges are reset to a neutral dash so that results from a previously opened target are
        // not shown.
        SetBadge(DiagPingBadge, DiagPingText, Tone.Neutral, Tr("Msg_DiagDash"));
        SetBadge(DiagPortBadge, DiagPortText, Tone.Neutral, Tr("Msg_DiagDash"));
        SetBadge(DiagResolveBadge, DiagResolveText, Tone.Neutral, Tr("Msg_DiagDash"));
        DiagBackup.Text = _platform.Hosts.LastBackupPath != null ? Tr("Msg_DiagLastBackup", _platform.Hosts.LastBackupPath) : Tr("Msg_DiagBackupHint");
        DiagMessage.IsVisible = false;
        // Only a target with a pinned IP can have a hosts entry written. OnAddHostsClicked checks
        // this again.
        DiagAddHostsButton.IsEnabled = !string.IsNullOrEmpty(_diagTarget.PinnedIp);

        // The hosts status is refreshed before the card is shown. The connectivity test then runs
        // with the card already visible.
        await RefreshHostsStatusAsync();
        Diagnostics.IsVisible = true;
        await RunConnectivityTestAsync();
    }

    /// <summary>
    /// Écrit l'entrée épinglée dans <c>hosts</c> pour la cible ouverte dans la carte — via
    /// <see cref="Core.Abstractions.IHostsManager.AddEntryElevatedAsync"/> (un UAC s'affiche).
    /// </summary>
    private async void OnAddHostsClicked(object? sender, RoutedEventArgs e)
    {
        var ip = _diagTarget?.PinnedIp;
        if (ip == null || string.IsNullOrEmpty(ip))
        {
            return;
        }

        DiagAddHostsButton.IsEnabled = false;
        DiagMessage.IsVisible = false;
        try
        {
            // The ! holds because ip could only be non-null if _diagTarget was non-null when it
            // was read above.
            await _platform.Hosts.AddEntryElevatedAsync(ip, _diagTarget!.Host, default);
            AppLog.Info($"Entrée hosts ajoutée : {_diagTarget.Host} -> {ip}");
            // If the service reports no backup path, the previous backup text is kept.
            DiagBackup.Text = _platform.Hosts.LastBackupPath != null ? Tr("Msg_DiagLastBackup", _platform.Hosts.LastBackupPath) : DiagBackup.Text;
            await RefreshHostsStatusAsync();
            await RunConnectivityTestAsync();
            ShowDiagMessage(Tr("Msg_DiagHostsWritten", _diagTarget.Host, ip));
        }
        catch (Exception ex) when (ex is InvalidOperationException or System.IO.IOException)
        {
            ShowDiagMessage(ex.Message);
        }
        finally
        {
            DiagAddHostsButton.IsEnabled = true;
        }
    }

    /// <summary>
    /// Applique les réglages cochés via une seule élévation, puis re-sonde.
    /// </summary>
    private async void OnPerfApplyClicked(object? sender, RoutedEventArgs e)
    {
        var selected = _perfRows.Where(r => r.IsChecked).ToList();
        if (selected.Count == 0)
        {
            ShowPerf(Tr("Msg_PerfNoneSelected"));
            return;
        }

        var keys = selected.Select(r => r.Key).ToList();
        var recap = Tr("Msg_PerfRecap", string.Join(", ", selected.Select(r => r.Label)));

        // UNE SEULE élévation pour tout le lot (un prompt UAC, pas N).
        ShowPerf(Tr("Msg_PerfApplying", recap));
        PerfApplyButton.IsEnabled = false;
        try
        {
            var result = await _platform.Tuner.ApplyAsync(keys);
            // Counts successful items, e.g. 3 of 4 keys applied gives ok = 3 against a total of 4.
            var ok = result.Items.Count(i => i.Success);
            ShowPerf(Tr("Msg_PerfApplyResult", recap, ok, result.Items.Count, result.Message));
            // Re-probes so that the state lines show the new current values.
            await LoadPerfAsync();
        }
        catch (Exception ex)
        {
            ShowPerf(Tr("Msg_PerfError", ex.Message));
        }
        finally
        {
            PerfApplyButton.IsEnabled = true;
        }
    }
}
