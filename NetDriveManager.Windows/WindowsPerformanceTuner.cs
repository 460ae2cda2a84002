/*
 * Reads, applies and restores SMB client tuning values under the LanmanWorkstation Parameters
 * registry key, for the entries listed in PerformanceCatalog.Windows. GetSettingsAsync pairs each
 * catalog definition with its current registry value. ApplyAsync first saves all current values to
 * a JSON backup if none exists, then writes the recommended values; RevertAsync replays that
 * backup and then deletes it. Both writes build a .reg file with RegFile and import it through
 * ImportElevatedAsync in one elevated reg import. ReadCurrent is the only reader, used both for
 * the backup and for checking the result after an apply.
 */
using System.Globalization;
using System.Runtime.Versioning;
using System.Text;
using System.Text.Json;
using Microsoft.Win32;
using NetDriveManager.Core;
using NetDriveManager.Core.Performance;

namespace NetDriveManager.Windows;

/// <summary>
/// Réglages du client SMB (valeurs DWORD de LanmanWorkstation\Parameters). Appliquer et rétablir
/// passent chacun par un fichier .reg importé en une seule élévation ; les valeurs d'avant la
/// première application sont sauvegardées à côté de la configuration.
/// </summary>
public sealed class WindowsPerformanceTuner : IPerformanceTuner
{
    /// <summary>
    /// The path is relative to HKEY_LOCAL_MACHINE: ReadCurrent opens it under Registry.LocalMachine
    /// and RegFile prefixes it with the hive name in the section header.
    /// </summary>
    private const string ParametersKey = @"SYSTEM\CurrentControlSet\Services\LanmanWorkstation\Parameters";
    /// <summary>
    /// The file's existence marks values changed by this class. ApplyAsync writes it only when it
    /// is absent, so a second apply keeps the values from before the first one. RevertAsync deletes
    /// it only after a successful import.
    /// </summary>
    private readonly string _backupPath;

    [SupportedOSPlatform("windows")]
    public WindowsPerformanceTuner(string? backupPath = null)
        => _backupPath = backupPath ?? Path.Combine(ConfigStore.DataDirectory(), "performance-backup.json");

    public bool IsSupported => true;

    [SupportedOSPlatform("windows")]
    public Task<IReadOnlyList<PerformanceSetting>> GetSettingsAsync()
    {
        // ReadCurrent has a key for every catalog entry, so the indexer below always finds one;
        // absent values map to null.
        var current = ReadCurrent();
        return Task.FromResult<IReadOnlyList<PerformanceSetting>>(
            PerformanceCatalog.Windows.Select(d => PerformanceSetting.From(d, current[d.Key])).ToList());
    }

    [SupportedOSPlatform("windows")]
    public async Task<PerformanceApplyResult> ApplyAsync(IEnumerable<string> keys)
    {
        var chosen = keys.ToList();
        var definitions = PerformanceCatalog.Windows.Where(d => chosen.Contains(d.Key)).ToList();
        // Only the first apply takes a backup; a later apply must not overwrite the original
        // values with values this class already tuned.
        if (!File.Exists(_backupPath))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_backupPath)!);
            await File.WriteAllTextAsync(_backupPath, JsonSerializer.Serialize(ReadCurrent()));
        }

        string message;
        try
        {
            // Keys the caller passes that are not in the catalog are dropped here. The cast makes
            // each tuple match the nullable signature RegFile also uses for deletions.
            var code = await ImportElevatedAsync(definitions.Select(d => (d.Key, (string?)d.RecommendedValue)));
            message = code == 0 ? "Réglages appliqués." : $"L'import des réglages a échoué (code {code}).";
        }
        catch (InvalidOperationException ex)
        {
            // An elevation failure reported as InvalidOperationException becomes the message, and
            // the values are still read back below.
            message = ex.Message;
        }
        // Chaque réglage est relu : réussi s'il a maintenant la valeur recommandée.
        var after = ReadCurrent();
        // Example: chosen = [A, X] where X is not in the catalog; X is reported as failed, and A
        // succeeds only if the registry now holds its recommended string, e.g. "1".
        var items = chosen.Select(k => new PerformanceApplyItem(k,
            definitions.FirstOrDefault(d => d.Key == k) is { } d && after[k] == d.RecommendedValue)).ToList();
        AppLog.Info($"Réglages de performance : {items.Count(i => i.Success)}/{items.Count} appliqué(s). {message}");
        return new PerformanceApplyResult(items, message);
    }

    [SupportedOSPlatform("windows")]
    public async Task<PerformanceRevertResult> RevertAsync()
    {
        if (!File.Exists(_backupPath))
            return new PerformanceRevertResult(false, "Aucune sauvegarde : les réglages n'ont pas été modifiés par l'application.");
        // A JSON null gives an empty dictionary, which produces a .reg file holding only the
        // header and the key line.
        var saved = JsonSerializer.Deserialize<Dictionary<string, string?>>(await File.ReadAllTextAsync(_backupPath)) ?? new();
        try
        {
            var code = await ImportElevatedAsync(saved.Select(kv => (kv.Key, kv.Value)));
            if (code != 0) return new PerformanceRevertResult(false, $"Le rétablissement des réglages a échoué (code {code}).");
        }
        catch (InvalidOperationException ex)
        {
            return new PerformanceRevertResult(false, ex.Message);
        }
        // Reached only on exit code 0; a failed revert keeps the backup so it can be retried.
        File.Delete(_backupPath);
        AppLog.Info("Réglages de performance rétablis.");
        return new PerformanceRevertResult(true, null);
    }

    /// <summary>Valeur actuelle de chaque réglage du catalogue (null = absent).</summary>
    [SupportedOSPlatform("windows")]
    private static Dictionary<string, string?> ReadCurrent()
    {
        using var key = Registry.LocalMachine.OpenSubKey(ParametersKey);
        // DWORDs come back as int, so the cast to uint keeps them unsigned: a stored 0xFFFFFFFF
        // reads "4294967295", the form RegFile parses back with uint.Parse. A missing key or value
        // gives null.
        return PerformanceCatalog.Windows.ToDictionary(d => d.Key, d => key?.GetValue(d.Key) switch
        {
            int dword => ((uint)dword).ToString(CultureInfo.InvariantCulture),
            null => null,
            var other => other.ToString(),
        });
    }

    [SupportedOSPlatform("windows")]
    private static async Task<int> ImportElevatedAsync(IEnumerable<(string Name, string? Value)> values)
    {
        // The GUID in "N" format, 32 hex digits without hyphens, gives each call its own temporary
        // file name.
        var file = Path.Combine(Path.GetTempPath(), $"netdrivemanager-{Guid.NewGuid():N}.reg");
        // Encoding.Unicode writes UTF-16 with a byte-order mark, the encoding of version 5.00
        // registry files.
        await File.WriteAllTextAsync(file, RegFile(values), Encoding.Unicode);
        try
        {
            return await Elevation.RunCmdAsync(ImportCommand(file));
        }
        finally
        {
            // In finally, so the temporary file is removed even when the elevated run throws.
            File.Delete(file);
        }
    }

    /// <summary>Fichier .reg des valeurs : DWORD écrit, ou supprimé (« =- ») quand il n'existait pas.</summary>
    internal static string RegFile(IEnumerable<(string Name, string? Value)> values)
    {
        var sb = new StringBuilder("Windows Registry Editor Version 5.00\r\n\r\n");
        sb.Append($"[HKEY_LOCAL_MACHINE\\{ParametersKey}]\r\n");
        // Example: ("Foo", "4") becomes "Foo"=dword:00000004, and ("Foo", null) becomes "Foo"=-,
        // which deletes the value and so restores one that did not exist before.
        foreach (var (name, value) in values)
            sb.Append(value is null
                ? $"\"{name}\"=-\r\n"
                : $"\"{name}\"=dword:{uint.Parse(value, CultureInfo.InvariantCulture):x8}\r\n");
        return sb.ToString();
    }

    /// <summary>
    /// The path goes through Elevation.Quote because the temporary directory can contain spaces.
    /// </summary>
    internal static string ImportCommand(string regFile) => "reg import " + Elevation.Quote(regFile);
}
