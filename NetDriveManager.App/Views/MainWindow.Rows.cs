using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Notifications;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using AvaloniaApp = Avalonia.Application;
using Avalonia.Platform.Storage;
using NetDriveManager.Core.Models;

namespace NetDriveManager.App.Views;

public sealed partial class MainWindow : Window
{
    sealed record DiagCheckVm(string Label, string Value, IBrush Brush, IBrush Bg);
    sealed record DiagVm(string Title, IReadOnlyList<DiagCheckVm> Checks, string Conclusion);
    sealed record ChangeItemVm(string KindLabel, IBrush KindBrush, IBrush KindBg, string Text);
    sealed record ChangelogVm(string Header, string Date, IReadOnlyList<ChangeItemVm> Items);


    /// <summary>
    /// Immutable card model for one share. State is fixed at construction, so a state change means
    /// building a new row.
    /// </summary>
    sealed class DriveRow
    {
        public string ConflictText { get; } = string.Empty;

        /// <summary>
        /// Precedence is in-flight request, then account conflict, then plain state. Each earlier
        /// branch returns before the later ones run.
        /// </summary>
        public DriveRow(MountTarget target, MountState state, bool connecting = false, string? conflictUser = null, string? expectedUser = null, string? failure = null)
        {
            Id = target.Id;
            Label = target.Label;
            var unc = @"\\" + target.Host + @"\" + target.Share;
            // With letter "Z", host "srv" and share "docs" this gives "Z:  \\srv\docs". With no
            // letter only the UNC path is shown.
            Detail = string.IsNullOrEmpty(target.DriveLetter)
                ? unc
                : target.DriveLetter + ":  " + unc;
            // Set before the branches, so a conflict row can still report IsConnected true while
            // showing the amber warning.
            IsConnected = state == MountState.Connected;

            // Connexion en cours : la carte s'affiche en bleu jusqu'à ce que le montage aboutisse.
            if (connecting && !IsConnected)
            {
                // A row already Connected ignores the connecting flag and falls through to the
                // conflict or state branches.
                IsConnecting = true;
                StatusText = Tr("Msg_RowConnecting");
                StatusBrush = Blue;
                BadgeBg = BlueBg;
                SolidBadge = Blue;
                IconData = Geo("IconRefresh");
                ActionHint = Tr("Msg_RowConnectingHint");
                return;
            }
            if (conflictUser != null)
            {
                HasConflict = true;
                StatusText = Tr("Msg_RowOtherAccount");
                StatusBrush = Amber;
                BadgeBg = AmberBg;
                SolidBadge = Amber;
                IconData = Geo("IconWarning");
                // ConflictText stays empty on every other path, including a connecting row that
                // also has a conflict user.
                ConflictText = Tr("Msg_RowConflictDetail", conflictUser, expectedUser);
                ActionHint = ConflictText;
                return;
            }
            (StatusText, StatusBrush, BadgeBg, SolidBadge, var iconKey) = state switch
            {
                MountState.Connected => (Tr("Msg_RowConnected"), Green, GreenBg, Green, "IconCheck"),
                MountState.Failed => (Tr("Msg_RowFailed"), Red, RedBg, Red, "IconAlert"),
                MountState.Unavailable => (Tr("Msg_RowUnavailable"), Amber, AmberBg, Amber, "IconHelp"),
                _ => (Tr("Msg_RowDisconnected"), Gray, GrayBg, Gray, "IconClose"),
            };
            // The switch's default arm covers Disconnected and any other state value, shown gray
            // with the close icon.
            IconData = Geo(iconKey);
            // Un lecteur en échec donne la raison (infobulle et nom accessible).
            ActionHint = IsConnected ? Tr("Msg_RowHintOpen") : state == MountState.Failed && failure is not null ? failure : Tr("Msg_RowHintConnect");
        }

        /// <summary>Identifiant stable du lecteur (MountTarget.Id).</summary>
        public string Id { get; }
        public string Label { get; }
        public string Detail { get; }
        public string StatusText { get; }
        // L'état en géométrie (icône dans la couleur de l'état).
        public Geometry? IconData { get; }
        // Couleurs de l'état, communes à la pastille, à l'étiquette et au fond.
        public IBrush StatusBrush { get; }
        public IBrush BadgeBg { get; }
        public IBrush SolidBadge { get; }
        // Ce que fait un clic sur la carte, selon l'état.
        public string ActionHint { get; }
        /// <summary>Nom accessible de la carte pour les lecteurs d'écran : nom du
        /// lecteur + état + action d'un clic (traduit).</summary>
        public string AccessibleName => Tr("Msg_RowAccessibleName", Label, StatusText, ActionHint);
        public bool IsConnected { get; }
        // Vrai pendant un passage de connexion tant que le lecteur n'est pas monté : la carte
        // affiche le chargement en bleu.
        public bool IsConnecting { get; }
        // Vrai quand le lecteur est monté sous un autre compte que celui configuré : la carte
        // affiche l'avertissement orange.
        public bool HasConflict { get; }
        /// <summary>
        /// Also true while a request is in flight. Use CanConnect to exclude connecting rows.
        /// </summary>
        public bool IsDisconnected => IsConnected == false;
        // Connectable : déconnecté et sans connexion en cours, ce qui évite de connecter deux fois
        // le même lecteur en parallèle (clic + reconnexion automatique).
        public bool CanConnect => IsConnected == false && IsConnecting == false;
    }

}
