namespace NetDriveManager.Core.Models;

/// <summary>Outcome of a mount command.</summary>
public sealed record MountResult(MountTarget Target, MountState State, string Message)
{
    /// <summary>
    /// Only the Connected state counts as success; every other state reports Ok as false.
    /// </summary>
    public bool Ok => State == MountState.Connected;
}
