/*
 * Reads the platform's reduce-motion and text-scale preferences into static properties, then
 * rescales the app's five font-size resources when the scale is not 1.
 */
namespace NetDriveManager.App;

// Accessibilité (reduce-motion, grande police) passée à l'Avalonia App au démarrage.
public static class AppAccessibility
{
    public static void Apply(NetDriveManager.Core.Abstractions.IAccessibilitySettings settings,
                             Avalonia.Application app)
    {
        ReduceMotion = settings.ReduceMotion();
        TextScale = settings.TextScale();
        // The raw scale is kept in TextScale, but only 1.0 to 2.0 is applied. A value within 0.01
        // of 1 leaves the resources untouched.
        double f = Math.Clamp(TextScale, 1.0, 2.0);
        if (Math.Abs(f - 1.0) < 0.01) return;
        var sizes = new[] { ("FsTitle", 24.0), ("FsHeading", 15.0), ("FsBody", 13.0),
                             ("FsSmall", 12.0), ("FsTiny", 11.0) };
        // For example, at 1.5 the FsBody size of 13 becomes 19.5, which Math.Round's default
        // to-even rounding turns into 20.
        foreach (var (k, v) in sizes)
            app.Resources[k] = Math.Round(v * f);
    }

    public static bool ReduceMotion { get; private set; }
    public static double TextScale { get; private set; } = 1.0;
}
