using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace NetDriveManager.Core;

/// <summary>Tests réseau d'un serveur : résolution du nom, ping, port ouvert. Ne lève jamais.</summary>
public static class DiagnosticsService
{
    private const int TimeoutMs = 2000;

    /// <summary>Première adresse IPv4 du nom (sinon la première adresse), null si le nom ne se
    /// résout pas. Une IP s'affiche telle quelle.</summary>
    public static async Task<string?> ResolveAsync(string host)
    {
        // Un nom vide donnerait les adresses du poste lui-même.
        if (string.IsNullOrWhiteSpace(host)) return null;
        host = host.Trim();
        if (IPAddress.TryParse(host, out _)) return host;
        try
        {
            using var cts = new CancellationTokenSource(TimeoutMs);
            var addresses = await Dns.GetHostAddressesAsync(host, cts.Token);
            var address = addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? addresses.FirstOrDefault();
            return address?.ToString();
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>Ping (2 s) : réponse reçue et durée de l'aller-retour en ms.</summary>
    public static async Task<(bool ok, long ms)> PingAsync(string host)
    {
        try
        {
            using var ping = new Ping();
            var reply = await ping.SendPingAsync(host.Trim(), TimeoutMs);
            return reply.Status == IPStatus.Success ? (true, reply.RoundtripTime) : (false, 0);
        }
        catch (Exception)
        {
            return (false, 0);
        }
    }

    /// <summary>Vrai si une connexion TCP vers <paramref name="port"/> s'établit en 2 s.</summary>
    public static async Task<bool> IsPortOpenAsync(string host, int port)
    {
        try
        {
            using var client = new TcpClient();
            using var cts = new CancellationTokenSource(TimeoutMs);
            await client.ConnectAsync(host.Trim(), port, cts.Token);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
