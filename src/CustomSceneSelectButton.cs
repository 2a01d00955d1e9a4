/*
 * Backs one scene tile. It shows a scene's name and first picture, stores the scene ID as the
 * selected one, can copy its scene into a shared large-image tile, and can request the scene's
 * deletion. Picture loading downloads the URL as a texture, shrinks images wider than 512 pixels,
 * and builds a centered sprite for the renderer.
 */
using System.Collections;
using Microsoft.MixedReality.Toolkit.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

public class CustomSceneSelectButton : MonoBehaviour
{
    public SceneData sceneData;
    public int idx;
    public SpriteRenderer spriteRenderer;
    public TextMeshPro sceneLabel;
    public CustomSceneSelectButton largeImage;
    public GameObject largeImageContainer;
    public GridObjectCollection grid;
    public bool isLargeImageButton = false;
    public void OnSceneSelected()
    {
        if (sceneData == null)
        {
            Debug.LogError("Scene data of " + this.gameObject.name + " is missing");
            return;
        }

        // Selecting only stores the ID on the manager; nothing else is triggered here.
        CustomSceneManager.instance.selectedSceneID = sceneData._id;
    }

    public void UpdateInfo()
    {
        // A tile without data or pictures is hidden rather than shown blank.
        if (sceneData == null || sceneData.newPics == null || sceneData.newPics.Length == 0)
        {
            Debug.LogWarning("Scene data or picture list is missing.");
            this.gameObject.SetActive(false);
            return;
        }

        if (sceneLabel != null)
        {
            // Falls back to the ID when the scene has no name.
            sceneLabel.text = sceneData.name ?? sceneData._id;
        }

        // Sadece resim varsa indirip sprite ata
        GlobalVariables.instance.StartCoroutine(LoadAndSetSprite(sceneData.newPics[0]));

        if (grid != null)
        {
            grid.UpdateCollection();
        }
    }


    IEnumerator LoadAndSetSprite(string imageUrl)
    {
        UnityWebRequest request = UnityWebRequestTexture.GetTexture(imageUrl);
        yield return request.SendWebRequest();

        if (request.result != UnityWebRequest.Result.Success)
        {
            Debug.LogWarning($"Failed to load image from {imageUrl}: {request.error}");
            yield break;
        }

        Texture2D originalTexture = DownloadHandlerTexture.GetContent(request);

        // The resize step reads pixels with GetPixelBilinear, which needs a readable texture.
        if (originalTexture == null || !originalTexture.isReadable)
        {
            Debug.LogWarning("Downloaded texture was null or not readable.");
            yield break;
        }

        // Resize sadece gerekliyse
        int maxSize = 512;
        int width = originalTexture.width;
        int height = originalTexture.height;

        // Only the width is checked, so a 400×2000 image is used as is.
        if (width <= maxSize)
        {
            // resize yapma
            ApplySprite(originalTexture);
            yield break;
        }

        // Resize oranla
        float aspectRatio = (float)maxSize / width;
        // Height scales by the same factor to keep the aspect ratio: 1024×768 gives a factor of
        // 0.5 and a 512×384 result.
        int newWidth = maxSize;
        int newHeight = Mathf.RoundToInt(height * aspectRatio);

        Texture2D resizedTexture = new Texture2D(newWidth, newHeight, TextureFormat.RGBA32, false);
        for (int y = 0; y < newHeight; y++)
        {
            for (int x = 0; x < newWidth; x++)
            {
                float u = (float)x / newWidth;
                float v = (float)y / newHeight;
                // Bilinear sampling at normalized coordinates blends neighboring source pixels
                // instead of taking only the nearest one.
                Color color = originalTexture.GetPixelBilinear(u, v);
                resizedTexture.SetPixel(x, y, color);
            }
        }
        // Apply uploads the SetPixel changes to the GPU; without it the sprite would show the
        // blank texture.
        resizedTexture.Apply();

        ApplySprite(resizedTexture);
    }


    void ApplySprite(Texture2D texture)
    {
        // A pivot of (0.5, 0.5) centers the sprite on the renderer's transform.
        Sprite sprite = Sprite.Create(
           texture,
           new Rect(0, 0, texture.width, texture.height),
           new Vector2(0.5f, 0.5f)
        );

        if (spriteRenderer != null)
        {
            spriteRenderer.sprite = sprite;
        }
        else
        {
            Debug.LogWarning("SpriteRenderer reference not assigned.");
        }
    }

    public void UpdateLargeImage()
    {
        // The large tile is another CustomSceneSelectButton, so giving it this scene's data and
        // calling UpdateInfo loads the same first picture there.
        largeImageContainer.SetActive(true);
        largeImage.sceneData = this.sceneData;
        largeImage.UpdateInfo();
    }

    public void OnDeleteScene()
    {
        // Closes the large view first so it does not keep showing the scene being deleted.
        if (largeImageContainer != null)
        {
            largeImageContainer.SetActive(false);
        }
        CustomSceneManager.instance.DeleteScene(this.sceneData._id);
    }
}
