namespace NetDriveManager.Core;

/// <summary>Journal de l'application : un fichier texte à côté de la configuration.</summary>
public static class AppLog
{
    private static readonly object Gate = new();

    public static string LogFilePath => Path.Combine(ConfigStore.DataDirectory(), "netdrivemanager.log");

    public static void Info(string message) => Write("INFO", message);
    public static void Warn(string message) => Write("WARN", message);
    public static void Error(string message) => Write("ERREUR", message);

    private static void Write(string level, string message)
    {
        try
        {
            lock (Gate)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath)!);
                File.AppendAllText(LogFilePath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} [{level}] {message}{Environment.NewLine}");
            }
        }
        catch (IOException) { /* le journal ne doit jamais casser l'appli */ }
        catch (UnauthorizedAccessException) { }
    }

    /// <summary>Les <paramref name="lines"/> dernières lignes, ou une chaîne vide sans journal.</summary>
    public static string ReadRecent(int lines)
    {
        lock (Gate)
        {
            if (!File.Exists(LogFilePath)) return string.Empty;
            var all = File.ReadAllLines(LogFilePath);
            return string.Join(Environment.NewLine, all.Skip(Math.Max(0, all.Length - lines)));
        }
    }

    public static void Clear()
    {
        lock (Gate)
        {
            if (File.Exists(LogFilePath)) File.WriteAllText(LogFilePath, string.Empty);
        }
    }
}
