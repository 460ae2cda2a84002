/*
 * Part of the settings page: it fills the screen's controls from _config and from platform install
 * checks when the page loads, runs the update check and apply flow, and builds the row control for
 * each listed account in code. The update check stores its UpdateService in _updater, and applying
 * an update reuses that instance, so a check must come first. Each programmatic toggle assignment
 * is wrapped in its own _suppress flag, raised only during that assignment.
 */
using System;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using NetDriveManager.App.Localization;
using NetDriveManager.Core.Models;

namespace NetDriveManager.App.Views;

/// <summary>
/// Settings page.
/// </summary>
public sealed partial class ConfigView : UserControl
{
    /// <summary>
    /// Renders the screen from _config, already read and sanitized by ReloadAsync: every toggle and
    /// radio set below mirrors a value from _config.
    /// </summary>
    private async Task OnLoaded(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        RefreshDrives();
        RefreshAccounts();

        // The trigger state decides several controls: exactly one of the install and uninstall
        // buttons is enabled, and the badge, badge text and status line below all follow the same
        // value.
        var installed = await _platform.Trigger.IsInstalledAsync();
        InstallTriggerButton.IsEnabled = !installed;
        UninstallTriggerButton.IsEnabled = installed;
        SetBadge(TriggerBadge, TriggerStatusText, installed ? Tone.Ok : Tone.Neutral,
            installed ? Tr("Msg_AutostartOn") : Tr("Msg_AutostartOff"));

        var startup = await _platform.Startup.IsInstalledAsync();
        // The flag is true only while IsChecked is set, so any handler that reads it can tell this
        // load-time assignment from a user click.
        _suppressStartupToggle = true;
        StartupCheck.IsChecked = startup;
        _suppressStartupToggle = false;

        StatusText.Text = installed ? Tr("Msg_AutoRemountActive") : Tr("Msg_RememberSave");
        RefreshLog();
        RefreshProfiles();
        ShowCurrentVersion();
        _suppressAutoUpdateToggle = true;
        AutoUpdateCheck.IsChecked = _config.AutoUpdate;
        _suppressAutoUpdateToggle = false;
        _suppressBetaToggle = true;
        BetaCheck.IsChecked = _config.BetaChannel;
        _suppressBetaToggle = false;
        _suppressNotificationsToggle = true;
        NotificationsCheck.IsChecked = _config.NativeNotifications;
        _suppressNotificationsToggle = false;
        _suppressAnalyticsToggle = true;
        AnalyticsCheck.IsChecked = _config.AnalyticsOptIn;
        _suppressAnalyticsToggle = false;

        _suppressThemeToggle = true;
        // Each radio set is compared against all three enum values, so exactly one button is
        // checked when the stored value is one of them and none is checked otherwise.
        ThemeSystem.IsChecked = _config.Theme == AppTheme.System;
        ThemeLight.IsChecked = _config.Theme == AppTheme.Light;
        ThemeDark.IsChecked = _config.Theme == AppTheme.Dark;
        _suppressThemeToggle = false;

        _suppressLanguageToggle = true;
        LangSystem.IsChecked = _config.Language == AppLanguage.System;
        LangFr.IsChecked = _config.Language == AppLanguage.Fr;
        LangEn.IsChecked = _config.Language == AppLanguage.En;
        _suppressLanguageToggle = false;
    }

    private async void OnCheckUpdatesClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        UpdateCheckButton.IsEnabled = false;
        UpdateVersionText.Text = Tr("Msg_UpdateChecking");
        try
        {
            // A fresh service is built on every check from the current feed URL and beta setting,
            // and the apply button later uses this same instance.
            _updater = new UpdateService(_config.UpdateFeedUrl, _config.BetaChannel);
            // A build Velopack did not install cannot update itself: say so plainly.
            if (!_updater.IsInstalled)
            {
                // Returning here still runs the finally block, so the check button is re-enabled
                // even when updating is impossible.
                UpdateVersionText.Text = Tr("Msg_UpdateNeedsInstall");
                UpdateApplyButton.IsVisible = false;
                return;
            }

            // ConfigureAwait(true) resumes on the UI thread, which the control updates below need.
            var status = await _updater.CheckAsync().ConfigureAwait(true);
            if (status.Available)
            {
                SetBadge(UpdateBadge, UpdateBadgeText, Tone.Warn, Tr("Msg_UpdateBadgeAvailable"));
                UpdateVersionText.Text = Tr("Msg_UpdateAvailableDetail", status.Version, AppVersion.Current);
                UpdateApplyButton.IsVisible = true;
            }
            else
            {
                SetBadge(UpdateBadge, UpdateBadgeText, Tone.Ok, Tr("Msg_UpdateBadgeUpToDate"));
                UpdateVersionText.Text = Tr("Msg_UpdateUpToDateDetail", AppVersion.Current);
                UpdateApplyButton.IsVisible = false;
            }
        }
        catch (Exception ex)
        {
            // Any failure, including building the service, ends up here; the apply button's
            // visibility is left as it was.
            SetBadge(UpdateBadge, UpdateBadgeText, Tone.Bad, Tr("Msg_UpdateBadgeError"));
            UpdateVersionText.Text = Tr("Msg_UpdateCheckError", ex.Message);
        }
        finally
        {
            // Runs on every path, including the early return and errors, so the button is never
            // left disabled.
            UpdateCheckButton.IsEnabled = true;
        }
    }

    private async void OnApplyUpdateClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // _updater stays null until a check has run, so clicking apply before any check does
        // nothing.
        if (_updater is null) return;
        UpdateApplyButton.IsEnabled = false;
        UpdateVersionText.Text = Tr("Msg_UpdateApplying");
        try
        {
            // On success nothing below resets the button or text, so the button stays disabled and
            // the applying message remains.
            await _updater.DownloadAndApplyAsync().ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            UpdateVersionText.Text = Tr("Msg_UpdateApplyError", ex.Message);
            // Re-enabled only on failure so the user can retry.
            UpdateApplyButton.IsEnabled = true;
        }
    }

    /// <summary>
    /// The row gets no data of its own: its text and button tags bind to Initial, Id and UserLabel
    /// on whatever data context it receives.
    /// </summary>
    private Control BuildAccountRow()
    {
        var row = new Border { Margin = new Thickness(0, 0, 0, 8) };
        row.Classes.Add("row");

        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };
        row.Child = grid;

        // A 38 by 38 border with corner radius 19, half the side, draws as a circle.
        var avatar = new Border
        {
            Width = 38,
            Height = 38,
            CornerRadius = new CornerRadius(19),
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 12, 0),
        };
        Grid.SetColumn(avatar, 0);
        // A dynamic resource rather than a fixed brush, so the colour follows resource changes
        // such as a theme switch.
        avatar.Bind(Border.BackgroundProperty, new DynamicResourceExtension("BrandPrimaryFade"));

        var initial = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        };
        initial.Bind(TextBlock.TextProperty, new Binding("Initial"));
        initial.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("BrandPrimary"));
        avatar.Child = initial;
        grid.Children.Add(avatar);

        var details = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(details, 1);

        var idText = new TextBlock { FontWeight = FontWeight.SemiBold };
        idText.Bind(TextBlock.TextProperty, new Binding("Id"));
        idText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("BrandInk"));
        details.Children.Add(idText);

        var userText = new TextBlock();
        userText.Bind(TextBlock.TextProperty, new Binding("UserLabel"));
        userText.Classes.Add("muted");
        details.Children.Add(userText);
        grid.Children.Add(details);

        var actions = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(actions, 2);

        var renameButton = new Button { Content = Tr("Settings_Rename") };
        // Tag carries the account's Id, giving the shared click handlers a way to tell which row's
        // button was pressed.
        renameButton.Bind(Control.TagProperty, new Binding("Id"));
        renameButton.Click += OnRenameAccountClick;
        actions.Children.Add(renameButton);

        var removeButton = new Button { Content = Tr("Settings_Remove") };
        removeButton.Bind(Control.TagProperty, new Binding("Id"));
        removeButton.Click += OnRemoveAccountClick;
        actions.Children.Add(removeButton);
        grid.Children.Add(actions);

        return row;
    }
}
