using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Swipe menu for Android, and for WebGL when isWebGL is set; only one panel in menuPanels is open
/// at a time.
/// </summary>
public class AndroidUIManager : MonoBehaviour
{
    public static AndroidUIManager instance;
    public List<GameObject> menuPanels; // List of menu panels
    public GameObject logoutPanel; // Logout popup panel
    public GameObject loadLevelPanel; // Level load popup panel
    public Vector3 bottomPosition; // Position for off-screen (bottom)
    public Vector3 topPosition; // Position for visible (top)
    public GameObject goBackButton; // Button to return to the first menu

    public float animationTime = 0.5f; // Time for swipe animation
    private int activePanelIndex = -1; // Index of the currently-active panel
    public bool isWebGL; // Whether this menu is also used on WebGL
    private bool isLevelLoadToggled = false;
    public int goBackToFirstMenuIndex = 0;

    void Awake()
    {
        instance = this;
    }
    void Start()
    {
        foreach (GameObject panel in menuPanels)
        {
            panel.SetActive(false);
        }
        logoutPanel.SetActive(false);
        loadLevelPanel.SetActive(false);
        goBackButton.SetActive(false);

        // The object deactivates itself on platforms other than these, so its Update and menu
        // calls stop there.
        if (GlobalVariables.instance != null)
        {
            Debug.LogError("Android Menu Set Active: " + GlobalVariables.instance.isAndroid);
            gameObject.SetActive(GlobalVariables.instance.isAndroid || ( isWebGL && GlobalVariables.instance.isWebGL));
        }
    }



    public void CallResetUserPosition()
    {
        ResetUserPosition.instance.ResetPosition();
    }

    /// <summary>
    /// On the first call this opens panel 0, because no panel has been opened yet.
    /// </summary>
    public void ToggleLastMenu()
    {
        if (activePanelIndex < 0)
        {
            activePanelIndex = 0;
        }
        ToggleMenu(activePanelIndex);

    }
    public void ActivateMenu(int panelIndex)
    {
        SetMenuActive(panelIndex, true);

    }

    public void ToggleMenu(int panelIndex)
    {
        SetMenuActive(panelIndex, false);
    }

    /// <summary>
    /// isActive true forces the panel open; false lets a repeat press on the open panel close it.
    /// </summary>
    void SetMenuActive(int panelIndex, bool isActive = false)
    {

        if (GlobalVariables.instance != null)
        {
            // On desktop and headsets this method does nothing unless isWebGL is set.
            if (!GlobalVariables.instance.isAndroid && !isWebGL)
                return;
        }
        bool isActivePanel = false;
        bool wasPanelActive = menuPanels[panelIndex].activeSelf;

        // Deactivate any panel that is active
        foreach (GameObject panel in menuPanels)
        {
            // Every open panel is closed first, so only the target panel can be left open.
            if (panel.activeSelf)
            {
                panel.SetActive(false);
                isActivePanel = true;
            }
        }

        // Select Only the First panel or go back to first panel
        if (panelIndex == 0 && isActivePanel )
        {
            CloseAllMenus();
            goBackButton.SetActive(false);
            return;
        }

        //Deactive the active panel if Selected panel is same with SelecPanelIndex
        else if (activePanelIndex == panelIndex && wasPanelActive && !isActive)
        {
            menuPanels[panelIndex].SetActive(false);
            goBackButton.SetActive(false);

            return;
        }

        // Select the new Panel
        if (activePanelIndex != -1)
        {
            menuPanels[activePanelIndex].SetActive(false); // close the active panel
            
        }

        menuPanels[panelIndex].SetActive(true);
        activePanelIndex = panelIndex;

        // Set Go Back Button Active if panel index is bigger than 0 
        if (activePanelIndex > 0)
        {
            goBackButton.SetActive(true);
        }
        else
        {
            goBackButton.SetActive(false);
        }
    }

    public void ToggleLogoutMenu(bool isToggle)
    {
        

        logoutPanel.SetActive(isToggle);
    }
    /// <summary>
    /// Flips a private flag, so a panel shown or hidden elsewhere can fall out of step with it.
    /// </summary>
    public void ToggleLevelLoadMenu()
    {
        isLevelLoadToggled = !isLevelLoadToggled;

        
        loadLevelPanel.SetActive(isLevelLoadToggled);
    }

    public void CloseAllMenus()
    {
        foreach (GameObject panel in menuPanels)
        {
            panel.SetActive(false);
        }

        goBackButton.SetActive(false);
    }

    /// <summary>
    /// Always returns to panel 0; the check below is always true after the assignment.
    /// </summary>
    public void GoBack()
    {
        if (activePanelIndex > 0)
        {
            menuPanels[activePanelIndex].SetActive(false);
            activePanelIndex = 0;
            menuPanels[activePanelIndex].SetActive(true);
            if (activePanelIndex == 0)
            {
                goBackButton.SetActive(false);
            }
        }


    }
}
