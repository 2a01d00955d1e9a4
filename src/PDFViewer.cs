/*
 * Shows slide pages on a RawImage and keeps the clients in a Photon room on the same deck and
 * page. Start either fetches the deck list from the course's slides endpoint or, in demo mode,
 * uses one built-in three-page deck. The navigation methods change deckNumber or pageNumber, send
 * the new pair to the other clients as a buffered RPC, then call LoadPdf, which downloads the
 * current page through LoadImage. UpdatePdfInfo writes the page counter. Offline, the page methods
 * are bounded by pdfImages instead, and isLoadingImage keeps a second page download from starting
 * while one is running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Microsoft.MixedReality.Toolkit.UI;
using Microsoft.MixedReality.Toolkit.Utilities;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = System.Object;

/// <summary>
/// Shows course slide images. imageURLs holds one list of page URLs per slide deck. deckNumber is
/// the 1-based deck index and pageNumber is the 1-based page index.
/// </summary>
public class PDFViewer : MonoBehaviourPun
{
    /// <summary>
    /// Receives each downloaded page texture; the texture it held before is destroyed when a new
    /// one arrives.
    /// </summary>
    public RawImage pdfPage;

    // Default 
    private int pageNumber = 1;
    /// <summary>
    /// Both counters start at 1, so the first load shows the first page of the first deck; the RPC
    /// handlers overwrite them with the master's values.
    /// </summary>
    private int deckNumber = 1;

    private string serverURL;

    /// <summary>
    /// The endpoint LoadImages requests: the course path, the room's course ID, then "/slides".
    /// </summary>
    private string imageURL;

    [SerializeField] private TextMeshPro imageCountText;

    /// <summary>
    /// Second page counter; Start falls back to imageCountText when this is unset, so UpdatePdfInfo
    /// can write both.
    /// </summary>
    [SerializeField] private TextMeshPro imageCountTextLansman;

    /// <summary>
    /// The three page images that make up the single deck used when the demo flag is set.
    /// </summary>
    private string pdfUrl1 = "https://slides.example/uploads/demo/slideImages/sample.pdf/page.1.png";
    private string pdfUrl2 = "https://slides.example/uploads/demo/slideImages/sample.pdf/page.2.png";
    private string pdfUrl3 = "https://slides.example/uploads/demo/slideImages/sample.pdf/page.3.png";

    /// <summary>
    /// Replaced by LoadImages after a successful fetch; it stays empty when the request fails or
    /// parses to null.
    /// </summary>
    public List<List<string>> imageURLs;

    /// <summary>
    /// Only its Count is read here: it bounds NextPageServerless and is the denominator of the
    /// serverless page counter.
    /// </summary>
    public List<Texture2D> pdfImages;

    [SerializeField] private PhotonView view;

    public GameObject videopanel;
    public GameObject pdfpanel;

    /// <summary>
    /// Shape of one element of the JSON array returned by the slides endpoint; only images is read,
    /// and it becomes one deck.
    /// </summary>
    [Serializable]
    [UnityEngine.Scripting.Preserve]
    public class Slide
    {
        public string _id;
        public List<string> images;
        public DateTime createdAt;
        public DateTime updatedAt;
        public int __v;
    }

    private void Start()
    {
        if (imageCountTextLansman == null)
        {
            imageCountTextLansman = imageCountText;
        }

        imageURLs = new List<List<string>>();
        serverURL = GlobalVariables.serverURL + "company/course/";

        imageURL = serverURL + UsersInRoomServerSync.instance.courseID + "/slides";

        // In demo mode imageURLs holds one deck of three URLs, so deck 1, pages 1 to 3, are the
        // only valid positions.
        if (!GlobalVariables.instance.IsDemo)
        {
            // server veri set edilir ise demo false olur
            StartCoroutine(LoadImages());
        }
        else
        {
            // Default test file
            var urls = new List<string> { pdfUrl1, pdfUrl2, pdfUrl3 };
            imageURLs.Add(urls);
        }
    }

    /// <summary>
    /// Set when LoadImage starts and cleared on each of its exit paths; LoadPdf and LoadPdfRPC
    /// return at once while it is set.
    /// </summary>
    private bool isLoadingImage;

    /// <summary>
    /// The parameters shadow the fields, so this load keeps the position it was started with even
    /// if the fields change during the delay or download.
    /// </summary>
    IEnumerator LoadImage(int deckNumber, int pageNumber)
    {
        isLoadingImage = true;

        // The busy flag is already set during this delay, so calls that arrive in the meantime are
        // dropped instead of queued; the position they set is loaded when this load ends.
        yield return new WaitForSeconds(0.5f); // Wait for a short period to limit the frequency of requests

        Debug.Log($"imageUrl pdf count: {imageURLs.Count}");

        // Both indexes are 1-based; with two decks, deck 0 or 3 is rejected here and nothing is
        // loaded.
        if (deckNumber <= 0 || deckNumber > imageURLs.Count)
        {
            Debug.LogError($"Invalid queue index: {deckNumber} (imageURLs count: {imageURLs.Count})");
            isLoadingImage = false;
            yield break;
        }

        if (pageNumber <= 0 || pageNumber > imageURLs[deckNumber - 1].Count)
        {
            Debug.LogError(
                $"Invalid count index: {pageNumber} (imageURLs[{deckNumber - 1}] count: {imageURLs[deckNumber - 1].Count})");
            isLoadingImage = false;
            yield break;
        }

        // Converts to 0-based indexes: deck 2, page 3 reads imageURLs[1][2].
        using (UnityWebRequest uwr = UnityWebRequestTexture.GetTexture(imageURLs[deckNumber - 1][pageNumber - 1]))
        {
            yield return uwr.SendWebRequest();

            // On a failed request the page keeps its previous texture.
            if (uwr.result == UnityWebRequest.Result.ConnectionError ||
                uwr.result == UnityWebRequest.Result.ProtocolError)
            {
                Debug.LogError(uwr.error);
            }
            else
            {
                Texture2D downloadedTexture = DownloadHandlerTexture.GetContent(uwr);
                // Destroying the previous texture first keeps earlier downloads from staying alive
                // as pages are turned.
                Destroy(pdfPage.texture);
                pdfPage.texture = downloadedTexture;
            }
        }

        isLoadingImage = false;
        // Catches up with navigation that happened during the load: a load started for page 2
        // after the user moved on to page 4 starts one for page 4, and page 3 is never fetched.
        if (deckNumber != this.deckNumber || pageNumber != this.pageNumber)
        {
            StartCoroutine(LoadImage(this.deckNumber, this.pageNumber));
        }
    }

    public void LoadPdf()
    {
        // The page is shown directly in demo mode or when not connected.
        if (GlobalVariables.instance.IsDemo || !PhotonNetwork.IsConnected)
        {
            if (isLoadingImage)
                return;

            StartCoroutine(LoadImage(deckNumber, pageNumber));

            videopanel.SetActive(false);
            pdfpanel.SetActive(true);
        }

        // In demo mode or offline the image was already loaded above. From here, only a connected
        // master client that passes the activity limit goes on.
        if (!PhotonNetwork.IsConnected ||
            !ActivityLimitManager.instance.CanPerformActivity(ActivityLimitManager.ActivityName.slidePlayer))
        {
            return;
        }

        // The buffered RPC makes every other client, including later joiners, load the page, and
        // the local call loads it here. In demo mode the local call returns at once, because the
        // load started above is still running.
        if (PhotonNetwork.IsConnected && PhotonNetwork.IsMasterClient)
        {
            Debug.LogError("Load pdf");
            view.RPC("LoadPdfRPC", RpcTarget.OthersBuffered);
            LoadPdfRPC();
        }
    }

    [PunRPC]
    private void LoadPdfRPC()
    {
        // This is also how a non-master client loads a page, because LoadPdf on such a client in a
        // connected, non-demo session does nothing.
        if (isLoadingImage)
            return;

        StartCoroutine(LoadImage(deckNumber, pageNumber));

        UpdatePdfInfo();
        videopanel.SetActive(false);
        pdfpanel.SetActive(true);
    }


    public void NextPdf()
    {
        if (!ActivityLimitManager.instance.CanPerformActivity(ActivityLimitManager.ActivityName.slidePlayer))
        {
            return; // Do not proceed if the limit is exceeded
        }


        // Only the master changes the deck; the others follow through RPC_NextPdf.
        if (PhotonNetwork.IsMasterClient)
        {
            // With three decks, a call on deck 3 does nothing; moving to a new deck always starts
            // at its first page.
            if (deckNumber < imageURLs.Count)
            {
                deckNumber++;
                pageNumber = 1;

                // The absolute deck and page are sent, not a step, so a buffered replay for a late
                // joiner lands on the same position.
                view.RPC("RPC_NextPdf", RpcTarget.OthersBuffered, deckNumber, pageNumber);

                LoadPdf();

                UpdatePdfInfo();
            }
        }
    }

    public void PreviousPdf()
    {
        if (!ActivityLimitManager.instance.CanPerformActivity(ActivityLimitManager.ActivityName.slidePlayer))
        {
            return; // Do not proceed if the limit is exceeded
        }

        if (PhotonNetwork.IsMasterClient)
        {
            // Deck 1 is the lowest; a call there does nothing.
            if (deckNumber > 1)
            {
                deckNumber--;
                pageNumber = 1;

                view.RPC("RPC_PreviousPdf", RpcTarget.OthersBuffered, deckNumber, pageNumber);

                LoadPdf();

                UpdatePdfInfo();
            }
        }
    }


    public void NextPageToPdf()
    {
        if (PhotonNetwork.IsConnected && PhotonNetwork.IsMasterClient)
        {
            // Check if in serverless mode
            if (GlobalVariables.instance.isServerless ||
                SceneManager.GetActiveScene().name == "CustomSceneDesigner")
            {
                // Serverless and the custom scene designer count pages by pdfImages and skip the
                // RPC.
                NextPageServerless();
                return;
            }

            // The page count comes from the current deck. deckNumber must be 1 or higher here, or
            // the index is out of range.
            if (deckNumber <= imageURLs.Count && pageNumber < imageURLs[deckNumber - 1].Count)
            {
                pageNumber++;

                view.RPC("RPC_NextPageToPdf", RpcTarget.OthersBuffered, deckNumber, pageNumber);

                LoadPdf();

                UpdatePdfInfo();
            }
        }
        else if (!PhotonNetwork.IsConnected) // Offline mode for classroom 1
        {
            NextPageServerless();
        }
    }

    private void NextPageServerless()
    {
        // With five entries in pdfImages, pages 1 to 5 are reachable.
        if (pageNumber < pdfImages.Count)
        {
            pageNumber++;

            // Called directly, not over the network; it already runs LoadPdf, so the LoadPdf below
            // finds isLoadingImage set and returns.
            RPC_NextPageToPdf(deckNumber, pageNumber);

            LoadPdf();
        }
    }

    public void PreviousPageToPdf()
    {
        if (PhotonNetwork.IsConnected && PhotonNetwork.IsMasterClient)
        {
            // No upper check is needed when going back; page 1 is the floor.
            if (pageNumber > 1)
            {
                pageNumber--;

                view.RPC("RPC_PreviousPageToPdf", RpcTarget.OthersBuffered, deckNumber, pageNumber);

                LoadPdf();

                UpdatePdfInfo();
            }
        }
        else if (!PhotonNetwork.IsConnected) // Offline mode for classroom 1
        {
            PreviousPageServerless();
        }
    }

    private void PreviousPageServerless()
    {
        if (pageNumber > 1)
        {
            pageNumber--;

            RPC_PreviousPageToPdf(deckNumber, pageNumber);

            LoadPdf();

            UpdatePdfInfo();
        }
    }


    /// <summary>
    /// On a connected non-master client LoadPdf loads nothing, so the page is loaded by the
    /// LoadPdfRPC the master sends right after this call.
    /// </summary>
    [PunRPC]
    public void RPC_NextPdf(int newDeckNumber, int newPageNumber)
    {
        deckNumber = newDeckNumber;
        pageNumber = newPageNumber;
        LoadPdf();
        UpdatePdfInfo();
    }

    [PunRPC]
    public void RPC_PreviousPdf(int newDeckNumber, int newPageNumber) //PUN RPC
    {
        deckNumber = newDeckNumber;
        pageNumber = newPageNumber;
        LoadPdf();
        UpdatePdfInfo();
    }


    [PunRPC]
    public void RPC_NextPageToPdf(int newDeckNumber, int newPageNumber) //PUN RPC
    {
        deckNumber = newDeckNumber;
        pageNumber = newPageNumber;
        LoadPdf();
        UpdatePdfInfo();
    }

    [PunRPC]
    public void RPC_PreviousPageToPdf(int newDeckNumber, int newPageNumber) //PUN RPC
    {
        deckNumber = newDeckNumber;
        pageNumber = newPageNumber;
        LoadPdf();
        UpdatePdfInfo();
    }


    private void UpdatePdfInfo()
    {
        // Serverless mode checks deckNumber against pdfImages.Count and shows
        // pageNumber/pdfImages.Count.
        if (GlobalVariables.instance.isServerless || SceneManager.GetActiveScene().name == "CustomSceneDesigner")
        {
            // The serverless counter reads from pdfImages, not from the deck URLs.
            if (deckNumber <= 0 || deckNumber > pdfImages.Count)
            {
                Debug.LogError($"Invalid queue index: {deckNumber} (pdfImages count: {pdfImages.Count})");
                return;
            }

            // Update UI elements once
            imageCountTextLansman.text = imageCountText.text = $"{pageNumber}/{pdfImages.Count}";
        }
        else
        {
            // With deck 2 holding seven URLs and page 3 current, the counter reads "3/7".
            if (deckNumber <= 0 || deckNumber > imageURLs.Count)
            {
                Debug.LogError($"Invalid queue index: {deckNumber} (imageURLs count: {imageURLs.Count})");
                return;
            }

            // Update UI elements once
            imageCountTextLansman.text = imageCountText.text = $"{pageNumber}/{imageURLs[deckNumber - 1].Count}";
        }
    }


    IEnumerator LoadImages()
    {
        // Runs once from Start; decks keep the order of the JSON array.
        using (UnityWebRequest www = UnityWebRequest.Get(imageURL))
        {
            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.ConnectionError ||
                www.result == UnityWebRequest.Result.ProtocolError)
            {
                Debug.LogError("Error: " + www.error);
            }
            else
            {
                Debug.LogError("Success: " + www.downloadHandler.text);

                // Deserialize the JSON response using Newtonsoft.Json
                Slide[] slides = JsonConvert.DeserializeObject<Slide[]>(www.downloadHandler.text);

                if (slides != null)
                {
                    // Only a successful parse replaces the decks, so a failure leaves whatever
                    // Start put there.
                    imageURLs.Clear();

                    foreach (var slide in slides)
                    {
                        imageURLs.Add(slide.images);
                    }

                    Debug.LogError("Image URLs loaded: " + imageURLs.Count);
                    // The first deck's page count is logged only when one exists.
                    if (imageURLs.Count > 0 && imageURLs[0] != null)
                        Debug.LogError("1. pdf URLs count: " + imageURLs[0].Count);
                }
                else
                {
                    Debug.LogError("Failed to parse JSON or no slides found");
                }
            }
        }
    }
}
