/*
 * Connects this client to a Socket.IO server and turns server events into imaging downloads that
 * the room's master client must confirm and that other Photon clients then repeat through RPCs. On
 * connect, the client joins the server room named by the current course ID. Events carrying DICOM,
 * NIfTI, segmentation or zip identifiers arm a shared request panel whose buttons tear down the
 * loaded MR object, load the file locally and tell other clients to do the same. The static is2D
 * flag, set when a request arrives and read when its button is pressed, picks between a flat
 * viewer and the 3D slice view. Delayed coroutines switch every client between 2D and 3D modes and
 * tidy the delete-view panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Pun;
using SocketIOClient;
using SocketIOClient.Newtonsoft.Json;
using TMPro;
using UnityEngine;
using Newtonsoft.Json;
using Photon.Pun.Demo.Cockpit;
using UnityEngine.Events;
using Microsoft.MixedReality.Toolkit.UI;

/// <summary>
/// Needs a PhotonView on the same GameObject: the mode-switch coroutines send RPCs through it, and
/// the download handlers reach the RPC methods below through the socketController kept in
/// MrSceneContainer.
/// </summary>
public class SocketController : MonoBehaviour
{
  /// <summary>
  /// Created in SocketConnection when Start runs; JoinRoom, closeRoom and disconnectSocket all use
  /// it, so calling them before Start has run finds it unset.
  /// </summary>
  public SocketIOUnity socket;

  // Start is called before the first frame update
  void Start()
  {
    SocketConnection();
  }
  /// <summary>
  /// Holds the first file name from the latest "segment" event; each new event overwrites it.
  /// </summary>
  static public string currentSegmentationFileName;

  /// <summary>
  /// Request types that open the flat viewer instead of the 3D slicer; matching is exact and
  /// case-sensitive, so "X-Ray" matches but "x-ray" does not.
  /// </summary>
  string[] viewing2D = new string[] { "X-Ray", "Ultrasound" };

  /// <summary>
  /// Static, so it is shared by every instance and holds only the most recent request's result; the
  /// button handlers read it when pressed, not when they were added.
  /// </summary>
  static public bool is2D = false;
  /// <summary>
  /// Builds the client, attaches the lifecycle handlers, starts the connection and registers one
  /// handler for each server event name. Every OnUnityThread handler runs on Unity's main thread,
  /// which the scene changes inside them require.
  /// </summary>
  private void SocketConnection()
  {
    Uri uri = new Uri(GlobalVariables.serverURL ?? "");
    Debug.LogError("Socket URI: " + uri);
    // Forces Engine.IO v4 over WebSocket only and sends a fixed token value as a query parameter.
    socket = new SocketIOUnity(uri, new SocketIOOptions
    {
      Query = new Dictionary<string, string>
                {
                    {"token", "UNITY" }
                },
      EIO = SocketIOClient.EngineIO.V4,
      Transport = SocketIOClient.Transport.TransportProtocol.WebSocket
    });

    // The event handlers parse payloads with Newtonsoft's JsonConvert, and this keeps the client's
    // own serialization on the same library.
    socket.JsonSerializer = new NewtonsoftJsonSerializer();

    // Joining the room happens on every successful connect, so after a reconnect the client
    // rejoins the course room without any other call.
    socket.OnConnected += (sender, e) =>
    {
      Debug.Log("socket.OnConnected");
      socket.EmitAsync("testEvent", "Hello from Unity!");
      JoinRoom();
    };
    socket.OnPing += (sender, e) =>
    {

    };
    socket.OnPong += (sender, e) =>
    {

    };
    // Sets the rejoin flag on PhotonRejoinManager so that class can react to the lost server link.
    socket.OnDisconnected += (sender, e) =>
    {
      Debug.Log("disconnect: " + e);
      PhotonRejoinManager.instance.isJoinRoom = true;
      Debug.Log("[Socket] isJoinRoom: " + PhotonRejoinManager.instance.isJoinRoom);
    };
    socket.OnReconnectAttempt += (sender, e) =>
    {

    };

    Debug.Log("Connecting...");
    socket.Connect();
    socket.OnError += (sender, e) =>
    {

      Debug.LogError("Socket error: " + e);
    };

    // This event ignores its payload and always loads the same fixed file name as a volume, not as
    // a segmentation.
    socket.OnUnityThread("image", (data) =>
    {
      Debug.Log("Dicom dosyası Socketten tetiklendi");
      MrSceneContainer.instance.fileLoader.LoadNiftii("deneme.nii.gz", false);
    });
    socket.OnUnityThread("dicom", (data) =>
    {
      Debug.Log("Dicom dosyası Socketten tetiklendi");
      // The payload text is a JSON array of the event's arguments, which is why each handler
      // deserializes a list and reads element 0.
      string json = data.ToString();
      Debug.Log(json);
      // Only the first DicomResponse is used; its data is passed as the id and its type picks 2D
      // or 3D in DownloadRequestPatients.
      List<DicomResponse> responses = JsonConvert.DeserializeObject<List<DicomResponse>>(json);
      Debug.Log(responses[0].data);
      DownloadRequestPatients(responses[0].data, responses[0].type, "dicom");
    });
    socket.OnUnityThread("nifti", (data) =>
    {
      Debug.Log("Nifti dosyası Socketten tetiklendi");

      string json = data.ToString();
      Debug.Log(json);
      List<NiftiResponse> responses = JsonConvert.DeserializeObject<List<NiftiResponse>>(json);
      Debug.Log(responses[0].data);
      Debug.Log(responses[0].type);

      DownloadRequestPatients(responses[0].data, responses[0].type, "nifti");
    });

    socket.OnUnityThread("nifti-main", (data) =>
    {
      Debug.Log("nifti-main dosyası Socketten tetiklendi");

      string json = data.ToString();
      Debug.Log(json);
      // Expects a list of id lists, e.g. [["vol"]] or [["vol","seg"]]; only the first inner list
      // is read.
      List<List<string>> idLists = JsonConvert.DeserializeObject<List<List<string>>>(json);
      // One id loads a volume alone, two ids load a volume plus its segmentation; any other count
      // does nothing.
      if (idLists[0].Count == 1)
      {
        Debug.Log(idLists[0][0]);
        DownloadRequest(idLists[0][0]);
      }
      else if (idLists[0].Count == 2)
      {
        Debug.Log(idLists[0][1]);
        DownloadRequest(idLists[0][0], idLists[0][1]);
      }
    });

    socket.OnUnityThread("segment", (data) =>
    {
      Debug.Log("segment dosyası Socketten tetiklendi");
      string json = data.ToString();
      Debug.Log(json);
      // Only the first name is kept, both for currentSegmentationFileName and for the zip download
      // request.
      List<string> fileNames = JsonConvert.DeserializeObject<List<string>>(json);
      currentSegmentationFileName = fileNames[0];
      DownloadRequestSegmentationZip(fileNames[0]);
    });
    socket.OnUnityThread("mute", (data) =>
    {
      Debug.Log(data);
      // Looks up PlayerListManager by object name on each event, so that object must exist and be
      // active when "mute" arrives.
      GameObject.Find("PlayerListManager").GetComponent<PlayerListManager>().MuteAllPlayers(true);
      Debug.Log("2");
    });

    // The event name is built from the stored player name once, when this method runs; a name
    // saved to PlayerPrefs later does not change which kick event this client listens for.
    socket.OnUnityThread(PlayerPrefs.GetString("name") + "-kick", (data) =>
    {
      // Sends the kick RPC only to the local player, so only this client runs KickPlayerRPC.
      GameObject.Find("PlayerListManager").GetComponent<PlayerListManager>().photonView.RPC("KickPlayerRPC", PhotonNetwork.LocalPlayer);
    });

  }

  /// <summary>
  /// Also copies the course ID into LessonBucket so the current lesson matches the server room
  /// being joined.
  /// </summary>
  private void JoinRoom()
  {
    LessonBucket.instance.currentLessonID = UsersInRoomServerSync.instance.courseID;
    socket.Emit("joinRoom", UsersInRoomServerSync.instance.courseID);
  }

  /// <summary>
  /// Asks the server to close the room named by the same course ID that JoinRoom used.
  /// </summary>
  public void closeRoom()
  {
    Debug.Log("Delete Room 2");
    socket.Emit("closeRoom", UsersInRoomServerSync.instance.courseID);
  }

  public void disconnectSocket()
  {
    socket.Disconnect();
  }

  /// <summary>
  /// Shows the request panel and arms both button events with one handler; niftiOrDicom picks the
  /// loader ("nifti" or "dicom"; any other value only switches the view). Example: type
  /// "Ultrasound" sets is2D true, so a press opens the 2D viewer and then loads the id.
  /// </summary>
  public void DownloadRequestPatients(string id, string type, string niftiOrDicom)
  {
    // Only the master client is prompted; other clients receive the load later through the RPCs
    // sent from the handler.
    if (!PhotonNetwork.IsMasterClient) return;
    MrSceneContainer.instance.requestGameobject.SetActive(true);
    MrSceneContainer.instance.mrAcceptDeleteBackground.SetActive(true);
    MrSceneContainer.instance.requestGameobject.GetComponent<AudioSource>().Play();
    // The label is looked up by its child name, so renaming that child in the scene breaks this
    // line.
    MrSceneContainer.instance.requestGameobject.transform.Find("TextMeshPro (1)").GetComponent<TMP_Text>().text = type + " Download Request";

    // Reset before the loop so a 3D request after a 2D one does not keep the old true value.
    is2D = false;
    foreach (var item in viewing2D)
    {
      if (item == type)
        is2D = true;
    }

    // Clearing first means a new request replaces the previous request's handler instead of
    // stacking on it, so a press loads only the latest id.
    MrSceneContainer.instance.requestButton.ButtonPressed.RemoveAllListeners();
    MrSceneContainer.instance.requestButton.ButtonPressed.AddListener(() =>
    {
      Debug.Log("request button pressed");
      MrManager.instance.ToggleAllSlicersOff(true);
      // The 2D branch hides the slicer, selections and cross-section, then clicks the 2D screen
      // button twice with delays through the coroutine.
      if (is2D)
      {
        Debug.Log("request button pressed 2D");
        MrSceneContainer.instance.viewing2DMode.SetActive(true);
        MrSceneContainer.instance.sliceRenderer.SetActive(false);
        MrSceneContainer.instance.MRSelections.SetActive(false);
        MrSceneContainer.instance.CrossSection.SetActive(false);
        StartCoroutine(TriggerOnClickWithDelay(MrSceneContainer.instance.show2DScreenBtn, 0.2f));
      }
      else
      {
        Debug.Log("request button pressed 3D");
        MrSceneContainer.instance.viewing2DMode.SetActive(false);
        MrSceneContainer.instance.sliceRenderer.SetActive(true);
        MrSceneContainer.instance.MRSelections.SetActive(true);
        MrSceneContainer.instance.CrossSection.SetActive(true);
      }
      if (niftiOrDicom == "nifti")
      {
        Debug.Log("request button pressed nifti");
        // The sequence is local destroy, local load, then the destroy RPC and the load RPC to
        // Others; RPCs from one PhotonView arrive in send order, so remote clients clear before
        // they load.
        TriggerMrObjectsDestroy();
        MrSceneContainer.instance.fileLoader.LoadNiftiiPatients(id, false);
        MrSceneContainer.instance.socketController.gameObject.GetComponent<PhotonView>().RPC("TriggerMrObjectsDestroy", RpcTarget.Others);
        MrSceneContainer.instance.socketController.gameObject.GetComponent<PhotonView>().RPC("TriggerNiftiPatientLoadOnOtherClients", RpcTarget.Others, id);
        Debug.LogError("RPC Download Request");
      }
      else if (niftiOrDicom == "dicom")
      {
        Debug.Log("request button pressed dicom");
        TriggerMrObjectsDestroy();
        MrSceneContainer.instance.fileLoader.LoadDicom(id);
        MrSceneContainer.instance.socketController.gameObject.GetComponent<PhotonView>().RPC("TriggerMrObjectsDestroy", RpcTarget.Others);
        MrSceneContainer.instance.socketController.gameObject.GetComponent<PhotonView>().RPC("TriggerDicomPatientLoadOnOtherClients", RpcTarget.Others, id);
      }
    });



    // The same handler is attached to the MRTK Interactable's OnClick as well, again cleared first
    // so only the latest request is attached there.
    MrSceneContainer.instance.requestButton.GetComponent<Interactable>().OnClick.RemoveAllListeners();

    MrSceneContainer.instance.requestButton.GetComponent<Interactable>().OnClick.AddListener(() =>
    {

      Debug.Log(" Get Component request button pressed");
      MrManager.instance.ToggleAllSlicersOff(true);
      if (is2D)
      {
        Debug.Log(" Get Component request button pressed 2d");
        MrSceneContainer.instance.viewing2DMode.SetActive(true);
        MrSceneContainer.instance.sliceRenderer.SetActive(false);
        MrSceneContainer.instance.MRSelections.SetActive(false);
        MrSceneContainer.instance.CrossSection.SetActive(false);
        StartCoroutine(TriggerOnClickWithDelay(MrSceneContainer.instance.show2DScreenBtn, 0.2f));
      }
      else
      {
        Debug.Log(" Get Component request button pressed 3d");
        MrSceneContainer.instance.viewing2DMode.SetActive(false);
        MrSceneContainer.instance.sliceRenderer.SetActive(true);
        MrSceneContainer.instance.MRSelections.SetActive(true);
        MrSceneContainer.instance.CrossSection.SetActive(true);
      }
      if (niftiOrDicom == "nifti")
      {
        Debug.Log(" Get Component request button pressed nifti");
        TriggerMrObjectsDestroy();
        MrSceneContainer.instance.fileLoader.LoadNiftiiPatients(id, false);
        MrSceneContainer.instance.socketController.gameObject.GetComponent<PhotonView>().RPC("TriggerMrObjectsDestroy", RpcTarget.Others);
        MrSceneContainer.instance.socketController.gameObject.GetComponent<PhotonView>().RPC("TriggerNiftiPatientLoadOnOtherClients", RpcTarget.Others, id);
        Debug.LogError("RPC Download Request");
      }
      else if (niftiOrDicom == "dicom")
      {
        Debug.Log(" Get Component request button pressed dicom");
        TriggerMrObjectsDestroy();
        MrSceneContainer.instance.fileLoader.LoadDicom(id);
        MrSceneContainer.instance.socketController.gameObject.GetComponent<PhotonView>().RPC("TriggerMrObjectsDestroy", RpcTarget.Others);
        MrSceneContainer.instance.socketController.gameObject.GetComponent<PhotonView>().RPC("TriggerDicomPatientLoadOnOtherClients", RpcTarget.Others, id);
      }
    });
  }

  /// <summary>
  /// Invoked by name through Activate2D_RPC on all clients; renaming it breaks the string-based RPC
  /// call.
  /// </summary>
  [PunRPC]
  private void Activate2D()
  {
    MrSceneContainer.instance.viewing2DMode.SetActive(true);
    MrSceneContainer.instance.sliceRenderer.SetActive(false);
    MrSceneContainer.instance.MRSelections.SetActive(false);
    // Unlike the request handlers, this hides MrControl and leaves CrossSection alone until the
    // coroutine switches it off.
    MrSceneContainer.instance.MrControl.SetActive(false);

    StartCoroutine(TriggerOnClickWithDelay(MrSceneContainer.instance.show2DScreenBtn, 0.2f));
  }

  /// <summary>
  /// The 3D counterpart: restores the slicer, selections and controls and shows the delete-view
  /// button with its background.
  /// </summary>
  [PunRPC]
  private void Activate3D()
  {

    MrSceneContainer.instance.viewing2DMode.SetActive(false);
    MrSceneContainer.instance.sliceRenderer.SetActive(true);
    MrSceneContainer.instance.MRSelections.SetActive(true);
    MrSceneContainer.instance.MrControl.SetActive(true);

    MrSceneContainer.instance.deleteExistViewBtn.SetActive(true);
    MrSceneContainer.instance.mrAcceptDeleteBackground.SetActive(true);
  }

  /// <summary>
  /// Clicks the button twice, each after delay seconds; with 0.2 the clicks land at 0.2s and 0.4s,
  /// then the loaded MR's first ObjectManipulator, BoxCollider and MeshRenderer found in its
  /// children are disabled.
  /// </summary>
  IEnumerator TriggerOnClickWithDelay(GameObject button, float delay)
  {
    yield return new WaitForSeconds(delay);
    button.GetComponent<Interactable>().TriggerOnClick(false);

    yield return new WaitForSeconds(delay);
    button.GetComponent<Interactable>().TriggerOnClick(false);

    // MrManager.currentLoadedMr must be set by the time the second click is done, since it is
    // dereferenced here with no check.
    MrManager.currentLoadedMr.gameObject.GetComponentInChildren<ObjectManipulator>().enabled = false;
    MrManager.currentLoadedMr.gameObject.GetComponentInChildren<BoxCollider>().enabled = false;
    MrManager.currentLoadedMr.gameObject.GetComponentInChildren<MeshRenderer>().enabled = false;

    MrSceneContainer.instance.CrossSection.SetActive(false);
  }

  /// <summary>
  /// Waits half a second, then sends Activate2D to RpcTarget.All, so the local client runs it too
  /// through Photon.
  /// </summary>
  IEnumerator Activate2D_RPC()
  {
    yield return new WaitForSeconds(0.5f);
    gameObject.GetComponent<PhotonView>().RPC("Activate2D", RpcTarget.All);
  }
  IEnumerator Activate3D_RPC()
  {
    yield return new WaitForSeconds(0.5f);
    gameObject.GetComponent<PhotonView>().RPC("Activate3D", RpcTarget.All);
  }

  /// <summary>
  /// Public entry points, presumably wired to UI; each only starts the delayed RPC coroutine and
  /// returns at once.
  /// </summary>
  public void Activate2DMode()
  {
    StartCoroutine(Activate2D_RPC());
  }
  public void Activate3DMode()
  {
    StartCoroutine(Activate3D_RPC());
  }

  /// <summary>
  /// After 0.6 seconds, hides the DeleteExistingView panel only when no MR object is loaded, and
  /// always reactivates the cross-section.
  /// </summary>
  IEnumerator CloseDeleteEnumerator()
  {
    yield return new WaitForSeconds(0.6f);
    // find deleteExistingView game objec 
    GameObject deleteExistView = GameObject.Find("DeleteExistingView");
    // find "MrManager.currentLoadedMr" game object
    GameObject loadedMr = MrManager.currentLoadedMr?.gameObject;
    if (deleteExistView != null && loadedMr == null)
    {
      // deactivate deleteExistingView
      deleteExistView.SetActive(false);
    }
    MrSceneContainer.instance.CrossSection.SetActive(true);
  }

  public void CloseDeleteBtn()
  {
    StartCoroutine(CloseDeleteEnumerator());
  }

  /// <summary>
  /// Single-id variant for "nifti-main": same master check and panel, but the handler loads the id
  /// as a non-segmentation NIfTI and afterwards shows the cross-section and delete-view controls.
  /// </summary>
  public void DownloadRequest(string id)
  {
    if (!PhotonNetwork.IsMasterClient) return;
    MrSceneContainer.instance.requestGameobject.SetActive(true);
    MrSceneContainer.instance.mrAcceptDeleteBackground.SetActive(true);
    MrSceneContainer.instance.requestGameobject.GetComponent<AudioSource>().Play();

    MrSceneContainer.instance.requestButton.ButtonPressed.RemoveAllListeners();
    MrSceneContainer.instance.requestButton.ButtonPressed.AddListener(() =>
    {
      MrManager.instance.ToggleAllSlicersOff(true);
      TriggerMrObjectsDestroy();
      MrSceneContainer.instance.fileLoader.LoadNiftii(id, false);
      MrSceneContainer.instance.socketController.gameObject.GetComponent<PhotonView>().RPC("TriggerMrObjectsDestroy", RpcTarget.Others);
      // The false argument tells the remote loader this file is a volume, matching the local
      // LoadNiftii call above.
      MrSceneContainer.instance.socketController.gameObject.GetComponent<PhotonView>().RPC("TriggerNiftiLoadOnOtherClients", RpcTarget.Others, id, false);
      MrSceneContainer.instance.CrossSection.SetActive(true);
      MrSceneContainer.instance.deleteExistViewBtn.SetActive(true);
      MrSceneContainer.instance.mrAcceptDeleteBackground.SetActive(true);

    });

    MrSceneContainer.instance.requestButton.GetComponent<Interactable>().OnClick.RemoveAllListeners();
    MrSceneContainer.instance.requestButton.GetComponent<Interactable>().OnClick.AddListener(() =>
    {
      MrManager.instance.ToggleAllSlicersOff(true);
      TriggerMrObjectsDestroy();
      MrSceneContainer.instance.fileLoader.LoadNiftii(id, false);
      MrSceneContainer.instance.socketController.gameObject.GetComponent<PhotonView>().RPC("TriggerMrObjectsDestroy", RpcTarget.Others);
      MrSceneContainer.instance.socketController.gameObject.GetComponent<PhotonView>().RPC("TriggerNiftiLoadOnOtherClients", RpcTarget.Others, id, false);
      MrSceneContainer.instance.CrossSection.SetActive(true);
      MrSceneContainer.instance.deleteExistViewBtn.SetActive(true);
      MrSceneContainer.instance.mrAcceptDeleteBackground.SetActive(true);
    });
  }


  /// <summary>
  /// Same flow as DownloadRequest(string), but the id is loaded locally through LoadSegmentation
  /// and sent to other clients with isSegmentation true.
  /// </summary>
  public void DownloadRequestSegmentation(string id)
  {
    if (!PhotonNetwork.IsMasterClient) return;
    MrSceneContainer.instance.requestGameobject.SetActive(true);
    MrSceneContainer.instance.mrAcceptDeleteBackground.SetActive(true);
    MrSceneContainer.instance.requestGameobject.GetComponent<AudioSource>().Play();

    MrSceneContainer.instance.requestButton.ButtonPressed.RemoveAllListeners();
    MrSceneContainer.instance.requestButton.ButtonPressed.AddListener(() =>
    {
      MrManager.instance.ToggleAllSlicersOff(true);
      TriggerMrObjectsDestroy();
      MrSceneContainer.instance.fileLoader.LoadSegmentation(id, true);
      MrSceneContainer.instance.socketController.gameObject.GetComponent<PhotonView>().RPC("TriggerMrObjectsDestroy", RpcTarget.Others);
      MrSceneContainer.instance.socketController.gameObject.GetComponent<PhotonView>().RPC("TriggerNiftiLoadOnOtherClients", RpcTarget.Others, id, true);
      MrSceneContainer.instance.CrossSection.SetActive(true);
      MrSceneContainer.instance.deleteExistViewBtn.SetActive(true);
      MrSceneContainer.instance.mrAcceptDeleteBackground.SetActive(true);

    });

    MrSceneContainer.instance.requestButton.GetComponent<Interactable>().OnClick.RemoveAllListeners();
    MrSceneContainer.instance.requestButton.GetComponent<Interactable>().OnClick.AddListener(() =>
    {
      MrManager.instance.ToggleAllSlicersOff(true);
      TriggerMrObjectsDestroy();
      MrSceneContainer.instance.fileLoader.LoadSegmentation(id, true);
      MrSceneContainer.instance.socketController.gameObject.GetComponent<PhotonView>().RPC("TriggerMrObjectsDestroy", RpcTarget.Others);
      MrSceneContainer.instance.socketController.gameObject.GetComponent<PhotonView>().RPC("TriggerNiftiLoadOnOtherClients", RpcTarget.Others, id, true);
      MrSceneContainer.instance.CrossSection.SetActive(true);
      MrSceneContainer.instance.deleteExistViewBtn.SetActive(true);
      MrSceneContainer.instance.mrAcceptDeleteBackground.SetActive(true);
    });
  }

  /// <summary>
  /// Used by the "segment" event; the handler calls TriggerMrObjectsDestroyZip instead of
  /// TriggerMrObjectsDestroy and sends no destroy RPC, so the current MR object is not removed
  /// before the zip loads.
  /// </summary>
  public void DownloadRequestSegmentationZip(string id)
  {
    if (!PhotonNetwork.IsMasterClient) return;
    MrSceneContainer.instance.requestGameobject.SetActive(true);
    MrSceneContainer.instance.mrAcceptDeleteBackground.SetActive(true);
    MrSceneContainer.instance.requestGameobject.GetComponent<AudioSource>().Play();

    MrSceneContainer.instance.requestButton.ButtonPressed.RemoveAllListeners();
    MrSceneContainer.instance.requestButton.ButtonPressed.AddListener(() =>
    {
      MrManager.instance.ToggleAllSlicersOff(true);
      TriggerMrObjectsDestroyZip();
      // Here the RPC goes out before the local load, the reverse of the other handlers; the
      // relative timing between clients does not depend on it.
      MrSceneContainer.instance.socketController.gameObject.GetComponent<PhotonView>().RPC("RPC_LoadSegmentationZip", RpcTarget.Others, id);
      MrSceneContainer.instance.fileLoader.LoadSegmentationZip(id);
      MrSceneContainer.instance.CrossSection.SetActive(true);
      MrSceneContainer.instance.deleteExistViewBtn.SetActive(true);
      MrSceneContainer.instance.mrAcceptDeleteBackground.SetActive(true);

    });

    MrSceneContainer.instance.requestButton.GetComponent<Interactable>().OnClick.RemoveAllListeners();
    MrSceneContainer.instance.requestButton.GetComponent<Interactable>().OnClick.AddListener(() =>
    {
      MrManager.instance.ToggleAllSlicersOff(true);
      TriggerMrObjectsDestroyZip();
      MrSceneContainer.instance.socketController.gameObject.GetComponent<PhotonView>().RPC("RPC_LoadSegmentationZip", RpcTarget.Others, id);
      MrSceneContainer.instance.fileLoader.LoadSegmentationZip(id);
      MrSceneContainer.instance.CrossSection.SetActive(true);
      MrSceneContainer.instance.deleteExistViewBtn.SetActive(true);
      MrSceneContainer.instance.mrAcceptDeleteBackground.SetActive(true);
    });
  }

  /// <summary>
  /// Runs on the other clients and loads the same zip name through their own file loader.
  /// </summary>
  [PunRPC]
  public void RPC_LoadSegmentationZip(string fileName)
  {
    Debug.LogError("trying download: " + fileName);
    MrSceneContainer.instance.fileLoader.LoadSegmentationZip(fileName);
  }

  /// <summary>
  /// Two-id variant: loads the volume first and then the segmentation with the segmentation flag,
  /// and sends the two load RPCs in that same order so remote clients load them in the same
  /// sequence.
  /// </summary>
  public void DownloadRequest(string id, string segmentationId)
  {
    if (!PhotonNetwork.IsMasterClient) return;
    MrSceneContainer.instance.requestGameobject.SetActive(true);
    MrSceneContainer.instance.mrAcceptDeleteBackground.SetActive(true);
    MrSceneContainer.instance.requestGameobject.GetComponent<AudioSource>().Play();

    MrSceneContainer.instance.requestButton.ButtonPressed.RemoveAllListeners();
    MrSceneContainer.instance.requestButton.ButtonPressed.AddListener(() =>
    {
      MrManager.instance.ToggleAllSlicersOff(true);
      TriggerMrObjectsDestroy();
      MrSceneContainer.instance.fileLoader.LoadNiftii(id, false);
      MrSceneContainer.instance.fileLoader.LoadNiftii(segmentationId, true);
      MrSceneContainer.instance.socketController.gameObject.GetComponent<PhotonView>().RPC("TriggerMrObjectsDestroy", RpcTarget.Others);
      MrSceneContainer.instance.socketController.gameObject.GetComponent<PhotonView>().RPC("TriggerNiftiLoadOnOtherClients", RpcTarget.Others, id, false);
      MrSceneContainer.instance.socketController.gameObject.GetComponent<PhotonView>().RPC("TriggerNiftiLoadOnOtherClients", RpcTarget.Others, segmentationId, true);
      MrSceneContainer.instance.CrossSection.SetActive(true);
      MrSceneContainer.instance.deleteExistViewBtn.SetActive(true);
      MrSceneContainer.instance.mrAcceptDeleteBackground.SetActive(true);
    });

    MrSceneContainer.instance.requestButton.GetComponent<Interactable>().OnClick.RemoveAllListeners();
    MrSceneContainer.instance.requestButton.GetComponent<Interactable>().OnClick.AddListener(() =>
    {
      MrManager.instance.ToggleAllSlicersOff(true);
      TriggerMrObjectsDestroy();
      MrSceneContainer.instance.fileLoader.LoadNiftii(id, false);
      MrSceneContainer.instance.fileLoader.LoadNiftii(segmentationId, true);
      MrSceneContainer.instance.socketController.gameObject.GetComponent<PhotonView>().RPC("TriggerMrObjectsDestroy", RpcTarget.Others);
      MrSceneContainer.instance.socketController.gameObject.GetComponent<PhotonView>().RPC("TriggerNiftiLoadOnOtherClients", RpcTarget.Others, id, false);
      MrSceneContainer.instance.socketController.gameObject.GetComponent<PhotonView>().RPC("TriggerNiftiLoadOnOtherClients", RpcTarget.Others, segmentationId, true);
      MrSceneContainer.instance.CrossSection.SetActive(true);
      MrSceneContainer.instance.deleteExistViewBtn.SetActive(true);
      MrSceneContainer.instance.mrAcceptDeleteBackground.SetActive(true);
    });
  }
  /// <summary>
  /// Runs locally and, by RPC, on the other clients before each load; with nothing loaded it does
  /// nothing.
  /// </summary>
  [PunRPC]
  private void TriggerMrObjectsDestroy()
  {

    if (MrManager.currentLoadedMr != null)
    {
      // Unparented first because Destroy also removes child objects, and the cross-section plane
      // has to outlive the MR object it was attached to.
      MrManager.instance.leftCrossSectionPlane.transform.parent = null;
      Destroy(MrManager.currentLoadedMr.gameObject);
      // Unity's Destroy takes effect at the end of the frame, so clearing the reference here is
      // what makes later null checks in the same frame see nothing loaded.
      MrManager.currentLoadedMr = null;
    }

  }
  [PunRPC]
  private void TriggerMrObjectsDestroyZip()
  {
  }

  /// <summary>
  /// The isSegmentation value comes from the sender: false for a volume and true for a
  /// segmentation, as in the two-id DownloadRequest.
  /// </summary>
  [PunRPC]
  private void TriggerNiftiLoadOnOtherClients(string filename, bool isSegmentation = false)
  {

    Debug.LogError("RPC Download Request");
    MrSceneContainer.instance.fileLoader.LoadNiftii(filename, isSegmentation);
  }

  /// <summary>
  /// Remote side of the "nifti" patient flow; it always loads with false, as the master's local
  /// call does.
  /// </summary>
  [PunRPC]
  private void TriggerNiftiPatientLoadOnOtherClients(string filename)
  {

    Debug.LogError("RPC Download Request");
    MrSceneContainer.instance.fileLoader.LoadNiftiiPatients(filename, false);
  }

  /// <summary>
  /// Remote side of the "dicom" patient flow; the id is passed to LoadDicom unchanged.
  /// </summary>
  [PunRPC]
  private void TriggerDicomPatientLoadOnOtherClients(string filename)
  {
    MrSceneContainer.instance.fileLoader.LoadDicom(filename);
  }
}
