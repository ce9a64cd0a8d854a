// Stand-in for Plugin.Connectivity: the network state the phone reports, and reachability by a real TCP connect.
using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public class ConnectivityChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
    }

    public interface IConnectivity
    {
        bool IsConnected { get; }
        event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
        Task<bool> IsRemoteReachable(Uri uri, TimeSpan timeout);
    }
}

namespace Plugin.Connectivity
{
    public class ConnectivityImplementation : IConnectivity
    {
        /// <summary>
        /// Starts true and is set by the phone's commands. The plugin reads this from the device's
        /// network and exposes no setter.
        /// </summary>
        bool _conectado = true;

        /// <summary>The phone's network; a change raises ConnectivityChanged.</summary>
        public bool IsConnected
        {
            get => _conectado;
            set
            {
                if (_conectado == value) return;
                _conectado = value;
                ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs { IsConnected = value });
            }
        }

        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        public async Task<bool> IsRemoteReachable(Uri uri, TimeSpan timeout)
        {
            if (!IsConnected || uri == null) return false;
            using var cliente = new TcpClient();
            try
            {
                var conexion = cliente.ConnectAsync(uri.Host, uri.Port);
                return await Task.WhenAny(conexion, Task.Delay(timeout)) == conexion && cliente.Connected;
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }

    public static class CrossConnectivity
    {
        public static ConnectivityImplementation Current { get; } = new ConnectivityImplementation();
    }
}
