/*
 * Drives Holographic Remoting through the Mixed Reality OpenXR AppRemoting API from an
 * immediate-mode GUI panel, either connecting to a typed IP address or listening on the configured
 * ports. Update polls the connection state each frame and rebuilds the status text only when the
 * state or disconnect reason changes. A disconnect reason produces a troubleshooting report and,
 * for reasons treated as transient, a reconnect attempt. If a connect stays in Connecting past the
 * timeout, an async diagnostic run pings the host, probes the remote port and lists active
 * interfaces, then reconnects or disconnects. All status text collects in one shared StringBuilder
 * that OnGUI draws, and the component disables itself at start when the global settings say the
 * device isn't a HoloLens.
 */
using Microsoft.MixedReality.OpenXR.Remoting;
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Linq;
using UnityEngine;

public class HolographicRemoteManager : MonoBehaviour
{

    [SerializeField]
    private string IP;

    // Connection States and Timeouts
    private ConnectionState currentConnectionState;
    /// <summary>
    /// The current state and reason are written by the poll in Update and reset by Disconnect; the
    /// diagnostic run and the status text read them.
    /// </summary>
    private DisconnectReason currentDisconnectReason;
    /// <summary>
    /// Last pair Update acted on; comparing against it makes the status rebuild and disconnect
    /// handling run once per change rather than every frame.
    /// </summary>
    private ConnectionState previousConnectionState;
    private DisconnectReason previousDisconnectReason;
    /// <summary>
    /// Time.time when Connect last started an attempt; Update measures the timeout from it, and
    /// Disconnect sets it back to 0.
    /// </summary>
    private float connectionStartTime;
    /// <summary>
    /// Seconds an attempt may stay in Connecting before the diagnostic run starts.
    /// </summary>
    private const float connectionTimeout = 4.0f; // 4 seconds timeout
    /// <summary>
    /// In milliseconds; used as the ping timeout and as the back-off unit in AttemptReconnect,
    /// where attempt n waits n × 1000 ms.
    /// </summary>
    private const int pingTimeout = 1000;
    /// <summary>
    /// Probe results from the latest diagnostic run; if a probe throws before assigning, the value
    /// from the previous run stays and still decides which issues the report lists.
    /// </summary>
    private bool isPortOpen;
    private bool canPingHost;
    /// <summary>
    /// True for the whole async diagnostic run, across its awaits, so Update doesn't start another
    /// run while one is pending.
    /// </summary>
    private bool isDiagnosing;

    // Connection retry mechanism
    private int reconnectAttempts = 0;
    /// <summary>
    /// Cap on automatic reconnects, shared by the timeout path and AttemptReconnect; both compare
    /// reconnectAttempts against it and reset the count to 0 once it is reached.
    /// </summary>
    private const int maxReconnectAttempts = 0;

    /// <summary>
    /// Connect copies IP into RemoteHostName just before each attempt; RemotePort is also the port
    /// the diagnostic TCP probe tries.
    /// </summary>
    [SerializeField]
    [Tooltip("The configuration for Connect Mode.")]
    private RemotingConnectConfiguration remotingConnectConfiguration = new RemotingConnectConfiguration
    {
        RemotePort = 8265,
        MaxBitrateKbps = 20000,
        VideoCodec = RemotingVideoCodec.H264
    };

    /// <summary>
    /// Used only by StartListening; the handshake and transport ports here are separate from the
    /// connect port above.
    /// </summary>
    [SerializeField]
    [Tooltip("The configuration for Listen Mode.")]
    private RemotingListenConfiguration remotingListenConfiguration = new RemotingListenConfiguration
    {
        ListenInterface = "0.0.0.0",  // Allow connections from any local interface
        HandshakeListenPort = 8265,
        TransportListenPort = 8266,
        MaxBitrateKbps = 20000,
        VideoCodec = RemotingVideoCodec.H264,
        EnableAudio = true,
        AudioCaptureMode = RemotingAudioCaptureMode.Disabled
    };

    /// <summary>
    /// Either "Connect" or "Listen"; OnGUI compares against these exact strings to pick which
    /// fields and which action button to show.
    /// </summary>
    private string connectionMode = "Connect"; // Default mode
    /// <summary>
    /// Shared status text, cleared and rebuilt on state changes, appended to by connect, listen,
    /// disconnect and diagnostics, and drawn by OnGUI.
    /// </summary>
    private StringBuilder connectionMessage = new StringBuilder("Status:\nNot connected.");

    /// <summary>
    /// Text of the latest disconnect reason or exception message; an empty string means no error is
    /// recorded, and a successful connection clears it.
    /// </summary>
    private string lastNetworkError = "";

    /// <summary>
    /// The panel hides only when a GlobalVariables instance exists and reports a non-HoloLens
    /// device; with no instance it stays active.
    /// </summary>
    void Start()
    {
        if(GlobalVariables.instance != null)
        {
            if (!GlobalVariables.instance.isHololens)
            {
                gameObject.SetActive(false);
            }
        }
    }

    private void Update()
    {
        try
        {
            // States are compared only when the call succeeds; a false return leaves this frame's
            // handling out entirely.
            if (AppRemoting.TryGetConnectionState(out currentConnectionState, out currentDisconnectReason))
            {
                // Check if there is a change in the connection state or disconnect reason
                if (currentConnectionState != previousConnectionState ||
                    currentDisconnectReason != previousDisconnectReason)
                {
                    UpdateConnectionMessage();
                    // The pair is recorded after handling, so a reason that stays the same is
                    // processed once, not every frame; this is what keeps HandleDisconnectReason
                    // from scheduling a reconnect every frame.
                    previousConnectionState = currentConnectionState;
                    previousDisconnectReason = currentDisconnectReason;
                }

                // Check for connection timeout
                if (currentConnectionState == ConnectionState.Connecting && !isDiagnosing &&
                    Time.time - connectionStartTime > connectionTimeout)
                {
                    // One diagnostic run at a time: a new one starts only after the earlier run
                    // has finished.
                    HandleConnectionTimeout();
                }
            }
        }
        catch (DllNotFoundException e)
        {
            // DllNotFoundException and EntryPointNotFoundException are thrown when a native
            // library or one of its functions can't be loaded; each is only logged, and polling
            // resumes on the next frame.
            Debug.Log(e);  
        }
        catch (EntryPointNotFoundException e)
        {
            Debug.Log(e);
        }
        catch (Exception e)
        {
            // Any other failure is logged as well, so a throw inside the handlers never stops the
            // component.
            Debug.Log(e);
        }
    }

    /// <summary>
    /// Because this is async void, Update starts it and carries on. Under Unity's synchronization
    /// context, each await resumes on the main thread, so the shared fields and status text are
    /// touched only from there.
    /// </summary>
    private async void HandleConnectionTimeout()
    {
        isDiagnosing = true;
        // The status text is cleared at the start so that, once the report is appended at the end,
        // it replaces the earlier status instead of following it.
        connectionMessage.Clear();
        StringBuilder diagnostics = new StringBuilder();
        diagnostics.AppendLine("Connection Diagnostic Report:");

        // Test basic connectivity
        try
        {
            using (Ping ping = new Ping())
            {
                PingReply reply = await ping.SendPingAsync(IP, pingTimeout);
                // A null reply or any status other than Success counts as unreachable; a ping that
                // gets no answer within pingTimeout comes back with a TimedOut status rather than
                // an exception.
                canPingHost = reply != null && reply.Status == IPStatus.Success;
                diagnostics.AppendLine($"Host reachability: {(canPingHost ? "Accessible" : "Not accessible")}");
                if (reply != null)
                {
                    diagnostics.AppendLine($"Ping round-trip time: {reply.RoundtripTime}ms");
                    diagnostics.AppendLine($"Ping status: {reply.Status}");
                }
            }
        }
        catch (Exception ex)
        {
            // If the ping throws, canPingHost is left unassigned and keeps its value from the
            // previous run.
            diagnostics.AppendLine($"Ping test failed: {ex.Message}");
        }

        // Test port availability
        try
        {
            using (TcpClient client = new TcpClient())
            {
                // The connect task isn't cancelled when the one-second wait wins; leaving the
                // using block disposes the client, which closes its socket.
                Task connect = client.ConnectAsync(IP, remotingConnectConfiguration.RemotePort);
                // Awaited for up to one second, so the frames go on meanwhile; a refused connect
                // completes too, but leaves the client unconnected.
                isPortOpen = await Task.WhenAny(connect, Task.Delay(TimeSpan.FromSeconds(1))) == connect && client.Connected;
                diagnostics.AppendLine($"Port {remotingConnectConfiguration.RemotePort} status: {(isPortOpen ? "Open" : "Closed/Blocked")}");
            }
        }
        catch (Exception ex)
        {
            // If the probe throws before assigning, isPortOpen keeps its value from the previous
            // run.
            diagnostics.AppendLine($"Port check failed: {ex.Message}");
        }

        // Check network interface
        try
        {
            // Where is lazy, so Count() and the foreach each filter the interface array again.
            var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces()
                .Where(ni => ni.OperationalStatus == OperationalStatus.Up);
            diagnostics.AppendLine($"Active network interfaces: {networkInterfaces.Count()}");
            foreach (var ni in networkInterfaces)
            {
                diagnostics.AppendLine($"Interface: {ni.Name}, Type: {ni.NetworkInterfaceType}");
            }
        }
        catch (Exception ex)
        {
            diagnostics.AppendLine($"Network interface check failed: {ex.Message}");
        }

        // Add configuration information
        diagnostics.AppendLine("\nConnection Configuration:");
        diagnostics.AppendLine($"Bitrate: {remotingConnectConfiguration.MaxBitrateKbps} Kbps");
        diagnostics.AppendLine($"Remote Port: {remotingConnectConfiguration.RemotePort}");

        // Add troubleshooting suggestions based on findings
        diagnostics.AppendLine("\nPotential Issues:");
        // Each flag reflects this run's probe unless that probe threw, in which case the previous
        // run's result decides whether the hint is listed.
        if (!canPingHost)
        {
            diagnostics.AppendLine("- HoloLens device might be turned off or on a different network");
        }
        if (!isPortOpen)
        {
            diagnostics.AppendLine("- Required ports might be blocked by firewall");
        }
        // The reason here is the one from the last Update poll before this run began, not a fresh
        // query.
        if (currentDisconnectReason != DisconnectReason.None)
        {
            diagnostics.AppendLine($"- Previous disconnect reason: {currentDisconnectReason}");
        }

        // Logged as an error so the whole report reaches the log, where it stays even after the
        // status text is later cleared.
        Debug.LogError($"[Holographic Remoting] Connection Timeout\n{diagnostics}");

        // Append the diagnostics to the message that will be shown in UI
        connectionMessage.Append(diagnostics);

        // Attempt reconnection if under limit
        if (reconnectAttempts < maxReconnectAttempts)
        {
            reconnectAttempts++;
            diagnostics.AppendLine($"\nAttempting reconnection ({reconnectAttempts}/{maxReconnectAttempts})...");

            // Wait a brief moment before attempting reconnection
            await Task.Delay(100);

            // Attempt reconnection
            Connect();
        }
        else
        {
            // The count is reset so the next manual attempt starts from zero; Disconnect then
            // stops the stalled attempt and resets the tracked state.
            reconnectAttempts = 0;
            Disconnect();
        }
        // This is cleared only after the reconnect or disconnect call, so Update can't start a
        // second run in the gap.
        isDiagnosing = false;
    }

    /// <summary>
    /// Rebuilds the status text from the freshly polled state; Update calls it only when the state
    /// or reason has changed.
    /// </summary>
    private void UpdateConnectionMessage()
    {
        connectionMessage.Clear();
        connectionMessage.AppendLine("Status:");

        switch (currentConnectionState)
        {
            case ConnectionState.Disconnected:
                connectionMessage.AppendLine("Not connected.");
                // Under Disconnected this shows the error stored by an earlier change, since
                // lastNetworkError takes the new reason only further down.
                if (lastNetworkError != "")
                {
                    connectionMessage.AppendLine($"Last error: {lastNetworkError}");
                }
                break;
            case ConnectionState.Connecting:
                connectionMessage.AppendLine($"Attempting to connect... (Attempt {reconnectAttempts + 1}/{maxReconnectAttempts})");
                break;
            case ConnectionState.Connected:
                connectionMessage.AppendLine("Connected successfully.");
                // A successful connection resets both the retry count and the stored error, so a
                // later drop starts its retries from the beginning.
                reconnectAttempts = 0; // Reset counter on successful connection
                lastNetworkError = "";
                break;
        }

        // This runs for any state, so, for example, Disconnected with ConnectionLost stores the
        // error, adds the reason line and goes through HandleDisconnectReason, which may schedule
        // a reconnect.
        if (currentDisconnectReason != DisconnectReason.None)
        {
            lastNetworkError = currentDisconnectReason.ToString();
            connectionMessage.AppendLine($"Disconnect reason: {currentDisconnectReason}");
            HandleDisconnectReason(currentDisconnectReason);
        }
    }

    /// <summary>
    /// Builds troubleshooting text for one reason, shows it as a user notification and in the
    /// status panel, then asks ShouldAttemptReconnect whether to retry.
    /// </summary>
    private void HandleDisconnectReason(DisconnectReason reason)
    {
        StringBuilder diagnostics = new StringBuilder();
        diagnostics.AppendLine($"\nDisconnect Reason: {reason}");
        diagnostics.AppendLine("Diagnostic Information:");

        // A reason without a case leaves only the two header lines, yet it is still shown and
        // still checked for reconnect.
        switch (reason)
        {
            case DisconnectReason.None:
                // No action needed
                diagnostics.AppendLine("No disconnection has occurred.");
                break;

            case DisconnectReason.Unknown:
                diagnostics.AppendLine($"- Unknown disconnection reason")
                .AppendLine("Troubleshooting:")
                .AppendLine("• Check Windows Event Viewer for HoloLens errors")
                .AppendLine("• Verify both devices have latest updates")
                .AppendLine("• Restart both the HoloLens and host PC");
                break;

            case DisconnectReason.NoServerCertificate:
                diagnostics.AppendLine($"- Server certificate is missing or invalid")
                .AppendLine("Troubleshooting:")
                .AppendLine("• Check certificate installation on HoloLens")
                .AppendLine("• Verify certificate hasn't expired")
                .AppendLine("• Ensure certificate is properly configured in the app");
                break;

            case DisconnectReason.HandshakePortBusy:
                // The port numbers in these hints are fixed wording; changing the configured ports
                // doesn't change them.
                diagnostics.AppendLine($"- Handshake port (default: 8265) is in use")
                .AppendLine("Troubleshooting:")
                .AppendLine("• Check if another application is using port 8265")
                .AppendLine("• Use 'netstat -ano' to identify port conflicts")
                .AppendLine("• Configure a different handshake port if needed");
                break;

            case DisconnectReason.HandshakeUnreachable:
                diagnostics.AppendLine($"- Cannot reach the handshake endpoint")
                .AppendLine("Troubleshooting:")
                .AppendLine("• Verify both devices are on the same network")
                .AppendLine("• Check firewall settings for port 8265")
                .AppendLine("• Ensure correct IP address is being used");
                break;

            case DisconnectReason.HandshakeConnectionFailed:
                diagnostics.AppendLine($"- Failed to establish initial handshake")
                .AppendLine("Troubleshooting:")
                .AppendLine("• Verify HoloLens Remoting app is running")
                .AppendLine("• Check network stability")
                .AppendLine("• Ensure no security software is blocking the connection");
                break;

            case DisconnectReason.AuthenticationFailed:
                diagnostics.AppendLine($"- Authentication process failed")
                .AppendLine("Troubleshooting:")
                .AppendLine("• Check authentication credentials")
                .AppendLine("• Verify security settings on both devices")
                .AppendLine("• Ensure both devices have correct time/date settings");
                break;

            case DisconnectReason.RemotingVersionMismatch:
                diagnostics.AppendLine($"- Incompatible remoting versions")
                .AppendLine("Troubleshooting:")
                .AppendLine("• Update HoloLens Remoting app")
                .AppendLine("• Update Unity project's Mixed Reality OpenXR plugin")
                .AppendLine("• Ensure both devices use compatible versions");
                break;

            case DisconnectReason.IncompatibleTransportProtocols:
                diagnostics.AppendLine($"- Transport protocol mismatch")
                .AppendLine("Troubleshooting:")
                .AppendLine("• Check network protocol settings")
                .AppendLine("• Verify both devices support the same protocols")
                .AppendLine("• Update network drivers if necessary");
                break;

            case DisconnectReason.HandshakeFailed:
                diagnostics.AppendLine($"- General handshake failure")
                .AppendLine("Troubleshooting:")
                .AppendLine("• Restart the HoloLens Remoting app")
                .AppendLine("• Check network connection stability")
                .AppendLine("• Verify no VPN or proxy is interfering");
                break;

            case DisconnectReason.TransportPortBusy:
                diagnostics.AppendLine($"- Transport port (default: 8266) is in use")
                .AppendLine("Troubleshooting:")
                .AppendLine("• Check if another application is using port 8266")
                .AppendLine("• Use 'netstat -ano' to identify port conflicts")
                .AppendLine("• Configure a different transport port if needed");
                break;

            case DisconnectReason.TransportUnreachable:
                diagnostics.AppendLine($"- Cannot reach transport endpoint")
                .AppendLine("Troubleshooting:")
                .AppendLine("• Check firewall settings for port 8266")
                .AppendLine("• Verify network route between devices")
                .AppendLine("• Ensure no network filtering is blocking traffic");
                break;

            case DisconnectReason.TransportConnectionFailed:
                diagnostics.AppendLine($"- Failed to establish transport connection")
                .AppendLine("Troubleshooting:")
                .AppendLine("• Check network bandwidth availability")
                .AppendLine("• Verify QoS settings aren't blocking traffic")
                .AppendLine("• Test network stability between devices");
                break;

            case DisconnectReason.ProtocolVersionMismatch:
                diagnostics.AppendLine($"- Communication protocol version mismatch")
                .AppendLine("Troubleshooting:")
                .AppendLine("• Update HoloLens OS")
                .AppendLine("• Update Remoting app")
                .AppendLine("• Verify Unity project settings");
                break;

            case DisconnectReason.ProtocolError:
                diagnostics.AppendLine($"- Protocol communication error")
                .AppendLine("Troubleshooting:")
                .AppendLine("• Check for network interference")
                .AppendLine("• Verify data integrity")
                .AppendLine("• Monitor network packet loss");
                break;

            case DisconnectReason.VideoCodecNotAvailable:
                diagnostics.AppendLine($"- Required video codec is not available")
                .AppendLine("Troubleshooting:")
                .AppendLine("• Check video codec installation")
                .AppendLine("• Verify GPU drivers are up to date")
                .AppendLine("• Try different video codec settings");
                break;

            case DisconnectReason.Canceled:
                diagnostics.AppendLine($"- Connection was canceled")
                .AppendLine("Info:")
                .AppendLine("• Connection attempt was manually canceled")
                .AppendLine("• No troubleshooting needed");
                break;

            case DisconnectReason.ConnectionLost:
                diagnostics.AppendLine($"- Connection was lost during session")
                .AppendLine("Troubleshooting:")
                .AppendLine("• Check network stability")
                .AppendLine("• Verify device power settings")
                .AppendLine("• Monitor wireless signal strength");
                break;

            case DisconnectReason.DeviceLost:
                diagnostics.AppendLine($"- HoloLens device connection lost")
                .AppendLine("Troubleshooting:")
                .AppendLine("• Check if HoloLens is powered on")
                .AppendLine("• Verify HoloLens is in range")
                .AppendLine("• Check HoloLens battery status");
                break;

            case DisconnectReason.DisconnectRequest:
                diagnostics.AppendLine($"- Disconnect requested by application")
                .AppendLine("Info:")
                .AppendLine("• Normal disconnect procedure")
                .AppendLine("• No troubleshooting needed");
                break;

            case DisconnectReason.HandshakeNetworkUnreachable:
                diagnostics.AppendLine($"- Network is unreachable during handshake")
                .AppendLine("Troubleshooting:")
                .AppendLine("• Check network connectivity")
                .AppendLine("• Verify network DHCP settings")
                .AppendLine("• Ensure devices are on same subnet");
                break;

            case DisconnectReason.HandshakeConnectionRefused:
                diagnostics.AppendLine($"- Handshake connection was refused")
                .AppendLine("Troubleshooting:")
                .AppendLine("• Verify HoloLens is accepting connections")
                .AppendLine("• Check Windows Firewall settings")
                .AppendLine("• Ensure remoting app is running");
                break;

            case DisconnectReason.VideoFormatNotAvailable:
                diagnostics.AppendLine($"- Requested video format is not available")
                .AppendLine("Troubleshooting:")
                .AppendLine("• Check video format settings")
                .AppendLine("• Verify hardware compatibility")
                .AppendLine("• Try different resolution/format");
                break;

            case DisconnectReason.PeerDisconnectRequest:
                diagnostics.AppendLine($"- Disconnect requested by peer")
                .AppendLine("Info:")
                .AppendLine("• Remote device initiated disconnect")
                .AppendLine("• Check with remote user if unexpected");
                break;

            case DisconnectReason.PeerDisconnectTimeout:
                diagnostics.AppendLine($"- Peer connection timed out")
                .AppendLine("Troubleshooting:")
                .AppendLine("• Check network latency")
                .AppendLine("• Verify timeout settings")
                .AppendLine("• Monitor network performance");
                break;

            case DisconnectReason.SessionOpenTimeout:
                diagnostics.AppendLine($"- Session failed to open in time")
                .AppendLine("Troubleshooting:")
                .AppendLine("• Check network speed")
                .AppendLine("• Verify session timeout settings")
                .AppendLine("• Monitor system resources");
                break;

            case DisconnectReason.RemotingHandshakeTimeout:
                diagnostics.AppendLine($"- Handshake process timed out")
                .AppendLine("Troubleshooting:")
                .AppendLine("• Check network response time")
                .AppendLine("• Verify handshake timeout settings")
                .AppendLine("• Monitor network congestion");
                break;

            case DisconnectReason.InternalError:
                diagnostics.AppendLine($"- Internal system error occurred")
                .AppendLine("Troubleshooting:")
                .AppendLine("• Check system logs")
                .AppendLine("• Verify system resources")
                .AppendLine("• Monitor for system errors");
                break;

            case DisconnectReason.HandshakePermissionDenied:
                diagnostics.AppendLine($"- Permission denied during handshake")
                .AppendLine("Troubleshooting:")
                .AppendLine("• Check user permissions")
                .AppendLine("• Verify security settings")
                .AppendLine("• Ensure proper authentication");
                break;
        }

        // The same text goes to a user notification and is appended to the status text that
        // UpdateConnectionMessage has just rebuilt.
        UserNotification.instance.ShowMessage($"[Holographic Remoting] {diagnostics}", false, false);
        connectionMessage.Append(diagnostics);

        // Automatic reconnection for certain disconnect reasons
        if (ShouldAttemptReconnect(reason))
        {
            AttemptReconnect();
        }
    }

    // Helper method to determine if reconnection should be attempted
    private bool ShouldAttemptReconnect(DisconnectReason reason)
    {
        // Only reachability, loss and timeout reasons return true; certificate, version, codec,
        // port-busy, permission and explicit disconnect reasons fall to default and are left to
        // the user.
        switch (reason)
        {
            case DisconnectReason.HandshakeUnreachable:
            case DisconnectReason.TransportUnreachable:
            case DisconnectReason.ConnectionLost:
            case DisconnectReason.DeviceLost:
            case DisconnectReason.PeerDisconnectTimeout:
            case DisconnectReason.SessionOpenTimeout:
            case DisconnectReason.RemotingHandshakeTimeout:
                return true;
            default:
                return false;
        }
    }

    // Automatic reconnection
    private async void AttemptReconnect()
    {
        if (reconnectAttempts < maxReconnectAttempts)
        {
            reconnectAttempts++;
            connectionMessage.AppendLine($"\nAttempting reconnection ({reconnectAttempts}/{maxReconnectAttempts})...");

            // Wait a moment before attempting reconnection
            await Task.Delay(pingTimeout * reconnectAttempts);

            // Attempt reconnection
            Connect();
        }
        else
        {
            // Reaching the cap resets the count, so a later disconnect or manual attempt starts
            // counting again from zero.
            reconnectAttempts = 0;
            connectionMessage.AppendLine("\nMax reconnection attempts reached. Please try connecting manually.");
        }
    }

    /// <summary>
    /// Used by the GUI button, the timeout path and AttemptReconnect. It refuses anything that
    /// isn't an IP literal, then hands the configuration to AppRemoting.
    /// </summary>
    public void Connect()
    {
        if (string.IsNullOrEmpty(IP) || !IsValidIPAddress(IP))
        {
            connectionMessage.Clear();
            connectionMessage.AppendLine("Error: Invalid IP Address format.");
            Debug.LogError("[Holographic Remoting] Invalid IP Address format.");
            return;
        }

        remotingConnectConfiguration.RemoteHostName = IP;

        try
        {
            // This only begins the attempt; progress shows up later through the state that Update
            // polls.
            AppRemoting.StartConnectingToPlayer(remotingConnectConfiguration);
            // The line is appended rather than replacing the text, so it follows whatever status
            // was already shown.
            connectionMessage.AppendLine("Initiating connection...");
            // Set only after the start call returns without throwing, so a start that fails gives
            // Update no new timeout window to measure.
            connectionStartTime = Time.time;
        }
        catch (Exception e)
        {
            lastNetworkError = e.Message;
            connectionMessage.Clear();
            connectionMessage.AppendLine("Connection failed: " + e.Message);
            Debug.LogError($"[Holographic Remoting] Connection error: {e}");
        }
    }

    /// <summary>
    /// Listen mode leaves connectionStartTime untouched, so Update's timeout check measures from
    /// whatever Connect or Disconnect last set.
    /// </summary>
    public void StartListening()
    {
        try
        {
            AppRemoting.StartListeningForPlayer(remotingListenConfiguration);
            connectionMessage.AppendLine("Listening for connections...");
        }
        catch (Exception e)
        {
            lastNetworkError = e.Message;
            connectionMessage.Clear();
            connectionMessage.AppendLine("Listening failed: " + e.Message);
            Debug.LogError($"[Holographic Remoting] Listening error: {e}");
        }
    }

    /// <summary>
    /// Called from the GUI button and at the end of a diagnostic run that found the retry cap
    /// reached.
    /// </summary>
    public void Disconnect()
    {
        try
        {
            AppRemoting.Disconnect();
            connectionMessage.AppendLine("Disconnected.");
            Debug.Log("[Holographic Remoting] Disconnected.");
        }
        catch (Exception e)
        {
            // A failed disconnect still falls through to the reset below, so the tracked state is
            // cleared either way.
            lastNetworkError = e.Message;
            connectionMessage.Clear();
            connectionMessage.AppendLine("Disconnection failed: " + e.Message);
            Debug.LogError($"[Holographic Remoting] Disconnection error: {e}");
        }
        // Reset connection states and timers
        currentConnectionState = ConnectionState.Disconnected;
        currentDisconnectReason = DisconnectReason.None;
        connectionStartTime = 0f;
    }

    /// <summary>
    /// Immediate-mode UI that Unity may call more than once per frame. Every Begin call needs its
    /// End in the same pass, so a branch may skip a whole Begin/End pair but never only one half.
    /// </summary>
    private void OnGUI()
    {
        // Create a small GUI area in the top-left corner of the screen
        GUILayout.BeginArea(new Rect(10f, 10f, 400f, 500f));

        // IP Address Input Field (visible only in Connect Mode)
        if (connectionMode == "Connect")
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label("Remote IP Address:", GUILayout.Width(150));
            // TextField returns the edited text on each pass, and writing it back to IP is what
            // keeps the typing; input is capped at 25 characters.
            IP = GUILayout.TextField(IP, maxLength: 25, GUILayout.Width(200));
            GUILayout.EndHorizontal();
        }

        // Mode Toggle Buttons
        GUILayout.BeginHorizontal();
        // Switching mode clears the status text, leaving only the mode line until the next state
        // change or action.
        if (GUILayout.Button("Connect Mode", GUILayout.Width(150)))
        {
            connectionMode = "Connect";
            connectionMessage.Clear();
            connectionMessage.AppendLine("Mode set to Connect.");
        }
        if (GUILayout.Button("Listen Mode", GUILayout.Width(150)))
        {
            connectionMode = "Listen";
            connectionMessage.Clear();
            connectionMessage.AppendLine("Mode set to Listen.");
        }
        GUILayout.EndHorizontal();

        // Action Buttons Based on Selected Mode
        GUILayout.BeginHorizontal();
        // One button serves both modes; its label and the method it calls follow connectionMode.
        if (GUILayout.Button(connectionMode == "Connect" ? "Connect" : "Listen", GUILayout.Width(150)))
        {
            if (connectionMode == "Connect")
            {
                Connect();
            }
            else
            {
                StartListening();
            }
        }
        if (GUILayout.Button("Disconnect", GUILayout.Width(150)))
        {
            Disconnect();
        }
        GUILayout.EndHorizontal();

        // The status label below is given the remaining height of the 500-pixel-tall area.
        GUILayout.Space(20);
        // Display Connection Status and Messages
        GUILayout.Label(connectionMessage.ToString(), GUILayout.ExpandHeight(true));
        GUILayout.EndArea();
    }

    // Validates if the provided string is a valid IP Address
    private bool IsValidIPAddress(string ip)
    {
        // Accepts any IPv4 or IPv6 literal that IPAddress can parse, including short IPv4 forms
        // such as "10.1", which it reads as 10.0.0.1.
        return IPAddress.TryParse(ip, out _);
    }
}
