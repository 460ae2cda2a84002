namespace NetDriveManager.Core.Mounting;

/// <summary>Compare le compte monté au compte attendu, quelle que soit leur forme
/// (<c>DOMAINE\user</c>, <c>user@domaine</c>, <c>user</c>) et la casse.</summary>
public static class AccountMatch
{
    public static bool UsersMatch(string mounted, string expected)
        => string.Equals(Bare(mounted), Bare(expected), StringComparison.OrdinalIgnoreCase);

    private static string Bare(string user)
    {
        user = user.Trim();
        var slash = user.LastIndexOf('\\');
        if (slash >= 0) user = user[(slash + 1)..];
        var at = user.IndexOf('@');
        return at >= 0 ? user[..at] : user;
    }
}
