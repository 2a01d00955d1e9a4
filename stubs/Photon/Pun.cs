// Stand-in for Photon PUN 2 and the Photon server, in process: connect, lobby, room list,
// create/join/leave rooms, master client, properties, Instantiate/Destroy, RPCs and RaiseEvent
// delivered by reflection to local objects. Callbacks arrive on the next frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityStandIn;
using Object = UnityEngine.Object;

namespace Photon.Pun
{
    public enum RpcTarget { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }

    public enum ViewSynchronization { Off, ReliableDeltaCompressed, Unreliable, UnreliableOnChange }

    public enum OwnershipOption { Fixed, Takeover, Request }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class PunRPC : Attribute
    {
    }

    public struct PhotonMessageInfo
    {
        public Player Sender;
        public PhotonView photonView;
        public double SentServerTime;
    }

    public class PhotonStream
    {
        readonly Queue<object> data = new Queue<object>();

        /// <summary>
        /// Unlike PUN's PhotonStream, this one has no SendNext or ReceiveNext, so its queue is
        /// never filled and Count stays 0.
        /// </summary>
        public PhotonStream(bool write)
        {
            IsWriting = write;
        }

        public bool IsWriting { get; private set; }
        public int Count { get { return data.Count; } }
    }

    public interface IPunObservable
    {
        void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
    }

    public interface IPunInstantiateMagicCallback
    {
        void OnPhotonInstantiate(PhotonMessageInfo info);
    }

    public interface IPunOwnershipCallbacks
    {
        void OnOwnershipRequest(PhotonView targetView, Player requestingPlayer);
        void OnOwnershipTransfered(PhotonView targetView, Player previousOwner);
        void OnOwnershipTransferFailed(PhotonView targetView, Player senderOfFailedRequest);
    }

    public class PhotonTransformViewPositionModel
    {
        public bool SynchronizeEnabled;
    }

    public class PhotonTransformViewRotationModel
    {
        public bool SynchronizeEnabled;
    }

    public class PhotonTransformViewScaleModel
    {
        public bool SynchronizeEnabled;
    }

    // Sends its transform each serialization to the other clients; here there are none.
    public class PhotonTransformViewClassic : MonoBehaviour
    {
        public PhotonTransformViewPositionModel m_PositionModel = new PhotonTransformViewPositionModel();
        public PhotonTransformViewRotationModel m_RotationModel = new PhotonTransformViewRotationModel();
        public PhotonTransformViewScaleModel m_ScaleModel = new PhotonTransformViewScaleModel();
    }

    public class PhotonTransformView : MonoBehaviour
    {
        public bool m_SynchronizePosition = true;
        public bool m_SynchronizeRotation = true;
        public bool m_SynchronizeScale;
        public bool m_UseLocal;
    }

    public class ServerSettings
    {
        public AppSettings AppSettings = new AppSettings();
    }

    public class MonoBehaviourPun : MonoBehaviour
    {
        PhotonView view;

        public PhotonView photonView
        {
            get
            {
                if (view == null)
                    view = GetComponent<PhotonView>();
                return view;
            }
        }
    }

    public class MonoBehaviourPunCallbacks : MonoBehaviourPun, IConnectionCallbacks, IMatchmakingCallbacks, IInRoomCallbacks, ILobbyCallbacks
    {
        public virtual void OnEnable() { PhotonNetwork.AddCallbackTarget(this); }
        public virtual void OnDisable() { PhotonNetwork.RemoveCallbackTarget(this); }
        public virtual void OnConnected() { }
        public virtual void OnConnectedToMaster() { }
        public virtual void OnDisconnected(DisconnectCause cause) { }
        public virtual void OnRegionListReceived(object regionHandler) { }
        public virtual void OnCustomAuthenticationResponse(Dictionary<string, object> data) { }
        public virtual void OnCustomAuthenticationFailed(string debugMessage) { }
        public virtual void OnFriendListUpdate(List<object> friendList) { }
        public virtual void OnCreatedRoom() { }
        public virtual void OnCreateRoomFailed(short returnCode, string message) { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnJoinRoomFailed(short returnCode, string message) { }
        public virtual void OnJoinRandomFailed(short returnCode, string message) { }
        public virtual void OnLeftRoom() { }
        public virtual void OnPlayerEnteredRoom(Player newPlayer) { }
        public virtual void OnPlayerLeftRoom(Player otherPlayer) { }
        public virtual void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged) { }
        public virtual void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps) { }
        public virtual void OnMasterClientSwitched(Player newMasterClient) { }
        public virtual void OnJoinedLobby() { }
        public virtual void OnLeftLobby() { }
        public virtual void OnRoomListUpdate(List<RoomInfo> roomList) { }
        public virtual void OnLobbyStatisticsUpdate(List<object> lobbyStatistics) { }
    }

    public class PhotonView : MonoBehaviour
    {
        internal static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
        static int nextSceneViewId = 1;
        int viewId;

        public OwnershipOption OwnershipTransfer = OwnershipOption.Fixed;
        public ViewSynchronization Synchronization = ViewSynchronization.UnreliableOnChange;
        public List<Component> ObservedComponents = new List<Component>();

        public int ViewID
        {
            get { return viewId; }
            set
            {
                if (viewId != 0 && views.TryGetValue(viewId, out PhotonView v) && v == this)
                    views.Remove(viewId);
                viewId = value;
                if (value != 0)
                    views[value] = this;
            }
        }

        internal Player owner;

        // A room (scene) object belongs to the master client.
        public Player Owner
        {
            get { return owner ?? (IsRoomView ? PhotonNetwork.MasterClient : null); }
            internal set { owner = value; }
        }

        public Player Controller { get { return Owner ?? PhotonNetwork.MasterClient; } }
        public int OwnerActorNr { get { return owner?.ActorNumber ?? 0; } }
        public int CreatorActorNr { get; internal set; }
        public bool IsRoomView { get { return CreatorActorNr == 0; } }
        public object[] InstantiationData { get; internal set; }

        public bool IsMine
        {
            get
            {
                if (!PhotonNetwork.InRoom || PhotonNetwork.OfflineMode)
                    return true;
                return owner == null ? PhotonNetwork.IsMasterClient : owner.IsLocal;
            }
        }

        /// <summary>
        /// Any view whose ID is still 0 gets the next number counting from 1. In PUN, scene view
        /// IDs are set in the editor, and a view added at runtime keeps 0 until AllocateViewID.
        /// </summary>
        void Awake()
        {
            if (viewId == 0)
                ViewID = nextSceneViewId++;
            else
                views[viewId] = this;
        }

        void OnDestroy()
        {
            if (views.TryGetValue(viewId, out PhotonView v) && v == this)
                views.Remove(viewId);
        }

        public static PhotonView Find(int viewID)
        {
            return views.TryGetValue(viewID, out PhotonView v) && v != null ? v : null;
        }

        public static PhotonView Get(Component component)
        {
            return component.GetComponentInParent<PhotonView>();
        }

        public static PhotonView Get(GameObject gameObj)
        {
            return gameObj.GetComponentInParent<PhotonView>();
        }

        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            PhotonNetwork.SendRpc(this, methodName, target, null, parameters ?? new object[] { null });
        }

        public void RPC(string methodName, Player targetPlayer, params object[] parameters)
        {
            PhotonNetwork.SendRpc(this, methodName, null, targetPlayer, parameters ?? new object[] { null });
        }

        public void TransferOwnership(Player newOwner)
        {
            PhotonNetwork.ChangeOwner(this, newOwner);
        }

        public void TransferOwnership(int newOwnerId)
        {
            PhotonNetwork.ChangeOwner(this, PhotonNetwork.CurrentRoom?.GetPlayer(newOwnerId));
        }

        public void RequestOwnership()
        {
            PhotonNetwork.RequestOwner(this);
        }

    }

    public static class PhotonNetwork
    {
        // The Photon server's state: rooms by name.
        internal static readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
        static readonly List<object> targets = new List<object>();
        static readonly List<GameObject> instantiated = new List<GameObject>();
        static readonly Player offlinePlayer = new Player("", -1, true);
        static Player localPlayer = offlinePlayer;
        static int nextInstantiatedView = 1;

        public static ServerSettings PhotonServerSettings { get; } = new ServerSettings();
        public static LoadBalancingClient NetworkingClient { get; } = new LoadBalancingClient();
        public static ClientState NetworkClientState { get; private set; } = ClientState.PeerCreated;
        public static Room CurrentRoom { get; private set; }
        public static bool InLobby { get; private set; }
        /// <summary>
        /// A plain flag here. Setting it neither changes NetworkClientState nor calls
        /// OnConnectedToMaster, as PUN's setter does.
        /// </summary>
        public static bool OfflineMode { get; set; }
        public static bool AutomaticallySyncScene { get; set; }
        public static float KeepAliveInBackground { get; set; } = 60f;
        public static bool IsMessageQueueRunning { get; set; } = true;
        public static string GameVersion { get; set; }
        public static AuthenticationValues AuthValues { get; set; }
        /// <summary>
        /// Local Time.time, not PUN's synchronized server clock, so it is not shared between
        /// clients and starts again with the app.
        /// </summary>
        public static double Time { get { return UnityEngine.Time.time; } }

        public static Player LocalPlayer { get { return localPlayer; } }

        public static string NickName
        {
            get { return localPlayer.NickName; }
            set { localPlayer.NickName = value; }
        }

        public static bool IsConnected
        {
            get { return OfflineMode || (NetworkClientState != ClientState.PeerCreated && NetworkClientState != ClientState.Disconnected); }
        }

        public static bool IsConnectedAndReady
        {
            get { return OfflineMode || NetworkClientState == ClientState.ConnectedToMasterServer || NetworkClientState == ClientState.JoinedLobby || NetworkClientState == ClientState.Joined; }
        }

        public static bool InRoom { get { return CurrentRoom != null && NetworkClientState == ClientState.Joined; } }

        public static bool IsMasterClient { get { return OfflineMode && CurrentRoom == null || (CurrentRoom != null && CurrentRoom.MasterClientId == localPlayer.ActorNumber); } }

        public static Player MasterClient { get { return CurrentRoom?.GetPlayer(CurrentRoom.MasterClientId); } }

        public static Player[] PlayerList
        {
            get { return CurrentRoom == null ? new Player[0] : CurrentRoom.players.Values.Where(p => !p.IsInactive).OrderBy(p => p.ActorNumber).ToArray(); }
        }

        public static Player[] PlayerListOthers
        {
            get { return PlayerList.Where(p => !p.IsLocal).ToArray(); }
        }

        public static void AddCallbackTarget(object target)
        {
            if (!targets.Contains(target))
                targets.Add(target);
        }

        public static void RemoveCallbackTarget(object target)
        {
            targets.Remove(target);
        }

        static void Callback<T>(Action<T> call)
        {
            Engine.Post(() => Dispatch(call));
        }

        static void Dispatch<T>(Action<T> call)
        {
            {
                foreach (object t in targets.ToArray())
                    if (t is T target && targets.Contains(t) && !(t is Object o && o == null))
                    {
                        try
                        {
                            call(target);
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }
            }
        }

        static void SetState(ClientState state)
        {
            NetworkClientState = state;
        }

        public static bool ConnectUsingSettings()
        {
            if (IsConnected)
                return false;
            SetState(ClientState.ConnectingToMasterServer);
            if (AuthValues?.UserId != null)
                localPlayer.UserId = AuthValues.UserId;
            Engine.Post(() =>
            {
                if (NetworkClientState != ClientState.ConnectingToMasterServer)
                    return;
                SetState(ClientState.ConnectedToMasterServer);
                Dispatch<IConnectionCallbacks>(c => c.OnConnected());
                Dispatch<IConnectionCallbacks>(c => c.OnConnectedToMaster());
            });
            return true;
        }

        /// <summary>
        /// The AppSettings are ignored. PUN would connect with them, using their app id, region and
        /// server.
        /// </summary>
        public static bool ConnectUsingSettings(AppSettings appSettings, bool startInOfflineMode = false)
        {
            OfflineMode = startInOfflineMode;
            return ConnectUsingSettings();
        }

        public static bool Reconnect()
        {
            return ConnectUsingSettings();
        }

        internal static void Drop()
        {
            if (CurrentRoom != null)
                LeaveCurrentRoom();
            InLobby = false;
            SetState(ClientState.Disconnected);
            Callback<IConnectionCallbacks>(c => c.OnDisconnected(DisconnectCause.ClientTimeout));
        }

        public static void Disconnect()
        {
            if (NetworkClientState == ClientState.Disconnected || NetworkClientState == ClientState.PeerCreated)
                return;
            if (CurrentRoom != null)
                LeaveCurrentRoom();
            InLobby = false;
            SetState(ClientState.Disconnected);
            Callback<IConnectionCallbacks>(c => c.OnDisconnected(DisconnectCause.DisconnectByClientLogic));
        }

        public static bool JoinLobby()
        {
            return JoinLobby(TypedLobby.Default);
        }

        /// <summary>
        /// Ignores which lobby is asked for. All clients share one list of every visible room,
        /// where PUN keeps typed lobbies apart.
        /// </summary>
        public static bool JoinLobby(TypedLobby lobby)
        {
            if (NetworkClientState != ClientState.ConnectedToMasterServer)
            {
                Debug.LogError("JoinLobby operation (229) not called because client is not connected or not yet ready, client state: " + NetworkClientState);
                return false;
            }
            SetState(ClientState.JoiningLobby);
            Engine.Post(() =>
            {
                if (NetworkClientState != ClientState.JoiningLobby)
                    return;
                InLobby = true;
                SetState(ClientState.JoinedLobby);
                Dispatch<ILobbyCallbacks>(c => c.OnJoinedLobby());
                SendRoomList();
            });
            return true;
        }

        /// <summary>
        /// Each update carries the full list of visible rooms. PUN sends only the changes after the
        /// first list, marking closed rooms as removed, whereas here a room that is gone simply
        /// drops out of the next list.
        /// </summary>
        internal static void SendRoomList()
        {
            if (!InLobby)
                return;
            List<RoomInfo> list = rooms.Values.Where(r => r.IsVisible).Select(r => (RoomInfo)new RoomInfo
            {
                Name = r.Name, PlayerCount = r.PlayerCount, MaxPlayers = r.MaxPlayers, IsOpen = r.IsOpen, IsVisible = r.IsVisible,
                CustomProperties = Lobbied(r)
            }).ToList();
            Callback<ILobbyCallbacks>(c => c.OnRoomListUpdate(list));
        }

        internal static Hashtable Lobbied(Room r)
        {
            var h = new Hashtable();
            foreach (var p in r.CustomProperties)
                if (r.propsForLobby != null && r.propsForLobby.Contains(p.Key as string))
                    h[p.Key] = p.Value;
            return h;
        }

        static bool ReadyForRoomOperation(string op)
        {
            if (NetworkClientState == ClientState.ConnectedToMasterServer || NetworkClientState == ClientState.JoinedLobby || OfflineMode)
                return true;
            Debug.LogError(op + " failed. Client is not on Master Server or not yet ready to call operations. Wait for callback: OnJoinedLobby or OnConnectedToMaster.");
            return false;
        }

        /// <summary>
        /// typedLobby and expectedUsers are ignored. A null or empty name becomes a new Guid
        /// string.
        /// </summary>
        public static bool CreateRoom(string roomName, RoomOptions roomOptions = null, TypedLobby typedLobby = null, string[] expectedUsers = null)
        {
            if (!ReadyForRoomOperation("CreateRoom"))
                return false;
            roomName = string.IsNullOrEmpty(roomName) ? Guid.NewGuid().ToString() : roomName;
            if (rooms.ContainsKey(roomName))
            {
                Callback<IMatchmakingCallbacks>(c => c.OnCreateRoomFailed(ErrorCode.GameIdAlreadyExists, "A game with the specified id already exist."));
                return true;
            }
            var room = new Room(roomName, roomOptions);
            rooms[roomName] = room;
            Enter(room, true);
            return true;
        }

        public static bool JoinRoom(string roomName, string[] expectedUsers = null)
        {
            if (!ReadyForRoomOperation("JoinRoom"))
                return false;
            if (string.IsNullOrEmpty(roomName))
            {
                Debug.LogError("JoinRoom failed. A roomname is required. If you don't know one, how will you join?");
                return false;
            }
            if (!rooms.TryGetValue(roomName, out Room room))
            {
                Callback<IMatchmakingCallbacks>(c => c.OnJoinRoomFailed(ErrorCode.GameDoesNotExist, "Game does not exist"));
                return true;
            }
            if (!room.IsOpen)
            {
                Callback<IMatchmakingCallbacks>(c => c.OnJoinRoomFailed(ErrorCode.GameClosed, "Game closed"));
                return true;
            }
            if (room.MaxPlayers > 0 && room.PlayerCount >= room.MaxPlayers)
            {
                Callback<IMatchmakingCallbacks>(c => c.OnJoinRoomFailed(ErrorCode.GameFull, "Game full"));
                return true;
            }
            Enter(room, false);
            return true;
        }

        /// <summary>
        /// No inactive players are kept, so this is a plain join that gets a new actor number.
        /// </summary>
        public static bool RejoinRoom(string roomName)
        {
            return JoinRoom(roomName);
        }

        public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby, string[] expectedUsers = null)
        {
            return rooms.ContainsKey(roomName) ? JoinRoom(roomName) : CreateRoom(roomName, roomOptions, typedLobby);
        }

        public static bool JoinRandomRoom()
        {
            if (!ReadyForRoomOperation("JoinRandomRoom"))
                return false;
            // Takes the first open, visible room with space in dictionary order. No server
            // matchmaking takes place.
            Room room = rooms.Values.FirstOrDefault(r => r.IsOpen && r.IsVisible && (r.MaxPlayers == 0 || r.PlayerCount < r.MaxPlayers));
            if (room == null)
            {
                Callback<IMatchmakingCallbacks>(c => c.OnJoinRandomFailed(32760, "No match found"));
                return true;
            }
            Enter(room, false);
            return true;
        }

        static void Enter(Room room, bool created)
        {
            SetState(ClientState.Joining);
            InLobby = false;
            localPlayer = new Player(localPlayer.NickName, room.nextActor++, true) { UserId = localPlayer.UserId ?? Guid.NewGuid().ToString(), room = room };
            room.players[localPlayer.ActorNumber] = localPlayer;
            if (room.MasterClientId == 0 || room.GetPlayer(room.MasterClientId) == null)
                room.MasterClientId = localPlayer.ActorNumber;
            CurrentRoom = room;
            Engine.Post(() =>
            {
                SetState(ClientState.Joined);
                if (created)
                    Dispatch<IMatchmakingCallbacks>(c => c.OnCreatedRoom());
                Dispatch<IMatchmakingCallbacks>(c => c.OnJoinedRoom());
                // A client joining a room follows the scene the master client loaded.
                object scene = room.CustomProperties["curScn"];
                if (AutomaticallySyncScene && !created && scene != null && !Equals(scene, SceneManager.GetActiveScene().name) && !Equals(scene, SceneManager.GetActiveScene().buildIndex))
                {
                    if (scene is int index)
                        SceneManager.LoadScene(index);
                    else
                        SceneManager.LoadScene((string)scene);
                }
            });
        }

        /// <summary>
        /// becomeInactive is ignored. The player is always removed outright, and every object this
        /// client instantiated is destroyed.
        /// </summary>
        public static bool LeaveRoom(bool becomeInactive = true)
        {
            if (CurrentRoom == null)
                return false;
            LeaveCurrentRoom();
            SetState(ClientState.ConnectingToMasterServer);
            Callback<IMatchmakingCallbacks>(c => c.OnLeftRoom());
            Engine.Post(() =>
            {
                SetState(ClientState.ConnectedToMasterServer);
                Dispatch<IConnectionCallbacks>(c => c.OnConnectedToMaster());
            });
            return true;
        }

        static void LeaveCurrentRoom()
        {
            Room room = CurrentRoom;
            room.players.Remove(localPlayer.ActorNumber);
            if (room.PlayerCount == 0)
                rooms.Remove(room.Name);
            else if (room.MasterClientId == localPlayer.ActorNumber)
                room.MasterClientId = room.players.Keys.Min();
            foreach (GameObject go in instantiated.ToArray())
                if (go != null)
                    Object.Destroy(go);
            instantiated.Clear();
            CurrentRoom = null;
            localPlayer = new Player(localPlayer.NickName, -1, true) { UserId = localPlayer.UserId };
        }

        public static bool SetMasterClient(Player masterClientPlayer)
        {
            if (CurrentRoom == null || masterClientPlayer == null || !CurrentRoom.players.ContainsKey(masterClientPlayer.ActorNumber))
                return false;
            if (CurrentRoom.MasterClientId == masterClientPlayer.ActorNumber)
                return true;
            CurrentRoom.MasterClientId = masterClientPlayer.ActorNumber;
            Callback<IInRoomCallbacks>(c => c.OnMasterClientSwitched(masterClientPlayer));
            return true;
        }

        public static bool CloseConnection(Player kickPlayer)
        {
            if (!IsMasterClient || kickPlayer == null || CurrentRoom == null)
                return false;
            if (kickPlayer.IsLocal)
            {
                LeaveRoom();
                return true;
            }
            PlayerLeft(CurrentRoom, kickPlayer);
            return true;
        }

        internal static void ResetAll()
        {
            rooms.Clear();
            targets.Clear();
            instantiated.Clear();
            CurrentRoom = null;
            InLobby = false;
            OfflineMode = false;
            NetworkClientState = ClientState.PeerCreated;
            localPlayer = new Player("", -1, true);
        }

        internal static void PlayerEntered(Player player)
        {
            Callback<IInRoomCallbacks>(c => c.OnPlayerEnteredRoom(player));
        }

        internal static void PlayerLeft(Room room, Player player)
        {
            room.players.Remove(player.ActorNumber);
            Callback<IInRoomCallbacks>(c => c.OnPlayerLeftRoom(player));
            if (room.cleanupCacheOnLeave)
                foreach (GameObject go in instantiated.ToArray())
                    if (go != null && go.GetComponent<PhotonView>()?.CreatorActorNr == player.ActorNumber)
                        Destroy(go);
            if (room.MasterClientId == player.ActorNumber && room.players.Count > 0)
            {
                room.MasterClientId = room.players.Keys.Min();
                Player master = room.GetPlayer(room.MasterClientId);
                Callback<IInRoomCallbacks>(c => c.OnMasterClientSwitched(master));
            }
        }

        internal static void RoomPropertiesChanged(Room room, Hashtable changed)
        {
            if (room == CurrentRoom)
                Callback<IInRoomCallbacks>(c => c.OnRoomPropertiesUpdate(changed));
        }

        internal static void PlayerPropertiesChanged(Player player, Hashtable changed)
        {
            if (player.room != null && player.room == CurrentRoom)
                Callback<IInRoomCallbacks>(c => c.OnPlayerPropertiesUpdate(player, changed));
        }

        /// <summary>
        /// Writes the scene straight into the room's properties without OnRoomPropertiesUpdate.
        /// Clients see it only when they later join, in Enter. PUN sets it as a room property that
        /// reaches the players already in the room.
        /// </summary>
        public static void LoadLevel(string levelName)
        {
            if (AutomaticallySyncScene && IsMasterClient && CurrentRoom != null)
                CurrentRoom.CustomProperties["curScn"] = levelName;
            SceneManager.LoadScene(levelName);
        }

        public static void LoadLevel(int levelNumber)
        {
            if (AutomaticallySyncScene && IsMasterClient && CurrentRoom != null)
                CurrentRoom.CustomProperties["curScn"] = levelNumber;
            SceneManager.LoadScene(levelNumber);
        }

        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            if (!InRoom && !OfflineMode)
            {
                Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room. Current connectionStateDetailed: " + NetworkClientState);
                return null;
            }
            return Instantiate(localPlayer, prefabName, position, rotation, data);
        }

        // The copy on this client of an object the owner instantiated.
        internal static GameObject Instantiate(Player owner, string prefabName, Vector3 position, Quaternion rotation, object[] data)
        {
            GameObject prefab = Resources.Load<GameObject>(prefabName);
            if (prefab == null)
            {
                Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder (and not in a subfolder)");
                return null;
            }
            GameObject go = Object.Instantiate(prefab, position, rotation);
            go.name = prefab.name + "(Clone)";
            foreach (PhotonView v in go.GetComponentsInChildren<PhotonView>(true))
            {
                // Actor 2 with the counter at 5 gets 2*1000+1000000+5 = 1002005. The counter is
                // shared by all actors and never resets. PUN itself uses the actor number times
                // 1000 plus a per-actor number below 1000, so these IDs differ from PUN's.
                v.ViewID = Math.Max(owner.ActorNumber, 0) * 1000 + 1000000 + nextInstantiatedView++;
                v.Owner = owner;
                v.CreatorActorNr = owner.ActorNumber;
                v.InstantiationData = data;
            }
            instantiated.Add(go);
            var info = new PhotonMessageInfo { Sender = owner, photonView = go.GetComponent<PhotonView>(), SentServerTime = Time };
            foreach (IPunInstantiateMagicCallback cb in go.GetComponents<IPunInstantiateMagicCallback>())
                cb.OnPhotonInstantiate(info);
            return go;
        }

        /// <summary>
        /// Destroys any object, whoever owns it. PUN lets only the owner, or the master client for
        /// room objects, destroy one.
        /// </summary>
        public static void Destroy(GameObject targetGo)
        {
            if (targetGo == null)
                return;
            if (InRoom && CurrentRoom.players.Values.Any(p => !p.IsLocal) && targetGo.GetComponent<PhotonView>() is PhotonView view)
                UnityStandIn.PhotonStandIn.Record(view, "Destroy", "Others", new object[] { view.ViewID });
            instantiated.Remove(targetGo);
            Object.Destroy(targetGo);
        }

        public static void Destroy(PhotonView targetView)
        {
            if (targetView != null)
                Destroy(targetView.gameObject);
        }

        /// <summary>
        /// localOnly is ignored, and there is no master-client check, which PUN requires for
        /// DestroyAll.
        /// </summary>
        public static void DestroyAll(bool localOnly = false)
        {
            foreach (GameObject go in instantiated.ToArray())
                Destroy(go);
        }

        /// <summary>
        /// Both overloads do nothing, as no RPCs are buffered here. PUN removes the buffered RPCs
        /// from the server.
        /// </summary>
        public static void RemoveRPCs(PhotonView targetPhotonView)
        {
        }

        public static void RemoveRPCs(Player targetPlayer)
        {
        }

        public static bool AllocateViewID(PhotonView view)
        {
            view.ViewID = Math.Max(localPlayer.ActorNumber, 0) * 1000 + 1000000 + nextInstantiatedView++;
            view.Owner = localPlayer;
            return true;
        }

        internal static void ChangeOwner(PhotonView view, Player newOwner)
        {
            Player previous = view.owner;
            view.Owner = newOwner;
            Callback<IPunOwnershipCallbacks>(c => c.OnOwnershipTransfered(view, previous));
        }

        internal static void RequestOwner(PhotonView view)
        {
            if (view.OwnershipTransfer == OwnershipOption.Takeover)
                ChangeOwner(view, localPlayer);
            else if (view.OwnershipTransfer == OwnershipOption.Request && (view.Owner == null || view.Owner.IsLocal))
                Callback<IPunOwnershipCallbacks>(c => c.OnOwnershipRequest(view, localPlayer));
            else if (view.OwnershipTransfer == OwnershipOption.Request)
                UnityStandIn.PhotonStandIn.Record(view, "OwnershipRequest", view.Owner.NickName, new object[] { view.ViewID });
        }

        /// <summary>
        /// sendOptions and any caching asked for in raiseEventOptions are ignored. Events for
        /// others are only recorded in PhotonStandIn.Sent.
        /// </summary>
        public static bool RaiseEvent(byte eventCode, object eventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions)
        {
            if (!InRoom)
            {
                Debug.LogWarning("RaiseEvent(" + eventCode + ") failed. Your event is not being sent! Check if your are in a Room.");
                return false;
            }
            ReceiverGroup receivers = (raiseEventOptions ?? RaiseEventOptions.Default).Receivers;
            bool local = receivers == ReceiverGroup.All || (receivers == ReceiverGroup.MasterClient && IsMasterClient);
            if (raiseEventOptions?.TargetActors != null)
                local = raiseEventOptions.TargetActors.Contains(localPlayer.ActorNumber);
            if (local)
                DeliverEvent(new EventData { Code = eventCode, CustomData = eventContent, Sender = localPlayer.ActorNumber });
            if (receivers != ReceiverGroup.MasterClient || !IsMasterClient)
                UnityStandIn.PhotonStandIn.Record(null, "event " + eventCode, receivers.ToString(), new[] { eventContent });
            return true;
        }

        internal static void DeliverEvent(EventData e)
        {
            Engine.Post(() => NetworkingClient.RaiseEventReceived(e));
            Callback<IOnEventCallback>(c => c.OnEvent(e));
        }

        internal static void SendRpc(PhotonView view, string methodName, RpcTarget? target, Player targetPlayer, object[] parameters)
        {
            bool local;
            if (targetPlayer != null)
                local = targetPlayer.IsLocal || !InRoom;
            else if (!InRoom)
            {
                Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" gets executed locally only, if at all.");
                local = target == RpcTarget.All || target == RpcTarget.AllBuffered || target == RpcTarget.AllViaServer || target == RpcTarget.AllBufferedViaServer
                    || (target == RpcTarget.MasterClient && OfflineMode);
            }
            else
            {
                local = target == RpcTarget.All || target == RpcTarget.AllBuffered || target == RpcTarget.AllViaServer || target == RpcTarget.AllBufferedViaServer
                    || (target == RpcTarget.MasterClient && IsMasterClient);
            }
            bool remote = targetPlayer != null ? !targetPlayer.IsLocal : InRoom && (target != RpcTarget.MasterClient || !IsMasterClient)
                && CurrentRoom.players.Values.Any(p => !p.IsLocal);
            if (remote)
                UnityStandIn.PhotonStandIn.Record(view, methodName, targetPlayer?.NickName ?? target.ToString(), parameters);
            // The local call runs at once, even for the ViaServer targets, where PUN waits for the
            // server's echo. Buffered targets are not stored for players who join later.
            if (local)
                ExecuteRpc(view, methodName, parameters, localPlayer);
        }

        // Calls every [PunRPC] method of that name on the view's object whose parameters fit.
        internal static void ExecuteRpc(PhotonView view, string methodName, object[] parameters, Player sender)
        {
            if (view == null)
                return;
            var info = new PhotonMessageInfo { Sender = sender, photonView = view, SentServerTime = Time };
            bool found = false;
            foreach (MonoBehaviour mb in view.GetComponents<MonoBehaviour>())
            {
                for (Type t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name != methodName || m.GetCustomAttribute<PunRPC>() == null)
                            continue;
                        ParameterInfo[] ps = m.GetParameters();
                        object[] args = null;
                        if (Fits(ps, parameters))
                            args = parameters;
                        else if (ps.Length == parameters.Length + 1 && ps[ps.Length - 1].ParameterType == typeof(PhotonMessageInfo) && Fits(ps.Take(parameters.Length).ToArray(), parameters))
                            args = parameters.Concat(new object[] { info }).ToArray();
                        if (args == null)
                            continue;
                        found = true;
                        try
                        {
                            object result = m.Invoke(mb, args);
                            if (result is System.Collections.IEnumerator routine)
                                mb.StartCoroutine(routine);
                        }
                        catch (TargetInvocationException e)
                        {
                            Debug.LogException(e.InnerException);
                        }
                    }
                }
            }
            if (!found)
                Debug.LogError($"PhotonView with ID {view.ViewID} has no (non-static) method \"{methodName}\" marked with the [PunRPC](C#) or @PunRPC(JS) property! Args: {string.Join(", ", parameters.Select(p => p?.GetType().Name ?? "null"))}");
        }

        static bool Fits(ParameterInfo[] ps, object[] args)
        {
            if (ps.Length != args.Length)
                return false;
            for (int i = 0; i < ps.Length; i++)
            {
                if (args[i] == null ? ps[i].ParameterType.IsValueType : !ps[i].ParameterType.IsInstanceOfType(args[i]))
                    return false;
            }
            return true;
        }
    }
}

namespace Photon.Pun.UtilityScripts
{
    // The namespace of PUN's utility scripts, which some files import.
    internal static class UtilityScriptsNamespace
    {
    }
}

namespace UnityStandIn
{
    using Photon.Pun;

    // Stand-in only: the other players of a room. They run no code here; the host adds them,
    // delivers what they send, and reads what was sent to them.
    public static class PhotonStandIn
    {
        public static readonly List<string> Sent = new List<string>();

        internal static void Record(PhotonView view, string method, string target, object[] args)
        {
            string line = $"{method}({string.Join(", ", args.Select(Show))}) to {target}";
            Sent.Add(line);
            Engine.Log("[photon] sent " + line);
        }

        static string Show(object o)
        {
            if (o is Array a)
                return "[" + string.Join(", ", a.Cast<object>().Select(Show)) + "]";
            return o is Player p ? "@" + p.NickName : Convert.ToString(o, System.Globalization.CultureInfo.InvariantCulture);
        }

        // A room on the Photon server that another player created and is master of.
        public static Room CreateRemoteRoom(string roomName, string masterNick, string scene)
        {
            var room = new Room(roomName, new RoomOptions { MaxPlayers = 20 });
            var master = new Player(masterNick, room.nextActor++, false) { UserId = Guid.NewGuid().ToString(), room = room };
            room.players[master.ActorNumber] = master;
            room.MasterClientId = master.ActorNumber;
            room.CustomProperties["curScn"] = scene;
            PhotonNetwork.rooms[roomName] = room;
            PhotonNetwork.SendRoomList();
            return room;
        }

        // The properties of a room that the players in the lobby see.
        public static Hashtable Listed(string roomName)
        {
            return PhotonNetwork.Lobbied(PhotonNetwork.rooms[roomName]);
        }

        public static Player Join(string nick)
        {
            Room room = PhotonNetwork.CurrentRoom ?? throw new InvalidOperationException("not in a room");
            var player = new Player(nick, room.nextActor++, false) { UserId = Guid.NewGuid().ToString(), room = room };
            room.players[player.ActorNumber] = player;
            PhotonNetwork.PlayerEntered(player);
            return player;
        }

        public static void Leave(string nick)
        {
            PhotonNetwork.PlayerLeft(PhotonNetwork.CurrentRoom, Find(nick));
        }

        public static Player Find(string nick)
        {
            return PhotonNetwork.CurrentRoom?.players.Values.FirstOrDefault(p => p.NickName == nick && !p.IsLocal)
                ?? throw new InvalidOperationException("no remote player " + nick);
        }

        // That player's RPC reaching the local copy of the view.
        public static void Rpc(string senderNick, PhotonView view, string method, params object[] args)
        {
            PhotonNetwork.ExecuteRpc(view, method, args, Find(senderNick));
        }

        // That player's PhotonNetwork.Instantiate reaching this client.
        public static GameObject Instantiate(string nick, string prefabName, Vector3 position, Quaternion rotation)
        {
            return PhotonNetwork.Instantiate(Find(nick), prefabName, position, rotation, null);
        }

        // That player takes a view over, as its grab would.
        public static void TakeOwnership(string nick, PhotonView view)
        {
            PhotonNetwork.ChangeOwner(view, Find(nick));
        }

        // The connection drops: the local player leaves the room and is disconnected.
        public static void Drop()
        {
            PhotonNetwork.Drop();
        }

        public static void RaiseEvent(string senderNick, byte code, object content)
        {
            PhotonNetwork.DeliverEvent(new EventData { Code = code, CustomData = content, Sender = Find(senderNick).ActorNumber });
        }

        public static void Reset()
        {
            PhotonNetwork.ResetAll();
            Sent.Clear();
        }
    }
}

namespace Photon.Pun.Demo.Cockpit
{
    // The namespace of PUN's cockpit demo, which SocketController imports.
    internal static class CockpitNamespace
    {
    }
}
