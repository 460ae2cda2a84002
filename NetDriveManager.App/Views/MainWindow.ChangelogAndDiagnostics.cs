/*
 * Holds main-window handlers for the changelog overlay, a network diagnosis of failed drives and
 * opening the publisher site. Changelog entries and diagnosis results are turned into view models,
 * with text localized through Tr and colors taken from the static brushes at the end. Those view
 * models are bound to lists inside overlays, and the close handlers hide the overlays again. The
 * diagnosis shows placeholder rows at once. It then probes each failed target one after another
 * and swaps in the real results when all are done.
 */
using System.Runtime.CompilerServices;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using NetDriveManager.Core;
using NetDriveManager.Core.Models;
using Velopack;
using Velopack.Locators;

namespace NetDriveManager.App.Views;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Adapts the EventArgs event signature to the parameterless OnConfigBack overload.
    /// </summary>
    private void OnConfigBack(object? sender, System.EventArgs e)
    {
        OnConfigBack();
    }

    // ----------------------------- Versions / mises à jour / diagnostic -----------------------------

    private void OnVersionClick(object? sender, PointerPressedEventArgs e)
    {
        // Each change kind picks a label, a foreground brush and a background brush. Any kind
        // other than Feature or Improvement falls back to the fix label in amber.
        ChangelogList.ItemsSource = Changelog.Entries.Select(entry => new ChangelogVm(
            Tr("Msg_ChangelogVersion", entry.Version),
            entry.Date,
            entry.Items.Select(i => new ChangeItemVm(
                i.Kind switch { ChangeKind.Feature => Tr("Msg_ChangeFeature"), ChangeKind.Improvement => Tr("Msg_ChangeImprovement"), _ => Tr("Msg_ChangeFix") },
                i.Kind switch { ChangeKind.Feature => Blue, ChangeKind.Improvement => Green, _ => Amber },
                i.Kind switch { ChangeKind.Feature => BlueBg, ChangeKind.Improvement => GreenBg, _ => AmberBg },
                i.Text)).ToList())).ToList();
        ChangelogOverlay.IsVisible = true;
    }

    private void OnChangelogClose(object? sender, RoutedEventArgs e) => ChangelogOverlay.IsVisible = false;

    private static string DiagTitle(MountTarget t) => $"{t.Label}  —  \\\\{t.Host}\\{t.Share}";

    /// <summary>Analyse des lecteurs en erreur : nom du serveur, ping (ICMP), port 445.</summary>
    private async void OnDiagnoseFailedClick(object? sender, RoutedEventArgs e)
    {
        // A row counts as failed when it is neither connected nor connecting. Ids missing from
        // _targets are dropped, so the later _targets[id] lookups cannot throw.
        var failed = _rows
            .Where(r => !r.IsConnected && !r.IsConnecting)
            .Select(r => r.Id)
            .Where(_targets.ContainsKey)
            .ToList();
        // With nothing to diagnose, the overlay is never shown.
        if (failed.Count == 0)
        {
            return;
        }

        // Affichage immédiat de la fenêtre, puis remplissage progressif du diagnostic.
        DiagList.ItemsSource = failed.Select(id => new DiagVm(
            DiagTitle(_targets[id]),
            [new DiagCheckVm(Tr("Msg_DiagState"), Tr("Msg_DiagAnalyzing"), Gray, GrayBg)],
            Tr("Msg_DiagConnectivityRunning"))).ToList();
        DiagOverlay.IsVisible = true;
        AppLog.Info($"Diagnostic réseau lancé pour {failed.Count} lecteur(s) en échec.");

        // Results go into a separate list, so every drive keeps its "analyzing" placeholder until
        // the last probe finishes.
        var vms = new List<DiagVm>();
        foreach (var id in failed)
        {
            var target = _targets[id];
            // Ping / port ciblés sur l'IP fixée : on voit ainsi si le ping n'est qu'une
            // impossibilité de résolution du nom DNS (vu en DHCP) alors que SMB réussit.
            var probe = string.IsNullOrWhiteSpace(target.PinnedIp) ? target.Host : target.PinnedIp;
            // Name resolution always uses Host rather than the probe address, so a DNS failure
            // shows even when the pinned IP answers.
            var resolved = await DiagnosticsService.ResolveAsync(target.Host);
            var (pingOk, pingMs) = await DiagnosticsService.PingAsync(probe);
            var smbOk = await DiagnosticsService.IsPortOpenAsync(probe, 445);

            var checks = new List<DiagCheckVm>
            {
                resolved is not null
                    ? new DiagCheckVm(Tr("Msg_DiagServerName"), Tr("Msg_DiagServerNameOk", resolved), Green, GreenBg)
                    : new DiagCheckVm(Tr("Msg_DiagServerName"), Tr("Msg_DiagServerNameKo"), Amber, AmberBg),
                pingOk
                    ? new DiagCheckVm(Tr("Msg_DiagServerReachable"), Tr("Msg_DiagServerReachableOk", pingMs), Green, GreenBg)
                    : new DiagCheckVm(Tr("Msg_DiagServerReachable"), Tr("Msg_DiagServerReachableKo"), Amber, AmberBg),
                smbOk
                    ? new DiagCheckVm(Tr("Msg_DiagShareAccess"), Tr("Msg_DiagShareAccessOk"), Green, GreenBg)
                    : new DiagCheckVm(Tr("Msg_DiagShareAccess"), Tr("Msg_DiagShareAccessKo"), Red, RedBg),
            };
            // An open port 445 wins over the ping result. For example, a failed ping with SMB open
            // still gives the "share OK" conclusion. Ping decides only when port 445 is closed.
            var conclusion = smbOk
                ? Tr("Msg_DiagConclusionShareOk")
                : pingOk ? Tr("Msg_DiagConclusionShareKo") : Tr("Msg_DiagConclusionNoServer");
            AppLog.Info($"Diagnostic « {target.Label} » : résolu={resolved ?? "non"}, ping={(pingOk ? "ok" : "ko")}, SMB445={(smbOk ? "ouvert" : "fermé")} (test sur {probe}).");
            vms.Add(new DiagVm(DiagTitle(target), checks, conclusion));
        }
        // One assignment replaces all placeholder rows with the finished results.
        DiagList.ItemsSource = vms;
    }

    private void OnDiagClose(object? sender, RoutedEventArgs e) => DiagOverlay.IsVisible = false;

    /// <summary>
    /// On platforms other than macOS and Windows, the click does nothing.
    /// </summary>
    private async void OnGarrarixLinkClick(object? sender, PointerPressedEventArgs e)
    {
        if (OperatingSystem.IsMacOS())
        {
            await ProcessRunner.RunAsync("open", ["https://publisher.example"]);
        }
        else if (OperatingSystem.IsWindows())
        {
            await ProcessRunner.RunAsync("explorer", ["https://publisher.example"]);
        }
    }

    /// <summary>
    /// Brushes are parsed once and shared by changelog and diagnosis rows. Each foreground color is
    /// paired with its matching "Bg" background.
    /// </summary>
    private static readonly IBrush Green = SolidColorBrush.Parse("#16A34A");
    private static readonly IBrush Red = SolidColorBrush.Parse("#DC2626");
    private static readonly IBrush Amber = SolidColorBrush.Parse("#D97706");
    private static readonly IBrush Gray = SolidColorBrush.Parse("#6B7280");
    private static readonly IBrush Blue = SolidColorBrush.Parse("#5769E0");
    private static readonly IBrush BlueBg = SolidColorBrush.Parse("#EEF0FC");
    private static readonly IBrush GreenBg = SolidColorBrush.Parse("#E7F6EC");
    private static readonly IBrush RedBg = SolidColorBrush.Parse("#FCE9E9");
    private static readonly IBrush AmberBg = SolidColorBrush.Parse("#FBF0E0");
    private static readonly IBrush GrayBg = SolidColorBrush.Parse("#EEEEEC");
}
