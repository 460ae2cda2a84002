/*
 * Builds, in code rather than markup, the visual for one drive entry in the main window: a
 * clickable bordered row holding an icon badge, a label and detail line, a status pill and four
 * action buttons. Its texts, brushes, icon and button visibility are bindings to property names on
 * the row's data context, so the tree itself holds no drive values. The row and each button bind
 * Tag to the context's Id, so every sender passed to the shared event handlers carries that key.
 * Button captions come from the localization helper.
 */
using System;
using System.IO;
using System.Text.Json;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using NetDriveManager.App.Localization;
using NetDriveManager.Core;
using NetDriveManager.MacOS;
using NetDriveManager.Windows;
using Velopack;

namespace NetDriveManager.App.Views;

public sealed partial class MainWindow : Window
{
    private Border BuildDriveRow()
    {
        var row = new Border
        {
            Margin = new Thickness(0, 0, 0, 10),
            Focusable = true,
        };
        row.Classes.Add("row");
        row.Classes.Add("rowclickable");
        row.PointerPressed += OnDriveRowPressed;
        // The same Id binding is repeated on every action button, so the row and its buttons
        // expose one shared key.
        row.Bind(Control.TagProperty, new Binding("Id"));
        row.Bind(ToolTip.TipProperty, new Binding("ActionHint"));
        row.KeyDown += OnDriveRowKeyDown;
        row.Bind(AutomationProperties.NameProperty, new Binding("AccessibleName"));

        // Badge, status pill and actions size to their content, and the text column takes all
        // remaining width.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto"),
        };
        row.Child = grid;

        var badge = new Border
        {
            Width = 40,
            Height = 40,
            CornerRadius = new CornerRadius(20),
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 14, 0),
        };
        Grid.SetColumn(badge, 0);
        badge.Bind(Border.BackgroundProperty, new Binding("SolidBadge"));

        var icon = new Avalonia.Controls.Shapes.Path
        {
            Fill = Brushes.White,
        };
        icon.Bind(Avalonia.Controls.Shapes.Path.DataProperty, new Binding("IconData"));

        // The 24 by 24 canvas fixes the coordinate space for IconData, and the 20 by 20 Viewbox
        // below scales that square down, so icon geometry is drawn in 24-unit coordinates.
        var canvas = new Canvas
        {
            Width = 24,
            Height = 24,
        };
        canvas.Children.Add(icon);

        badge.Child = new Viewbox
        {
            Width = 20,
            Height = 20,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Child = canvas,
        };
        grid.Children.Add(badge);

        var texts = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(texts, 1);

        var label = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            FontSize = 14,
        };
        label.Bind(TextBlock.TextProperty, new Binding("Label"));
        // Taking the colour from a resource observable rather than a fixed brush lets the label
        // follow later changes to the BrandInk resource.
        label.Bind(TextBlock.ForegroundProperty, label.GetResourceObservable("BrandInk"));
        texts.Children.Add(label);

        var detail = new TextBlock();
        detail.Bind(TextBlock.TextProperty, new Binding("Detail"));
        detail.Classes.Add("muted");
        texts.Children.Add(detail);
        grid.Children.Add(texts);

        var statusPill = new Border
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 10, 0),
        };
        Grid.SetColumn(statusPill, 2);
        statusPill.Classes.Add("statuspill");
        statusPill.Bind(Border.BackgroundProperty, new Binding("BadgeBg"));

        var statusText = new TextBlock
        {
            FontSize = 12,
            FontWeight = FontWeight.Medium,
        };
        statusText.Bind(TextBlock.TextProperty, new Binding("StatusText"));
        statusText.Bind(TextBlock.ForegroundProperty, new Binding("StatusBrush"));
        statusPill.Child = statusText;
        grid.Children.Add(statusPill);

        var actions = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(actions, 3);

        // Each button is shown only while its named boolean on the data context is true. Fix gets
        // ConflictText as its own tooltip on top of the row's ActionHint tip.
        var fixButton = CreateDriveButton("Common_Fix", true, "HasConflict", OnDriveFixConflictClick);
        fixButton.Bind(ToolTip.TipProperty, new Binding("ConflictText"));
        actions.Children.Add(fixButton);
        actions.Children.Add(CreateDriveButton("Common_Open", false, "IsConnected", OnDriveOpenClick));
        actions.Children.Add(CreateDriveButton("Common_Disconnect", false, "IsConnected", OnDriveDisconnectClick));
        actions.Children.Add(CreateDriveButton("Common_Connect", true, "CanConnect", OnDriveConnectClick));
        grid.Children.Add(actions);

        return row;
    }

    /// <summary>
    /// visibleWhen is a property name, not a value. It becomes the path of the IsVisible binding,
    /// so the button appears and disappears as that property changes. primary only adds the
    /// "primary" style class.
    /// </summary>
    private static Button CreateDriveButton(string textKey, bool primary, string visibleWhen, EventHandler<RoutedEventArgs> onClick)
    {
        var button = new Button();
        SetLocalizedContent(button, textKey);
        if (primary)
        {
            button.Classes.Add("primary");
        }
        button.Bind(Control.TagProperty, new Binding("Id"));
        button.Click += onClick;
        button.Bind(Visual.IsVisibleProperty, new Binding(visibleWhen));
        return button;
    }

    private static void SetLocalizedContent(ContentControl control, string key)
    {
        // The markup extension is called directly with a null service provider. If it returns a
        // binding, the caption stays linked to it. Any other value is set once as fixed content.
        var value = new TrExtension(key).ProvideValue(null!);
        if (value is IBinding binding)
        {
            control.Bind(ContentControl.ContentProperty, binding);
        }
        else
        {
            control.Content = value;
        }
    }
}
