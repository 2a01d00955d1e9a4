/*
 * Keeps the nicknames a teacher has approved and answers, over Photon RPCs, whether a given
 * nickname is approved. A client calls RequestIsUserAccepted, which sends its actor number, the
 * nickname and a scene build index to the master client. The master checks its own list and
 * replies only to the requesting player. That player acts only if the nickname is its own: it
 * loads the given level when accepted, or shows a rejection and loads a fallback scene otherwise.
 * Only the master's list decides answers, and AddUser changes only the local list.
 */
using Photon.Pun;
using Photon.Realtime;
using System.Collections.Generic;
using UnityEngine;

public class UserAcceptedStateManager : MonoBehaviour
{
    public static UserAcceptedStateManager instance;

    [SerializeField]
    PhotonView pw;

    // Bu listede, öğretmen tarafından “izin verilmiş” kullanıcıların
    // **nickname**’leri tutulacak.
    [SerializeField]
    List<string> acceptedUsersList;

    void Awake()
    {
        // The first instance persists across scene loads, and any later copy destroys its whole
        // GameObject.
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    // -----------------------------------------------------------------
    // ÖĞRETMEN TARAFINDA KULLANILAN METOTLAR
    // -----------------------------------------------------------------
    public void AddUser(string nickname)
    {
        // Eğer zaten yoksa listeye ekle
        if (!acceptedUsersList.Contains(nickname))
        {
            // The Contains check keeps each nickname at most once, and the comparison is
            // case-sensitive.
            acceptedUsersList.Add(nickname);
        }
    }

    // -----------------------------------------------------------------
    // ÖĞRENCİ TARAFINDA KULLANILAN METOTLARDAN BİRİ (ÖRNEK)
    // -----------------------------------------------------------------
    public void RequestIsUserAccepted(string nickname, int levelIndex)
    {
        // The master client may be this client, in which case it answers its own question.
        Debug.Log($"[UserAcceptedState] RequestIsUserAccepted called for '{nickname}' with levelIndex: {levelIndex}");
        // Master'a sor: RPC_RequestIsUserAccepted
        pw.RPC(
            "RPC_RequestIsUserAccepted",
            RpcTarget.MasterClient,
            PhotonNetwork.LocalPlayer.ActorNumber, // Kim sordu
            nickname,                              // Hangi kullanıcı sorulacak
            levelIndex
        );
    }

    [PunRPC]
    void RPC_RequestIsUserAccepted(int requesterActorNumber, string nickname, int levelIndex)
    {
        Debug.Log($"[UserAcceptedState] RPC_RequestIsUserAccepted called. Requester ActorNumber: {requesterActorNumber}, Nickname: {nickname}, LevelIndex: {levelIndex}");
        // Bu RPC sadece Master Client’ta çalışır çünkü RpcTarget.MasterClient

        // Öğretmenin elindeki “acceptedUsersList” kontrol ediliyor.
        bool isAccepted = acceptedUsersList.Contains(nickname);
        // The answer comes from the list held on the machine running this RPC, which is the
        // master.
        Debug.Log($"[UserAcceptedState] Is '{nickname}' accepted? {isAccepted}");

        // Sonucu sadece sorulan oyuncuya geri gönder
        Player requester = PhotonNetwork.CurrentRoom.GetPlayer(requesterActorNumber);
        // If the requester has left the room, GetPlayer finds no one and no reply is sent.
        if (requester != null)
        {
            Debug.Log($"[UserAcceptedState] Sending RPC_ReceiveIsUserAcceptedResult to '{requester.NickName}' with isAccepted: {isAccepted} and levelIndex: {levelIndex}");
            // Passing a single Player sends the reply to that client alone, not to the room.
            pw.RPC(
                "RPC_ReceiveIsUserAcceptedResult",
                requester,
                nickname,   // Kime ait sorgu cevabı olduğu
                isAccepted, // True/false
                levelIndex
            );
        }
        else
        {
            Debug.LogWarning($"[UserAcceptedState] Requester with ActorNumber {requesterActorNumber} not found!");
        }
    }

    [PunRPC]
    void RPC_ReceiveIsUserAcceptedResult(string nickname, bool isAccepted, int levelIndex)
    {
        Debug.Log($"[UserAcceptedState] RPC_ReceiveIsUserAcceptedResult called for '{nickname}'. isAccepted: {isAccepted}, levelIndex: {levelIndex}");
        // The reply names the nickname that was asked about, so a client only acts on answers
        // about itself.
        if (PhotonNetwork.LocalPlayer.NickName != nickname)
        {
            Debug.Log($"[UserAcceptedState] Ignoring result because local nickname '{PhotonNetwork.LocalPlayer.NickName}' does not match '{nickname}'");
            return;
        }

        if (isAccepted)
        {
            Debug.Log("[UserAcceptedState] User is accepted! Loading admin level...");
            // The build index is the one passed to RequestIsUserAccepted, and Photon performs the
            // scene switch.
            PhotonNetwork.LoadLevel(levelIndex);
        }
        else
        {
            Debug.Log("[UserAcceptedState] User is rejected! Showing notification and loading fallback scene.");
            // UserNotification.instance and LateJoiningManager.instance must exist here. The
            // late-joiner flag is cleared only after the fallback load has started.
            UserNotification.instance.ShowMessage("You have been rejected by the teacher!");
            PhotonNetwork.LoadLevel("HandMenuLayoutExamples");
            LateJoiningManager.instance.isLateJoiner = false;
        }
    }
}
