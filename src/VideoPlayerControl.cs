/*
 * Fetches a course's video URL list and recording list from the server, plays the selected video
 * through a Unity VideoPlayer, and mirrors playback, navigation, chalkboard and slide/video panel
 * changes to the other room members over Photon RPCs. Start builds the endpoint URLs from
 * GlobalVariables.serverURL and the room's course ID, then either starts the two download
 * coroutines or, in demo mode, seeds the list with one fixed URL. videoURLs and videoIndex are the
 * shared state: the master changes them and sends the new index with OthersBuffered, so later
 * joiners replay those calls, and each RPC handler checks the index against its own list before
 * use. VideoData is the shape each item of the video list JSON is read into.
 */
using System;
using UnityEngine;
using UnityEngine.Video;
using System.Collections;
using UnityEngine.Networking;
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using Microsoft.MixedReality.Toolkit.UI;
using Newtonsoft.Json;
using UnityEngine.Scripting;

public class VideoPlayerControl : MonoBehaviourPun
{
    /// <summary>
    /// Button group that Start hides on connected non-master clients; when it is unassigned Start
    /// skips all visibility handling.
    /// </summary>
    public GameObject grandChild;

    /// <summary>
    /// Static handle assigned in Start; it stays null until some instance's Start has run.
    /// </summary>
    public static VideoPlayerControl instance;

    public VideoPlayer videoPlayer;

    public GameObject slideBar;
    public GameObject videoBar;
    public GameObject chalkboard;
    public GameObject androidPaintColorButton;

    private string videoURL;
    private string recordingURL;
    private string serverURL;

    [SerializeField] private TextMeshPro videoCountText;
    [SerializeField] private TextMeshPro videoCountTextLansman;
    /// <summary>
    /// Zero-based position in videoURLs; the counter shows it one-based, so index 2 of 5 videos
    /// reads 3/5.
    /// </summary>
    private int videoIndex = 0;

    /// <summary>
    /// Downloaded URLs and the demo URL are appended after any entries set in the inspector.
    /// </summary>
    [SerializeField] private List<string> videoURLs = new List<string>();
    private List<string> recordingURLs = new List<string>();
    private readonly string videoTempUrl = "https://media.example/uploads/videos/demo-video.mp4";

    public GameObject videopanel;
    public GameObject pdfpanel;
    public GameObject loadingPanel;
    public ObjectManipulator objectManipulator;

    public AudioSource audioSource;
    public VideoClip serverlessClip;
    /// <summary>
    /// Set for the whole run of LoadVideo; StartVideoLoad and RPC_StartVideoLoad refuse to start
    /// another load while it is true.
    /// </summary>
    private bool isLoadingVideo;

    void Start()
    {
        // Falls back to the main counter so that later writes to both labels work when only the
        // main one is assigned.
        if (videoCountTextLansman == null)
        {
            videoCountTextLansman = videoCountText;
        }

        serverURL = GlobalVariables.serverURL + "company/course/";
        instance = this;

        // The video list comes from serverURL + company/course/{courseID}/videos and the
        // recordings from serverURL + canvas/get-records/{courseID}.
        videoURL = serverURL + UsersInRoomServerSync.instance.courseID + "/videos";
        recordingURL = GlobalVariables.serverURL + "canvas/get-records/" + UsersInRoomServerSync.instance.courseID;

        // Outside demo mode both lists arrive asynchronously, so videoURLs can still be empty when
        // a button is pressed; IsValidVideoIndex guards the loads against that.
        if (!GlobalVariables.instance.IsDemo)
        {
            StartCoroutine(GetLoadVideo());
            StartCoroutine(GetLoadRecording());
        }
        else
        {
            videoURLs.Add(videoTempUrl);
        }

        if (grandChild == null)
            return;

        // Only a connected non-master hides the buttons; offline clients and the master keep their
        // scene state.
        if (PhotonNetwork.IsConnected && !PhotonNetwork.IsMasterClient)
        {
            Debug.Log("butonlar kapatıldı");
            grandChild.SetActive(false);
        }
        
        // Demo mode forces the buttons visible, overriding the hide above.
        if(GlobalVariables.instance.IsDemo)
        {
            grandChild.SetActive(true);
        }
    }

    public void ToggleChalkboard()
    {
        // In serverless or demo mode only the chalkboard flips locally; the paint colour button
        // and manipulator change only through the RPC path.
        if(GlobalVariables.instance.isServerless || GlobalVariables.instance.IsDemo)
        {
            chalkboard.SetActive(!chalkboard.activeSelf);
            return;
        }
        // AllBuffered runs the toggle on this client too and on every later joiner, each flipping
        // from its own current state.
        photonView.RPC("RPC_ToggleChalkboard", RpcTarget.AllBuffered);
    }

    [PunRPC]
    public void RPC_ToggleChalkboard()
    {
        // Each call inverts the current state, so a late joiner replaying two buffered toggles
        // ends where it began.
        chalkboard.SetActive(!chalkboard.activeSelf);

        if (androidPaintColorButton != null)
        {
            androidPaintColorButton.SetActive(!androidPaintColorButton.activeSelf);
        }

        if (objectManipulator != null)
        {
            // Manipulation is turned off while the chalkboard is shown and back on once it is
            // hidden.
            objectManipulator.enabled = chalkboard.activeSelf ? false : true;
        }
    }

    public void StartVideoLoad()
    {
        // Returns while a load is running or before any URL exists, e.g. videoIndex 0 with an
        // empty list.
        if (isLoadingVideo || !IsValidVideoIndex(videoIndex))
        {
            return;
        }

        if (GlobalVariables.instance.IsDemo)
        {
            StartCoroutine(LoadVideo(videoIndex));

            videopanel.SetActive(true);
            pdfpanel.SetActive(false);

            return;
        }

        // Only connected sessions consult the activity limit; demo has already returned and
        // offline skips it.
        if (PhotonNetwork.IsConnected)
        {
            if (!ActivityLimitManager.instance.CanPerformActivity(ActivityLimitManager.ActivityName.videoPlayer))
            {
                return;
            }
        }

        if (!PhotonNetwork.IsConnected)
        {
            StartCoroutine(LoadVideo(videoIndex));

            videopanel.SetActive(true);
            pdfpanel.SetActive(false);

            return;
        }

        // A connected non-master reaches here and does nothing, so only the master starts a video
        // for the room.
        if (PhotonNetwork.IsConnected && PhotonNetwork.IsMasterClient)
        {
            // The index is sent rather than the URL, so each client resolves it against its own
            // videoURLs.
            photonView.RPC("RPC_StartVideoLoad", RpcTarget.OthersBuffered, videoIndex);

            StartCoroutine(LoadVideo(videoIndex));

            videopanel.SetActive(true);
            pdfpanel.SetActive(false);
        }
    }

    [PunRPC]
    private void RPC_StartVideoLoad(int index)
    {
        // Same guards as StartVideoLoad, checked against this client's own list, which may still
        // be downloading when a buffered call arrives.
        if (isLoadingVideo || !IsValidVideoIndex(index))
        {
            return;
        }
        
        StartCoroutine(LoadVideo(index));

        videopanel.SetActive(true);
        pdfpanel.SetActive(false);
    }

    public void PauseVideoLoad()
    {
        if (GlobalVariables.instance.IsDemo)
        {
            videoPlayer.Pause();
            return;
        }

        // Every caller pauses locally; only a connected master also pauses the others.
        if (PhotonNetwork.IsConnected && PhotonNetwork.IsMasterClient)
        {
            videoPlayer.Pause();
            photonView.RPC("RPC_PauseVideoLoad", RpcTarget.OthersBuffered);
        }
        else
        {
            videoPlayer.Pause();
        }
    }

    [PunRPC]
    private void RPC_PauseVideoLoad()
    {
        videoPlayer.Pause();
    }

    public void ResumeVideoLoad()
    {
        // Non-master callers get no local effect here; their playback only changes through the
        // RPC.
        if (PhotonNetwork.IsMasterClient || GlobalVariables.instance.IsDemo)
        {
            videoPlayer.Play();
            photonView.RPC("RPC_ResumeVideoLoad", RpcTarget.OthersBuffered);
        }
    }

    [PunRPC]
    private void RPC_ResumeVideoLoad()
    {
        videoPlayer.Play();
    }

    public void NextVideoBtn()
    {
        // The activity limit is checked for every caller, demo included, before the master check.
        if (!ActivityLimitManager.instance.CanPerformActivity(ActivityLimitManager.ActivityName.videoPlayer))
        {
            return;
        }
        if (PhotonNetwork.IsMasterClient || GlobalVariables.instance.IsDemo)
        {
            // Advances only if a later video exists: with 3 URLs at index 1, 3 > 2 so the index
            // becomes 2; at index 2, 3 > 3 fails and nothing happens.
            if (videoURLs.Count > videoIndex + 1)
            {
                videoIndex++;

                // On the master, others receive both this RPC and, from PlayVideo, RPC_PlayVideo
                // for the same index.
                photonView.RPC("RPC_NextVideo", RpcTarget.OthersBuffered, videoIndex);
                PlayVideo();

                string text = (videoIndex + 1).ToString() + "/" + videoURLs.Count.ToString();

                videoCountText.text = videoCountTextLansman.text = text;
            }
        }
    }

    [PunRPC]
    private void RPC_NextVideo(int index)
    {
        if (!IsValidVideoIndex(index))
        {
            return;
        }

        videoIndex = index;
        PlayVideo();

        string text = (videoIndex + 1).ToString() + "/" + videoURLs.Count.ToString();
        videoCountText.text = videoCountTextLansman.text = text;
    }

   
    public void PreviousVideoBtn()
    {
        if (!ActivityLimitManager.instance.CanPerformActivity(ActivityLimitManager.ActivityName.videoPlayer))
        {
            return;
        }
        if (PhotonNetwork.IsMasterClient || GlobalVariables.instance.IsDemo)
        {
            // Index 0 is the lower bound, so pressing at the first video does nothing.
            if (videoIndex > 0)
            {
                videoIndex--;

                photonView.RPC("RPC_PreviousVideo", RpcTarget.OthersBuffered, videoIndex);
                PlayVideo();

                string text = (videoIndex + 1).ToString() + "/" + videoURLs.Count.ToString();

                videoCountText.text = videoCountTextLansman.text = text;
            }
        }
    }

    [PunRPC]
    private void RPC_PreviousVideo(int index)
    {
        if (!IsValidVideoIndex(index))
        {
            return;
        }

        videoIndex = index;
        PlayVideo();

        string text = (videoIndex + 1).ToString() + "/" + videoURLs.Count.ToString();

        videoCountText.text = videoCountTextLansman.text = text;
    }

    /// <summary>
    /// Fetches the whole file with a GET first and, only on success, points the player at the same
    /// URL, prepares it and plays; on a connection or protocol error it only logs and the loading
    /// panel stays visible.
    /// </summary>
    private IEnumerator LoadVideo(int index)
    {
        isLoadingVideo = true;

        Debug.Log("Load video genel");
        loadingPanel.SetActive(true);

        bool streamFromUrl = true;

        if (GlobalVariables.instance.isServerless && !streamFromUrl)
        {
            Debug.Log("Lokalden Oynatma kýsmý");
            this.videoPlayer.SetDirectAudioMute(0, true);
            videoPlayer.source = VideoSource.VideoClip;
            videoPlayer.clip = serverlessClip;
            videoPlayer.Prepare();

            while (!videoPlayer.isPrepared)
            {
                yield return null;
            }

            videoPlayer.Play();
            loadingPanel.SetActive(false);
        }
        else
        {
            Debug.Log("Load video - URL kýsmý");
            // The using block disposes the request when the coroutine leaves it, on either result.
            using (UnityWebRequest uwr = UnityWebRequest.Get(videoURLs[index]))
            {
                Debug.Log("Send Web Request");

                yield return uwr.SendWebRequest();

                if (uwr.result == UnityWebRequest.Result.ConnectionError || uwr.result == UnityWebRequest.Result.ProtocolError)
                {
                    Debug.Log("Error");
                    Debug.LogError(uwr.error);
                }
                else
                {
                    Debug.Log("Baþarýlý - video player hazýrlanýyor");

                    videoPlayer.source = VideoSource.Url;
                    videoPlayer.url = videoURLs[index];
                    videoPlayer.Prepare();

                    if (!this.videoPlayer.gameObject.activeInHierarchy)
                    {
                        Debug.Log("video player aktif deðil");
                    }

                    // Polls once per frame until preparation completes, then starts playback.
                    while (!videoPlayer.isPrepared)
                        yield return null;

                    Debug.Log("vide oynatýlýyor");

                    videoPlayer.Play();

                    loadingPanel.SetActive(false);
                }
            }
        }

        // Cleared on both the success and error paths, which lets StartVideoLoad run again.
        isLoadingVideo = false;
    }

    /// <summary>
    /// Expects a JSON array of objects matching VideoData and appends each Url in order; a null
    /// parse result only logs.
    /// </summary>
    private IEnumerator GetLoadVideo()
    {

        using (UnityWebRequest www = UnityWebRequest.Get(videoURL))
        {
            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.ConnectionError ||
                www.result == UnityWebRequest.Result.ProtocolError)
            {
                Debug.Log("Error: " + www.error);
            }
            else
            {
                string jsonResponse = www.downloadHandler.text;
                Debug.Log(jsonResponse);

                VideoData[] videoDataArray = JsonConvert.DeserializeObject<VideoData[]>(jsonResponse);

                if (videoDataArray != null)
                {
                    foreach (VideoData videoData in videoDataArray)
                    {
                        videoURLs.Add(videoData.Url);
                    }
                    // Refreshed with the current index, e.g. 1/4 after four videos arrive while
                    // the index is 0.
                    videoCountTextLansman.text = videoCountText.text = (videoIndex + 1).ToString() + "/" + videoURLs.Count.ToString();
                    Debug.Log("Video URLs loaded: " + videoURLs.Count);
                }
                else
                {
                    Debug.Log("Failed to parse JSON or no videos found");
                }
            }
        }
    }

    /// <summary>
    /// Expects a plain JSON array of strings and appends them all to recordingURLs.
    /// </summary>
    private IEnumerator GetLoadRecording()
    {

        using (UnityWebRequest www = UnityWebRequest.Get(recordingURL))
        {
            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.ConnectionError ||
                www.result == UnityWebRequest.Result.ProtocolError)
            {
                Debug.Log("Error: " + www.error);
            }
            else
            {
                string[] recordings = JsonConvert.DeserializeObject<string[]>(www.downloadHandler.text);

                if (recordings != null)
                {
                    recordingURLs.AddRange(recordings);
                    Debug.Log("recording URLs loaded: " + recordingURLs.Count);
                }
                else
                {
                    Debug.Log("Failed to parse JSON or no recordings found");
                }
            }
        }
    }

    public void PlayVideo()
    {
        PlayVideo(videoIndex);
    }
    /// <summary>
    /// Does its own index read without a bounds check; on non-master clients it does nothing, so
    /// their playback comes from RPC_PlayVideo.
    /// </summary>
    private void PlayVideo(int index)
    {
        if (PhotonNetwork.IsMasterClient)
        {
            videoPlayer.url = videoURLs[index];
            photonView.RPC("RPC_PlayVideo", RpcTarget.OthersBuffered, index);
            videoPlayer.Play();
        }
    }

    [PunRPC]
    private void RPC_PlayVideo(int index)
    {
        if (!IsValidVideoIndex(index))
        {
            return;
        }

        videoPlayer.url = videoURLs[index];
        videoPlayer.Play();
    }

    /// <summary>
    /// With 3 URLs the valid indexes are 0 to 2; with an empty list every index fails.
    /// </summary>
    private bool IsValidVideoIndex(int index)
    {
        return index >= 0 && index < videoURLs.Count;
    }

    #region Buttons

    public void StartVideo()
    {
        // Only the master plays and sends ResumeVideo; the player argument it passes is not used
        // by the handlers.
        if (PhotonNetwork.LocalPlayer != PhotonNetwork.MasterClient)
            return;

        videoPlayer.Play();
        gameObject.GetComponent<PhotonView>().RPC("ResumeVideo", Photon.Pun.RpcTarget.OthersBuffered, PhotonNetwork.LocalPlayer);
    }

    public void PauseVideo()
    {
        // Unlike StartVideo, offline callers pass: they pause locally and send no RPC.
        if (PhotonNetwork.IsConnected && PhotonNetwork.LocalPlayer != PhotonNetwork.MasterClient)
            return;

        videoPlayer.Pause();

        if (PhotonNetwork.IsConnected)
        {
            gameObject.GetComponent<PhotonView>().RPC("StopVideo", Photon.Pun.RpcTarget.OthersBuffered, PhotonNetwork.LocalPlayer);
        }
    }

    [PunRPC]
    void playAllStudents(Player player, string videoUri)
    {
        // Sets the URL and plays straight away, with no index lookup or preparation wait.
        videoPlayer.url = videoUri;
        videoPlayer.Play();
    }

    [PunRPC]
    void StopVideo(Player player)
    {
        videoPlayer.Pause();
    }

    [PunRPC]
    void ResumeVideo(Player player)
    {
        videoPlayer.Play();
    }

    #endregion

    public void OpenSlide()
    {
        if (PhotonNetwork.IsConnected && PhotonNetwork.LocalPlayer != PhotonNetwork.MasterClient)
            return;

        slideBar.SetActive(true);
        videoBar.SetActive(false);

        // Both calls are buffered, so a late joiner replays the pause and the switch to slides.
        gameObject.GetComponent<PhotonView>().RPC("StopVideo", Photon.Pun.RpcTarget.OthersBuffered, PhotonNetwork.LocalPlayer);
        gameObject.GetComponent<PhotonView>().RPC("OpenSlidePhoton", Photon.Pun.RpcTarget.OthersBuffered);
    }

    public void OpenVideo()
    {
        if (PhotonNetwork.IsConnected && PhotonNetwork.LocalPlayer != PhotonNetwork.MasterClient)
            return;

        slideBar.SetActive(false);
        videoBar.SetActive(true);

        // Buffered as well, so the last switch sent decides which bar a late joiner ends on.
        gameObject.GetComponent<PhotonView>().RPC("OpenVideoPhoton", Photon.Pun.RpcTarget.OthersBuffered);
    }

    [PunRPC]
    /// <summary>
    /// Sunum tahtasini acar
    /// </summary>
    void OpenSlidePhoton()
    {
        slideBar.SetActive(true);
        videoBar.SetActive(false);
    }

    [PunRPC]
    /// <summary>
    /// Videoyu açar
    /// </summary>
    void OpenVideoPhoton()
    {
        videoBar.SetActive(true);
        slideBar.SetActive(false);
    }
}

/// <summary>
/// Preserve keeps the type, constructor and properties from Unity's code stripping, since Json.NET
/// reaches them only through reflection.
/// </summary>
[Preserve]
public class VideoData
{
    [JsonProperty("url")]
    [Preserve]
    public string Url { get; set; }

    [JsonProperty("status")]
    [Preserve]
    public string Status { get; set; }

    [JsonProperty("adminStatus")]
    [Preserve]
    public string AdminStatus { get; set; }

    /// <summary>
    /// The JSON key _id maps to Id.
    /// </summary>
    [JsonProperty("_id")]
    [Preserve]
    public string Id { get; set; }

    [Preserve]
    public VideoData()
    {
    }
}
