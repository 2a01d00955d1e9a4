using Photon.Pun;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Per-player object that returns its own player to "OriginPoint" on request.
/// </summary>
public class MainPlayer : MonoBehaviourPunCallbacks
{
    [Header("VR Rig Komponenti")]
    [Tooltip("IKTargetFollowVRRig komponentini Inspector’dan buraya sürükleyip bırakın.")]
    [SerializeField] private IKTargetFollowVRRig vrRig;

    void Update()
    {
        // Sadece kendi sahibi olduðumuz PhotonView üzerindeyken input al
        if (!photonView.IsMine)
            return;

        // Test: U tuþuna basýnca tüm clientlara ResetTeleport RPC'si gönder
        if (Input.GetKeyDown(KeyCode.U))
        {
            // The RPC reaches every client, but only the owner's copy acts in ResetTeleport. So
            // only the sender's own player moves.
            photonView.RPC(
                nameof(ResetTeleport),
                RpcTarget.All
            );
        }
    }

    [PunRPC]
    private void ResetTeleport()
    {
        // Sadece kendi oyuncu objemiz için çalýþmasýný istiyoruz
        if (!photonView.IsMine)
            return;

        // Ýçeride coroutine ile rig’i önce devreden çýkar, konumu deðiþtir, sonra tekrar etkinleþtir
        StartCoroutine(TeleportRoutine());
    }

    /// <summary>
    /// If vrRig is assigned, it stays disabled from the frame before the move until the frame after
    /// it. Without vrRig, only the move happens.
    /// </summary>
    private IEnumerator TeleportRoutine()
    {
        // --- 1) VRRig’i geçici olarak devre dýþý býrak ---
        if (vrRig != null)
        {
            vrRig.enabled = false;
        }

        yield return null; // Bir frame daha geçsin

        // --- 2) "OriginPoint" isimli objeyi sahnede bul ---
        GameObject originPoint = GameObject.Find("OriginPoint");
        if (originPoint != null)
        {
            // Pozisyon ve rotasyonu kopyala
            transform.position = originPoint.transform.position;
            transform.rotation = originPoint.transform.rotation;
        }
        else
        {
            Debug.LogWarning("ResetTeleport: 'OriginPoint' bulunamadı!");
        }

        // --- 3) Hareketin netleþmesi için bir frame daha bekle ---
        yield return null;

        // --- 4) VRRig’i tekrar etkinleþtir ---
        if (vrRig != null)
        {
            vrRig.enabled = true;
        }
    }
}
