// Stand-in for Photon Realtime and ExitGames.Client.Photon: players, rooms, options, client
// states and the callback interfaces. The "server" is the in-process registry in PhotonNetwork.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get { return TryGetValue(key, out object v) ? v : null; }
            set { base[key] = value; }
        }
    }

    public struct SendOptions
    {
        public bool Reliability;

    }

    public class EventData
    {
        public byte Code { get; set; }
        public object CustomData { get; set; }
        public int Sender { get; set; }

        public string ToStringFull()
        {
            return "Event " + Code + " from " + Sender + ": " + CustomData;
        }
    }
}

namespace Photon.Realtime
{
    public enum ClientState
    {
        PeerCreated, Authenticating, Authenticated, JoiningLobby, JoinedLobby, DisconnectingFromMasterServer,
        ConnectingToGameServer, ConnectedToGameServer, Joining, Joined, Leaving, DisconnectingFromGameServer,
        ConnectingToMasterServer, Disconnecting, Disconnected, ConnectedToMasterServer, ConnectingToNameServer,
        ConnectedToNameServer, DisconnectingFromNameServer, ConnectWithFallbackProtocol
    }

    public enum DisconnectCause
    {
        None, ExceptionOnConnect, DnsExceptionOnConnect, ServerAddressInvalid, Exception, ServerTimeout, ClientTimeout,
        DisconnectByServerLogic, DisconnectByServerReasonUnknown, InvalidAuthentication, CustomAuthenticationFailed,
        AuthenticationTicketExpired, MaxCcuReached, InvalidRegion, OperationNotAllowedInCurrentState, DisconnectByClientLogic,
        DisconnectByOperationLimit, DisconnectByDisconnectMessage, ApplicationQuit
    }

    public enum ReceiverGroup { Others, All, MasterClient }

    public enum LobbyType { Default, SqlLobby, AsyncRandomLobby }

    public class TypedLobby
    {
        public string Name;
        public LobbyType Type;

        public TypedLobby()
        {
        }

        public TypedLobby(string name, LobbyType type)
        {
            Name = name;
            Type = type;
        }

        public static readonly TypedLobby Default = new TypedLobby();
    }

    public class AuthenticationValues
    {
        public AuthenticationValues()
        {
        }

        public AuthenticationValues(string userId)
        {
            UserId = userId;
        }

        public string UserId { get; set; }
        public string Token { get; set; }

    }

    public class RaiseEventOptions
    {
        public ReceiverGroup Receivers;
        public int[] TargetActors;

        public static readonly RaiseEventOptions Default = new RaiseEventOptions();
    }

    public class RoomOptions
    {
        public int MaxPlayers { get; set; }
        public bool IsVisible { get; set; } = true;
        public bool IsOpen { get; set; } = true;
        public int PlayerTtl { get; set; }
        public int EmptyRoomTtl { get; set; }
        public bool CleanupCacheOnLeave { get; set; } = true;
        public Hashtable CustomRoomProperties { get; set; }
        public string[] CustomRoomPropertiesForLobby { get; set; }
    }

    public class Player
    {
        internal Room room;

        public Player(string nickName, int actorNumber, bool isLocal)
        {
            NickName = nickName;
            ActorNumber = actorNumber;
            IsLocal = isLocal;
        }

        public string NickName { get; set; }
        public int ActorNumber { get; internal set; }
        public string UserId { get; internal set; }
        public bool IsLocal { get; private set; }
        public bool IsInactive { get; internal set; }
        public Hashtable CustomProperties { get; internal set; } = new Hashtable();

        public bool IsMasterClient
        {
            get { return room != null && room.MasterClientId == ActorNumber; }
        }

        /// <summary>
        /// This stub writes the values into CustomProperties at once, ignores expectedProperties
        /// (no check-and-swap), always returns true and throws on a null table, while Photon sends
        /// the change to the server, applies a failed expected-value check as no change and returns
        /// false for a null or empty table. Listeners hear of the change through
        /// PhotonNetwork.PlayerPropertiesChanged.
        /// </summary>
        public bool SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedProperties = null)
        {
            foreach (var p in propertiesToSet)
                CustomProperties[p.Key] = p.Value;
            Photon.Pun.PhotonNetwork.PlayerPropertiesChanged(this, propertiesToSet);
            return true;
        }

        public Player Get(int id)
        {
            return room?.GetPlayer(id);
        }

        public override string ToString()
        {
            return $"#{ActorNumber:00} '{NickName}'";
        }
    }

    public class RoomInfo
    {
        public string Name { get; internal set; }
        public virtual int PlayerCount { get; internal set; }
        public int MaxPlayers { get; set; }
        public bool IsOpen { get; set; } = true;
        public bool IsVisible { get; set; } = true;
        public Hashtable CustomProperties { get; internal set; } = new Hashtable();

        public override string ToString()
        {
            return $"Room: '{Name}' {PlayerCount}/{MaxPlayers}";
        }
    }

    public class Room : RoomInfo
    {
        internal readonly Dictionary<int, Player> players = new Dictionary<int, Player>();
        internal int nextActor = 1;
        internal string[] propsForLobby;
        internal int playerTtl;
        internal bool cleanupCacheOnLeave;

        public Room(string name, RoomOptions options)
        {
            Name = name;
            options = options ?? new RoomOptions();
            MaxPlayers = options.MaxPlayers;
            IsOpen = options.IsOpen;
            IsVisible = options.IsVisible;
            playerTtl = options.PlayerTtl;
            cleanupCacheOnLeave = options.CleanupCacheOnLeave;
            propsForLobby = options.CustomRoomPropertiesForLobby;
            if (options.CustomRoomProperties != null)
                foreach (var p in options.CustomRoomProperties)
                    CustomProperties[p.Key] = p.Value;
        }

        public int MasterClientId { get; internal set; }
        public override int PlayerCount { get { return players.Values.Count(p => !p.IsInactive); } }
        /// <summary>
        /// Each read gives a new copy, so adding or removing entries here leaves the room
        /// unchanged, unlike Photon, whose Players property hands back the room's own dictionary.
        /// </summary>
        public Dictionary<int, Player> Players { get { return new Dictionary<int, Player>(players); } }
        public int PlayerTtl { get { return playerTtl; } set { playerTtl = value; } }

        public Player GetPlayer(int id, bool findMaster = false)
        {
            if (findMaster && id == 0)
                id = MasterClientId;
            return players.TryGetValue(id, out Player p) ? p : null;
        }

        /// <summary>
        /// As with Player.SetCustomProperties, the stub applies the values locally right away,
        /// ignores expectedProperties and always returns true, while Photon routes the change
        /// through the server and honours the expected values. PhotonNetwork.RoomPropertiesChanged
        /// then reports it.
        /// </summary>
        public bool SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedProperties = null)
        {
            foreach (var p in propertiesToSet)
                CustomProperties[p.Key] = p.Value;
            Photon.Pun.PhotonNetwork.RoomPropertiesChanged(this, propertiesToSet);
            return true;
        }

        public bool SetMasterClient(Player p)
        {
            return Photon.Pun.PhotonNetwork.SetMasterClient(p);
        }
    }

    public class AppSettings
    {
        public string AppIdRealtime { get; set; }
        public string FixedRegion { get; set; }
        public string Server { get; set; }
        public int Port { get; set; }
    }

    public class LoadBalancingClient
    {
        public event Action<EventData> EventReceived;
        public string UserId { get; set; }
        public ClientState State { get { return Photon.Pun.PhotonNetwork.NetworkClientState; } }

        internal void RaiseEventReceived(EventData e)
        {
            EventReceived?.Invoke(e);
        }

        public void AddCallbackTarget(object target)
        {
            Photon.Pun.PhotonNetwork.AddCallbackTarget(target);
        }

        public void RemoveCallbackTarget(object target)
        {
            Photon.Pun.PhotonNetwork.RemoveCallbackTarget(target);
        }
    }

    public interface IConnectionCallbacks
    {
        void OnConnected();
        void OnConnectedToMaster();
        void OnDisconnected(DisconnectCause cause);
        void OnRegionListReceived(object regionHandler);
        void OnCustomAuthenticationResponse(Dictionary<string, object> data);
        void OnCustomAuthenticationFailed(string debugMessage);
    }

    public interface IMatchmakingCallbacks
    {
        void OnFriendListUpdate(List<object> friendList);
        void OnCreatedRoom();
        void OnCreateRoomFailed(short returnCode, string message);
        void OnJoinedRoom();
        void OnJoinRoomFailed(short returnCode, string message);
        void OnJoinRandomFailed(short returnCode, string message);
        void OnLeftRoom();
    }

    public interface IInRoomCallbacks
    {
        void OnPlayerEnteredRoom(Player newPlayer);
        void OnPlayerLeftRoom(Player otherPlayer);
        void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged);
        void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps);
        void OnMasterClientSwitched(Player newMasterClient);
    }

    public interface ILobbyCallbacks
    {
        void OnJoinedLobby();
        void OnLeftLobby();
        void OnRoomListUpdate(List<RoomInfo> roomList);
        void OnLobbyStatisticsUpdate(List<object> lobbyStatistics);
    }

    public interface IOnEventCallback
    {
        void OnEvent(EventData photonEvent);
    }

    public static class ErrorCode
    {
        public const short GameFull = 32765;
        public const short GameClosed = 32764;
        public const short GameDoesNotExist = 32758;
        public const short GameIdAlreadyExists = 32766;
    }
}
