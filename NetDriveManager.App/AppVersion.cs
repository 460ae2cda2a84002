using System.Reflection;

namespace NetDriveManager.App;

// Numéro de version AFFICHÉ dans l'UI, dérivé de l'assembly de l'appli.
public static class AppVersion
{
    private static string Resolve()
    {
        // GetEntryAssembly can return null, for example under a host that is not the app. In that
        // case this assembly's own version is used.
        var asm = System.Reflection.Assembly.GetEntryAssembly() ?? typeof(AppVersion).Assembly;
        string? info = asm.GetCustomAttribute<System.Reflection.AssemblyInformationalVersionAttribute>()
                          ?.InformationalVersion;
        if (!string.IsNullOrEmpty(info))
            return info.Split(new[] { '+', '-' })[0];            // « 1.3.4 » (retire le suffixe)
        return asm.GetName().Version?.ToString(3) ?? "1.0.0";    // à défaut → AssemblyVersion
    }

    /// <summary>
    /// Resolved once, when the type is first used.
    /// </summary>
    public static string Current { get; } = Resolve();
}
