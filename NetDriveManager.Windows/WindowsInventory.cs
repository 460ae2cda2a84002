using System.Runtime.Versioning;
using NetDriveManager.Core.Abstractions;

namespace NetDriveManager.Windows;

/// <summary>Lettres prises par les lecteurs présents (disques, clés, lecteurs réseau).</summary>
[SupportedOSPlatform("windows")]
public sealed class WindowsInventory : IInventory
{
    public IEnumerable<char> UsedDriveLetters()
        => DriveInfo.GetDrives().Select(d => char.ToUpperInvariant(d.Name[0])).ToList();
}
