using NetDriveManager.Core;
using NetDriveManager.Core.Models;
using Avalonia;
using Velopack;

namespace NetDriveManager.App;

internal static class Program
{
    [STAThread]
    public static int Main(string[] args)
    {
        // Runs before any argument handling, so Velopack's own startup handling also runs on
        // --mount launches and on second instances.
        // Pas d'application automatique d'un paquet resté en attente : c'est UpdateGuard qui décide
        // (sinon une mise à jour ratée serait retentée à chaque démarrage, cf. 1.3.9).
        Velopack.VelopackApp.Build().SetAutoApplyOnStartup(false).Run();

        // --mount : montage silencieux, sans panneau (tâche de démarrage / relogon).
        if (args.Contains("--mount"))
            return RunSilentMountAsync().GetAwaiter().GetResult();

        // --- Windows : une seule fenêtre du panneau à la fois. ---
        // NetDriveManager est pensé pour tourner en permanence dans la zone de
        // notification. Sans cette garde, chaque relance ré-affichait la fenêtre,
        // qui s'accumulait en plusieurs instances empilées. Si une instance tourne
        // déjà, on lui demande seulement de montrer sa fenêtre puis on se termine
        // proprement.
        // Windows: only one panel window at a time. NetDriveManager is meant to
        // live in the tray; without this guard every restart would pop up
        // another window on top of the existing one.
        if (OperatingSystem.IsWindows() && !WindowsSingleInstance.TryAcquire())
        {
            WindowsSingleInstance.SignalExistingToShow();
            // Handing off to the running instance counts as success.
            return 0;
        }
        BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
        return 0;
    }

    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .LogToTrace();

    private static async Task<int> RunSilentMountAsync()
    {
        try
        {
            // A failure to load the config lands in the outer catch and returns 2.
            var config = await new ConfigStore(ConfigStore.DefaultPath()).LoadAsync();
            // --mount honore aussi AutoUpdate : télécharge + applique la mise à jour
            // en arrière-plan, SANS ouvrir le panneau. Toute erreur est silencieuse
            // (best-effort) : le montage silencieux compte avant tout.
            if (config.AutoUpdate)
            {
                try
                {
                    UpdateGuard.ClearIfReached(AppVersion.Current);
                    var updater = new UpdateService(config.UpdateFeedUrl, config.BetaChannel);
                    var st = await updater.CheckAsync();
                    if (st.Available && st.Version is not null
                        && !UpdateGuard.WouldLoop(st.Version, AppVersion.Current))
                    {
                        // Recorded before the download, so the attempt is on record even if
                        // applying never returns.
                        UpdateGuard.RecordAttempt(st.Version);
                        await updater.DownloadAndApplyAsync();          // relance l’appli si MAJ
                        // Drives are not mounted in this run once an update has been applied, yet
                        // the exit code is still 0.
                        return 0;
                    }
                }
                catch { /* best-effort : ne touche pas le montage silencieux */ }
            }
            // Built only after the update step, so an applied update never creates platform
            // services.
            var services = PlatformServices.Create();
            var orch = services.CreateOrchestrator();

            // If no target has AutoMount and the result list is empty, All returns true and the
            // first pass exits with 0.
            var targets = config.Targets.Where(t => t.AutoMount).ToList();

            // --mount vient du boot et du relogon : c'est à ce moment que SMB
            // contacte le serveur, souvent avant que le réseau soit prêt (VPN,
            // DNS). Un seul passage suffit alors à casser le lecteur jusqu'au
            // prochain logon. On retente sur les RÉSULTATS d'échec — pas sur une
            // exception — car un échec de montage ne lève rien : il renvoie une
            // erreur.
            //
            // --mount comes from boot and relogon — exactly when SMB contacts
            // the server, often before the network is up (VPN, DNS). One pass
            // is enough to break the mapping until the next logon. Retry on
            // FAILED RESULTS, not on exceptions: a failed mount throws nothing,
            // it reports an error.
            const int attempts = 4;
            // Four passes at most, with 5 s between them and none after the last: at most 15 s of
            // waiting plus mount time. Each pass reconnects every target, including those already
            // mounted.
            for (int attempt = 1; attempt <= attempts; attempt++)
            {
                var results = await orch.ConnectAllAsync(targets, config.Credentials);
                if (results.All(r => r.Ok)) return 0;                 // tout monté
                if (attempt < attempts)
                    await Task.Delay(TimeSpan.FromSeconds(5));        // laisser le réseau revenir
            }
            // Exit codes: 0 means everything is mounted or an update was applied, 2 means a
            // failure after the retries or any exception.
            return 2;                                                 // encore en échec après retries
        }
        catch (Exception)
        {
            return 2;                                                 // échec explicite
        }
    }
}
