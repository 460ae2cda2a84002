/*
 * Enumerates three change categories: feature, improvement and fix.
 */
namespace NetDriveManager.App;

public enum ChangeKind
{
    /// <summary>
    /// Value zero, so an unset ChangeKind defaults to Feature.
    /// </summary>
    Feature,
    Improvement,
    Fix
}
