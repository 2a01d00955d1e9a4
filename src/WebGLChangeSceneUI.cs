/*
 * Keeps one scene-switching button bar alive across scene loads and shows or hides its module
 * buttons after each load. Awake keeps the first instance: any later copy destroys itself, while
 * the first persists and subscribes to sceneLoaded. OnDestroy unsubscribes only for that
 * registered instance. Button visibility comes from ModuleManager's module flags, from
 * GlobalVariables' demo mode and from the active scene's name.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class WebGLChangeSceneUI : MonoBehaviour
{
    public static WebGLChangeSceneUI instance;

    [Header("Module Buttons")]
    public GameObject mrButton;
    public GameObject classButton;
    public GameObject quizButton;
    public GameObject minigameButton;
    public GameObject patientRoomButton;
    public GameObject multiplayerButton;

    [Header("Demo Buttons")]
    public List<GameObject> demoButtons = new List<GameObject>();

    private void Awake()
    {
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
        DontDestroyOnLoad(gameObject);

        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }
    }

    private void Start()
    {
        UpdateButtonStates();
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Module flags are applied first, and the branches below override them. In demo mode, the
        // multiplayer, minigame and patient room buttons are hidden and the demo buttons are
        // shown.
        UpdateButtonStates();

        if (GlobalVariables.instance.IsDemo)
        {
            ActivateDemoSceneTransition(true);
            multiplayerButton.SetActive(false);
            minigameButton.SetActive(false);
            patientRoomButton.SetActive(false);
        }
        else
        {
            ActivateDemoSceneTransition(false);
            // LoginScene and GameManager hide the multiplayer, minigame and patient room buttons.
            // Every other scene shows the multiplayer button.
            if (SceneManager.GetActiveScene().name != "LoginScene" && SceneManager.GetActiveScene().name != "GameManager")
            {
                multiplayerButton.SetActive(true);
                // Toggling game buttons
                if (SceneManager.GetActiveScene().name == "CustomSceneDesigner")
                {
                    minigameButton.SetActive(ModuleManager.instance.isMinigameModuleActive);
                    patientRoomButton.SetActive(true);
                }
                else if (SceneManager.GetActiveScene().name == "PatientRoom")
                {
                    minigameButton.SetActive(ModuleManager.instance.isMinigameModuleActive);
                }
                else if (SceneManager.GetActiveScene().name == "Minigame")
                {
                    patientRoomButton.SetActive(true);
                }
            }
            else
            {
                multiplayerButton.SetActive(false);
                minigameButton.SetActive(false);
                patientRoomButton.SetActive(false);
            }
        }
    }

    private void ActivateDemoSceneTransition(bool activate)
    {
        // Null entries in demoButtons are skipped.
        foreach (var button in demoButtons)
        {
            if (button != null)
            {
                button.SetActive(activate);
            }
        }
    }

    private void UpdateButtonStates()
    {
        // Without a ModuleManager, every button keeps its current state.
        if (ModuleManager.instance == null)
        {
            Debug.LogWarning("ModuleManager instance is null — cannot update button states.");
            return;
        }

        // Each button is checked for null, so unassigned references are skipped.
        if (mrButton != null)
        {
            mrButton.SetActive(ModuleManager.instance.isMrModuleActive);
        }
        if (classButton != null)
        {
            classButton.SetActive(ModuleManager.instance.isClassModuleActive); 
        }
        if (quizButton != null)
        {
            quizButton.SetActive(ModuleManager.instance.isQuizModuleActive);
        }
        if (minigameButton != null)
        {
            minigameButton.SetActive(ModuleManager.instance.isMinigameModuleActive);
        }
    }

}
