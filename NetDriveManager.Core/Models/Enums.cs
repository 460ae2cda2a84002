namespace NetDriveManager.Core.Models;

public enum MountState { Connected, Disconnected, Failed, Unavailable }

/// <summary>Manual : utilisateur + mot de passe ; Session : la session du poste, sans mot de passe ;
/// Domain : compte de domaine (domaine + utilisateur + mot de passe).</summary>
public enum CredentialKind { Manual, Session, Domain }

/// <summary>Origine d'une entrée du fichier hosts : aucune, écrite par l'appli, ou d'ailleurs.</summary>
public enum HostsMappingSource { None, Managed, External }

public enum AppLanguage { System, Fr, En }

public enum AppTheme { System, Light, Dark }
