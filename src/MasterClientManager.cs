/*
 * Records which player first held the Photon master-client role and tries to hand the role back to
 * that player. Start or OnJoinedRoom stores the first master's nickname as a room custom property,
 * but only when the local client is master and the key is not yet set. OnMasterClientSwitched and
 * OnPlayerEnteredRoom read that property and call PhotonNetwork.SetMasterClient when a player's
 * nickname matches it. A single instance persists across scene loads.
 */
using System.Collections;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

public class MasterClientManager : MonoBehaviourPunCallbacks
{
    public PhotonView photonViewOnObject;
    /// <summary>
    /// Set in Awake; a duplicate is destroyed before it can replace this value.
    /// </summary>
    public static MasterClientManager Instance { get; private set; }

    /// <summary>
    /// Room custom property key, so every client in the room can read the stored nickname.
    /// </summary>
    private const string OriginalMasterNicknameKey = "OriginalMasterNickname";
    
    private void Awake()
    {
        // Singleton pattern to ensure there is only one instance
        if (Instance != null && Instance != this)
        {
            Debug.LogWarning("Duplicate instance of MasterClientManager detected and destroyed.");
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
        Debug.Log("MasterClientManager instance created and set to DontDestroyOnLoad.");
    }
    // Start is called before the first frame update
    void Start()
    {
            // Reads PhotonNetwork.CurrentRoom directly, so it expects the client to be in a room
            // when Start runs. The else branch runs both when this client is not master and when
            // the key is already set.
            if (PhotonNetwork.IsMasterClient && !PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey(OriginalMasterNicknameKey))
            {
                // Store the nickname of the original master client
                Room currentRoom = PhotonNetwork.CurrentRoom;
                ExitGames.Client.Photon.Hashtable customProperties = new ExitGames.Client.Photon.Hashtable
                {
                    { OriginalMasterNicknameKey, PhotonNetwork.MasterClient.NickName }
                };
                // Room custom properties are sent through the Photon server, so other clients see
                // the key once the update reaches them.
                currentRoom.SetCustomProperties(customProperties);
                Debug.Log("Original master client nickname set to: " + PhotonNetwork.MasterClient.NickName);
            }
            else
            {
                Debug.LogError("Custom value for master nickname couldn't be found");
            }
    }

    public override void OnMasterClientSwitched(Photon.Realtime.Player newMasterClient)
    {
        // Acts only when the property exists; the stored value comes back as object and is cast to
        // string for the nickname comparison.
        if (PhotonNetwork.CurrentRoom.CustomProperties.TryGetValue(OriginalMasterNicknameKey, out object originalMasterNickname))
        {
            Debug.Log(string.Format("Original master client is: {0}", originalMasterNickname));

            Debug.Log("Master client switched to Player " + newMasterClient.NickName);

            // Check if the new master client is the original master client by nickname
            if (newMasterClient.NickName == (string)originalMasterNickname)
            {
                Debug.Log("Original master client " + newMasterClient.NickName + " has rejoined as master.");
                PhotonNetwork.SetMasterClient(newMasterClient);
            }
        }
        else
        {
            Debug.LogError("Custom value for master nickname couldn't be found");
        }
    }
    public override void OnPlayerEnteredRoom(Photon.Realtime.Player newPlayer)
    {
        if (PhotonNetwork.CurrentRoom.CustomProperties.TryGetValue(OriginalMasterNicknameKey, out object originalMasterNickname))
        {
            Debug.Log("Player " + newPlayer.NickName + " entered the room.");

            // Check if the new player is the original master client by nickname
            Debug.Log(string.Format("Original master client is: {0}", originalMasterNickname));
            // Every client runs this callback, but PhotonNetwork.SetMasterClient is accepted only
            // when it comes from the current master client.
            if (newPlayer.NickName == (string)originalMasterNickname)
            {
                Debug.Log("Original master client " + newPlayer.NickName + " rejoined. Reassigning as master client.");
                PhotonNetwork.SetMasterClient(newPlayer);
            }
        }
        else
        {
            Debug.LogError("Custom value for master nickname couldn't be found");
        }
    }
    /// <summary>
    /// Does the same write as Start, at join time; the key check keeps a later master from
    /// overwriting the stored nickname.
    /// </summary>
    public override void OnJoinedRoom()
    {
        Debug.Log("Joined a room.");
        if (PhotonNetwork.IsMasterClient && !PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey(OriginalMasterNicknameKey))
        {
            // Store the nickname of the original master client
            Room currentRoom = PhotonNetwork.CurrentRoom;
            ExitGames.Client.Photon.Hashtable customProperties = new ExitGames.Client.Photon.Hashtable
            {
                { OriginalMasterNicknameKey, PhotonNetwork.MasterClient.NickName }
            };
            currentRoom.SetCustomProperties(customProperties);
            Debug.Log("Original master client nickname set on joining room: " + PhotonNetwork.MasterClient.NickName);
        }
        else
        {
            Debug.LogError("Custom value for master nickname couldn't be found");
        }
    }
}
