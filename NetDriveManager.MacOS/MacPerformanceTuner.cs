/*
 * Reads and writes SMB client settings in the [default] section of nsmb.conf. GetSettingsAsync
 * parses that section and pairs each Mac catalog definition with its current value, or null when
 * absent. ApplyAsync snapshots the file once, then rewrites it in one elevated write with each
 * chosen key set to its recommended value. RevertAsync puts the snapshot back, or removes the file
 * when the snapshot is empty, and drops the snapshot only on success. The snapshot therefore holds
 * the state before the first apply since the last revert.
 */
using NetDriveManager.Core;
using NetDriveManager.Core.Performance;

namespace NetDriveManager.MacOS;

/// <summary>Réglages du client SMB dans la section [default] de /etc/nsmb.conf. Le fichier d'origine
/// est sauvegardé à la première application (nsmb.conf.backup à côté de la configuration ; vide =
/// il n'existait pas) ; chaque écriture passe par une seule élévation.</summary>
public sealed class MacPerformanceTuner(string confPath = "/etc/nsmb.conf") : IPerformanceTuner
{
    public bool IsSupported => true;

    /// <summary>
    /// Kept in the application's data directory, not next to the configuration file.
    /// </summary>
    private static string BackupPath => Path.Combine(ConfigStore.DataDirectory(), "nsmb.conf.backup");

    public async Task<IReadOnlyList<PerformanceSetting>> GetSettingsAsync()
    {
        var values = ReadDefaults(await ReadAsync());
        return PerformanceCatalog.Mac.Select(d => PerformanceSetting.From(d, values.GetValueOrDefault(d.Key))).ToList();
    }

    public async Task<PerformanceApplyResult> ApplyAsync(IEnumerable<string> keys)
    {
        var wanted = keys.ToList();
        var chosen = PerformanceCatalog.Mac.Where(d => wanted.Contains(d.Key)).ToList();
        var content = await ReadAsync();
        // Only the first apply takes a snapshot; a missing conf file yields an empty snapshot,
        // which RevertAsync reads as "the file did not exist".
        if (!File.Exists(BackupPath))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(BackupPath)!);
            await File.WriteAllTextAsync(BackupPath, content);
        }

        bool ok;
        string message;
        try
        {
            await MacScript.WriteElevatedAsync(confPath, WithValues(content, chosen));
            ok = true;
            message = $"{chosen.Count} réglage(s) écrit(s) dans {confPath} ; ils valent pour les prochains montages.";
            AppLog.Info($"nsmb.conf : {string.Join(", ", chosen.Select(d => $"{d.Key}={d.RecommendedValue}"))}");
        }
        catch (InvalidOperationException ex)
        {
            ok = false;
            message = $"Écriture de {confPath} impossible : {ex.Message}";
            AppLog.Error(message);
        }
        // One item per requested key, duplicates included; an item is true only if the write
        // succeeded and the key is in the catalog.
        var items = wanted.Select(k => new PerformanceApplyItem(k, ok && chosen.Any(d => d.Key == k))).ToList();
        return new PerformanceApplyResult(items, message);
    }

    public async Task<PerformanceRevertResult> RevertAsync()
    {
        if (!File.Exists(BackupPath)) return new PerformanceRevertResult(false, "Aucune sauvegarde : rien à rétablir.");
        var original = await File.ReadAllTextAsync(BackupPath);
        try
        {
            // An empty snapshot leads to removing the file, which also covers a file that existed
            // but was empty.
            if (original.Length == 0) await MacScript.RunElevatedAsync($"rm -f {MacScript.Sh(confPath)}");
            else await MacScript.WriteElevatedAsync(confPath, original);
        }
        catch (InvalidOperationException ex)
        {
            AppLog.Error($"Rétablissement de {confPath} impossible : {ex.Message}");
            return new PerformanceRevertResult(false, ex.Message);
        }
        // Deleted only after a successful restore, so a failed revert can be retried and the next
        // apply takes a fresh snapshot.
        File.Delete(BackupPath);
        AppLog.Info($"{confPath} rétabli.");
        return new PerformanceRevertResult(true, "Réglages d'origine rétablis.");
    }

    private async Task<string> ReadAsync()
        => File.Exists(confPath) ? await File.ReadAllTextAsync(confPath) : string.Empty;

    /// <summary>
    /// Returns the trimmed text before the first '=', or null for comments, headers and lines
    /// without a key: "  smb_neg = x" gives "smb_neg", "=x" gives null because eq must be above 0.
    /// </summary>
    private static string? KeyOf(string line)
    {
        line = line.Trim();
        var eq = line.IndexOf('=');
        return eq > 0 && line[0] is not ('#' or ';' or '[') ? line[..eq].Trim() : null;
    }

    private static bool IsDefaultHeader(string line) => line.Trim().Equals("[default]", StringComparison.OrdinalIgnoreCase);

    private static Dictionary<string, string> ReadDefaults(string content)
    {
        var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var inDefault = false;
        foreach (var line in content.Split('\n'))
        {
            // Any header switches section; only "[default]" (any case) turns collection on. A
            // repeated key keeps its last value, taken after the first '=' and trimmed, so a stray
            // '\r' is removed.
            if (line.TrimStart().StartsWith('[')) inDefault = IsDefaultHeader(line);
            else if (inDefault && KeyOf(line) is { } key) values[key] = line[(line.IndexOf('=') + 1)..].Trim();
        }
        return values;
    }

    /// <summary>Le contenu avec chaque clé choisie à sa valeur recommandée dans [default] ; le reste
    /// du fichier ne bouge pas.</summary>
    private static string WithValues(string content, IEnumerable<PerformanceDefinition> chosen)
    {
        // CRLF becomes LF so the output uses '\n' only; trailing blank lines are dropped so the
        // final join ends with exactly one newline.
        var lines = content.Replace("\r\n", "\n").Split('\n').ToList();
        while (lines.Count > 0 && lines[^1].Trim().Length == 0) lines.RemoveAt(lines.Count - 1);
        var start = lines.FindIndex(IsDefaultHeader);
        // Without a [default] section, one is inserted at the top and start becomes 0.
        if (start < 0) lines.Insert(start = 0, "[default]");
        // The section ends at the next header line, or at the end of the file.
        var end = lines.FindIndex(start + 1, l => l.TrimStart().StartsWith('['));
        if (end < 0) end = lines.Count;
        foreach (var d in chosen)
        {
            // The search covers only the lines between the header and end, a count of end - start
            // - 1.
            var i = lines.FindIndex(start + 1, end - start - 1, l => string.Equals(KeyOf(l), d.Key, StringComparison.OrdinalIgnoreCase));
            if (i >= 0) lines[i] = $"{d.Key}={d.RecommendedValue}";
            else lines.Insert(end++, $"{d.Key}={d.RecommendedValue}");
        }
        return string.Join('\n', lines) + "\n";
    }
}
