using System.IO.Pipes;
using NetDriveManager.Core;

namespace NetDriveManager.App;

/// <summary>
/// Une seule instance du panneau par session Windows : un mutex nommé le garantit, et une
/// seconde instance demande à la première, par un tube nommé, de montrer sa fenêtre.
/// </summary>
public static class WindowsSingleInstance
{
    // Le mutex « Local\ » vaut pour la session ; le tube, lui, est global au poste : il porte donc
    // l'utilisateur et le numéro de session.
    private static readonly string Name = $"NetDriveManager-{Environment.UserName}";
    private static readonly string PipeName = $"{Name}-{System.Diagnostics.Process.GetCurrentProcess().SessionId}";
    private const string ShowMessage = "show";

    // Gardé pour toute la vie du processus : le libérer rendrait la place à une autre instance.
    private static Mutex? _mutex;

    /// <summary>Vrai pour la première instance de la session, faux si une autre tourne déjà.</summary>
    public static bool TryAcquire()
    {
        var mutex = new Mutex(initiallyOwned: true, $@"Local\{Name}", out var createdNew);
        if (!createdNew)
        {
            mutex.Dispose();
            return false;
        }
        _mutex = mutex;
        return true;
    }

    /// <summary>Demande à l'instance en cours de montrer sa fenêtre ; un échec est sans suite.</summary>
    public static void SignalExistingToShow()
    {
        try
        {
            using var client = new NamedPipeClientStream(".", PipeName, PipeDirection.Out);
            client.Connect(2000);
            using var writer = new StreamWriter(client);
            writer.Write(ShowMessage);
        }
        catch (Exception ex) when (ex is IOException or TimeoutException or UnauthorizedAccessException)
        {
            AppLog.Warn($"Instance déjà ouverte injoignable : {ex.Message}");
        }
    }

    /// <summary>Écoute en arrière-plan les demandes des instances suivantes et appelle
    /// <paramref name="onShow"/> à chacune (hors du fil de l'interface).</summary>
    public static void StartListening(Action onShow)
        => _ = Task.Run(async () =>
        {
            while (true)
            {
                try
                {
                    await using var server = new NamedPipeServerStream(PipeName, PipeDirection.In, 1,
                                                                       PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                    await server.WaitForConnectionAsync();
                    using var reader = new StreamReader(server);
                    if ((await reader.ReadToEndAsync()).Trim() == ShowMessage) onShow();
                }
                catch (Exception ex)
                {
                    AppLog.Warn($"Écoute des autres instances : {ex.Message}");
                    await Task.Delay(1000);
                }
            }
        });
}
