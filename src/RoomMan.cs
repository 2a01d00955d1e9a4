/*
 * Connects to Photon with the project settings, a fixed game version and an auth token, then joins
 * the default lobby once connected to the master server. Callers can join a named room or create
 * it, with up to four players and visible in the lobby. Each room list update from the lobby is
 * cached in roomList and logged.
 */
using Photon.Pun;
using Photon.Realtime;
using System.Collections.Generic;
using UnityEngine;
using OpenAI;
using TMPro;

public class RoomMan : MonoBehaviourPunCallbacks // MonoBehaviourPunCallbacks is needed for photon
{

    /// <summary>
    /// Photon only matches clients that use the same GameVersion.
    /// </summary>
    private string gameVersion = "1.0"; // Oyun versiyonu
    private string roomName = "MyRoom"; // Oda adı, diğer istemcilerin aynı adlı oda aramasını sağlamak için

    private byte maxPlayers = 4; // Odaya katılabilecek maksimum oyuncu sayısı

    private List<RoomInfo> roomList = new List<RoomInfo>();

    private void Start()
    {
        // Photon'a bağlanmak
        ConnectToPhoton();
    }

    private void ConnectToPhoton()
    {
        if (!PhotonNetwork.IsConnected)
        {
            PhotonNetwork.GameVersion = this.gameVersion;
            // The token comes from UsersInRoomServerSync.instance, which must already exist when
            // Start runs.
            PhotonNetwork.AuthValues = new AuthenticationValues(UsersInRoomServerSync.instance.photonToken);
            PhotonNetwork.ConnectUsingSettings();
            
        }
    }

    public override void OnConnectedToMaster()
    {
        // Photon sunucusuna başarıyla bağlandığınızda çağırılır
        Debug.Log("Photon'a başarıyla bağlandı!");

        // Being in the lobby is what makes OnRoomListUpdate fire.
        PhotonNetwork.JoinLobby();
        
    }



    public void CreateOrJoinRoom(string _roomName)
    {

        this.roomName = _roomName;


        // Oda bilgilerini ayarlamak
        RoomOptions roomOptions = new RoomOptions
        {
            MaxPlayers = this.maxPlayers,
            IsVisible = true,
        };

        // Odaya katılmayı veya oluşturmayı dene
        bool isRoomAvailable = PhotonNetwork.JoinOrCreateRoom(this.roomName, roomOptions, TypedLobby.Default);

        if (isRoomAvailable)
        {
            Debug.Log("Odaya başarıyla katılındı veya oluşturuldu!");
        }
        else
        {
            Debug.Log("Odaya katılma veya oluşturma başarısız!");
        }
    }

    public override void OnCreatedRoom()
    {

        Debug.Log("Oda başarıyla oluşturuldu: " + PhotonNetwork.CurrentRoom.Name);
    }

    public override void OnRoomListUpdate(List<RoomInfo> _roomList)
    {
        // Each update replaces the cached list rather than being merged into it.
        roomList = _roomList;
        Debug.Log("Sunucudaki Oda Listesi:");
        foreach (RoomInfo room in roomList)
        {
            Debug.Log(room.Name);
        }
    }

    public override void OnJoinedRoom()
    {
        Debug.Log("Odaya başarıyla katılındı!");
    }

    public override void OnJoinRoomFailed(short returnCode, string message)
    {
        Debug.Log("Odaya katılma başarısız: " + message);
    }

    public override void OnCreateRoomFailed(short returnCode, string message)
    {
        Debug.Log("Oda oluşturma başarısız: " + message);
    }
}
