/*
 * Gives the ConfigView control a settable mode flag and a string-to-string dictionary.
 */
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace NetDriveManager.App.Views;

public sealed partial class ConfigView : UserControl
{
    public bool IsEditMode { get; set; }
    /// <summary>
    /// Starts empty rather than null, though the setter can still assign null.
    /// </summary>
    public Dictionary<string, string> Prefill { get; set; } = new();
}
