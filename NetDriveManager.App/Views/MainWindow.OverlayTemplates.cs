/*
 * Builds, in code rather than markup, the controls that overlay item templates use to show
 * release-note entries and diagnostic sections in the main window. BuildReleaseEntry stacks a
 * header row holding the date, an ItemsControl whose template calls BuildReleaseItem for each
 * item, and a thin separator. BuildDiagnosticsSection lists its checks the same way through
 * BuildStatusRow. Every value comes from a binding by property name on the data context, so the
 * controls hold no data themselves. Brand colours are resolved through resource observables.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using NetDriveManager.Core;
using System.Runtime.InteropServices;
// ReSharper disable UnusedMember.Local

namespace NetDriveManager.App.Views;

public sealed partial class MainWindow : Window
{
    private static Control BuildReleaseEntry()
    {
        var header = new TextBlock { FontWeight = FontWeight.SemiBold, FontSize = 14 };
        header.Bind(TextBlock.TextProperty, new Binding("Header"));
        // The brush comes from the control's resource observable, so it resolves once the control
        // joins the tree and updates if the resource changes.
        header.Bind(TextBlock.ForegroundProperty, header.GetResourceObservable("BrandInk"));

        var date = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        date.Classes.Add("hint");
        date.Bind(TextBlock.TextProperty, new Binding("Date"));

        var headerRow = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            Children = { header, date }
        };

        var items = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildReleaseItem())
        };
        items.Bind(ItemsControl.ItemsSourceProperty, new Binding("Items"));

        // A one-pixel-high Border with only a background acts as the horizontal rule, with 8 units
        // of space above it.
        var separator = new Border { Height = 1, Margin = new Thickness(0, 8, 0, 0) };
        separator.Bind(Border.BackgroundProperty, separator.GetResourceObservable("BrandBorder"));

        return new StackPanel
        {
            Spacing = 6,
            Margin = new Thickness(0, 10, 0, 2),
            Children = { headerRow, items, separator }
        };
    }

    private static Control BuildReleaseItem()
    {
        var kindLabel = new TextBlock { FontSize = 11, FontWeight = FontWeight.Medium };
        kindLabel.Bind(TextBlock.TextProperty, new Binding("KindLabel"));
        // The label text, its colour and the pill background are all bound, so each release item
        // supplies its own KindBrush and KindBg.
        kindLabel.Bind(TextBlock.ForegroundProperty, new Binding("KindBrush"));

        var pill = new Border
        {
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0, 1, 10, 0),
            Child = kindLabel
        };
        pill.Classes.Add("statuspill");
        pill.Bind(Border.BackgroundProperty, new Binding("KindBg"));
        Grid.SetColumn(pill, 0);

        var text = new TextBlock { TextWrapping = TextWrapping.Wrap };
        text.Bind(TextBlock.TextProperty, new Binding("Text"));
        text.Bind(TextBlock.ForegroundProperty, text.GetResourceObservable("BrandMedium"));
        Grid.SetColumn(text, 1);

        // "Auto,*" sizes column 0 to the pill and gives the remaining width to the text, which
        // wraps inside it.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*"),
            Margin = new Thickness(0, 3, 0, 3)
        };
        grid.Children.Add(pill);
        grid.Children.Add(text);
        return grid;
    }

    private static Control BuildDiagnosticsSection()
    {
        var title = new TextBlock { FontWeight = FontWeight.SemiBold, FontSize = 14 };
        title.Bind(TextBlock.TextProperty, new Binding("Title"));
        title.Bind(TextBlock.ForegroundProperty, title.GetResourceObservable("BrandInk"));

        var checks = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildStatusRow())
        };
        checks.Bind(ItemsControl.ItemsSourceProperty, new Binding("Checks"));

        var conclusion = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 4, 0, 0)
        };
        conclusion.Classes.Add("muted");
        conclusion.Bind(TextBlock.TextProperty, new Binding("Conclusion"));

        var section = new Border
        {
            Margin = new Thickness(0, 8, 0, 0),
            Child = new StackPanel
            {
                Spacing = 8,
                Children = { title, checks, conclusion }
            }
        };
        // The "row" class leaves the section's look to styles matched on that class; only the top
        // margin is set here.
        section.Classes.Add("row");
        return section;
    }
}
