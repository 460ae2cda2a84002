using System.Net.Http.Json;
using System.Runtime.InteropServices;
using NetDriveManager.Core;
using NetDriveManager.Core.Models;
using NetDriveManager.Core.Telemetry;

namespace NetDriveManager.App;

/// <summary>
/// Statistiques d'usage anonymes et diagnostics pour le support, postés en JSON à
/// <c>AppConfig.TelemetryUrl</c> + « /usage » ou « /diagnostic ». Rien ne part sans l'opt-in.
/// </summary>
public static class TelemetryCoordinator
{
    public const string PrivacyPolicy = "https://publisher.example/netdrivemanager/confidentialite";

    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(10) };

    /// <summary>Envoie l'usage anonyme si l'utilisateur l'a accepté ; un échec est journalisé, jamais levé.</summary>
    public static async Task SendUsageIfOptedInAsync(AppConfig config)
    {
        if (!config.AnalyticsOptIn || !InstallIdentity.IsValid(config.InstallId)) return;
        await PostAsync(config, "usage", new
        {
            installId = config.InstallId,
            version = AppVersion.Current,
            os = RuntimeInformation.OSDescription,
            drives = config.Targets.Count,
            accounts = config.Credentials.Count,
        });
    }

    /// <summary>Vrai si le diagnostic a été reçu ; faux sans opt-in ou en cas d'échec réseau/HTTP.</summary>
    public static async Task<bool> SendDiagnosticAsync(AppConfig config, IReadOnlyList<DriveStatus> statuses)
    {
        if (!config.AnalyticsOptIn) return false;
        return await PostAsync(config, "diagnostic", new
        {
            version = AppVersion.Current,
            os = RuntimeInformation.OSDescription,
            drives = statuses.Select(s => new { label = s.Label, mounted = s.Mounted }),
            log = AppLog.ReadRecent(200),
        });
    }

    private static async Task<bool> PostAsync(AppConfig config, string kind, object body)
    {
        try
        {
            using var response = await Http.PostAsJsonAsync(config.TelemetryUrl.TrimEnd('/') + "/" + kind, body);
            if (response.IsSuccessStatusCode)
            {
                AppLog.Info($"Télémétrie : envoi « {kind} » reçu.");
                return true;
            }
            AppLog.Warn($"Télémétrie : envoi « {kind} » refusé (HTTP {(int)response.StatusCode}).");
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            AppLog.Warn($"Télémétrie : envoi « {kind} » impossible ({ex.Message}).");
        }
        return false;
    }
}
