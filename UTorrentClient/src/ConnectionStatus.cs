/*
 * Names the states of a connection, from never connected through connected to temporarily
 * disconnected.
 */
using System.Windows;
using Newtonsoft.Json;

namespace UTorrentClient
{
    public enum ConnectionStatus
    {
        Unconnected,
        Connecting,
        Connected,
        InitialConnectionFailed,
        TemporarilyDisconnected
    }
}
