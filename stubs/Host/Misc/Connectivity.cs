// Stand-in for the host's FTM.Connectivity library: the connection manager and its state events.
using System;

namespace FTM.Connectivity
{
    public enum ConnectionState { Disconnected = 0, Connected = 1, Online = Connected, Good = Connected }

    public class ConnectionStateChangedEventArgs : EventArgs
    {
        public ConnectionStateChangedEventArgs(ConnectionState state) { CurrentState = state; }
        public ConnectionState CurrentState { get; }
    }

    public interface IConnectionManager
    {
        ConnectionState ConnectionState { get; }
    }

    /// <summary>Event topic names raised about connectivity.</summary>
    public static class ConnectivityEvents
    {
        public const string ConnectivityChanged = "ConnectivityChanged";
    }
}

namespace FTM.Connectivity
{
    /// <summary>The host's connection manager: holds the current connection state.</summary>
    public class ConnectionManager : IConnectionManager
    {
        public ConnectionState ConnectionState { get; set; } = ConnectionState.Connected;
    }
}
