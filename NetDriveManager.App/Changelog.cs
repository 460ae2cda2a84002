/*
 * Holds the release history shown to users as a fixed, in-memory list of versions. Each version
 * has a display date and a list of typed change notes written in French for end users. The order
 * is the one written in the initializer, newest first, so a new release belongs at the head of the
 * list. Versions and dates are plain strings, so any reader that needs to compare or sort them
 * must parse them itself.
 */
namespace NetDriveManager.App;

/// <summary>
/// One user-facing note within a release. Kind tags the note, and the entries here use Fix,
/// Improvement and Feature. Text is the finished sentence as it should be shown, already localized
/// and punctuated, including the French guillemets used for button and setting names.
/// </summary>
public sealed record ChangeItem(ChangeKind Kind, string Text);

/// <summary>
/// Version is written in the same dotted three-part form that AppVersion.Current produces, such as
/// "1.3.10". Compared as text, "1.3.10" sorts before "1.3.9", because the character '1' is lower
/// than '9'. Any ordering must therefore split the string into numbers rather than rely on an
/// ordinal string sort. Date is free display text, not a DateTime, and is never parsed here. Items
/// keeps the order of the notes as written.
/// </summary>
public sealed record ChangelogEntry(string Version, string Date, IReadOnlyList<ChangeItem> Items);

// Historique EXHAUSTIF de toutes les versions publiées (rédigé par l'éditeur, en
// langage utilisateur). Les plus RÉCENTES apparaissent en tête (l'utilisateur
// fait défiler).
public static class Changelog
{
    /// <summary>
    /// Built once, when the class is first used, and then shared by every reader for the life of
    /// the process. Each entry passes a ChangeItem array as its item list. To publish a release,
    /// insert a new entry above the current first one. This keeps the newest-first order that the
    /// initializer relies on, since nothing in this class reorders the entries.
    /// </summary>
    public static IReadOnlyList<ChangelogEntry> Entries { get; } = new List<ChangelogEntry>
    {
        new("1.3.10", "29 juin 2026", new ChangeItem[]
        {
            new(ChangeKind.Fix, "Le remontage automatique à l'ouverture de session fonctionne désormais sur les postes en compte standard (sans droits administrateur). Auparavant son activation pouvait échouer avec « Accès refusé » selon les droits du poste."),
        }),
        new("1.3.9", "29 juin 2026", new ChangeItem[]
        {
            new(ChangeKind.Fix, "Correction d'une boucle de redémarrage qui pouvait survenir lors d'une mise à jour automatique sur les postes dont l'antivirus verrouille le dossier d'installation : la mise à jour n'est désormais tentée qu'une seule fois, puis l'application bascule sur une mise à jour manuelle (bouton « réessayer ») au lieu de redémarrer en boucle."),
        }),
        new("1.3.8", "29 juin 2026", new ChangeItem[]
        {
            new(ChangeKind.Fix, "Correction d'un plantage de l'application au clic sur « Activer le remontage automatique » lorsque le système refuse la création de la tâche planifiée (stratégie de groupe, droits, antivirus) : l'application affiche désormais l'erreur précise au lieu de se fermer."),
            new(ChangeKind.Improvement, "Les échecs de mise à jour automatique ne sont plus silencieux : un message s'affiche avec la possibilité de réessayer."),
        }),
        new("1.3.7", "25 juin 2026", new ChangeItem[]
        {
            new(ChangeKind.Improvement, "Assistant de premier démarrage : la création du premier compte propose désormais le type de compte (manuel, session du poste / SSO, compte de domaine) et le champ domaine, comme dans les réglages — le mot de passe est masqué pour le mode session."),
        }),
        new("1.3.6", "25 juin 2026", new ChangeItem[]
        {
            new(ChangeKind.Improvement, "Vos réglages, comptes et profils sont désormais conservés dans un emplacement protégé : ils persistent à coup sûr lors des mises à jour. Les configurations existantes sont automatiquement reprises (migration transparente)."),
            new(ChangeKind.Improvement, "Bouton « Retour » des réglages plus visible (contour et couleur d'accent)."),
            new(ChangeKind.Improvement, "Rappel de la version et de la signature « Garrarix » affiché aussi au bas de l'écran des réglages."),
        }),
        new("1.3.5", "25 juin 2026", new ChangeItem[]
        {
            new(ChangeKind.Improvement, "Réglages → Système réorganisé en barre latérale : chaque rubrique (Apparence, Démarrage, Mises à jour, Notifications…) se choisit dans une liste à gauche au lieu d'une longue page à faire défiler."),
            new(ChangeKind.Improvement, "Ajout/modification d'un lecteur : le champ Serveur (et l'IP épinglée) propose au clic la liste des serveurs déjà utilisés, pour en choisir un sans le retaper — la saisie d'un nouveau reste possible."),
            new(ChangeKind.Improvement, "Ajout/modification d'un lecteur : les options avancées occupent désormais toute la largeur du formulaire."),
            new(ChangeKind.Improvement, "Réglages → Profils : la sélection d'un profil enregistré ne s'affiche que lorsqu'au moins un profil existe."),
        }),
        new("1.3.3", "25 juin 2026", new ChangeItem[]
        {
            new(ChangeKind.Improvement, "Précision rassurante sur le stockage du mot de passe : il reste sur votre poste, dans le coffre sécurisé du système (Trousseau macOS / Windows), jamais dans le logiciel ni dans le cloud."),
        }),
        new("1.3.2", "25 juin 2026", new ChangeItem[]
        {
            new(ChangeKind.Fix, "Assistant de premier démarrage : les messages d'erreur de validation (champs non remplis) s'affichent désormais correctement en pleine largeur sous le formulaire, au lieu d'être comprimés et illisibles sur le bord droit."),
        }),
        new("1.3.1", "24 juin 2026", new ChangeItem[]
        {
            new(ChangeKind.Improvement, "Diagnostic réseau : quand le nom du serveur pointe vers le poste local (test depuis le serveur lui-même), la résolution s'affiche en vert « machine locale » au lieu d'un avertissement déroutant."),
        }),
        new("1.3.0", "24 juin 2026", new ChangeItem[]
        {
            new(ChangeKind.Feature, "Choix de la langue (français / anglais) dans les réglages et au premier lancement."),
            new(ChangeKind.Feature, "Assistant de configuration au premier démarrage : ajout guidé du premier compte et du premier lecteur."),
            new(ChangeKind.Improvement, "Configuration des lecteurs simplifiée : serveurs déjà utilisés proposés, lettres de lecteur disponibles uniquement, IP épinglée suggérée, et lettre affichée sur chaque lecteur."),
            new(ChangeKind.Feature, "Option « versions Beta » dans les réglages pour recevoir les nouveautés en avant-première."),
            new(ChangeKind.Improvement, "Nouvelle icône de l'application (plus nette, sans coins blancs)."),
        }),
        new("1.2.8", "24 juin 2026", new ChangeItem[]
        {
            new(ChangeKind.Fix, "Correction d'un blocage à l'extinction ou à la déconnexion du poste : l'application se ferme désormais correctement lors de l'arrêt du système et n'empêche plus l'ordinateur de s'éteindre."),
        }),
        new("1.2.7", "24 juin 2026", new ChangeItem[]
        {
            new(ChangeKind.Feature, "Nouvelle section Réglages → Confidentialité : partage facultatif de statistiques d'usage anonymes (désactivé par défaut) et bouton « Envoyer un diagnostic au support » en un clic."),
            new(ChangeKind.Improvement, "Lien direct vers la politique de confidentialité depuis les réglages."),
        }),
        new("1.2.6", "23 juin 2026", new ChangeItem[]
        {
            new(ChangeKind.Feature, "Notifications du système quand un lecteur se déconnecte puis se reconnecte, même lorsque la fenêtre est fermée (activable dans Réglages → Notifications)."),
        }),
        new("1.2.5", "22 juin 2026", new ChangeItem[]
        {
            new(ChangeKind.Fix, "Cliquer sur l'icône de l'application la ramène toujours au premier plan, même lorsqu'elle tournait en arrière-plan (Dock macOS / relance Windows)."),
        }),
        new("1.2.4", "17 juin 2026", new ChangeItem[]
        {
            new(ChangeKind.Improvement, "Accessibilité : l'application respecte les préférences du système pour réduire les animations et agrandir le texte (« taille dynamique » sous Windows)."),
        }),
        new("1.2.3", "17 juin 2026", new ChangeItem[]
        {
            new(ChangeKind.Improvement, "Fiabilité renforcée en coulisses : tests automatisés du montage des lecteurs et robustesse accrue de la configuration entre versions."),
        }),
        new("1.2.2", "17 juin 2026", new ChangeItem[]
        {
            new(ChangeKind.Improvement, "Accessibilité : compatibilité avec les lecteurs d'écran (VoiceOver / Narrateur), navigation des lecteurs au clavier (Entrée pour ouvrir/connecter) et contrastes de couleurs conformes."),
        }),
        new("1.2.1", "17 juin 2026", new ChangeItem[]
        {
            new(ChangeKind.Fix, "Correction d'un blocage qui pouvait survenir à la fermeture de la fenêtre."),
        }),
        new("1.2.0", "17 juin 2026", new ChangeItem[]
        {
            new(ChangeKind.Feature, "NetDriveManager reste accessible depuis la barre de menus (macOS) ou la zone de notification (Windows) : état des lecteurs et reconnexion en un clic, sans ouvrir la fenêtre."),
            new(ChangeKind.Feature, "Reconnexion automatique des lecteurs au réveil de l'ordinateur ou au changement de réseau (Wi-Fi/VPN)."),
            new(ChangeKind.Feature, "Option pour démarrer NetDriveManager à l'ouverture de session (réglages → Système → Démarrage)."),
            new(ChangeKind.Improvement, "Fermer la fenêtre garde l'application active en arrière-plan ; utilisez « Quitter » depuis l'icône de menu pour quitter complètement."),
        }),
        new("1.1.1", "17 juin 2026", new ChangeItem[]
        {
            new(ChangeKind.Improvement, "L'application retient la taille de sa fenêtre d'une session à l'autre."),
            new(ChangeKind.Improvement, "Une confirmation est demandée avant de retirer un lecteur, un compte ou un profil."),
            new(ChangeKind.Improvement, "Notifications discrètes (connexion, déconnexion) et raccourcis clavier : ⌘R pour tout reconnecter, ⌘, pour les réglages, Échap pour fermer."),
        }),
        new("1.1.0", "17 juin 2026", new ChangeItem[]
        {
            new(ChangeKind.Feature, "Mode sombre : choisissez « Clair », « Sombre » ou « Système » dans les réglages (onglet Système → Apparence)."),
            new(ChangeKind.Improvement, "Icônes de statut redessinées (plus nettes et cohérentes sur tous les postes)."),
        }),
        new("1.0.10", "17 juin 2026", new ChangeItem[]
        {
            new(ChangeKind.Feature, "En cas d'échec de connexion, un bouton « Diagnostiquer » vérifie le serveur et le partage, et explique en clair quoi faire."),
            new(ChangeKind.Improvement, "L'avancement de la connexion (« tentative… ») s'affiche désormais au même endroit que la barre de chargement, sans doublon en bas de fenêtre."),
        }),
        new("1.0.9", "17 juin 2026", new ChangeItem[]
        {
            new(ChangeKind.Improvement, "Les avertissements (par exemple si un lecteur n'a pas pu se connecter) s'affichent désormais bien en évidence en haut de la fenêtre."),
        }),
        new("1.0.8", "17 juin 2026", new ChangeItem[]
        {
            new(ChangeKind.Improvement, "Les mises à jour s'installent automatiquement à l'ouverture de l'application (vous pouvez désactiver cette option dans les réglages)."),
        }),
        new("1.0.7", "17 juin 2026", new ChangeItem[]
        {
            new(ChangeKind.Feature, "Cliquez sur le numéro de version pour voir les nouveautés de chaque mise à jour."),
        }),
        new("1.0.6", "17 juin 2026", new ChangeItem[]
        {
            new(ChangeKind.Feature, "Renommez vos profils et vos comptes directement dans les réglages."),
            new(ChangeKind.Feature, "Si un lecteur est déjà ouvert avec un autre compte, l'application vous prévient et le corrige en un clic."),
            new(ChangeKind.Improvement, "Chaque action est enregistrée dans le journal pour faciliter l'assistance."),
            new(ChangeKind.Fix, "L'écran des réglages ne s'ouvre plus tout seul après la connexion."),
        }),
        new("1.0.5", "16 juin 2026", new ChangeItem[]
        {
            new(ChangeKind.Improvement, "Les lecteurs se connectent automatiquement à l'ouverture, avec un indicateur « Connexion en cours… »."),
            new(ChangeKind.Improvement, "L'application réessaie toute seule quand le réseau est lent au démarrage."),
        }),
        new("1.0.4", "16 juin 2026", new ChangeItem[]
        {
            new(ChangeKind.Fix, "La connexion fonctionne désormais avec les mots de passe contenant des caractères spéciaux."),
        }),
        new("1.0.3", "16 juin 2026", new ChangeItem[]
        {
            new(ChangeKind.Fix, "L'icône de l'application reste correcte après une mise à jour."),
        }),
        new("1.0.2", "16 juin 2026", new ChangeItem[]
        {
            new(ChangeKind.Feature, "Choisissez le type de compte : manuel, session du poste (domaine), ou compte de domaine."),
            new(ChangeKind.Improvement, "Vérifiez et installez les mises à jour depuis les réglages."),
        }),
        new("1.0.1", "15 juin 2026", new ChangeItem[]
        {
            new(ChangeKind.Feature, "Première version : connexion des lecteurs réseau, gestion de plusieurs comptes et mises à jour automatiques."),
        }),
    };
}
