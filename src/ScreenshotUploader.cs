/*
 * Renders the scene from each listed capture point and posts all the images to the server in one
 * multipart request. CaptureAndUpload starts the coroutine. For each point, the coroutine builds a
 * temporary camera from the main camera's settings, renders into a render texture of the set size,
 * reads the pixels back and encodes them as PNG, optionally saving a copy to persistent storage.
 * Each PNG becomes a "scenePics" form-data part under one shared boundary. After the closing
 * boundary, the body is sent to the save URL with the id appended.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

public class ScreenshotUploader : MonoBehaviour
{
    public static ScreenshotUploader instance;
    public List<Transform> capturePoints;
    public bool saveToDisk = false;
    
    string uploadUrl;
    public int resolutionWidth = 1920;
    public int resolutionHeight = 1080;

    public LayerMask cullingMask;

    void Awake()
    {
        instance = this;
        uploadUrl = GlobalVariables.serverURL + "scene/save-scene-pic/";

        
    }
    public void CaptureAndUpload(string id)
    {
        StartCoroutine(CaptureAndSendAllScreenshotsSingleRequest(id));
    }

    IEnumerator CaptureAndSendAllScreenshotsSingleRequest(string id)
    {
        // The id is appended directly after the trailing slash, and this replaces the value set in
        // Awake before any request is made.
        uploadUrl = GlobalVariables.serverURL + "scene/save-scene-pic/" + id;
        Debug.Log("Capturing screenshots from all points...");

        // Unique boundary string
        string boundary = "----UnityBoundary" + System.DateTime.Now.Ticks.ToString("x");
        // Parts are appended here in capture order, so the whole body stays in memory until it is
        // sent.
        List<byte> multipartBytes = new List<byte>();

        byte[] headerBytes;
        byte[] trailer;
        for (int i = 0; i < capturePoints.Count; i++)
        {
            Transform point = capturePoints[i];

            // Create temporary camera
            GameObject camGO = new GameObject("TempCaptureCam");
            Camera cam = camGO.AddComponent<Camera>();
            cam.fieldOfView = 120f;
            // CopyFrom overwrites this camera's settings with the main camera's, so position,
            // rotation and culling mask have to be set after it.
            cam.CopyFrom(Camera.main);
            cam.transform.position = point.position;
            cam.transform.rotation = point.rotation;
            cam.cullingMask = cullingMask;

            RenderTexture renderTexture = new RenderTexture(resolutionWidth, resolutionHeight, 24);
            cam.targetTexture = renderTexture;
            Texture2D screenshot = new Texture2D(resolutionWidth, resolutionHeight, TextureFormat.RGB24, false);

            cam.Render();
            // ReadPixels copies from the active render texture, so the texture is made active
            // after Render and cleared once the pixels are read.
            RenderTexture.active = renderTexture;
            screenshot.ReadPixels(new Rect(0, 0, resolutionWidth, resolutionHeight), 0, 0);
            screenshot.Apply();

            // Cleanup before encoding
            RenderTexture.active = null;
            cam.targetTexture = null;
            Destroy(renderTexture);
            Destroy(camGO);

            byte[] imageBytes = screenshot.EncodeToPNG();
            Destroy(screenshot);

            // Debug save if requested
            if (saveToDisk)
            {
                string debugFileName = $"screenshot_{point.name}_{System.DateTime.Now:yyyyMMdd_HHmmss}.png";
                string debugSavePath = Path.Combine(Application.persistentDataPath, debugFileName);
                File.WriteAllBytes(debugSavePath, imageBytes);
                Debug.Log($"Saved to disk: {debugSavePath}");
            }

            // The loop index keeps file names distinct when points share a name: two points called
            // Door at indices 0 and 3 give Door-0.png and Door-3.png.
            string batchedFileName = $"{point.name}-{i}.png";

            // Build multipart field
            string header = $"--{boundary}\r\nContent-Disposition: form-data; name=\"scenePics\"; filename=\"{batchedFileName}\"\r\nContent-Type: image/png\r\n\r\n";
            // Each part is this header, the raw PNG bytes, then CRLF, and the boundary must match
            // the one sent in the Content-Type header.
            headerBytes = Encoding.UTF8.GetBytes(header);
            trailer = Encoding.UTF8.GetBytes("\r\n");

            multipartBytes.AddRange(headerBytes);
            multipartBytes.AddRange(imageBytes);
            multipartBytes.AddRange(trailer);
        }

        // End boundary
        byte[] endBoundary = Encoding.UTF8.GetBytes("--" + boundary + "--\r\n");
        // The trailing "--" closes the body; with no capture points, the body is only this line.
        multipartBytes.AddRange(endBoundary);

        UnityWebRequest www = new UnityWebRequest(uploadUrl, "POST");
        www.uploadHandler = new UploadHandlerRaw(multipartBytes.ToArray());
        www.downloadHandler = new DownloadHandlerBuffer();
        www.SetRequestHeader("Content-Type", $"multipart/form-data; boundary={boundary}");

        Debug.Log("Uploading all screenshots in one request...");
        yield return www.SendWebRequest();

        // A failure is only logged, and nothing retries the upload.
        if (www.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("All screenshots uploaded successfully to id: " + id);
        }
        else
        {
            Debug.LogError("Upload failed: " + www.error);
        }
    }
}
