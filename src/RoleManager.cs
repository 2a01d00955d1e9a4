/*
 * Lets the user pick host or client, stores the choice in the static isHost flag and then shows
 * the task menu. A button press opens a shared confirmation dialog and remembers which button was
 * pressed; only a Yes result applies the choice. The first instance survives scene loads, and
 * later copies destroy themselves.
 */
using Microsoft.MixedReality.Toolkit.Examples.Experimental.DialogTest;
using Microsoft.MixedReality.Toolkit.UI;
using UnityEngine;

public class RoleManager : MonoBehaviour
{
    public static RoleManager Instance;
    public GameObject roleMenu;  
    public GameObject taskMenu;  
    public static bool isHost;

    public Interactable HostButton;
    public Interactable ClientButton;

    public DialogExampleController dialogExampleController;

    private Dialog dialogInstance;
    private Interactable pressedButton;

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
    }

    void Start()
    {
        InitializeMenus();

        // The pressed button is stored before the dialog opens, so OnClosedDialogEvent knows which
        // choice Yes confirms.
        HostButton.OnClick.AddListener(() => { pressedButton = HostButton; dialogExampleController.OpenChoiceDialogSmall(); });
        ClientButton.OnClick.AddListener(() => { pressedButton = ClientButton; dialogExampleController.OpenChoiceDialogSmall(); });

        dialogExampleController.DialogClosed += OnClosedDialogEvent;
    }

    private void InitializeMenus()
    {
        roleMenu.SetActive(true);   // RoleMenu'yu etkinleştir
    }

    void OnClosedDialogEvent(DialogResult dialogResult)
    {
        // Any result other than Yes leaves isHost and the menus unchanged.
        if (dialogResult.Result == DialogButtonType.Yes)
        {
            if (pressedButton == HostButton)
            {
                SelectHost();
            }
            else if (pressedButton == ClientButton)
            {
                SelectClient();
            }
        }
      
    }

    /// <summary>
    /// Applies a choice at once without the dialog; a null or unrelated button changes nothing.
    /// </summary>
    public void OnPressableButtonClicked(Interactable button)
    {
        if (button == null)
        {
            Debug.Log("No button pressed in the DialogBox.");
            return;
        }

        Debug.Log("Bu Butona Basıldı: " + button.name);

        if (button == HostButton)
        {
            isHost = true;
            Debug.Log("RolStatus: " + isHost);
            SelectHost();

        }
        else if (button == ClientButton)
        {
            isHost = false;
            SelectClient();

        }
    }

    public void SelectHost()
    {
        isHost = true;
        ActivateTaskMenu();
        Debug.Log("Host");
    }

    public void SelectClient()
    {
        isHost = false;
        ActivateTaskMenu();
        Debug.Log("Client");
    }

    /// <summary>
    /// The role menu is not hidden here; this only switches on the task menu.
    /// </summary>
    private void ActivateTaskMenu()
    {
        taskMenu.SetActive(true); // TaskMenu'yu etkinleştir
    }
}
