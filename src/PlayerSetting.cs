/*
 * Keeps one instance alive across scenes and turns a single or multiplayer button press into a
 * confirmed scene change. A press remembers which button was hit, opens a confirmation dialog and
 * hides the button container. A Yes result runs the matching selection, and No shows the buttons
 * again. Each selection checks the payment or demo flag, records the static MultiPlayerChoice and
 * loads the next scene through a SceneLoader. When the GameManager scene loads again, the buttons
 * and dialog controller are found by tag and wired afresh.
 */
using Microsoft.MixedReality.Toolkit.Examples.Experimental.DialogTest;
using Microsoft.MixedReality.Toolkit.UI;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PlayerSetting : MonoBehaviour
{
    public enum GameMode
    {
        SinglePlayer,
        MultiPlayer,
    }

    public GameMode SelectedGameMode { get; private set; }
    public static PlayerSetting Instance;
    private Interactable pressedButton;

    public Interactable singlePlayerButton;
    public Interactable multiPlayerButton;

    [SerializeField] public DialogExampleController dialogExampleController;

    /// <summary>
    /// Static, so the last choice survives scene loads; true after SelectMultiPlayer and false
    /// after SelectSinglePlayer.
    /// </summary>
    public static bool MultiPlayerChoice;

    private Dialog dialogInstance;
    public GameObject buttonContainer;

    private void Awake()
    {
        // The first instance is kept alive across scene loads; any later copy, such as one placed
        // in a reloaded scene, destroys itself.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
    }

    void Start()
    {
        // Wires the buttons set in the inspector, so the two buttons and the dialog controller
        // must already be assigned before Start.
        AssignButtonEvents();
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
    }

    void OnDestroy()
    {
        // Event'leri temizle
        UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Only the GameManager scene is handled. References are replaced with tagged objects from
        // the new scene and wired only if all three are found; otherwise each missing one is
        // logged.
        if (scene.name == "GameManager")
        {
            var roleMenu2 = GameObject.FindGameObjectWithTag("RoleMenu2Tag");
            singlePlayerButton = GameObject.FindGameObjectWithTag("SinglePlayerButtonTag")?.GetComponent<Interactable>();
            multiPlayerButton = GameObject.FindGameObjectWithTag("MultiPlayerButtonTag")?.GetComponent<Interactable>();
            dialogExampleController = GameObject.FindGameObjectWithTag("DialogExampleControllerTag")?.GetComponent<DialogExampleController>();

            if (singlePlayerButton != null && multiPlayerButton != null && dialogExampleController != null)
            {
                Debug.Log("References found and assigned successfully");
                AssignButtonEvents();
            }
            else
            {
                Debug.LogError("Could not find the necessary references in the scene.");
                if (singlePlayerButton == null)
                {
                    Debug.LogError("Could not find SinglePlayerButton.");
                }
                if (multiPlayerButton == null)
                {
                    Debug.LogError("Could not find MultiPlayerButton.");
                }
                if (dialogExampleController == null)
                {
                    Debug.LogError("Could not find DialogExampleController.");
                }
            }
        }
    }

    private bool eventsAssigned = false;

    private void AssignButtonEvents()
    {
        Debug.Log("AssignButtonEvents called");
        Debug.Log("SinglePlayerButton is " + (singlePlayerButton.IsEnabled ? "enabled" : "disabled"));
        Debug.Log("MultiPlayerButton is " + (multiPlayerButton.IsEnabled ? "enabled" : "disabled"));

        singlePlayerButton.OnClick.AddListener(() => { pressedButton = singlePlayerButton; dialogExampleController.OpenChoiceDialogSmall(); buttonContainer.gameObject.SetActive(false); });
        multiPlayerButton.OnClick.AddListener(() => { pressedButton = multiPlayerButton; dialogExampleController.OpenChoiceDialogSmall(); buttonContainer.gameObject.SetActive(false); });

        // Each call adds one more DialogClosed handler to whichever controller is current.
        dialogExampleController.DialogClosed += OnClosedDialogEvent;
    }

    void OnClosedDialogEvent(DialogResult dialogResult)
    {
        if (dialogResult.Result == DialogButtonType.Yes)
        {
            // pressedButton tells the shared dialog which choice it confirms; any result other
            // than Yes or No leaves the container as it is.
            if (pressedButton == multiPlayerButton)
            {
                SelectMultiPlayer();
            }
            else if (pressedButton == singlePlayerButton)
            {
                SelectSinglePlayer();
            }
        }
        else if (dialogResult.Result == DialogButtonType.No)
        {
            buttonContainer.gameObject.SetActive(true);
        }
    }

    public void SelectMultiPlayer()
    {
        // Proceeds when the user has paid or the module is in demo mode; for example, isPaid false
        // with isDemo true still loads the scene.
        if (!UsersInRoomServerSync.instance.isPaid && !ModuleManager.instance.isDemo)
        {
            UserNotification.instance.ShowMessage("Current user has no payment plan. Go to the upgrade plan and purchase a plan");
            return;
        }

        MultiPlayerChoice = true;
        Debug.Log("MultiPlayerChoice");
        // Expects a SceneLoader in the current scene.
        SceneLoader sceneLoader = FindObjectOfType<SceneLoader>();
        Debug.LogError("Loading Hand Menu Layout Examples Scene");
        sceneLoader.LoadScene("HandMenuLayoutExamples");
    }
    public void SelectSinglePlayer()
    {
        if (!UsersInRoomServerSync.instance.isPaid && !ModuleManager.instance.isDemo)
        {
            UserNotification.instance.ShowMessage("Current user has no payment plan. Go to the upgrade plan and purchase a plan");
            return;
        }

        MultiPlayerChoice = false;
        Debug.Log("SinglePlayer");
        SceneLoader sceneLoader = FindObjectOfType<SceneLoader>();
        sceneLoader.LoadScene("Showroom");
    }

}
