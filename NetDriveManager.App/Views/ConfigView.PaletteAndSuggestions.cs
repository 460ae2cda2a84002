/*
 * Holds the status palette and the suggestion handlers of ConfigView: editing the target host
 * re-runs the pinned-IP suggestion, and focusing either the host box or the pinned-IP box opens
 * that box's own suggestion list through OpenSuggestions.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using NetDriveManager.App.Views;
using NetDriveManager.Core;

namespace NetDriveManager.App.Views;

public sealed partial class ConfigView : UserControl
{
    /// <summary>
    /// Foreground and background brushes come in pairs for each status level; being static
    /// readonly, each brush is parsed once and shared by every ConfigView instance.
    /// </summary>
    private static readonly IBrush OkFg      = SolidColorBrush.Parse("#16A34A");
    private static readonly IBrush OkBg      = SolidColorBrush.Parse("#E7F6EC");
    private static readonly IBrush WarnFg    = SolidColorBrush.Parse("#D97706");
    private static readonly IBrush WarnBg    = SolidColorBrush.Parse("#FBF0E0");
    private static readonly IBrush BadFg     = SolidColorBrush.Parse("#DC2626");
    private static readonly IBrush BadBg     = SolidColorBrush.Parse("#FCE9E9");
    private static readonly IBrush NeutralFg = SolidColorBrush.Parse("#6B7280");
    private static readonly IBrush NeutralBg = SolidColorBrush.Parse("#EEEEEC");

    // Refresh des suggestions IP dès que l'hôte change (l'IP epinglee depend de l'hote).
    private void OnTargetHostChanged(object? s, TextChangedEventArgs e) => SuggestPinnedIpForHost();

    // Les AutoCompleteBox s'ouvrent sur clic/frappe, pas au focus : on le fait explicitement.
    private void OnSuggestGotFocus(object? s, GotFocusEventArgs e) => OpenSuggestions(TgtHost);
    /// <summary>
    /// The pinned-IP box has its own handler so that the list opened belongs to the box that took
    /// focus.
    /// </summary>
    private void OnPinnedGotFocus(object? s, GotFocusEventArgs e) => OpenSuggestions(TgtPinnedIp);
}
