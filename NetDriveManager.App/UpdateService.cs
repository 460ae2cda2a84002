using NetDriveManager.Core;
using Velopack;
using Velopack.Locators;

namespace NetDriveManager.App;

/// <summary>Résultat d'une vérification : une version plus récente est-elle publiée ?</summary>
public sealed record UpdateStatus(bool Available, string? Version);

/// <summary>
/// Mises à jour par Velopack : le flux est une URL ou un dossier local (AppConfig.UpdateFeedUrl),
/// le canal bêta est « &lt;os&gt;-beta », le canal stable celui de l'OS (« win », « osx », « linux »).
/// </summary>
public sealed class UpdateService
{
    private readonly UpdateManager _manager;
    private UpdateInfo? _found;

    public UpdateService(string feedUrl, bool beta)
    {
        var os = OperatingSystem.IsWindows() ? "win" : OperatingSystem.IsMacOS() ? "osx" : "linux";
        // Canal explicite dans les deux sens : décocher la bêta ramène aussi une installation bêta au canal stable.
        // Sans VelopackApp.Run() (hôte de tests), le localisateur par défaut de la plateforme répond « non installé ».
        var locator = VelopackLocator.IsCurrentSet ? null : VelopackLocator.CreateDefaultForPlatform();
        _manager = new UpdateManager(feedUrl, new UpdateOptions { ExplicitChannel = beta ? os + "-beta" : os }, locator);
    }

    /// <summary>Faux pour un build que Velopack n'a pas installé (un simple <c>dotnet run</c>).</summary>
    public bool IsInstalled => _manager.IsInstalled;

    /// <summary>
    /// Interroge le flux. Un build non installé ne peut pas se mettre à jour : rien n'est lu et la
    /// réponse est « pas de mise à jour » (l'appelant affiche pourquoi grâce à <see cref="IsInstalled"/>).
    /// </summary>
    public async Task<UpdateStatus> CheckAsync()
    {
        if (!IsInstalled)
        {
            AppLog.Info("Vérification des mises à jour ignorée : cette version n'a pas été installée (build de développement).");
            return new UpdateStatus(false, null);
        }
        _found = await _manager.CheckForUpdatesAsync();
        return new UpdateStatus(_found is not null, _found?.TargetFullRelease.Version.ToString());
    }

    /// <summary>
    /// Télécharge la version trouvée (ou vérifie à nouveau), puis quitte et redémarre dessus avec les
    /// mêmes arguments : un lancement <c>--mount</c> reprend en <c>--mount</c>, sans fenêtre.
    /// </summary>
    public async Task DownloadAndApplyAsync()
    {
        if (!IsInstalled)
            throw new InvalidOperationException("Cette version n'a pas été installée : elle ne peut pas se mettre à jour.");
        var update = _found ?? await _manager.CheckForUpdatesAsync();
        if (update is null) return;
        AppLog.Info($"Téléchargement de la version {update.TargetFullRelease.Version}…");
        await _manager.DownloadUpdatesAsync(update);
        AppLog.Info($"Application de la version {update.TargetFullRelease.Version} et redémarrage.");
        _manager.ApplyUpdatesAndRestart(update.TargetFullRelease, Environment.GetCommandLineArgs()[1..]);
    }
}
