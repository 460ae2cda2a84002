namespace NetDriveManager.Core.Models;

/// <summary>Configuration de l'application (config.json, profils, export).</summary>
public sealed class AppConfig
{
    public List<MountTarget> Targets { get; set; } = new();
    public List<Credential> Credentials { get; set; } = new();
    public AppLanguage Language { get; set; }
    public AppTheme Theme { get; set; }
    public bool AutoUpdate { get; set; } = true;
    public bool BetaChannel { get; set; }
    /// <summary>Flux de mises à jour : une URL ou un dossier local.</summary>
    public string UpdateFeedUrl { get; set; } = "https://publisher.example/netdrivemanager/releases";
    /// <summary>Adresse où sont postées les statistiques et les diagnostics.</summary>
    public string TelemetryUrl { get; set; } = "https://publisher.example/netdrivemanager/telemetry";
    public bool NativeNotifications { get; set; }
    public bool AnalyticsOptIn { get; set; }
    public string? InstallId { get; set; }
    public string? ProfileName { get; set; }
    public bool TechnicianMode { get; set; }
    public bool OnboardingCompleted { get; set; }
    public double WindowWidth { get; set; }
    public double WindowHeight { get; set; }

    /// <summary>
    /// Copie nettoyée pour l'affichage : sans entrée nulle, sans compte ni lecteur à l'identifiant
    /// vide (les écrans en tirent l'initiale et s'en servent comme clé).
    /// </summary>
    public AppConfig Sanitized()
    {
        var copy = (AppConfig)MemberwiseClone();
        copy.Targets = (Targets ?? new()).Where(t => t is not null && !string.IsNullOrWhiteSpace(t.Id)).ToList();
        copy.Credentials = (Credentials ?? new()).Where(c => c is not null && !string.IsNullOrWhiteSpace(c.Id)).ToList();
        return copy;
    }
}
