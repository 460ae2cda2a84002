namespace NetDriveManager.App.Views;

/// <summary>Formulaire ouvert dans l'éditeur de l'écran de configuration.</summary>
public enum EditorMode { Drive, Account }

/// <summary>Ce que renomme la surcouche de renommage.</summary>
public enum RenameKind { Profile, Account }
