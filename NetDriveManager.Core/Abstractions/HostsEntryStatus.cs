using NetDriveManager.Core.Models;

namespace NetDriveManager.Core.Abstractions;

/// <summary>What a configured server name currently resolves to, and where that mapping comes from.</summary>
public sealed record HostsEntryStatus(string Hostname, string CurrentIp, HostsMappingSource Source);
