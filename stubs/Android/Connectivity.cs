// Stand-in of the plugin Plugin.Connectivity (Xam.Plugin.Connectivity): the network of this machine.
using System;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Plugin.Connectivity.Abstractions
{
    public interface IConnectivity
    {
        bool IsConnected { get; }
        Task<bool> IsRemoteReachable(string host, int port, int msTimeout);
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static Abstractions.IConnectivity Current { get; } = new MachineConnectivity();

        sealed class MachineConnectivity : Abstractions.IConnectivity
        {
            public bool IsConnected => true;

            /// <summary>True when a TCP connection to host:port opens within msTimeout.</summary>
            public async Task<bool> IsRemoteReachable(string host, int port, int msTimeout)
            {
                if (string.IsNullOrWhiteSpace(host)) return false;
                host = host.Trim();
                int scheme = host.IndexOf("://", StringComparison.Ordinal);
                if (scheme >= 0) host = host.Substring(scheme + 3);
                host = host.TrimEnd('/');
                using (var client = new TcpClient())
                {
                    try
                    {
                        var connect = client.ConnectAsync(host, port);
                        var done = await Task.WhenAny(connect, Task.Delay(msTimeout));
                        if (done != connect) return false;
                        await connect;
                        return client.Connected;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            }
        }
    }
}
