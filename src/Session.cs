/*
 * Keeps one persistent session object that wires the login and logout buttons to a shared choice
 * dialog. A click records which button was pressed and opens the dialog. When the dialog closes
 * with Yes, that button decides the outcome: set SessionChoice and load MainPage, or clear it and
 * quit. After each scene load, the buttons and the controller are looked up again by tag and
 * rewired.
 */
using Microsoft.MixedReality.Toolkit.UI;
using Microsoft.MixedReality.Toolkit.Examples.Experimental.DialogTest;
using Microsoft.MixedReality.Toolkit.UI.BoundsControl;
using UnityEngine;
using UnityEngine.SceneManagement;
using Photon.Pun;

public class Session : MonoBehaviour
{
    public static Session Instance;
    private Interactable pressedButton;
    public Interactable LoginButton;
    public Interactable LogoutButton;
    [SerializeField]public DialogExampleController dialogExampleController;
    /// <summary>
    /// Being static, SessionChoice outlives this object and can be read without the instance.
    /// </summary>
    public static bool SessionChoice = false;
    Dialog dialogInstance;
    /// <summary>
    /// This flag stops AssignButtonEvents from adding the same listeners twice.
    /// </summary>
    bool eventsAssigned = false;
    void Awake()
    {
        // The first instance persists, and any later copy destroys its own GameObject.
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
        // LoginButton, LogoutButton and dialogExampleController must all be set here, because
        // AssignButtonEvents dereferences each of them.
        AssignButtonEvents();
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        PhotonNetwork.IsMessageQueueRunning = true;
        
       
        GameObject menu = GameObject.FindGameObjectWithTag("LogMenuTag");
        LoginButton = GameObject.FindGameObjectWithTag("LoginTag")?.GetComponent<Interactable>();
        LogoutButton = GameObject.FindGameObjectWithTag("LogoutTag")?.GetComponent<Interactable>();

       
        dialogExampleController = GameObject.FindGameObjectWithTag("DialogExampleControllerTag2")?.GetComponent<DialogExampleController>();

        Debug.Log($"LoginButton is assigned: {LoginButton != null}");
        Debug.Log($"LogoutButton is assigned: {LogoutButton != null}");

        Debug.Log("1");
        // Listeners are wired only when all three references are found; the found objects are new,
        // so they are wired again.
        if (LoginButton != null && LogoutButton != null && dialogExampleController!= null)
        {
            Debug.Log("References found and assigned successfully");
            eventsAssigned = false;
            AssignButtonEvents();
        }
        Debug.Log($"DialogExampleController is assigned: {dialogExampleController != null}");    
    }

    void AssignButtonEvents()
    {
        if (eventsAssigned) return;

        Debug.Log("AssignButtonEvents called");
        Debug.Log($"LoginButton is {(LoginButton.IsEnabled ? "enabled" : "disabled")}");
        Debug.Log($"LogoutButton is {(LogoutButton.IsEnabled ? "enabled" : "disabled")}");

        // Login
        LoginButton.OnClick.AddListener(() =>
        {
            Debug.Log("Login button clicked");
            pressedButton= LoginButton;
            dialogExampleController.OpenChoiceDialogSmall();
        });
        // Logout
        LogoutButton.OnClick.AddListener(() => { 
            Debug.Log("Logout button clicked");
            pressedButton= LogoutButton;
            dialogExampleController.OpenChoiceDialogSmall();
        }); 
        // OnClosedDialogEvent reads pressedButton, so each click handler sets it before opening
        // the dialog.
        dialogExampleController.DialogClosed += OnClosedDialogEvent;
        eventsAssigned = true;

    
    }

  



    private void OnClosedDialogEvent(DialogResult dialogResult)
    {
        Debug.Log("2");
        // Any result other than Yes does nothing. pressedButton is compared by reference with the
        // current button fields.
        if (dialogResult.Result == DialogButtonType.Yes)
        {
         
           
            if (pressedButton == LoginButton)
            {
                LoginPlayer();
            }
            else if (pressedButton == LogoutButton)
            {
                Debug.LogError("AHA BULDUM BABA BULDUM" );
                LogoutPlayer();
            }
        }

      



    }



    public void LoginPlayer()
    {
        SessionChoice = true;
        Debug.Log("LoginChoice");
        var sceneLoader = FindObjectOfType<SceneLoader>();
        // Uses the first SceneLoader that FindObjectOfType finds.
        sceneLoader.LoadScene("MainPage");
    }
    public void LogoutPlayer()
    {
        SessionChoice = false;
        Debug.Log("LogoutChoice");
        // Application.Quit has no effect in the Unity editor.
        Application.Quit();
    }
}    
