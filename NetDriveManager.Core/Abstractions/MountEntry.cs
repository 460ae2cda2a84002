/*
 * Immutable record pairing a local name and remote path with an app-managed flag; equality
 * compares all three.
 */
namespace NetDriveManager.Core.Abstractions;

public sealed record MountEntry(string LocalName, string RemotePath, bool ManagedByApp);
