/*
 * Fills fixed poster slots in the scene from the same course poster endpoint that CustomPoster
 * uses, with no paging or networking. It splits the posters into portrait, landscape and square
 * lists. Each PosterHolderGroup at index i then shows one poster taken from position i of one of
 * those lists, and its other holders stay off. Downloads run one after another, so groups are
 * filled in array order. Each download replaces the sprite on the first Image found under the
 * chosen holder.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;


public class PosterAutoLoader : MonoBehaviour
{
    /// <summary>
    /// Holds one object per aspect for a single slot. Loading switches all three off before
    /// activating the holder chosen for its poster.
    /// </summary>
    [System.Serializable]
    public class PosterHolderGroup
    {
        public GameObject portraitHolder;
        public GameObject landscapeHolder;
        public GameObject squareHolder;
    }

    public PosterHolderGroup[] posterHolders;

    /// <summary>
    /// Starts loading the posters when the component starts.
    /// </summary>
    private void Start()
    {
        StartCoroutine(LoadAndApplyPosters());
    }

    /// <summary>
    /// Loads posters from the server, filters them by aspect ratio, and applies them
    /// to each poster holder group based on the holder type.
    /// </summary>
    private IEnumerator LoadAndApplyPosters()
    {
        // Construct the URL for fetching posters.
        string url = GlobalVariables.serverURL + "company/course/" + UsersInRoomServerSync.instance.courseID + "/posters";
        UnityWebRequest request = UnityWebRequest.Get(url);
        yield return request.SendWebRequest();

        if (request.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError("Error fetching posters: " + request.error);
            yield break;
        }

        // Parse posters JSON into ImageData entries.
        List<ImageData> allImages = JsonConvert.DeserializeObject<List<ImageData>>(request.downloadHandler.text);
        // A null or empty list stops here and leaves every holder in its scene state.
        if (allImages == null || allImages.Count == 0)
        {
            Debug.LogWarning("No posters found.");
            yield break;
        }

        Debug.Log($"Total posters found: {allImages.Count}");

        // Filter posters by aspect ratio.
        List<ImageData> portraitPosters = allImages
            .Where(img => img.GetAspectRatio() == CustomPoster.AspectRatio.Portrait)
            .ToList();
        List<ImageData> landscapePosters = allImages
            .Where(img => img.GetAspectRatio() == CustomPoster.AspectRatio.Landscape)
            .ToList();
        List<ImageData> squarePosters = allImages
            .Where(img => img.GetAspectRatio() == CustomPoster.AspectRatio.Square)
            .ToList();

        Debug.Log($"Portrait: {portraitPosters.Count}, Landscape: {landscapePosters.Count}, Square: {squarePosters.Count}");

        // Iterate over each poster holder group and assign a poster.
        for (int i = 0; i < posterHolders.Length; i++)
        {
            // Group i looks only at the i-th poster of each aspect list. With 2 portraits and 3
            // landscapes, groups 0 and 1 get portraits and group 2 gets landscapes[2].
            var holderGroup = posterHolders[i];
            // Disable all holders first.
            if (holderGroup.portraitHolder != null) holderGroup.portraitHolder.SetActive(false);
            if (holderGroup.landscapeHolder != null) holderGroup.landscapeHolder.SetActive(false);
            if (holderGroup.squareHolder != null) holderGroup.squareHolder.SetActive(false);

            // The three branches below form an else-if chain, so only the first whose list is long
            // enough and whose holder is set gets tried. If that holder has no Image, this flag
            // stays false and the fallback runs. Once a download coroutine ends the flag is set,
            // even if the download failed, because DownloadAndApplyImage only logs errors.
            bool posterApplied = false;

            // Priority 1: Portrait.
            if (portraitPosters.Count > i && holderGroup.portraitHolder != null)
            {
                holderGroup.portraitHolder.SetActive(true);
                Image targetImage = holderGroup.portraitHolder.GetComponentInChildren<Image>();
                if (targetImage != null)
                {
                    yield return StartCoroutine(DownloadAndApplyImage(portraitPosters[i].url, targetImage));
                    posterApplied = true;
                    Debug.Log($"Portrait poster loaded for holder group {i}");
                }
            }
            // Priority 2: Landscape.
            else if (!posterApplied && landscapePosters.Count > i && holderGroup.landscapeHolder != null)
            {
                holderGroup.landscapeHolder.SetActive(true);
                Image targetImage = holderGroup.landscapeHolder.GetComponentInChildren<Image>();
                if (targetImage != null)
                {
                    yield return StartCoroutine(DownloadAndApplyImage(landscapePosters[i].url, targetImage));
                    posterApplied = true;
                    Debug.Log($"Landscape poster loaded for holder group {i}");
                }
            }
            // Priority 3: Square.
            else if (!posterApplied && squarePosters.Count > i && holderGroup.squareHolder != null)
            {
                holderGroup.squareHolder.SetActive(true);
                Image targetImage = holderGroup.squareHolder.GetComponentInChildren<Image>();
                if (targetImage != null)
                {
                    yield return StartCoroutine(DownloadAndApplyImage(squarePosters[i].url, targetImage));
                    posterApplied = true;
                    Debug.Log($"Square poster loaded for holder group {i}");
                }
            }

            // Fallback: if no poster matched, reuse a poster from the full list.
            if (!posterApplied)
            {
                Debug.LogWarning($"No poster available for holder group {i}");
                if (allImages.Count > 0)
                {
                    // The fallback wraps around the full list: with 5 posters, group 7 reuses
                    // allImages[7 % 5] = allImages[2]. The poster goes on the holder that matches
                    // its own aspect.
                    ImageData fallbackPoster = allImages[i % allImages.Count];
                    CustomPoster.AspectRatio aspect = fallbackPoster.GetAspectRatio();
                    GameObject holderToUse = null;
                    switch (aspect)
                    {
                        case CustomPoster.AspectRatio.Portrait:
                            holderToUse = holderGroup.portraitHolder;
                            break;
                        case CustomPoster.AspectRatio.Landscape:
                            holderToUse = holderGroup.landscapeHolder;
                            break;
                        case CustomPoster.AspectRatio.Square:
                            holderToUse = holderGroup.squareHolder;
                            break;
                    }
                    // If the group has no holder for that aspect, nothing more is shown for this
                    // group.
                    if (holderToUse != null)
                    {
                        holderToUse.SetActive(true);
                        Image targetImage = holderToUse.GetComponentInChildren<Image>();
                        if (targetImage != null)
                        {
                            yield return StartCoroutine(DownloadAndApplyImage(fallbackPoster.url, targetImage));
                            Debug.Log($"Reused poster for holder group {i} with aspect: {aspect}");
                        }
                    }
                }
            }
        }

        Debug.Log("All posters loaded and applied.");
    }


    /// <summary>
    /// Downloads the image from the given URL and applies it as a Sprite to the target UI Image.
    /// </summary>
    private IEnumerator DownloadAndApplyImage(string imageUrl, Image targetImage)
    {
        UnityWebRequest request = UnityWebRequestTexture.GetTexture(imageUrl);
        yield return request.SendWebRequest();

        if (request.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError("Error downloading poster image: " + request.error);
            yield break;
        }

        // The sprite covers the whole texture with a centred pivot. A failed download returns
        // before this point and leaves the Image's existing sprite in place.
        Texture2D tex = DownloadHandlerTexture.GetContent(request);
        if (targetImage != null)
        {
            Sprite sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            targetImage.sprite = sprite;
        }
    }
}
