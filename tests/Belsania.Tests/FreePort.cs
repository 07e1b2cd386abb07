using System.Net;
using System.Net.Sockets;

namespace Belsania.Tests;

public static class FreePort
{
    /// <summary>A port on 127.0.0.1 that nothing listens on now.</summary>
    public static int Next()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
