/*
 * Builds the main window's entire visual tree in code. InitializeComponent sizes the window and
 * fills a single-cell Grid with a DockPanel of header, context bar, three hidden banners, a status
 * card, a footer and the drive list. Over that panel it layers a hidden settings view, two modal
 * overlays and an onboarding view. The Create* helpers assign the named fields that the rest of
 * the class reads. Text comes from SetTr and colours from BindResource, so both are bindings
 * rather than fixed values. At the end every named element is registered in one NameScope attached
 * to the window.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia;
using Avalonia.Layout;
using NetDriveManager.App.Localization;
using Avalonia.Platform.Storage;
using Avalonia.Automation;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Platform;
using IconPath = Avalonia.Controls.Shapes.Path;

namespace NetDriveManager.App.Views;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// These fields start as null! and are assigned only by InitializeComponent and its Create*
    /// helpers, so any code that reads them before InitializeComponent has run gets null.
    /// </summary>
    private DockPanel MainView = null!;
    private StackPanel ContextBar = null!;
    private Border ProfileChip = null!;
    private TextBlock ProfileChipText = null!;
    private Border AutostartChip = null!;
    private Ellipse AutostartDot = null!;
    private TextBlock AutostartChipText = null!;
    private Border UpdateBanner = null!;
    private TextBlock UpdateText = null!;
    private Button UpdateButton = null!;
    private Border ConflictBanner = null!;
    private TextBlock ConflictText = null!;
    private Button FixAllButton = null!;
    private Border WarningBanner = null!;
    private TextBlock WarningText = null!;
    private Border StatusHero = null!;
    private Border HeroBadge = null!;
    private IconPath HeroIcon = null!;
    private TextBlock HeroTitle = null!;
    private TextBlock HeroSubtitle = null!;
    private ProgressBar HeroProgress = null!;
    private Button ConnectButton = null!;
    private TextBlock StatusText = null!;
    private TextBlock VersionLink = null!;
    private StackPanel EmptyState = null!;
    private ItemsControl DrivesList = null!;
    private ConfigView Config = null!;
    private Border ChangelogOverlay = null!;
    private ItemsControl ChangelogList = null!;
    private Border DiagOverlay = null!;
    private ItemsControl DiagList = null!;
    private OnboardingView Onboarding = null!;

    /// <summary>
    /// The order of children matters twice. In the DockPanel, top-docked parts stack in the order
    /// they are added, and the footer is docked to the bottom before the drive area. The drive area
    /// is added last with no dock set, so it takes the remaining space. In the root Grid, later
    /// children draw over earlier ones, so the settings view, the overlays and onboarding cover
    /// MainView when shown. The registration array reads the fields after the helpers have filled
    /// them, and it uses each element's Name, so each listed element must have a Name set.
    /// </summary>
    private void InitializeComponent()
    {
        var nameScope = new NameScope();

        Width = 720;
        Height = 580;
        MinWidth = 640;
        MinHeight = 480;
        SetTr(this, TitleProperty, "Main_Title");
        Icon = new WindowIcon(AssetLoader.Open(new Uri("avares://NetDriveManager/Assets/appicon.png")));
        WindowStartupLocation = WindowStartupLocation.CenterScreen;

        var root = new Grid();
        Content = root;

        MainView = new DockPanel
        {
            Name = "MainView",
            Margin = new Thickness(24),
            Focusable = true
        };
        root.Children.Add(MainView);

        MainView.Children.Add(CreateHeader());
        MainView.Children.Add(CreateContextBar());
        MainView.Children.Add(CreateUpdateBanner());
        MainView.Children.Add(CreateConflictBanner());
        MainView.Children.Add(CreateWarningBanner());
        MainView.Children.Add(CreateStatusHero());
        MainView.Children.Add(CreateFooter());
        MainView.Children.Add(CreateDrivesArea());

        Config = new ConfigView { Name = "Config", IsVisible = false };
        root.Children.Add(Config);

        ChangelogList = new ItemsControl
        {
            Name = "ChangelogList",
            ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildReleaseEntry())
        };
        ChangelogOverlay = CreateOverlay("ChangelogOverlay", "Main_ChangelogTitle", "Main_ChangelogSubtitle",
            new Thickness(22, 20, 16, 10), OnChangelogClose, ChangelogList);
        root.Children.Add(ChangelogOverlay);

        DiagList = new ItemsControl
        {
            Name = "DiagList",
            ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildDiagnosticsSection())
        };
        DiagOverlay = CreateOverlay("DiagOverlay", "Main_DiagTitle", "Main_DiagSubtitle",
            new Thickness(22, 20, 16, 8), OnDiagClose, DiagList);
        root.Children.Add(DiagOverlay);

        Onboarding = new OnboardingView { Name = "Onboarding", IsVisible = false };
        root.Children.Add(Onboarding);

        foreach (var element in new StyledElement[]
                 {
                     MainView, ContextBar, ProfileChip, ProfileChipText, AutostartChip, AutostartDot,
                     AutostartChipText, UpdateBanner, UpdateText, UpdateButton, ConflictBanner, ConflictText,
                     FixAllButton, WarningBanner, WarningText, StatusHero, HeroBadge, HeroIcon, HeroTitle,
                     HeroSubtitle, HeroProgress, ConnectButton, StatusText, VersionLink, EmptyState, DrivesList,
                     Config, ChangelogOverlay, ChangelogList, DiagOverlay, DiagList, Onboarding
                 })
        {
            nameScope.Register(element.Name!, element);
        }

        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// Lays out three columns: the logo badge and the settings button take their natural width, and
    /// the title stack takes the width left between them.
    /// </summary>
    private Grid CreateHeader()
    {
        var header = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
            Margin = new Thickness(0, 0, 0, 14)
        };
        // Top-docked and added first, so the header sits above the context bar and the banners.
        DockPanel.SetDock(header, Dock.Top);

        // The 20 by 20 glyph is centred in a 34 by 34 rounded square, which leaves 7 units of
        // padding on each side.
        var logoBadge = new Border
        {
            Width = 34,
            Height = 34,
            CornerRadius = new CornerRadius(9),
            VerticalAlignment = VerticalAlignment.Center,
            Child = new LogoGlyph
            {
                Width = 20,
                Height = 20,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            }
        };
        Grid.SetColumn(logoBadge, 0);
        // The badge fill comes from the BrandPrimary resource as a binding, so it follows later
        // resource changes instead of keeping the first value.
        BindResource(logoBadge, Border.BackgroundProperty, "BrandPrimary");
        header.Children.Add(logoBadge);

        var heroTitle = new TextBlock { Classes = { "h1" } };
        SetTr(heroTitle, TextBlock.TextProperty, "Main_HeroTitle");
        var subtitle = new TextBlock { Classes = { "subtitle" } };
        SetTr(subtitle, TextBlock.TextProperty, "Main_Subtitle");
        var titleStack = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(10, 0, 0, 0),
            Children = { heroTitle, subtitle }
        };
        Grid.SetColumn(titleStack, 1);
        header.Children.Add(titleStack);

        // FindGeometry returns null if IconGear is missing or is not a Geometry, and the path then
        // draws nothing.
        var gearPath = new IconPath { Data = FindGeometry("IconGear") };
        BindResource(gearPath, Shape.FillProperty, "BrandMedium");
        // The gear path sits on a 24 by 24 Canvas that the 20 by 20 Viewbox scales down by 20/24.
        // The icon geometry is drawn in a 24-unit space, and the same nesting appears in the
        // warning and status icons.
        var settingsButton = new Button
        {
            Classes = { "iconbutton" },
            VerticalAlignment = VerticalAlignment.Center,
            Content = new Viewbox
            {
                Width = 20,
                Height = 20,
                Child = new Canvas { Width = 24, Height = 24, Children = { gearPath } }
            }
        };
        Grid.SetColumn(settingsButton, 2);
        settingsButton.Click += OnSettingsClick;
        SetTr(settingsButton, ToolTip.TipProperty, "Common_Settings");
        // The accessible name is a fixed literal, so screen readers hear the same text whatever
        // language SetTr resolves for the tooltip.
        AutomationProperties.SetName(settingsButton, "Paramètres");
        header.Children.Add(settingsButton);

        return header;
    }

    /// <summary>
    /// Builds the row of clickable chips below the header and stores the panel in ContextBar so it
    /// can be registered by name.
    /// </summary>
    private StackPanel CreateContextBar()
    {
        ContextBar = new StackPanel
        {
            Name = "ContextBar",
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            Margin = new Thickness(0, 0, 0, 14)
        };
        DockPanel.SetDock(ContextBar, Dock.Top);

        // The label is resolved once through SetTr. ProfileChipText is left empty here for other
        // code to fill.
        var profileLabel = new TextBlock { Classes = { "hint" }, VerticalAlignment = VerticalAlignment.Center };
        SetTr(profileLabel, TextBlock.TextProperty, "Main_Profile");
        ProfileChipText = new TextBlock
        {
            Name = "ProfileChipText",
            FontSize = 12,
            FontWeight = FontWeight.Medium,
            VerticalAlignment = VerticalAlignment.Center
        };
        BindResource(ProfileChipText, TextBlock.ForegroundProperty, "BrandInk");
        // The profile chip starts hidden. Unlike the autostart chip, it shows only once other code
        // makes it visible.
        ProfileChip = new Border
        {
            Name = "ProfileChip",
            Classes = { "chip" },
            IsVisible = false,
            Cursor = new Cursor(StandardCursorType.Hand),
            Child = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6,
                Children = { profileLabel, ProfileChipText }
            }
        };
        // A Border has no Click event, so the chip reacts on PointerPressed. That fires on press
        // rather than on release.
        ProfileChip.PointerPressed += OnProfileChipClick;
        SetTr(ProfileChip, ToolTip.TipProperty, "Settings_TabProfiles");
        ContextBar.Children.Add(ProfileChip);

        // The dot gets only a size here. Nothing in this method gives it a fill, so it draws
        // nothing until a fill is set elsewhere.
        AutostartDot = new Ellipse
        {
            Name = "AutostartDot",
            Width = 8,
            Height = 8,
            VerticalAlignment = VerticalAlignment.Center
        };
        var autostartLabel = new TextBlock { Classes = { "hint" }, VerticalAlignment = VerticalAlignment.Center };
        SetTr(autostartLabel, TextBlock.TextProperty, "Main_Autostart");
        AutostartChipText = new TextBlock
        {
            Name = "AutostartChipText",
            FontSize = 12,
            FontWeight = FontWeight.Medium,
            VerticalAlignment = VerticalAlignment.Center
        };
        BindResource(AutostartChipText, TextBlock.ForegroundProperty, "BrandInk");
        // This chip has no IsVisible setting, so it is shown from the start.
        AutostartChip = new Border
        {
            Name = "AutostartChip",
            Classes = { "chip" },
            Cursor = new Cursor(StandardCursorType.Hand),
            Child = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6,
                Children = { AutostartDot, autostartLabel, AutostartChipText }
            }
        };
        AutostartChip.PointerPressed += OnAutostartChipClick;
        SetTr(AutostartChip, ToolTip.TipProperty, "Settings_TabSystem");
        ContextBar.Children.Add(AutostartChip);

        return ContextBar;
    }

    /// <summary>
    /// Builds the update banner. In the "*,Auto" grid the text wraps inside the star column while
    /// the button keeps its natural width at the right.
    /// </summary>
    private Border CreateUpdateBanner()
    {
        UpdateText = new TextBlock
        {
            Name = "UpdateText",
            VerticalAlignment = VerticalAlignment.Center,
            TextWrapping = TextWrapping.Wrap
        };
        // The text and button must take columns 0 and 1 of the grid passed to CreateBanner below.
        Grid.SetColumn(UpdateText, 0);
        BindResource(UpdateText, TextBlock.ForegroundProperty, "BrandInk");

        UpdateButton = new Button { Name = "UpdateButton", Classes = { "primary" } };
        Grid.SetColumn(UpdateButton, 1);
        SetTr(UpdateButton, ContentControl.ContentProperty, "Common_Update");
        UpdateButton.Click += OnUpdate;

        // The fade colour fills the banner and the solid brand colour draws its 1-unit border.
        UpdateBanner = CreateBanner("UpdateBanner", "BrandPrimaryFade", "BrandPrimary", new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Children = { UpdateText, UpdateButton }
        });
        return UpdateBanner;
    }

    /// <summary>
    /// Builds the conflict banner as icon, wrapping text and button. CreateWarningIcon places
    /// itself in column 0, so the text goes in column 1 and the button in column 2.
    /// </summary>
    private Border CreateConflictBanner()
    {
        ConflictText = new TextBlock
        {
            Name = "ConflictText",
            VerticalAlignment = VerticalAlignment.Center,
            TextWrapping = TextWrapping.Wrap
        };
        Grid.SetColumn(ConflictText, 1);
        BindResource(ConflictText, TextBlock.ForegroundProperty, "BrandInk");

        FixAllButton = new Button { Name = "FixAllButton", Classes = { "primary" } };
        Grid.SetColumn(FixAllButton, 2);
        SetTr(FixAllButton, ContentControl.ContentProperty, "Main_FixAll");
        FixAllButton.Click += OnFixAllConflictsClick;

        // Uses the warning fade and border keys, which gives it the same colours as the warning
        // banner.
        ConflictBanner = CreateBanner("ConflictBanner", "BrandWarnFade", "BrandWarn", new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
            Children = { CreateWarningIcon(), ConflictText, FixAllButton }
        });
        return ConflictBanner;
    }

    /// <summary>
    /// Builds the failure banner. It has the same three-column shape as the conflict banner but
    /// offers two actions.
    /// </summary>
    private Border CreateWarningBanner()
    {
        WarningText = new TextBlock
        {
            Name = "WarningText",
            VerticalAlignment = VerticalAlignment.Center,
            TextWrapping = TextWrapping.Wrap
        };
        Grid.SetColumn(WarningText, 1);
        BindResource(WarningText, TextBlock.ForegroundProperty, "BrandInk");

        var diagnoseButton = new Button();
        SetTr(diagnoseButton, ContentControl.ContentProperty, "Common_Diagnose");
        diagnoseButton.Click += OnDiagnoseFailedClick;

        var retryButton = new Button { Classes = { "primary" } };
        SetTr(retryButton, ContentControl.ContentProperty, "Common_Retry");
        // Retry is wired to the same handler as the status card's reconnect button, so both paths
        // run identical code.
        retryButton.Click += OnConnectClick;

        var actions = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            VerticalAlignment = VerticalAlignment.Center,
            Children = { diagnoseButton, retryButton }
        };
        // The action buttons are grouped in one StackPanel so they fill the single Auto column
        // together, 8 units apart.
        Grid.SetColumn(actions, 2);

        WarningBanner = CreateBanner("WarningBanner", "BrandWarnFade", "BrandWarn", new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
            Children = { CreateWarningIcon(), WarningText, actions }
        });
        return WarningBanner;
    }

    /// <summary>
    /// Shared shape for every banner. Each banner starts hidden and is docked to the top with a
    /// 12-unit bottom gap. Because top-docked children stack in the order they are added, a shown
    /// banner appears between the context bar and the status card. Background and border come from
    /// resource keys, so they follow resource changes.
    /// </summary>
    private Border CreateBanner(string name, string backgroundKey, string borderKey, Control content)
    {
        var banner = new Border
        {
            Name = name,
            IsVisible = false,
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(14, 10),
            Margin = new Thickness(0, 0, 0, 12),
            Child = content
        };
        DockPanel.SetDock(banner, Dock.Top);
        BindResource(banner, Border.BackgroundProperty, backgroundKey);
        BindResource(banner, Border.BorderBrushProperty, borderKey);
        return banner;
    }

    /// <summary>
    /// Returns a new icon on each call because a control can have only one parent. The conflict and
    /// warning banners therefore each need their own instance.
    /// </summary>
    private Viewbox CreateWarningIcon()
    {
        var warningPath = new IconPath { Data = FindGeometry("IconWarning") };
        BindResource(warningPath, Shape.FillProperty, "BrandWarn");
        // The 18 by 18 Viewbox scales the 24-unit canvas by 0.75. The 10-unit right margin keeps
        // the icon off the text in the next column.
        var icon = new Viewbox
        {
            Width = 18,
            Height = 18,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 10, 0),
            Child = new Canvas { Width = 24, Height = 24, Children = { warningPath } }
        };
        // Sets column 0 on the icon itself, which relies on callers using a grid whose first
        // column is Auto.
        Grid.SetColumn(icon, 0);
        return icon;
    }

    /// <summary>
    /// Builds the status card. It holds a badge with an icon, a title and subtitle, a hint with the
    /// reconnect button, and a progress bar under them.
    /// </summary>
    private Border CreateStatusHero()
    {
        // HeroIcon is created with no geometry or fill. Its shape and colour are left to other
        // code.
        HeroIcon = new IconPath { Name = "HeroIcon" };
        HeroBadge = new Border
        {
            Name = "HeroBadge",
            Width = 44,
            Height = 44,
            CornerRadius = new CornerRadius(12),
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 14, 0),
            Child = new Viewbox
            {
                Width = 22,
                Height = 22,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Child = new Canvas { Width = 24, Height = 24, Children = { HeroIcon } }
            }
        };
        Grid.SetColumn(HeroBadge, 0);

        HeroTitle = new TextBlock { Name = "HeroTitle", Classes = { "h2" } };
        HeroSubtitle = new TextBlock { Name = "HeroSubtitle", Classes = { "muted" } };
        var heroText = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Children = { HeroTitle, HeroSubtitle }
        };
        Grid.SetColumn(heroText, 1);

        // The hint text is a fixed literal passed straight to Tip rather than through SetTr, so it
        // does not change with the language.
        var reconnectHint = new InfoHint
        {
            VerticalAlignment = VerticalAlignment.Center,
            Tip = "Tente de reconnecter tous les lecteurs réseau. Utile si un lecteur est tombé (mise en veille, changement de réseau)."
        };
        ConnectButton = new Button { Name = "ConnectButton", Classes = { "primary" } };
        SetTr(ConnectButton, ContentControl.ContentProperty, "Main_ReconnectAll");
        ConnectButton.Click += OnConnectClick;
        var heroActions = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            VerticalAlignment = VerticalAlignment.Center,
            Children = { reconnectHint, ConnectButton }
        };
        Grid.SetColumn(heroActions, 2);

        // The bar is indeterminate and hidden. Nothing in this file shows it, so it stays hidden
        // until other code sets it visible, and it animates without a value while shown.
        HeroProgress = new ProgressBar
        {
            Name = "HeroProgress",
            IsIndeterminate = true,
            IsVisible = false,
            Height = 4,
            CornerRadius = new CornerRadius(2)
        };
        BindResource(HeroProgress, ProgressBar.ForegroundProperty, "BrandPrimary");

        // The outer StackPanel puts the progress bar 12 units under the badge row. This way
        // showing or hiding the bar changes only the card's height.
        StatusHero = new Border
        {
            Name = "StatusHero",
            Classes = { "card" },
            Padding = new Thickness(16),
            Margin = new Thickness(0, 0, 0, 16),
            Child = new StackPanel
            {
                Spacing = 12,
                Children =
                {
                    new Grid
                    {
                        ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
                        Children = { HeroBadge, heroText, heroActions }
                    },
                    HeroProgress
                }
            }
        };
        // Docked to the top after the banners, so it sits last in the top stack, directly above
        // the drive list.
        DockPanel.SetDock(StatusHero, Dock.Top);
        return StatusHero;
    }

    /// <summary>
    /// Builds the status line and the credit row. The panel is docked to the bottom before the
    /// drive area is added, so it keeps its own height and the list fills what remains.
    /// </summary>
    private StackPanel CreateFooter()
    {
        StatusText = new TextBlock { Name = "StatusText", Classes = { "muted" } };

        // The trailing space in this literal is the only gap before the version number, because
        // the credit row uses zero spacing.
        var productName = new TextBlock
        {
            Classes = { "hint" },
            Text = "NetDriveManager ",
            VerticalAlignment = VerticalAlignment.Center
        };

        VersionLink = new TextBlock
        {
            Name = "VersionLink",
            Classes = { "link" },
            FontSize = 11,
            VerticalAlignment = VerticalAlignment.Center
        };
        // Like the chips, the version text reacts on PointerPressed because a TextBlock has no
        // Click event.
        VersionLink.PointerPressed += OnVersionClick;
        SetTr(VersionLink, ToolTip.TipProperty, "Main_VersionTooltip");
        AutomationProperties.SetName(VersionLink, "Numéro de version, voir les nouveautés");

        var developedBy = new TextBlock { Classes = { "hint" }, VerticalAlignment = VerticalAlignment.Center };
        SetTr(developedBy, TextBlock.TextProperty, "Main_DevelopedBy");

        var developerLink = new TextBlock
        {
            Classes = { "link" },
            Text = "Garrarix",
            FontSize = 11,
            VerticalAlignment = VerticalAlignment.Center
        };
        developerLink.PointerPressed += OnGarrarixLinkClick;
        AutomationProperties.SetName(developerLink, "Ouvrir le site web Garrarix");

        // The credit row is centred while StatusText above it keeps the default alignment.
        var footer = new StackPanel
        {
            Spacing = 8,
            Margin = new Thickness(0, 16, 0, 0),
            Children =
            {
                StatusText,
                new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 0,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Children = { productName, VersionLink, developedBy, developerLink }
                }
            }
        };
        DockPanel.SetDock(footer, Dock.Bottom);
        return footer;
    }

    /// <summary>
    /// Builds the area that fills the rest of the DockPanel. The Panel stacks the empty-state
    /// message and the scrolling list in the same space, and the empty state starts hidden. Which
    /// of the two shows is left to other code.
    /// </summary>
    private Panel CreateDrivesArea()
    {
        var plus = new TextBlock
        {
            Text = "+",
            FontSize = 28,
            FontWeight = FontWeight.Light,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        BindResource(plus, TextBlock.ForegroundProperty, "BrandPrimary");
        // A radius of 26 on a 52 by 52 border makes a full circle around the plus sign.
        var plusBadge = new Border
        {
            Width = 52,
            Height = 52,
            CornerRadius = new CornerRadius(26),
            HorizontalAlignment = HorizontalAlignment.Center,
            Child = plus
        };
        BindResource(plusBadge, Border.BackgroundProperty, "BrandPrimaryFade");

        var emptyTitle = new TextBlock { Classes = { "h2" }, HorizontalAlignment = HorizontalAlignment.Center };
        SetTr(emptyTitle, TextBlock.TextProperty, "Main_EmptyTitle");

        var emptyHint = new TextBlock
        {
            Classes = { "muted" },
            HorizontalAlignment = HorizontalAlignment.Center,
            TextAlignment = TextAlignment.Center
        };
        SetTr(emptyHint, TextBlock.TextProperty, "Main_EmptyHint");

        EmptyState = new StackPanel
        {
            Name = "EmptyState",
            Spacing = 10,
            IsVisible = false,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
            Children = { plusBadge, emptyTitle, emptyHint }
        };

        // The template ignores both arguments and calls BuildDriveRow, so each item gets a freshly
        // built row.
        DrivesList = new ItemsControl
        {
            Name = "DrivesList",
            ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildDriveRow())
        };

        return new Panel
        {
            Children =
            {
                EmptyState,
                new ScrollViewer { Content = DrivesList }
            }
        };
    }

    /// <summary>
    /// Builds a hidden full-size overlay with a dimmed backdrop and a centred card. The card holds
    /// a title, subtitle, close button and a scrolling list. Callers supply the resource keys, the
    /// header margin, the close handler and the list, so the changelog and diagnostics overlays
    /// differ only in those values.
    /// </summary>
    private Border CreateOverlay(string name, string titleKey, string subtitleKey, Thickness headerMargin,
        EventHandler<RoutedEventArgs> onClose, ItemsControl list)
    {
        var title = new TextBlock { Classes = { "h2" } };
        SetTr(title, TextBlock.TextProperty, titleKey);
        var subtitle = new TextBlock { Classes = { "muted" } };
        SetTr(subtitle, TextBlock.TextProperty, subtitleKey);
        var titleStack = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Children = { title, subtitle }
        };
        Grid.SetColumn(titleStack, 0);

        // The close button is aligned to the top so it stays level with the title when the
        // subtitle makes the header taller.
        var closeButton = new Button { Classes = { "ghost" }, VerticalAlignment = VerticalAlignment.Top };
        Grid.SetColumn(closeButton, 1);
        SetTr(closeButton, ContentControl.ContentProperty, "Common_Close");
        closeButton.Click += onClose;

        var header = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Margin = headerMargin,
            Children = { titleStack, closeButton }
        };
        DockPanel.SetDock(header, Dock.Top);

        // The background is ARGB with alpha 0x66, about 40 percent black, so the main view stays
        // faintly visible behind the card.
        return new Border
        {
            Name = name,
            IsVisible = false,
            Background = new ImmutableSolidColorBrush(0x66000000),
            Child = new Border
            {
                Classes = { "card" },
                Width = 500,
                MaxHeight = 560,
                Padding = new Thickness(0),
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                Child = new DockPanel
                {
                    Children =
                    {
                        header,
                        new ScrollViewer
                        {
                            Margin = new Thickness(22, 0, 16, 18),
                            Content = list
                        }
                    }
                }
            }
        };
    }

    /// <summary>
    /// Asks TrExtension for a value the way XAML markup would, but with a null service provider. If
    /// the result is a binding, the property stays tied to the key. Any other result is set once
    /// and never updates.
    /// </summary>
    private static void SetTr(AvaloniaObject target, AvaloniaProperty property, string key)
    {
        var value = new TrExtension(key).ProvideValue(null!);
        if (value is IBinding binding)
            target.Bind(property, binding);
        else
            target.SetValue(property, value);
    }

    /// <summary>
    /// Binds the property to an observable of the resource looked up from this element. The
    /// property takes the resource's value and changes when that resource changes.
    /// </summary>
    private static void BindResource(StyledElement target, AvaloniaProperty property, string key)
    {
        target.Bind(property, target.GetResourceObservable(key));
    }

    /// <summary>
    /// Looks the key up from the window. A missing key or a value that is not a Geometry yields
    /// null, and a path with null Data draws nothing.
    /// </summary>
    private Geometry? FindGeometry(string key) => this.FindResource(key) as Geometry;
}
