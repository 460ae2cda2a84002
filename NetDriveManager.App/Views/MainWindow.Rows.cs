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

            // Petición en vuelo: la tarjeta se muestra en azul (:is-connecting)
            // hasta que el driver confirme.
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

        /// <summary>Identificador estable de la unidad (MountTarget.Id).</summary>
        public string Id { get; }
        public string Label { get; }
        public string Detail { get; }
        public string StatusText { get; }
        // Estado en geometría (icono na cor do estado).
        public Geometry? IconData { get; }
        // De cor do estado que comparten punto, etiqueta y fondo.
        public IBrush StatusBrush { get; }
        public IBrush BadgeBg { get; }
        public IBrush SolidBadge { get; }
        // Qué hace un click no punto/etiqueta según o estado.
        public string ActionHint { get; }
        /// <summary>Nombe accesible da tarxeta pra lectores de ecrán: nome da
        /// unidade + estado + acción que fai un click (LOCALIZADO).</summary>
        public string AccessibleName => Tr("Msg_RowAccessibleName", Label, StatusText, ActionHint);
        public bool IsConnected { get; }
        // True mentres hai unha petición de (des)conexión en vuelo (desde o
        // click, reconnect o disconnect ata que o driver confirme): a unidade
        // bloquéase e a tarxeta mostra o estado de carga en azul (:is-connecting).
        public bool IsConnecting { get; }
        // True cando a unidade segue montada por outra sesión con credenciales
        // distintas: a tarxeta mostra o aviso en ámbar.
        public bool HasConflict { get; }
        /// <summary>
        /// Also true while a request is in flight. Use CanConnect to exclude connecting rows.
        /// </summary>
        public bool IsDisconnected => IsConnected == false;
        // Conectable: desconectada y sin petición en curso — dobre gardiá contra
        // connect paralelo da mesma unidade (click + reconexión automática).
        public bool CanConnect => IsConnected == false && IsConnecting == false;
    }

}
