// Stand-in for the Mixed Reality OpenXR plugin's Holographic Remoting: there is no HoloLens
// here, so a connection never comes up and the state stays Disconnected.
namespace Microsoft.MixedReality.OpenXR.Remoting
{
    public enum ConnectionState { Disconnected, Connecting, Connected }

    public enum DisconnectReason
    {
        None, Unknown, NoServerCertificate, HandshakePortBusy, HandshakeUnreachable, HandshakeConnectionFailed,
        AuthenticationFailed, RemotingVersionMismatch, IncompatibleTransportProtocols, HandshakeFailed, TransportPortBusy,
        TransportUnreachable, TransportConnectionFailed, ProtocolVersionMismatch, ProtocolError, VideoCodecNotAvailable,
        Canceled, ConnectionLost, DeviceLost, DisconnectRequest, HandshakeNetworkUnreachable, HandshakeConnectionRefused,
        VideoFormatNotAvailable, PeerDisconnectRequest, PeerDisconnectTimeout, SessionOpenTimeout, RemotingHandshakeTimeout,
        InternalError, HandshakePermissionDenied
    }

    public enum RemotingVideoCodec { Any, H264, H265 }

    public enum RemotingAudioCaptureMode { Disabled, Enabled }

    public struct RemotingConnectConfiguration
    {
        public string RemoteHostName;
        public ushort RemotePort;
        public uint MaxBitrateKbps;
        public RemotingVideoCodec VideoCodec;
        public bool EnableAudio;
    }

    public struct RemotingListenConfiguration
    {
        public string ListenInterface;
        public ushort HandshakeListenPort;
        public ushort TransportListenPort;
        public uint MaxBitrateKbps;
        public RemotingVideoCodec VideoCodec;
        public bool EnableAudio;
        public RemotingAudioCaptureMode AudioCaptureMode;
    }

    public static class AppRemoting
    {
        static ConnectionState state = ConnectionState.Disconnected;
        static DisconnectReason reason = DisconnectReason.None;

        /// <summary>
        /// Ignores the configuration and fails at once with HandshakeUnreachable, where the plugin
        /// would try to reach the given host.
        /// </summary>
        public static void StartConnectingToPlayer(RemotingConnectConfiguration configuration)
        {
            state = ConnectionState.Disconnected;
            reason = DisconnectReason.HandshakeUnreachable;
        }

        /// <summary>
        /// Stays in Connecting for good, since no player ever connects here.
        /// </summary>
        public static void StartListeningForPlayer(RemotingListenConfiguration configuration)
        {
            state = ConnectionState.Connecting;
            reason = DisconnectReason.None;
        }

        public static void Disconnect()
        {
            state = ConnectionState.Disconnected;
            reason = DisconnectReason.DisconnectRequest;
        }

        public static bool TryGetConnectionState(out ConnectionState connectionState, out DisconnectReason disconnectReason)
        {
            connectionState = state;
            disconnectReason = reason;
            return true;
        }
    }
}
