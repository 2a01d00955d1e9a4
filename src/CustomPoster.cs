/*
 * Fetches the course's poster list from the server, keeps only posters whose aspect matches
 * currentAspect, and shows them as a paged grid of downloaded thumbnail buttons under
 * imageGridParent. Clicking a button sends the chosen index to every client in the Photon room, or
 * applies it locally when offline. Each receiver only records that index, and Update then
 * downloads the full image and places it on posterHolder. Every client resolves the index against
 * its own filteredImages, so all clients need the same list in the same order to show the same
 * poster. Visibility is synced separately through SetScale.
 */
using Newtonsoft.Json;
using Photon.Pun;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using System;


using Microsoft.MixedReality.Toolkit.UI;
using Microsoft.MixedReality.Toolkit.Utilities;

/// <summary>
/// Plain data for one poster entry. Newtonsoft fills the fields by matching JSON property names
/// when the server list is deserialized.
/// </summary>
[System.Serializable]public class ImageData
{
    public string url;
    public int width;
    public int height;
    public string status;
    public string adminStatus;
    public string _id;

    /// <summary>
    /// Classifies by width divided by height, and a ratio within 0.1 of 1 counts as square. For
    /// example, 1080x1000 gives 1.08 (Square), 800x1200 gives 0.67 (Portrait) and 1920x1080 gives
    /// 1.78 (Landscape). A zero height makes the float ratio infinite or NaN, and both fall through
    /// to Landscape.
    /// </summary>
    public CustomPoster.AspectRatio GetAspectRatio()
    {
        float ratio = (float)width / height;
        if (Mathf.Abs(ratio - 1.0f) < 0.1f)
        {
            return CustomPoster.AspectRatio.Square;
        }
        else if (ratio < 1.0f)
        {
            return CustomPoster.AspectRatio.Portrait;
        }
        else
        {
            return CustomPoster.AspectRatio.Landscape;
        }
    }
}
public class CustomPoster : MonoBehaviourPunCallbacks
{
    /// <summary>
    /// Number of thumbnails per grid page, used for the page bounds and for the last-page
    /// calculation.
    /// </summary>
    public int imagesPerPage = 6; 

    public GameObject imageButtonPrefab;
    public Transform imageGridParent;
    [SerializeField] private List<ImageData> filteredImages = new List<ImageData>();

    [SerializeField] private PhotonView pw;
    /// <summary>
    /// Stops a second page rebuild from starting while DisplayPageCoroutine is still destroying or
    /// creating buttons; such a request is dropped rather than queued.
    /// </summary>
    private bool isDisplayingPage = false;
    /// <summary>
    /// LoadImages keeps only posters whose GetAspectRatio equals this value.
    /// </summary>
    public AspectRatio currentAspect = AspectRatio.Portrait;
    /// <summary>
    /// When true, LoadImages hides the poster by zeroing its scale until SetScale(true) is called.
    /// </summary>
    public bool isSetScaleToZero = true;
    public enum AspectRatio
    {
        Portrait,
        Landscape,
        Square
    }

    public Interactable nextPageButton;
    public Interactable previousPageButton;
    private int currentPage = 0;

    public Image posterHolder;

    /// <summary>
    /// Set by the RPC handler and consumed by Update, which starts the download for applyImageIndex
    /// and clears the flag.
    /// </summary>
    [HideInInspector]
    public bool isApplyImage = false;
    [HideInInspector]
    public int applyImageIndex = 0;

    private void Start()
    {
        // The server fetch runs as a coroutine while the paging buttons are wired at once. Until
        // the list arrives it is empty, so neither paging handler changes the page.
        StartCoroutine(LoadImages());

        if (nextPageButton != null)
        {
            nextPageButton.OnClick.AddListener(OnNextPage);
        }
        if (previousPageButton != null)
        {
            previousPageButton.OnClick.AddListener(OnPreviousPage);
        }
    }

    private void Update()
    {
        // The handler only records the index, and the download starts here, with the flag cleared
        // so it runs once. If several selections arrive before this Update, only the last recorded
        // index is downloaded.
        if (isApplyImage)
        {
            StartCoroutine(DownloadAndApplyImage(filteredImages[applyImageIndex].url));
            isApplyImage = false;
        }
    }

    IEnumerator LoadImages()
    {
        // An empty course ID is replaced with a fixed one before the URL is built from it.
        if(UsersInRoomServerSync.instance != null && string.IsNullOrEmpty(UsersInRoomServerSync.instance.courseID))
        {
            UsersInRoomServerSync.instance.courseID = "8";
        }

        // The poster starts hidden and reappears only through SetScale.
        if(isSetScaleToZero) transform.localScale = Vector3.zero;

        string url = GlobalVariables.serverURL + "company/course/" + UsersInRoomServerSync.instance.courseID + "/posters";
        UnityWebRequest request = UnityWebRequest.Get(url);
        yield return request.SendWebRequest();

        if (request.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError("Error fetching images: \n" + url + request.error);
            yield break;
        }

        Debug.Log("Posters: \n" + request.downloadHandler.text + "\nFrom URL: " + url);

        // The response must be a JSON array of poster entries. The filtered list is rebuilt from
        // scratch and paging restarts at the first page.
        List<ImageData> receivedData = JsonConvert.DeserializeObject<List<ImageData>>(request.downloadHandler.text);
        filteredImages.Clear();
        foreach (var img in receivedData)
        {
            Debug.Log($"Image Aspect: {img.GetAspectRatio()} current Aspect: {currentAspect}");
            if (img.GetAspectRatio() == currentAspect)
            {
                filteredImages.Add(img);
            }
        }
        currentPage = 0;
        DisplayCurrentPage();
        Debug.Log("Posters loaded: " + filteredImages.Count);
    }

    void DisplayCurrentPage()
    {
        if (isDisplayingPage) return;
        Debug.Log($"DisplayCurrentPage called");
        StartCoroutine(DisplayPageCoroutine());
    }

    IEnumerator DisplayPageCoroutine()
    {
        isDisplayingPage = true;
        // Each old button's texture is destroyed along with the button, because a downloaded
        // texture is a separate asset that destroying the GameObject does not release.
        foreach (Transform child in imageGridParent)
        {
            Destroy(child.GetComponentInChildren<RawImage>().texture);
            Destroy(child.gameObject);
        }
        // Destroy takes effect at the end of the frame, so waiting here keeps the old children out
        // of the grid when it is laid out again.
        yield return new WaitForEndOfFrame();

        // Indices are absolute positions in filteredImages. With 13 posters and 6 per page, page 2
        // runs from 12 up to Min(18, 13) = 13, so it shows one button.
        int startIdx = currentPage * imagesPerPage;
        int endIdx = Mathf.Min(startIdx + imagesPerPage, filteredImages.Count);

        for (int i = startIdx; i < endIdx; i++)
        {
            int assignedIndex = i;
            Debug.Log($"Image Button created: {filteredImages[i].url} | {assignedIndex} | {imagesPerPage}");
            // Waiting on each download keeps the buttons in list order. A failed download leaves
            // that slot out, and later buttons move up.
            yield return CreateImageButton(filteredImages[i].url, assignedIndex);
        }
        // The paging buttons are refreshed and the guard is released only after every download on
        // the page has finished.
        UpdatePageButtons();
        isDisplayingPage = false;
    }

    private IEnumerator CreateImageButton(string imageUrl, int imageIndex)
    {
        UnityWebRequest request = UnityWebRequestTexture.GetTexture(imageUrl);
        yield return request.SendWebRequest();

        if (request.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError("Error downloading image: " + request.error);
            yield break;
        }

        Texture2D texture = DownloadHandlerTexture.GetContent(request);

        GameObject btn = Instantiate(imageButtonPrefab, imageGridParent);
        btn.GetComponentInChildren<RawImage>().texture = texture;

        Interactable interact = btn.GetComponent<Interactable>();
        if (interact != null)
        {                    
            // The handler captures the absolute index, so a click selects the same entry whichever
            // page it is on.
            interact.OnClick.AddListener(() => SelectImageByIndex(imageIndex));
        }

        // The grid is laid out again after each button, so the page fills in as downloads
        // complete.
        GridObjectCollection grid = imageGridParent.GetComponent<GridObjectCollection>();
        if (grid != null)
        {
            grid.UpdateCollection();
        }

        Debug.Log("Buttons Loaded");
    }

    /// <summary>
    /// With RpcTarget.All the sender receives the RPC as well as every other client in the room;
    /// outside a room the handler runs directly. Out-of-range indices are rejected before anything
    /// is sent.
    /// </summary>
    public void SelectImageByIndex(int index)
    {
        if (index >= 0 && index < filteredImages.Count)
        {
            if (PhotonNetwork.InRoom) {
                Debug.Log("Setting Poster By RPC");
                pw.RPC(nameof(ImageSelectedByIndexClient), RpcTarget.All, index);
            } else {
                Debug.Log("Setting Poster Locally");
                ImageSelectedByIndexClient(index);
            }
        }
        else
        {
            Debug.LogWarning("Index out of bounds for image selection.");
        }
    }

    public void SetScale(bool isActive)
    {
        // Ensure it's an RPC call
        if (PhotonNetwork.InRoom && pw != null)
        {
            pw.RPC(nameof(RPC_SetScale), RpcTarget.All, isActive);
        }
        else
        {
            RPC_SetScale(isActive); // Direct call for local testing
        }
    }

    [PunRPC]
    public void RPC_SetScale(bool isActive)
    {
        // Visibility switches the scale between full size and zero; the object stays active either
        // way.
        transform.localScale = isActive ? Vector3.one : Vector3.zero;
    }

    [PunRPC]
    public void ImageSelectedByIndexClient(int index)
    {
        Debug.Log($"RPC_OnImageSelectedByIndex received");
        // Each receiver checks the index against its own filteredImages.
        if (index >= 0 && index < filteredImages.Count)
        {   
            isApplyImage = true;
            applyImageIndex = index;

            Debug.Log($"Set image index");
        }
        else
        {
            Debug.LogWarning("Invalid image index received via RPC.");
        }
    }

    IEnumerator DownloadAndApplyImage(string imageUrl)
    {
        UnityWebRequest request = UnityWebRequestTexture.GetTexture(imageUrl);
        yield return request.SendWebRequest();

        if (request.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError("Error downloading image: " + request.error);
            yield break;
        }

        Texture2D downloadedTexture = DownloadHandlerTexture.GetContent(request);
        OnImageSelected(downloadedTexture);
    }

    void OnImageSelected(Texture2D selectedTexture)
    {
        if (posterHolder != null)
        {
            // Uses the same 0.1 tolerance around a ratio of 1 as ImageData.GetAspectRatio, applied
            // here to the downloaded texture's real size.
            float aspectRatio = (float)selectedTexture.width / selectedTexture.height;

            AspectRatio detectedAspect = AspectRatio.Portrait;

            if (Mathf.Abs(aspectRatio - 1.0f) < 0.1f) 
            {
                detectedAspect = AspectRatio.Square;
            }
            else if (aspectRatio < 1.0f) // Portrait
            {
                detectedAspect = AspectRatio.Portrait;
            }
            else // Landscape
            {
                detectedAspect = AspectRatio.Landscape;
            }
            // Portrait and landscape images are turned 180 degrees, and square ones are copied
            // unrotated.
            float rotationAngle = 0f;

            switch (detectedAspect)
            {
                case AspectRatio.Portrait:
                    rotationAngle = 180f;
                    break;
                case AspectRatio.Landscape:
                    rotationAngle = 180f;
                    break;
                case AspectRatio.Square:
                    rotationAngle = 0f;
                    break;
            }

            // RotateTexture returns a new texture, so the downloaded one is destroyed straight
            // after.
            Texture2D correctedTexture = RotateTexture(selectedTexture, rotationAngle);
            Destroy(selectedTexture);

            Sprite newSprite = Sprite.Create(correctedTexture, new Rect(0, 0, correctedTexture.width, correctedTexture.height), new Vector2(0.5f, 0.5f));
            // The previous sprite and its texture are destroyed before the swap, so replaced
            // posters do not stay in memory.
            if (posterHolder.sprite != null) Destroy(posterHolder.sprite.texture);
            Destroy(posterHolder.sprite);
            posterHolder.sprite = newSprite;

             // Any rotation on the holder is cleared, because the orientation is now carried by
             // the pixels themselves.
             posterHolder.rectTransform.localEulerAngles = Vector3.zero;

            Debug.Log($"Sprite applied with aspect: {detectedAspect}, sprite rotated {rotationAngle} degrees.");
        }
    }

    /// <summary>
    /// Builds a new texture of the same size and copies each pixel to its mapped position; an angle
    /// of 0, or any angle other than 90, 180 or 270, copies the pixels unchanged. For 180 on a 4x3
    /// texture, index 0 at (0,0) maps to (3,2), which is index 2*4+3 = 11. Pixels whose target
    /// falls outside the texture are skipped, and those slots keep the default colour.
    /// </summary>
    Texture2D RotateTexture(Texture2D originalTexture, float angle)
    {
        int width = originalTexture.width;
        int height = originalTexture.height;
        Texture2D rotatedTexture = new Texture2D(width, height);

        Color32[] pixels = originalTexture.GetPixels32();
        Color32[] rotatedPixels = new Color32[pixels.Length];

        for (int i = 0; i < pixels.Length; i++)
        {
            // GetPixels32 returns pixels row by row, so the flat index splits into column i %
            // width and row i / width.
            int x = i % width;
            int y = i / width;

            int newX = x, newY = y;

            if (angle == 90f)
            {
                newX = y;
                newY = (width - x - 1);
            }
            else if (angle == 180f)
            {
                newX = (width - x - 1);
                newY = (height - y - 1);
            }
            else if (angle == 270f)
            {
                newX = (height - y - 1);
                newY = x;
            }

            if (newX >= 0 && newX < width && newY >= 0 && newY < height)
            {
                rotatedPixels[newY * width + newX] = pixels[i];
            }
        }

        rotatedTexture.SetPixels32(rotatedPixels);
        rotatedTexture.Apply();

        return rotatedTexture;
    }

    void OnNextPage()
    {
        // With 13 posters and 6 per page, CeilToInt(2.17) - 1 = 2 is the last page. With no
        // posters the result is -1, and the page never advances.
        int lastPageIndex = Mathf.CeilToInt((float)filteredImages.Count / imagesPerPage) - 1;
        if (currentPage < lastPageIndex)
        {
            currentPage++;
            DisplayCurrentPage();
        }
    }

    void OnPreviousPage()
    {
        if (currentPage > 0)
        {
            currentPage--;
            DisplayCurrentPage();
        }
    }

    void UpdatePageButtons()
    {
        // Uses the same last-page formula as OnNextPage, so the button states match what the
        // handlers allow.
        int lastPageIndex = Mathf.CeilToInt((float)filteredImages.Count / imagesPerPage) - 1;
        if (nextPageButton != null)
        {
            nextPageButton.IsEnabled = (currentPage < lastPageIndex);
        }
        if (previousPageButton != null)
        {
            previousPageButton.IsEnabled = (currentPage > 0);
        }
    }
}
