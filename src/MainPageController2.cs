/*
 * Keeps one persistent instance that wires the main page's four Interactable buttons to scene
 * changes. Whenever a scene named MainPage loads, OnSceneLoaded finds the buttons by tag and calls
 * AssignButtonEvents. That method clears each button's OnClick listeners before adding its
 * handler. Each handler looks up a SceneLoader at click time and loads a scene by name, except the
 * skeletal-system handler, which has an empty body.
 */
using Microsoft.MixedReality.Toolkit.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

public partial class MainPageController2 : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake; any later copy destroys its own GameObject.
    /// </summary>
    public static MainPageController2 Instance;

    private Interactable pressedButton;

    public Interactable heartAnatomyButton;
    public Interactable skeletalSystemButton;
    public Interactable radiologicalImagingButton;
    public Interactable homeButton;

    private bool eventsAssigned = false;

    public PlayerSetting.GameMode SelectedGameMode { get; private set; }


    /// <summary>
    /// DontDestroyOnLoad keeps the first instance alive across scene loads, so the button
    /// references from an earlier MainPage must be found again by tag each time it loads.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }

        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void Start()
    {
        // Ìlk yüklemede referanslarý bul
        AssignButtonEvents();
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnDestroy()
    {
        // Unsubscribing keeps sceneLoaded from calling into this object after it is destroyed.
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // The tag lookups use ?., so a missing tagged object leaves that button null instead of
        // throwing. The null checks below then log which buttons could not be found.
        if (scene.name == "MainPage")
        {
            // Sahne yüklendiðinde referanslarý bul ve atama yap
            heartAnatomyButton = GameObject.FindGameObjectWithTag("HeartAnatomyTag")?.GetComponent<Interactable>();
            skeletalSystemButton = GameObject.FindGameObjectWithTag("SkeletalSystemTag")?.GetComponent<Interactable>();
            radiologicalImagingButton = GameObject.FindGameObjectWithTag("RadiologicalImagingTag")?.GetComponent<Interactable>();
            homeButton = GameObject.FindGameObjectWithTag("HomeTag")?.GetComponent<Interactable>();

            if (heartAnatomyButton != null && skeletalSystemButton != null && radiologicalImagingButton != null && homeButton != null)
            {
                Debug.Log("References found and assigned successfully");
                AssignButtonEvents(); // Butonlar atanmýþsa eventleri yeniden bað
            }
            else
            {
                Debug.LogError("Could not find the necessary references in the scene.");
                if (heartAnatomyButton == null) Debug.LogError("Could not find heartAnatomyButton.");
                if (skeletalSystemButton == null) Debug.LogError("Could not find skeletalSystemButton.");
                if (radiologicalImagingButton == null) Debug.LogError("Could not find radiologicalImagingButton.");
                if (homeButton == null) Debug.LogError("Could not find homeButton.");
            }
        }

        // Event'leri her yüklemede yeniden bað
        if (scene.name == "MainPage")
        {
            AssignButtonEvents();
        }
    }

    /// <summary>
    /// Can be called repeatedly: RemoveAllListeners clears the runtime listeners on a button before
    /// its one handler is added, so each button keeps a single runtime handler. Null buttons are
    /// skipped, and the logs call a button disabled when it is null or not enabled.
    /// </summary>
    public void AssignButtonEvents()
    {
        Debug.Log("AssignButtonEvents called");
        Debug.Log("heartAnatomyButton is " + (heartAnatomyButton != null && heartAnatomyButton.IsEnabled ? "enabled" : "disabled"));
        Debug.Log("skeletalSystemButton is " + (skeletalSystemButton != null && skeletalSystemButton.IsEnabled ? "enabled" : "disabled"));
        Debug.Log("radiologicalImagingButton is " + (radiologicalImagingButton != null && radiologicalImagingButton.IsEnabled ? "enabled" : "disabled"));
        Debug.Log("homeButton is " + (homeButton != null && homeButton.IsEnabled ? "enabled" : "disabled"));

        // Önceki event'leri temizle
        if (heartAnatomyButton != null)
        {
            heartAnatomyButton.OnClick.RemoveAllListeners();
            heartAnatomyButton.OnClick.AddListener(() => HeartAnatomyPlayer());
        }
        if (radiologicalImagingButton != null)
        {
            radiologicalImagingButton.OnClick.RemoveAllListeners();
            radiologicalImagingButton.OnClick.AddListener(() => RadiologicalImagingPlayer());
        }
        if (skeletalSystemButton != null)
        {
            skeletalSystemButton.OnClick.RemoveAllListeners();
            skeletalSystemButton.OnClick.AddListener(() => SkeletalSystemPlayer());
        }
        if (homeButton != null)
        {
            homeButton.OnClick.RemoveAllListeners();
            homeButton.OnClick.AddListener(() => HomePlayer());
        }
    }

    /// <summary>
    /// SceneLoader is searched for on each click rather than cached, so the lookup finds whichever
    /// SceneLoader exists in the current scene; if none is found, only an error is logged.
    /// </summary>
    public void HeartAnatomyPlayer()
    {
        Debug.Log("HeartAnatomyPlayer");

        SceneLoader sceneLoader = FindObjectOfType<SceneLoader>();
        if (sceneLoader != null)
        {
            sceneLoader.LoadScene("Class 1");
        }
        else
        {
            Debug.LogError("Class1 not found.");
        }

    }

    public void RadiologicalImagingPlayer()
    {
        Debug.Log("RadiologicalImagingPlayer");
        
        SceneLoader sceneLoader = FindObjectOfType<SceneLoader>();
        if (sceneLoader != null)
        {
            sceneLoader.LoadScene("SliderExample");
        }
        else
        {
            Debug.LogError("SceneLoader not found.");
        }

    }
    
    public void SkeletalSystemPlayer()
    {
    }
    
    /// <summary>
    /// Sets RoomSessionTracker.Instance.preventLoad when a tracker exists, then loads GameManager,
    /// in the same order as the SQLite login path.
    /// </summary>
    public void HomePlayer()
    {
        Debug.Log("HomePlayer");

        SceneLoader sceneLoader = FindObjectOfType<SceneLoader>();
        if (sceneLoader != null)
        {
            Debug.LogError("GameManager Loaded");
            if (RoomSessionTracker.Instance != null && RoomSessionTracker.Instance != null)
            {
                RoomSessionTracker.Instance.preventLoad = true;
            }
            sceneLoader.LoadScene("GameManager");
        }
        else
        {
            Debug.LogError("SceneLoader not found.");
        }
    }
}
