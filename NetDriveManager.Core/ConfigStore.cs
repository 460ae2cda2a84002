using System.Text.Json;
using System.Text.Json.Serialization;
using NetDriveManager.Core.Models;

namespace NetDriveManager.Core;

/// <summary>Lit et écrit la configuration en JSON ; sans fichier, les valeurs par défaut.</summary>
public sealed class ConfigStore(string path)
{
    internal static readonly JsonSerializerOptions Json = new()
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() },
    };

    public string Path { get; } = path;

    /// <summary>Dossier de données de l'utilisateur / NetDriveManager / config.json.</summary>
    public static string DefaultPath()
        => System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify),
                                  "NetDriveManager", "config.json");

    /// <summary>Le dossier de la configuration, où vivent aussi le journal, les profils et les sauvegardes.</summary>
    public static string DataDirectory() => System.IO.Path.GetDirectoryName(DefaultPath())!;

    public AppConfig Load()
        => File.Exists(Path) ? JsonSerializer.Deserialize<AppConfig>(File.ReadAllText(Path), Json) ?? new AppConfig() : new AppConfig();

    public async Task<AppConfig> LoadAsync()
    {
        if (!File.Exists(Path)) return new AppConfig();
        await using var stream = File.OpenRead(Path);
        return await JsonSerializer.DeserializeAsync<AppConfig>(stream, Json) ?? new AppConfig();
    }

    public void Save(AppConfig config)
    {
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path)!);
        File.WriteAllText(Path, JsonSerializer.Serialize(config, Json));
    }

    public async Task SaveAsync(AppConfig config)
    {
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path)!);
        await File.WriteAllTextAsync(Path, JsonSerializer.Serialize(config, Json));
    }
}
