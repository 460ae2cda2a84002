using NetDriveManager.Core.Abstractions;
using NetDriveManager.Core.Models;

namespace NetDriveManager.Core;

/// <summary>
/// Règles du fichier hosts communes à Windows et macOS : une entrée écrite par l'appli porte le
/// marqueur et est « Managed », toute autre entrée est « External », aucune donne « None ».
/// </summary>
public static class HostsFile
{
    public const string Marker = "# NetDriveManager";

    public static HostsEntryStatus Lookup(string content, string host)
    {
        foreach (var raw in content.Split('\n'))
        {
            var line = raw.Trim();
            var hash = line.IndexOf('#');
            var data = hash >= 0 ? line[..hash] : line;
            var parts = data.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 2 || !parts.Skip(1).Contains(host, StringComparer.OrdinalIgnoreCase)) continue;
            var source = line.Contains(Marker, StringComparison.Ordinal) ? HostsMappingSource.Managed : HostsMappingSource.External;
            return new HostsEntryStatus(host, parts[0], source);
        }
        return new HostsEntryStatus(host, string.Empty, HostsMappingSource.None);
    }

    /// <summary>Le contenu avec l'entrée <paramref name="ip"/> → <paramref name="host"/> marquée,
    /// à la place d'une ancienne entrée de l'appli pour ce nom. Les entrées d'ailleurs restent, après elle.</summary>
    public static string WithEntry(string content, string ip, string host)
    {
        var newline = content.Contains("\r\n") ? "\r\n" : "\n";
        var lines = content.Replace("\r\n", "\n").Split('\n').ToList();
        lines.RemoveAll(l => l.Contains(Marker, StringComparison.Ordinal)
                             && Lookup(l, host).Source == HostsMappingSource.Managed);
        while (lines.Count > 0 && lines[^1].Length == 0) lines.RemoveAt(lines.Count - 1);
        // Avant une entrée d'ailleurs pour ce nom : la première correspondance du fichier l'emporte.
        var first = lines.FindIndex(l => Lookup(l, host).Source != HostsMappingSource.None);
        lines.Insert(first >= 0 ? first : lines.Count, $"{ip}\t{host}\t{Marker}");
        return string.Join(newline, lines) + newline;
    }
}
