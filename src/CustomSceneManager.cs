using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

// Manages saving and loading custom scenes for the classroom.
// Handles async loading, serialization, and UI for save/load.
public class CustomSceneManager : MonoBehaviour
{
    [Header("Kayýt Dosyasý Adý")]
    public TextMeshProUGUI saveNameText;
    public string selectedSceneID;
    public static CustomSceneManager instance;

    private CustomSceneObjectSpawner spawner;
    /// <summary>
    /// Built from the raw input text, not the formatted name. For example, "Lab1" gives
    /// persistentDataPath/Lab1.json.
    /// </summary>
    string PathFile => System.IO.Path.Combine(Application.persistentDataPath, saveNameText.text + ".json");

    // Async loading support
    private bool sceneLoaded = false;
    string serverURL;
    [Header("Tuþ Atamalarý")]
    public KeyCode saveKey = KeyCode.F5;
    public KeyCode loadKey = KeyCode.F9;
    public GameObject overrideGUI;
    public string lastID;
    private bool _isUpdating = false;
    public bool isGetScenesFromUrl;
    public ScenesListWrapper scenesWrapper { get; private set; }

    private void Awake()
    {
        // Singleton enforcement
        if (instance != null && instance != this)
        {
            // The older instance's GameObject is destroyed, so the newest manager wins.
            Destroy(instance.gameObject);
        }
        instance = this;
        // Default to empty string if null
        serverURL = GlobalVariables.serverURL ?? "";
        spawner = FindObjectOfType<CustomSceneObjectSpawner>();
        if (spawner == null)
        {
            Debug.LogError("[CSMgr] CustomSceneObjectSpawner bulunamadı!");
        }
    }

    private void Start()
    {
        _ = GlobalVariables.instance.isWebGL;
        StartCoroutine(GetScenesFromURL());
    }

    private void Update()
    {
        // The flag is set by ClassroomLoadRoutine and cleared first, so each list refresh triggers
        // only one load. With no selectedSceneID, the first scene in the list is loaded.
        if (sceneLoaded)
        {
            sceneLoaded = false;
            if (string.IsNullOrEmpty(selectedSceneID))
            {
                StartCoroutine(GetSceneById(scenesWrapper.scenes[0]._id));
            }
            else
            {
                StartCoroutine(GetSceneById(selectedSceneID));
            }
        }

        if (isGetScenesFromUrl)
        {
            isGetScenesFromUrl = false;
            Debug.Log("isGetScenesfromURL kısmı");
            StartCoroutine(GetScenesFromURL());
        }

        if (Input.GetKeyDown(saveKey)) SaveScene();
        if (Input.GetKeyDown(loadKey)) LoadScene();
    }

    public void SaveScene()
    {
        var sceneName = this.saveNameText.text;
        Debug.Log("Belirlenen sahne adı : " + sceneName);
        
        string newSceneName = FormatSceneName(sceneName);
        if(string.IsNullOrEmpty(newSceneName))
        {
            UserNotification.instance.ShowMessage("Lütfen geçerli bir sahne adı girin.");
            return;
        }
        if (scenesWrapper != null && scenesWrapper.scenes != null)
        {
            // Compares the formatted name, not the raw text, against the server names. On a match
            // nothing is written; the scene's id is kept in lastID, which is the id UpdateScene
            // sends.
            var matchedScene = scenesWrapper.scenes.Find(sw => sw.sceneId != null && sw.sceneId.name == newSceneName);
            if (matchedScene != null)
            {
                lastID = matchedScene.sceneId._id;
                overrideGUI.SetActive(true); // duruma göre açarız
                return;
            }
        }
        CustomSceneObjectSpawner.instance.ClearNull();
        // Only snapped objects are saved, so the logged total can exceed the saved count.
        var datas = spawner.spawnedObjects.Where(cso => cso.hasSnapped).Select(cso => cso.GetData()).ToList();
        var wrapper = new Wrapper { objects = datas };

        // Yerel kaydetme (isteğe bağlı, hem yerel hem web)
        System.IO.File.WriteAllText(PathFile, JsonUtility.ToJson(wrapper, true));

        // API'ye de kaydet (async)
        StartCoroutine(SaveSceneConfig(UsersInRoomServerSync.instance.userID, newSceneName));


        Debug.Log($"[CSMgr] Kaydedildi: {PathFile} (Adet: {spawner.spawnedObjects.Count}) (Secilen adet: {datas.Count})");
    }
    public void RefreshScenes()
    {
        // Deferred to Update, so the fetch starts next frame from this component.
        isGetScenesFromUrl = true;
    }

    public IEnumerator SaveSceneConfig(string teacherId, string configName)
    {
        string url = serverURL + "scene/save-scene";
        // Runs before the first yield, so the data matches what SaveScene wrote to the file in the
        // same call.
        List<CustomSceneObject.ObjectData> datas = spawner.spawnedObjects.Where(obj => obj.hasSnapped).Select(obj => obj.GetData()).ToList();


        string jsonData = JsonUtility.ToJson(new SaveConfig { teacherId = teacherId, configName = configName, configData = datas }, true);

        UnityWebRequest request = new UnityWebRequest(url, "POST");
        byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(jsonData);
        request.uploadHandler = new UploadHandlerRaw(bodyRaw);
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");

        Debug.Log("Trying to send:\n" + jsonData);

        yield return request.SendWebRequest();

        if (request.result != UnityWebRequest.Result.Success)
        {
            Debug.LogWarning($"[CSMgr] Kaydetme başarısız: " + request.error);
        }
        else
        {
            var response = JsonUtility.FromJson<SaveSceneResponse>(request.downloadHandler.text);
            if (response != null && !string.IsNullOrEmpty(response.sceneId))
            {
                Debug.Log("[CSMgr] Saved Scene ID: " + response.sceneId);
                if (ScreenshotUploader.instance != null)
                {
                    ScreenshotUploader.instance.CaptureAndUpload(response.sceneId);
                }
            }
            else
            {
                Debug.LogWarning("Failed to extract sceneId from response.");
            }
            // The name is read again after the request, so it shows whatever the field holds by
            // then.
            UserNotification.instance.ShowMessage("Scene \"" +FormatSceneName(this.saveNameText.text) + "\" succesfully saved!");
            // Refetches the list so the new scene appears. The refetch ends in LoadSceneClassroom,
            // which in turn reloads a scene through Update.
            LoadSceneFromWeb();


        }
    }

    public void UpdateScene()
    {
        if (_isUpdating)
        {
            UserNotification.instance.ShowMessage("Lütfen önceki kaydın bitmesini bekleyin.");
            return;
        }
        var sceneName = saveNameText.text;
        string newSceneName = FormatSceneName(sceneName);

        if (string.IsNullOrEmpty(newSceneName))
        {
            UserNotification.instance.ShowMessage("Lütfen geçerli bir sahne adı girin.");
            return;
        }

        CustomSceneObjectSpawner.instance.ClearNull();
        List<CustomSceneObject> spawned = spawner.spawnedObjects;
        var datas = new List<CustomSceneObject.ObjectData>();
        foreach (var obj in spawned)
        {
            if (obj.hasSnapped)
            {
                datas.Add(obj.GetData());
            }
        }
        var wrapper = new Wrapper { objects = datas };

        // Yerel kaydetme (isteğe bağlı, hem yerel hem web)
        System.IO.File.WriteAllText(PathFile, JsonUtility.ToJson(wrapper, true));


        StartCoroutine(UpdateSceneConfig(lastID, newSceneName, datas));

        Debug.Log($"[CSMgr] Kaydedildi: {PathFile} (Adet: {spawner.spawnedObjects.Count}) (Secilen adet: {datas.Count})");
    }

    public IEnumerator UpdateSceneConfig(string sceneId, string configName, List<CustomSceneObject.ObjectData> datas)
    {
        if (_isUpdating)
        {
            yield break;
        }
        // Set before the first yield and cleared once the request returns, on both success and
        // failure. UpdateScene checks the same flag to tell the user to wait.
        _isUpdating = true;

        string url = serverURL+"scene/update-scene";


        string jsonData = JsonUtility.ToJson(new UpdateConfig() { sceneId = sceneId, configName = configName, configData = datas });

        byte[] bodyRaw = new System.Text.UTF8Encoding().GetBytes(jsonData);

        // The screenshot is sent first, using the existing id. A new save can only do this after
        // the server returns its id.
        if (ScreenshotUploader.instance != null)
        {
            ScreenshotUploader.instance.CaptureAndUpload(sceneId);
        }
        using (UnityWebRequest request = new UnityWebRequest(url, "POST"))
        {
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/json");

            yield return request.SendWebRequest();

            _isUpdating = false;

            if (request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError)
            {
                Debug.LogError("Error updating scene config: " + request.error);
                UserNotification.instance.ShowMessage("Sunucuya kaydedilirken hata oluştu.");
            }
            else
            {
                overrideGUI.SetActive(false);
                UserNotification.instance.ShowMessage("Scene " + configName + " updated successfully.");
            }
        }
    }

    public void LoadScene()
    {
        if (!System.IO.File.Exists(PathFile)) { Debug.LogWarning($"[CSMgr] Kayýt bulunamadý: {PathFile}"); return; }
        // The existence check comes first, so a missing file leaves the scene untouched.
        spawner.ClearAll();
        var wrapper = JsonUtility.FromJson<Wrapper>(System.IO.File.ReadAllText(PathFile));
        foreach (var d in wrapper.objects)
        {
            Debug.Log("Object data loading: " + d.objectName);
            // A video player is not spawned. It goes to the module manager, which gets position
            // and Euler rotation only; the saved scale is not used.
            if (d.objectName == "VideoPlayer")
            {
                CustomSceneClassroomModuleManager.instance.SetModule(ClassroomModule.VideosAndSlides, true, d.position, d.rotation.eulerAngles);
            }
            else
            {
                spawner.SpawnByName(d.objectName);
                // Treats the last entry as the one just spawned. The entry is null only when the
                // list is empty.
                var o = spawner.spawnedObjects.LastOrDefault(); if (o == null) continue;
                // The transform and the cached fields are both set, so a later GetData or
                // Initialize starts from the loaded values.
                o.transform.position = d.position; o.transform.rotation = d.rotation; o.transform.localScale = d.scale;
                o.objectName = d.objectName; o.position = d.position; o.rotation = d.rotation; o.scale = d.scale;
            }

        }
        Debug.Log($"[CSMgr] Yüklendi: {wrapper.objects.Count} nesne.");
    }


    [System.Serializable]
    class Wrapper { public List<CustomSceneObject.ObjectData> objects; }

    public void DeleteScene(string id)
    {
        Debug.Log("Deleting Scene With id: " + id);
        string url = GlobalVariables.serverURL + "scene/delete-scene/" + id;
        StartCoroutine(DeleteSceneRequest(url));
    }

    private IEnumerator DeleteSceneRequest(string url)
    {
        using (UnityWebRequest request = UnityWebRequest.Delete(url))
        {
            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError)
            {
                Debug.LogError("Error deleting scene: " + request.error);
            }
            else
            {
                Debug.Log("Scene deleted successfully.");
                // Sets the flag so the list is refetched on the next Update.
                isGetScenesFromUrl = true;
            }
        }
    }

    public void LoadSceneFromWeb()
    {
        StartCoroutine(GetScenesFromURL());
    }

    public IEnumerator GetScenesFromURL()
    {

        // Read again on each request, so a URL set after Awake is still used.
        serverURL = GlobalVariables.serverURL ?? "";

        if (string.IsNullOrEmpty(serverURL)) Debug.LogError("serverURL is null or empty");
        if (UsersInRoomServerSync.instance == null)
        {
            Debug.LogError("UsersInRoomServerSync.instance is null");
        }
        else if (string.IsNullOrEmpty(UsersInRoomServerSync.instance.userID))
        {
            Debug.LogError("userID is null or empty");
        }

        // If the sync instance is null, the user segment is empty and the request is still sent.
        string url = serverURL + "scene/get-scene/" + UsersInRoomServerSync.instance?.userID;

        using (var request = UnityWebRequest.Get(url))
        {
            yield return request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogWarning($"[CSMgr] Web isteği başarısız: " + request.error);
                yield break;
            }

            string rawJson = request.downloadHandler.text;

            // The server returns a bare JSON array. JsonUtility cannot parse a top-level array, so
            // it is wrapped in an object whose "scenes" key matches ScenesListWrapper.scenes.
            string wrappedJson = "{\"scenes\":" + rawJson + "}";
            // Pretty-print raw JSON
            string prettyRaw = Newtonsoft.Json.JsonConvert.SerializeObject(
                Newtonsoft.Json.JsonConvert.DeserializeObject(rawJson),
                Newtonsoft.Json.Formatting.Indented
            );
            Debug.Log("Raw JSON (pretty):\n" + prettyRaw);

            // Pretty-print wrapped JSON
            string prettyWrapped = Newtonsoft.Json.JsonConvert.SerializeObject(
                Newtonsoft.Json.JsonConvert.DeserializeObject(wrappedJson),
                Newtonsoft.Json.Formatting.Indented
            );
            Debug.Log("Wrapped JSON (pretty):\n" + prettyWrapped);

            this.scenesWrapper = JsonUtility.FromJson<ScenesListWrapper>(wrappedJson);

            // Çekilen sahneleri UI ye aktar
            if (CustomSceneWebLoadManager.instance != null)
            {
                if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "CustomSceneDesigner") { 
                    CustomSceneWebLoadManager.instance.SetLoadButtons();
                }
            }

            this.scenesWrapper.scenes.Find(sw => sw.sceneId.name == saveNameText.text);

            
            if (this.scenesWrapper == null)
            {
                Debug.LogWarning("Kaydedilen sahne bulunamadı");
            }

        }

        // FindObjectsOfTypeAll also returns inactive objects, so buttons hidden by an earlier
        // refresh can be shown again.
        CustomSceneSelectButton[] customSceneSelectButtons = Resources.FindObjectsOfTypeAll<CustomSceneSelectButton>();

        for (int i = 0; i < customSceneSelectButtons.Length; i++)
        {
            var item = customSceneSelectButtons[i];
            // Buttons are bound by position. A button whose idx is past the end of the list is
            // hidden, unless it is the large image button.
            if (scenesWrapper.scenes.Count > item.idx && scenesWrapper.scenes[item.idx] != null)
            {
                item.gameObject.SetActive(true);
                // Index bazlı atamalı
                item.sceneData = scenesWrapper.scenes[item.idx].sceneId;

                item.UpdateInfo();
            }
            else
            {
                Debug.LogError("Can't find scene in sceneswrapper");
                if (item.isLargeImageButton == false)
                    item.gameObject.SetActive(false);
            }
        }
        DynamicSceneLoadManager.instance.RefreshPageDisplay();


        LoadSceneClassroom(); // asenkron sahne yükleme
    }

    public void StartWebGLSceneView()
    {
        Debug.Log("Starting load for webGL scene view");


    }
    string FormatSceneName(string name)
    {
        // Inserts a space before each capital letter that follows a lowercase one, so "MyNewScene"
        // becomes "My New Scene". "ABC" and "" are returned unchanged, and a null name throws.
        return System.Text.RegularExpressions.Regex.Replace(name, "(?<=[a-z])([A-Z])", " $1");
    }

    public IEnumerator GetSceneWebGL()
    {
        serverURL = GlobalVariables.serverURL ?? "";

        var url = serverURL + "scene/webgl-scene/";
        using (var request = UnityWebRequest.Get(url))
        {
            yield return request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogWarning($"[CSMgr] WebGL sahnesi isteği başarısız: " + request.error);
                yield break;
            }

            string rawJson = request.downloadHandler.text;

            try
            {
                string prettyRaw = Newtonsoft.Json.JsonConvert.SerializeObject(
                    Newtonsoft.Json.JsonConvert.DeserializeObject(rawJson),
                    Newtonsoft.Json.Formatting.Indented
                );
                Debug.Log("[CSMgr] WebGL sahne yanıtı:\n" + prettyRaw);
            }
            catch
            {
                Debug.Log("[CSMgr] WebGL sahne düz json:\n" + rawJson);
            }

            // Expects an object with an _id field. An empty id stops here, and no scene is
            // requested.
            var response = JsonUtility.FromJson<WebGLSceneIdWrapper>(rawJson);


            

            if (string.IsNullOrEmpty(response._id))
            {
                Debug.LogWarning("[CSMgr] Scene ID alınamadı.");
                yield break;
            }
            StartCoroutine(GetSceneById(response._id));
        }
    }

    // Scene çekilip spawner ile yüklenecek
    public IEnumerator GetSceneById(string sceneId)
    {
        serverURL = GlobalVariables.serverURL ?? "";
        var url = serverURL + "scene/get-scene-by-id/" + sceneId;
        Debug.Log("Attempting to Get Scene with id: " + sceneId);

        using (var request = UnityWebRequest.Get(url))
        {
            yield return request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogWarning($"[CSMgr] Sahne verisi çekilemedi: " + request.error);
                yield break;
            }

            string rawJson = request.downloadHandler.text;
            try
            {
                string prettyRaw = Newtonsoft.Json.JsonConvert.SerializeObject(
                    Newtonsoft.Json.JsonConvert.DeserializeObject(rawJson),
                    Newtonsoft.Json.Formatting.Indented
                );
                Debug.Log("[CSMgr] Sahne ID'den gelen veriler:\n" + prettyRaw);
            }
            catch
            {
                Debug.Log("[CSMgr] Sahne ID verisi düz json:\n" + rawJson);
            }

            var response = JsonUtility.FromJson<LoadSceneResponse>(rawJson);

            if (response == null || response.scene == null || response.scene.data == null)
            {
                Debug.LogWarning("[CSMgr] Sahne verisi geçersiz.");
                yield break;
            }

            // Clearing happens only after the response is validated, so a failed or empty response
            // leaves the current objects in place.
            spawner.ClearAll();
            foreach (var d in response.scene.data)
            {
                Debug.Log("Object data loading: " + d.objectName);
                if (d.objectName == "VideoPlayer")
                {
                    CustomSceneClassroomModuleManager.instance.SetModule(ClassroomModule.VideosAndSlides, true, d.position, d.rotation.eulerAngles);
                }
                else
                {
                    spawner.SpawnByName(d.objectName);
                    var o = spawner.spawnedObjects.LastOrDefault(); if (o == null) continue;
                    o.transform.position = d.position; o.transform.rotation = d.rotation; o.transform.localScale = d.scale;
                    o.objectName = d.objectName; o.position = d.position; o.rotation = d.rotation; o.scale = d.scale;
                }
            }

            Debug.Log($"[CSMgr] sahne yüklendi: {response.scene.name} ({response.scene.data.Count} nesne)");
        }
    }




    // Sahne sırasına göre yükleme
    public void LoadSceneFromSavedJson(int sceneIndex)
    {
        if (scenesWrapper.scenes == null || scenesWrapper.scenes.Count <= sceneIndex)
        {
            Debug.LogWarning("[CSMgr] İstenen sahne indeksi mevcut değil.");
            return;
        }

        var sceneData = scenesWrapper.scenes[sceneIndex];
        if (sceneData.sceneId == null || sceneData.sceneId.data == null)
        {
            Debug.LogWarning("[CSMgr] Sahne verisi bulunamadı.");
            return;
        }

        spawner.ClearAll();
        // Unlike the other loaders, this one has no video player case; every entry goes through
        // SpawnByName.
        foreach (var d in sceneData.sceneId.data)
        {

            spawner.SpawnByName(d.objectName);
            var o = spawner.spawnedObjects.LastOrDefault(); if (o == null) continue;

            o.transform.position = d.position; o.transform.rotation = d.rotation; o.transform.localScale = d.scale;
            o.objectName = d.objectName; o.position = d.position; o.rotation = d.rotation; o.scale = d.scale;
        }
        Debug.Log($"[CSMgr] Yüklendi: {sceneData.sceneId.data.Count} nesne (indeks: {sceneIndex})");

    }

    public void LoadSceneClassroom()
    {
        // Cleared so Update cannot act on a flag left over from an earlier refresh before the new
        // wait finishes.
        sceneLoaded = false;
        StartCoroutine(ClassroomLoadRoutine());
    }

    private IEnumerator ClassroomLoadRoutine()
    {
        Debug.Log("Attemting Load Custom Scene");

        // Polls once per frame until the list has at least one scene. With an empty list,
        // sceneLoaded is never set and no scene is auto-loaded.
        while (scenesWrapper.scenes.Count <= 0)
        {
            yield return null;
        }

        Debug.Log($"Scene wrapper initialized. Count: {scenesWrapper.scenes.Count}");

        sceneLoaded = true;
    }



    [System.Serializable]
    public class ScenesListWrapper
    {
        public List<SceneWrapper> scenes;
    }
}

[System.Serializable]
public class WebGLSceneIdWrapper
{
    public string _id;
}

// for saving
[System.Serializable]
public class SaveConfig
{
    public string teacherId;
    public string configName;
    public List<CustomSceneObject.ObjectData> configData;
}

[System.Serializable]
public class UpdateConfig
{
    public string sceneId;
    public string configName;
    public List<CustomSceneObject.ObjectData> configData;
}

/// <summary>
/// JsonUtility matches field names to JSON keys exactly, so these names follow the server's keys.
/// </summary>
[System.Serializable]
public class SceneWrapper
{
    public string _id;
    public int teacherId;
    public SceneData sceneId;
    public bool isGlobalReference;
    public string createdAt;
    public string updatedAt;
    public int v;
}

[System.Serializable]
public class SceneData
{
    public string _id;
    public string name;
    public List<CustomSceneObject.ObjectData> data;
    public int owner;
    public bool isGlobal;
    public int company;
    public string status;
    public string createdAt;
    public string updatedAt;
    public int v;
    public string[] newPics;
    public string[] oldPics;
}
[System.Serializable]
public class LoadSceneResponse
{
    public bool success;
    public SceneData scene;
}

[System.Serializable]
public class SaveSceneResponse
{
    public string sceneId;
}
