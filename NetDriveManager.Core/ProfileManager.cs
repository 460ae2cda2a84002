using System.Text.Json;
using NetDriveManager.Core.Models;

namespace NetDriveManager.Core;

/// <summary>
/// Profils de configuration : un fichier JSON par profil (<c>&lt;nom&gt;.json</c>) dans un dossier
/// « profiles » à côté de la configuration. Aussi l'export et l'import d'une configuration.
/// </summary>
public sealed class ProfileManager(string? directory = null)
{
    private readonly string _directory = directory
        ?? Path.Combine(ConfigStore.DataDirectory(), "profiles");

    private List<string> _names = new();

    /// <summary>Relit la liste des profils dans le dossier (peut lever IOException).
    /// La configuration active n'y change rien : la liste ne vient que des fichiers.</summary>
    public void Reload(AppConfig config) => Refresh();

    private void Refresh()
    {
        _names = Directory.Exists(_directory)
            ? Directory.GetFiles(_directory, "*.json").Select(f => Path.GetFileNameWithoutExtension(f)).ToList()
            : new List<string>();
    }

    /// <summary>Noms des profils, triés ; vide tant que <see cref="Reload"/> n'a pas été appelé.</summary>
    public IEnumerable<string> List() => _names.Order(StringComparer.OrdinalIgnoreCase).ToList();

    public async Task SaveAsync(string name, AppConfig config)
    {
        var path = PathFor(name);
        Directory.CreateDirectory(_directory);
        await File.WriteAllTextAsync(path, JsonSerializer.Serialize(config, ConfigStore.Json));
        Refresh();
    }

    public Task<AppConfig> LoadAsync(string name) => ReadAsync(PathFor(name));

    public void Delete(string name)
    {
        File.Delete(PathFor(name));
        Refresh();
    }

    public Task RenameAsync(string oldName, string newName)
    {
        var oldPath = PathFor(oldName);
        var newPath = PathFor(newName);
        if (!File.Exists(oldPath))
            throw new InvalidOperationException($"Le profil « {oldName} » n'existe pas.");
        // Un changement de casse seule vise le même fichier sur Windows et macOS : il reste permis.
        if (!string.Equals(oldName, newName, StringComparison.OrdinalIgnoreCase) && File.Exists(newPath))
            throw new InvalidOperationException($"Un profil nommé « {newName} » existe déjà.");
        File.Move(oldPath, newPath);
        Refresh();
        return Task.CompletedTask;
    }

    /// <summary>Écrit la configuration telle quelle, sauf l'identifiant d'installation : il est propre
    /// à ce poste et ne doit pas suivre le fichier. Les mots de passe ne sont jamais dans AppConfig.</summary>
    public static async Task ExportAsync(AppConfig config, string path)
    {
        var copy = config.Sanitized();
        copy.InstallId = null;
        await File.WriteAllTextAsync(path, JsonSerializer.Serialize(copy, ConfigStore.Json));
    }

    /// <summary>Lit une configuration exportée. JsonException si le fichier n'en est pas une ;
    /// IOException (fichier absent, illisible) telle quelle.</summary>
    public static Task<AppConfig> ImportAsync(string path) => ReadAsync(path);

    private static async Task<AppConfig> ReadAsync(string path)
    {
        var text = await File.ReadAllTextAsync(path);
        AppConfig? config;
        try
        {
            config = JsonSerializer.Deserialize<AppConfig>(text, ConfigStore.Json);
        }
        catch (JsonException ex)
        {
            throw new JsonException("Ce fichier n'est pas une configuration NetDriveManager.", ex);
        }
        // « null » se lit sans erreur mais n'est pas une configuration.
        return config?.Sanitized() ?? throw new JsonException("Ce fichier n'est pas une configuration NetDriveManager.");
    }

    private string PathFor(string name)
    {
        if (string.IsNullOrWhiteSpace(name) || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            throw new InvalidOperationException($"« {name} » n'est pas un nom de profil valide.");
        return Path.Combine(_directory, name + ".json");
    }
}
