/*
 * Downloads medical image volumes from the server into StreamingAssets and hands them to
 * MrManager. Each public Load method builds a URL from GlobalVariables.serverURL and a local
 * target path, then starts a coroutine. DownloadFile either saves a single NIfTI volume and loads
 * it, or saves a DICOM zip, unpacks it into a fresh folder and loads that folder. DownloadZipFile
 * saves a zip of segment volumes, unpacks it and builds one toggle button per segment file. Both
 * unpacking helpers skip archive entries whose paths resolve outside the target folder, and
 * UpdatePathWithLocalUsername separately rewrites Windows user folders inside paths.
 */
using TMPro;
using System;
using System.IO;
using System.IO.Compression;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Networking;
using SimpleITKUnity;
using Photon.Pun;
using Microsoft.MixedReality.Toolkit.Utilities;

public class FileLoader : MonoBehaviour
{
    /// <summary>
    /// Instantiated once for each segment file. DownloadZipFile fetches three things from it
    /// directly: a SegmentButtonChangeGraphics component, a TextMeshPro on the child at
    /// IconAndText/TextMeshPro, and an MRTK Interactable.
    /// </summary>
    public GameObject buttonPrefab;
    public GameObject followButtonPrefab;
    /// <summary>
    /// Must carry a GridObjectCollection. Its row count is set from the number of children after
    /// the segment buttons are added, and on clients that are not the Photon master the whole
    /// container is destroyed.
    /// </summary>
    public Transform buttonContainer;  // Assign this in the inspector
    /// <summary>
    /// Background panel that DownloadZipFile shows, scales by the container's child count and moves
    /// under buttonContainer.
    /// </summary>
    public Transform ContainerBG;
    
    /// <summary>
    /// Coroutine that downloads url, writes the bytes to localPath, then loads loadPath according
    /// to type. The type nifti goes to MrManager.LoadNifti, and dicom is treated as a zip that is
    /// unpacked first; any other type is only saved. Every caller in this class passes the same
    /// path for localPath and loadPath. On a connection or HTTP error it logs and loads nothing.
    /// </summary>
    private IEnumerator DownloadFile(string url, string localPath, string loadPath, string type, bool isSegmentation = false)
    {
        
        Debug.LogError("DownloadFile localPath " + localPath);
        Debug.LogError("DownloadFile loadPath " + loadPath);
        // This check only logs; an existing file is still downloaded again and overwritten.
        if (File.Exists(localPath))
        {
            FileInfo fileInfo = new FileInfo(localPath);
            Debug.Log($"File exists at: {localPath}, size: {fileInfo.Length}");
        }
        else
        {
            Debug.LogError($"File not found at: {localPath}");
        }
        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            yield return request.SendWebRequest();
            if (request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError)
            {
                Debug.LogError($"Result: {request.result} Error: {request.error} url: {url}");
            }
            else
            {
                

                // WaitForFile only delays and never stops this coroutine. When the file does not
                // exist yet, every try fails and it gives up after about 2 s, and the write below
                // runs either way.
                yield return WaitForFile(localPath);
                // Get downloaded data
                var data = request.downloadHandler.data;

                // Save request.downloadHandler.data to localPath.
                File.WriteAllBytes(localPath, data);

                Debug.Log($"Dosya başarıyla indirildi ve kaydedildi: {localPath}");
                

                // The second wait, after the write, lets the file open with nonzero length before
                // MrManager reads loadPath.
                yield return WaitForFile(localPath);
                
                
                if (type == "nifti")
                { 
                    // The third LoadNifti argument is true on Android or when
                    // GlobalVariables.instance.isWebGL is set, and false everywhere else.
                    if(Application.platform == RuntimePlatform.Android || GlobalVariables.instance.isWebGL)
                        MrManager.instance.LoadNifti(loadPath, isSegmentation, true);
                    else 
                        MrManager.instance.LoadNifti(loadPath, isSegmentation, false);
                }
                else if (type == "dicom")
                {
                    // Folder named after the zip and placed beside it: for
                    // .../StreamingAssets/scan1.zip this is .../StreamingAssets/scan1.
                    string extractPath = Path.Combine(Path.GetDirectoryName(loadPath), 
                        Path.GetFileNameWithoutExtension(loadPath));

                    // Eski klasörü temizle
                    if (Directory.Exists(extractPath))
                    {
                        // Deleting the old folder first keeps files from an earlier archive with
                        // the same name out of the series that is loaded.
                        Directory.Delete(extractPath, true);
                        Debug.Log("Eski klasör silindi: " + extractPath);
                    }

                    // Yeni klasörü oluştur
                    Directory.CreateDirectory(extractPath);

                    // ZIP dosyasını çıkart
                    ExtractZipFileDicom(localPath, extractPath);
                    // ExtractZipFileDicom catches and logs its own errors, so this message and the
                    // LoadDicom call run even when unpacking failed.
                    Debug.Log("ZIP dosyası başarıyla çıkartıldı: " + extractPath);

                    // DICOM dosyalarını yükle
                    MrManager.instance.LoadDicom(extractPath, false);
                }

            }
        }
    }
    
    /// <summary>
    /// Downloads a zip of segment files, unpacks it into streamingAssetsPath/NiftiFiles and builds
    /// one button for each file whose name starts with "segment". ".zip" is appended to localPath,
    /// so the caller passes a path such as "x.nii" and the archive is saved as "x.nii.zip".
    /// </summary>
    private IEnumerator DownloadZipFile(string url, string localPath)
{
    // Ensure localPath has .zip extension
    localPath = localPath + ".zip";
    // The archive is unpacked into the download folder, where MrManager looks volumes up by name.
    // The folder is reused between calls, so segment files from an earlier archive are deleted
    // before this one is saved and unpacked.
    string extractPath = Path.Combine(Application.streamingAssetsPath, "NiftiFiles");

    Debug.LogError("Extract path: " + extractPath);
    Debug.LogError("Local path: " + localPath);
    Debug.LogError("ZIP Url: " + url);

    using (UnityWebRequest request = UnityWebRequest.Get(url))
    {
        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError)
        {
            Debug.LogError("Error downloading ZIP: " + request.error);
        }
        else
        {
            Debug.Log("Downloading ZIP to: " + localPath);

            // Directory.GetFiles throws if NiftiFiles does not exist. LoadSegmentationZip creates
            // that folder through GetFilePath before it starts this coroutine.
            foreach (string oldFile in Directory.GetFiles(extractPath))
            {
                if (Path.GetFileName(oldFile).StartsWith("segment", System.StringComparison.OrdinalIgnoreCase))
                {
                    File.Delete(oldFile);
                }
            }

            // Get the downloaded asset
            var data = request.downloadHandler.data;

            // Save the binary file (.zip)
            File.WriteAllBytes(localPath, data);
            Debug.Log("ZIP file saved at: " + localPath);

            // Extract .nii files from ZIP
            yield return ExtractZipFile(localPath, extractPath);
            
            // Segments already held by MrManager are cleared only after the new archive is on disk
            // and before the new buttons exist.
            MrManager.instance.DeleteCurrentSegments();

            if (Directory.Exists(extractPath))
            {
                Debug.Log("Extracted files directory: " + extractPath);
                // This lists every file in the shared folder, not only files from this archive,
                // which is why the filters below are needed.
                string[] extractedFiles = Directory.GetFiles(extractPath);
                foreach (string filePath in extractedFiles)
                {
                    if (filePath.EndsWith(".meta", System.StringComparison.OrdinalIgnoreCase))
                    {
                        Debug.LogWarning("Skipping Unity-generated meta file: " + filePath);
                        continue; // Skip processing this file
                    }

                    Debug.Log("Processing file: " + filePath);
                    // Only the last extension is removed: segment_3.nii.gz gives segment_3.nii,
                    // which still starts with segment and still holds the digits.
                    string fileName = Path.GetFileNameWithoutExtension(filePath);

                    if (!fileName.StartsWith("segment", System.StringComparison.OrdinalIgnoreCase))
                    {
                        Debug.LogWarning("Skipping file: " + fileName + ", does not start with 'segment'");
                        continue;
                    }

                    Debug.Log("Filename: " + fileName);

                    GameObject segButton = Instantiate(buttonPrefab, buttonContainer);
                    SegmentButtonChangeGraphics segmentButtonChangeGraphics = segButton.GetComponent<SegmentButtonChangeGraphics>();
                    TextMeshPro componentName = segButton.transform.Find("IconAndText/TextMeshPro").GetComponent<TextMeshPro>();
                    int idx = -1;
                    // The first run of digits is taken as the segment number: segment_07 gives 7,
                    // and segment12_3 gives 12.
                    Match match = Regex.Match(fileName, @"\d+"); // Extract numbers from the filename
                    if (match.Success)
                    {
                        int number = int.Parse(match.Value);
                        segmentButtonChangeGraphics.ChangeGraphics(number);
                        // A number outside 1 to 24 gets the label Unknown but still sets the
                        // graphics and idx.
                        componentName.text = number switch
                        {
                            1 => "roi",
                            2 => "eye",
                            3 => "optic",
                            4 => "Ivent",
                            5 => "tvent",
                            6 => "Ishemic Gliotic",
                            7 => "Preitumor Edema",
                            8 => "tumorce",
                            9 => "tumorn",
                            10 => "cav sept pell",
                            11 => "haemorrage",
                            12 => "lipoma",
                            13 => "acuteisc",
                            14 => "cyst",
                            15 => "acyst",
                            16 => "kavernom",
                            17 => "enclamazia",
                            18 => "subduralbos",
                            19 => "Operasyon loju",
                            20 => "demyelinizan",
                            21 => "tumornonc",
                            22 => "lateinfarct",
                            23 => "air",
                            24 => "calc",        
                            _ => "Unknown"
                        };
                        idx = number;
                    }
                    else
                    {
                        // idx stays at -1 when the name contains no digits.
                        componentName.text = "No number found";
                    }
                    // SegmentButton is added at runtime, so the prefab does not need it. The click
                    // listener below looks it up again and passes filePath from this iteration,
                    // because a C# foreach variable is captured fresh for each iteration.
                    SegmentButton segmentButton = segButton.AddComponent<SegmentButton>();
                    segmentButton.segmentIdx = idx;
                    Debug.Log("Button idx set to: " + idx);
                    // Add a listener for button click to create or toggle the segment view of filePath
                    segButton.GetComponent<Microsoft.MixedReality.Toolkit.UI.Interactable>().OnClick.AddListener(() => segButton.GetComponent<SegmentButton>().CreateOrToggleSegmentView(filePath));
                }
                // childCount counts every child of the container, including any buttons left from
                // earlier calls. Rows = (count+1)/2 rounds up, so 5 children give 3 rows and 4
                // give 2.
                int buttonCount = buttonContainer.childCount;
                GridObjectCollection gridObjectCollection = buttonContainer.GetComponent<GridObjectCollection>();
                gridObjectCollection.Rows = (buttonCount+1) / 2;
                gridObjectCollection.UpdateCollection();
                ContainerBG.gameObject.SetActive(true);
                // The background grows 0.09 in Y per child, so 5 children give a Y scale of 0.45.
                // X is fixed at 0.4 and Z is kept.
                ContainerBG.localScale = new Vector3(0.4f,0.09f*buttonCount,ContainerBG.localScale.z);
                // With the background now under the container, destroying the container below
                // removes the background as well.
                ContainerBG.transform.parent = buttonContainer;
                // Only the Photon master client keeps the segment buttons; every other client
                // destroys the container right after building it.
                if(!PhotonNetwork.IsMasterClient){
                    Destroy(buttonContainer.gameObject);
                }
            }
            else
            {
                Debug.LogError("Extracted directory not found: " + extractPath);
            }
        }
    }
}


    
    /// <summary>
    /// Unpacks every entry of zipFilePath under extractPath, creating folders as needed and
    /// overwriting files of the same name. All the work runs within a single frame, and the final
    /// yield only makes the caller resume on the next frame. Any exception, including one from a
    /// missing zip, is logged and not rethrown, so the caller continues either way.
    /// </summary>
    private IEnumerator ExtractZipFile(string zipFilePath, string extractPath)
    {
        if (!Directory.Exists(extractPath))
        {
            Directory.CreateDirectory(extractPath);
        }
        Debug.Log("Zip File Path: " + zipFilePath);
        // A missing zip is only logged here; opening it below then throws, and the catch handles
        // it.
        if(!File.Exists(zipFilePath))
        {
            Debug.Log("zipFilePath path does not exist");
        }
        try
        {
            using (var fs = new FileStream(zipFilePath, FileMode.Open))
            using (var archive = new ZipArchive(fs, ZipArchiveMode.Read))
            {
                foreach (var entry in archive.Entries)
                {
                    string entryPath = Path.Combine(extractPath, entry.FullName);
                    // An entry whose name resolves outside extractPath, for example ../x.nii, is
                    // skipped and not written.
                    if (!IsInsideFolder(extractPath, entryPath))
                    {
                        Debug.LogWarning("Skipping ZIP entry outside extraction folder: " + entry.FullName);
                        continue;
                    }
                    // Directory entries in a zip end with '/'. They become folders and have no
                    // data to extract.
                    if (entry.FullName.EndsWith("/")) // It's a directory
                    {
                        Directory.CreateDirectory(entryPath);
                    }
                    else
                    {
                        // Ensure the parent directory exists
                        string parentDir = Path.GetDirectoryName(entryPath);
                        if (!Directory.Exists(parentDir))
                        {
                            Directory.CreateDirectory(parentDir);
                        }
                        // Passing true overwrites a file of the same name left from an earlier
                        // extraction.
                        entry.ExtractToFile(entryPath, true);
                    }
                }
            }
            Debug.Log("ZIP file extracted successfully.");
        }
        catch (System.Exception e)
        {
            Debug.LogError("Failed to extract ZIP: " + e.Message);
        }

        yield return null;
    }

    /// <summary>
    /// Follows the same unpacking rules as ExtractZipFile, but runs synchronously and opens the
    /// archive with ZipFile.OpenRead. IO errors, access errors and all other errors are logged
    /// separately and never rethrown.
    /// </summary>
    private void ExtractZipFileDicom(string zipFilePath, string extractToPath)
    {
        if (!Directory.Exists(extractToPath))
        {
            Directory.CreateDirectory(extractToPath);
        }

        try
        {
            using (ZipArchive archive = ZipFile.OpenRead(zipFilePath))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string entryPath = Path.Combine(extractToPath, entry.FullName);
                    if (!IsInsideFolder(extractToPath, entryPath))
                    {
                        Debug.LogWarning("Skipping ZIP entry outside extraction folder: " + entry.FullName);
                        continue;
                    }
                    if (entry.FullName.EndsWith("/")) // It's a directory
                    {
                        Directory.CreateDirectory(entryPath);
                    }
                    else
                    {
                        // Ensure the parent directory exists
                        string parentDir = Path.GetDirectoryName(entryPath);
                        if (!Directory.Exists(parentDir))
                        {
                            Directory.CreateDirectory(parentDir);
                        }
                        entry.ExtractToFile(entryPath, true);
                    }
                }
            }
            Debug.Log("ZIP file extracted to: " + extractToPath);
        }
        catch (IOException ioException)
        {
            Debug.LogError("Error during ZIP extraction: " + ioException.Message);
        }
        catch (UnauthorizedAccessException unauthorizedAccessException)
        {
            Debug.LogError("Access denied during ZIP extraction: " + unauthorizedAccessException.Message);
        }
        catch (Exception exception)
        {
            Debug.LogError("Unexpected error during ZIP extraction: " + exception.Message);
        }
    }

    /// <summary>
    /// Resolves both paths to absolute form and compares them without regard to case. The entry
    /// passes only if it starts with the base path plus a trailing separator. A null or empty base
    /// stands for the current directory.
    /// </summary>
    private static bool IsInsideFolder(string basePath, string entryPath)
    {
        string baseFull = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? Directory.GetCurrentDirectory() : basePath);
        // The trailing separator stops a sibling folder from passing. For example,
        // .../NiftiFiles2/a.nii does not match the base .../NiftiFiles.
        if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()) && !baseFull.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
        {
            baseFull += Path.DirectorySeparatorChar;
        }
        string entryFull = Path.GetFullPath(entryPath);
        return entryFull.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
    }




    

    /// <summary>
    /// Saves the server file as StreamingAssets/&lt;last path segment&gt;.zip and loads it as
    /// DICOM. When the path has no '/', LastIndexOf returns -1 and the whole string becomes the
    /// name, so files/p1 and p1 both give p1.zip.
    /// </summary>
    public void LoadDicom(string filePathServer)
    {
    
        string url = GlobalVariables.serverURL + filePathServer;
        
        
       int lastSlashIndex = filePathServer.LastIndexOf('/');
        string fileName = filePathServer.Substring(lastSlashIndex + 1);
        // Unlike the NIfTI loaders, this path sits directly under streamingAssetsPath and does not
        // go through GetFilePath.
        string localPath = Path.Combine(Application.streamingAssetsPath, fileName + ".zip");
        StartCoroutine(DownloadFile(url, localPath, localPath, "dicom"));
    }

    /// <summary>
    /// Saves the download as StreamingAssets/NiftiFiles/&lt;last path segment&gt;.nii and loads it.
    /// isSegmentation is passed on to MrManager.LoadNifti.
    /// </summary>
    public void LoadNiftii(string filePathServer, bool isSegmentation = false)
    {
        Debug.Log("Loading nifti");
        
        string url = GlobalVariables.serverURL + filePathServer;
        Debug.LogError(url);
        int lastSlashIndex = filePathServer.LastIndexOf('/');
        string fileName = filePathServer.Substring(lastSlashIndex + 1);

        string filePath = GetFilePath("NiftiFiles", fileName, ".nii");
        
        StartCoroutine(DownloadFile(url, filePath, filePath, "nifti", isSegmentation));
    }

    /// <summary>
    /// Identical to LoadNiftii except that isSegmentation defaults to true.
    /// </summary>
    public void LoadSegmentation(string filePathServer, bool isSegmentation = true)
    {
        Debug.Log("Loading segmentation");
        
        string url = GlobalVariables.serverURL + filePathServer;
        Debug.LogError(url);
        int lastSlashIndex = filePathServer.LastIndexOf('/');
        string fileName = filePathServer.Substring(lastSlashIndex + 1);
        
        string filePath = GetFilePath("NiftiFiles", fileName, ".nii");
        
        StartCoroutine(DownloadFile(url, filePath, filePath, "nifti", isSegmentation));
    }
    
    /// <summary>
    /// Passes the .nii path to DownloadZipFile, which appends .zip, so the server path a/b is saved
    /// as NiftiFiles/b.nii.zip.
    /// </summary>
    public void LoadSegmentationZip(string filePathServer)
    {
        Debug.Log("Loading segmentation");
        
        string url = GlobalVariables.serverURL + filePathServer;
        Debug.LogError(url);
        int lastSlashIndex = filePathServer.LastIndexOf('/');
        string fileName = filePathServer.Substring(lastSlashIndex + 1);
        
        string filePath = GetFilePath("NiftiFiles", fileName, ".nii");
        
        StartCoroutine(DownloadZipFile(url, filePath));
    }

    /// <summary>
    /// Here filename is a bare name, not a server path. The URL is serverURL +
    /// unity-nifti-patients/&lt;filename&gt;/&lt;companyName from PlayerPrefs&gt;, and the file is
    /// saved as NiftiFiles/&lt;filename&gt;.nii.
    /// </summary>
    public void LoadNiftiiPatients(string filename, bool isSegmentation = false)
    {
        Debug.Log("Loading nifti");
        
        Debug.Log("company name: " + PlayerPrefs.GetString("companyName"));
        string url = GlobalVariables.serverURL + $"unity-nifti-patients/" + filename + "/" + PlayerPrefs.GetString("companyName");
        Debug.LogError(url);
        

        string filePath = GetFilePath("NiftiFiles", filename, ".nii");
        
        StartCoroutine(DownloadFile(url, filePath, filePath, "nifti", isSegmentation));
    }
    

    /// <summary>
    /// The extension is appended exactly as given. For example, (NiftiFiles, scan1, .nii) gives
    /// &lt;streamingAssetsPath&gt;/NiftiFiles/scan1.nii.
    /// </summary>
    private string GetFilePath(string folderName, string filename, string extension)
    {
        Debug.LogError("Getting path for file: " + filename);
        string fileNameWithExtension = $"{filename}{extension}";
        string combinedPath = Path.Combine(Application.streamingAssetsPath, folderName);
        // CreateDirectory does nothing when the folder already exists, so it can run on every
        // call.
        Directory.CreateDirectory(combinedPath);
        string fullPath = Path.Combine(combinedPath, fileNameWithExtension);
        
        // Returns an absolute path under streamingAssetsPath/folderName, which is created if
        // missing, with the extension appended.
        return Path.GetFullPath(fullPath);
    }



    /// <summary>
    /// Updates a path from the server so it uses the current users name instead.
    /// </summary>
    /// <param name="serverPath">The path to update.</param>
    /// <returns>The updated path.</returns>
    public static string UpdatePathWithLocalUsername(string serverPath)
    {
        // Environment.UserName is the account that runs this process.
        string username = Environment.UserName;

        // Try to extract the username from the path
        string serverUsername = ExtractServerUsername(serverPath);

        if (serverUsername == null)
        {
            Debug.LogError("Server username could not be identified.");
            return serverPath; // Return the original path if no valid match is found
        }

        // Replace C:/Users/<serverUsername>/ with C:/Users/<username>/
        string updatedPath = serverPath.Replace($"C:/Users/{serverUsername}/", $"C:/Users/{username}/");

        // The replacement only matches the exact form C:/Users/<name>/ with forward slashes and a
        // trailing slash, and it replaces every occurrence. With server user srv and local user
        // me, C:/Users/srv/data/a.nii becomes C:/Users/me/data/a.nii. A path that ends at
        // C:/Users/srv finds a name but changes nothing.
        Debug.LogError($"Updated path: {updatedPath}");
        return updatedPath;
    }
    
    // Helper function to extract the username from the path
    private static string ExtractServerUsername(string path)
    {
        // Regex to match C:/Users/<username>/
        string pattern = @"C:/Users/([^/\\]+)";
        // Takes the first match, case-sensitive, where the name runs up to the next / or \. A
        // backslash path such as C:\Users\x does not match, so the result is null.
        Match match = Regex.Match(path, pattern);

        if (!match.Success)
        {
            return null; // Return null if no match is found
        }

        // Return the extracted username
        return match.Groups[1].Value;
    }

    
    /// <summary>
    /// Tries up to 10 times to open path for reading with nonzero length, waiting 0.2 s after each
    /// failed try, so it gives up after about 2 s. A missing or locked file raises an IOException,
    /// which counts as a try, and so does an empty file. On failure it only logs and lets the
    /// caller continue.
    /// </summary>
    IEnumerator WaitForFile(string path)
    {
        int maxAttempts = 10; // Dosya erişimini denemek için maksimum deneme sayısı
        int attempts = 0;
        bool fileAvailable = false;

        while (attempts < maxAttempts && !fileAvailable)
        {
            try
            {
                // FileShare.None makes the open fail while any other handle, such as a writer,
                // still has the file open.
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    // Dosyaya erişim sağlanırsa, döngü biter
                    if (fs.Length > 0)
                    {
                        fileAvailable = true;
                    }
                    else
                    {
                        attempts++;
                    }
                }
            }
            catch (IOException)
            {
                attempts++;
                Debug.LogWarning($"File is locked, retrying in 500ms ({attempts}/{maxAttempts})");
            }

            if (!fileAvailable)
                yield return new WaitForSeconds(0.2f); // İki deneme arasında bekleyelim
        }

        if (!fileAvailable)
        {
            Debug.LogError("Failed to access the file after multiple attempts: " + path);
        }
    }
}
