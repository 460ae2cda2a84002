/*
 * Builds, in code, the visual row used to show one status entry, and declares the record that
 * carries the values gathered during onboarding. The row binds to whatever data context it
 * receives and reads its text and colours from that item's properties.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using NetDriveManager.Core.Models;

namespace NetDriveManager.App.Views;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Returns a new, unbound row on each call. Every binding resolves against the row's
    /// DataContext, so that item must expose Label, Value, Brush and Bg.
    /// </summary>
    private static Control BuildStatusRow()
    {
        // The fixed 210-pixel label column keeps every pill starting at the same x across rows, and
        // fits the longest label (« Partage de fichiers (port 445) »).
        var row = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("210,*"),
            Margin = new Thickness(0, 2, 0, 2)
        };

        var label = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        label.Classes.Add("field");
        label.Bind(TextBlock.TextProperty, new Binding("Label"));
        Grid.SetColumn(label, 0);
        row.Children.Add(label);

        var value = new TextBlock
        {
            FontSize = 12,
            FontWeight = FontWeight.Medium
        };
        value.Bind(TextBlock.TextProperty, new Binding("Value"));
        value.Bind(TextBlock.ForegroundProperty, new Binding("Brush"));

        // Left alignment keeps the pill only as wide as its text instead of stretching across the
        // star column.
        var pill = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            Child = value
        };
        pill.Classes.Add("statuspill");
        pill.Bind(Border.BackgroundProperty, new Binding("Bg"));
        Grid.SetColumn(pill, 1);
        row.Children.Add(pill);

        return row;
    }
}

/// <summary>
/// Immutable positional record, so two results with equal fields compare equal.
/// </summary>
public sealed record OnboardingResult(
    AppLanguage Language,
    string AccountId,
    CredentialKind Kind,
    string Domain,
    string Username,
    string Password,
    string Label,
    string Host,
    string Share);
