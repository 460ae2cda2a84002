namespace NetDriveManager.Core.Performance;

/// <summary>
/// Réglages du client SMB que chaque OS possède réellement. Windows : valeurs DWORD de
/// HKLM\SYSTEM\CurrentControlSet\Services\LanmanWorkstation\Parameters (clé = nom de la valeur).
/// macOS : clés de la section [default] de /etc/nsmb.conf (clé = nom écrit dans le fichier).
/// </summary>
public static class PerformanceCatalog
{
    public static IReadOnlyList<PerformanceDefinition> Windows { get; } =
    [
        new("DisableBandwidthThrottling", "Désactiver la limitation de débit",
            "Le client SMB ne bride plus les transferts sur les liaisons lentes ou lointaines (VPN, site distant).",
            false, "1", true),
        new("FileInfoCacheEntriesMax", "Cache des informations de fichiers",
            "Garde en mémoire les attributs de plus de fichiers (32 768 au lieu de 64) : les dossiers volumineux s'affichent plus vite.",
            false, "32768", true),
        new("DirectoryCacheEntriesMax", "Cache des dossiers",
            "Garde en mémoire le contenu de plus de dossiers (4 096 au lieu de 16) : moins d'allers-retours vers le serveur.",
            false, "4096", true),
        new("FileNotFoundCacheEntriesMax", "Cache des fichiers absents",
            "Retient plus de fichiers introuvables (32 768 au lieu de 128) : les applications qui cherchent des fichiers absents attendent moins.",
            false, "32768", true),
        new("DirectoryCacheLifetime", "Durée du cache des dossiers",
            "Conserve le contenu d'un dossier 30 s au lieu de 10 s. Un fichier ajouté depuis un autre poste peut apparaître plus tard.",
            false, "30", false),
        new("FileInfoCacheLifetime", "Durée du cache des informations de fichiers",
            "Conserve les attributs (taille, date) 30 s au lieu de 10 s. Une modification faite ailleurs peut apparaître plus tard.",
            false, "30", false),
        new("FileNotFoundCacheLifetime", "Durée du cache des fichiers absents",
            "Retient un fichier introuvable 10 s au lieu de 5 s. Un fichier créé ailleurs peut rester invisible un peu plus longtemps.",
            false, "10", false),
        new("RequireSecuritySignature", "Ne plus exiger la signature SMB",
            "Accélère nettement les transferts, mais le poste n'exige plus que les échanges soient signés : une falsification sur le réseau devient possible. À réserver à un réseau de confiance.",
            true, "0", false),
    ];

    public static IReadOnlyList<PerformanceDefinition> Mac { get; } =
    [
        new("protocol_vers_map", "SMB 2 et 3 uniquement",
            "Le Mac ne tente plus SMB 1, protocole ancien et lent : la connexion se négocie plus vite.",
            false, "6", true),
        new("port445", "Connexion directe (port 445)",
            "Se connecte directement en TCP 445, sans recherche NetBIOS : l'ouverture des partages est plus rapide.",
            false, "no_netbios", true),
        new("notify_off", "Désactiver les notifications de changement",
            "Le Finder ne suit plus en continu les changements des dossiers ouverts : moins de trafic, mais l'affichage se met à jour moins vite.",
            false, "yes", true),
        new("soft", "Montages « souples »",
            "Si le serveur ne répond plus, les opérations échouent au lieu de bloquer le Finder.",
            false, "yes", true),
        new("signing_required", "Ne pas exiger la signature SMB",
            "Accélère les transferts, mais le Mac n'exige plus que les échanges soient signés : une falsification sur le réseau devient possible. À réserver à un réseau de confiance.",
            true, "no", false),
    ];
}
