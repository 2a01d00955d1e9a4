using Microsoft.MixedReality.Toolkit.Experimental.UI;
using Microsoft.MixedReality.Toolkit.UI;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;

public class DialogController : MonoBehaviour
{
    [System.Serializable]
    public class DialogObject
    {
        public GameObject prefab;
        public Interactable acceptButton;
        public Interactable denyButton;
    }

    /// <summary>
    /// Values are cast from the int given to ShowDialog, so callers' indices depend on this order:
    /// 0 multiplayer, 1 minigames, 2 sceneDesigner, 3 demo.
    /// </summary>
    public enum Events
    {
        multiplayer,
        minigames,
        sceneDesigner,
        demo
    }

    public DialogObject dialogObject;

    public void ShowDialog(int eventIndex)
    {
        // An index outside 0..3 matches no case, so accepting only closes the dialog.
        Events eventType = (Events)eventIndex;

        // Null checks
        if (dialogObject == null || dialogObject.prefab == null)
        {
            Debug.LogError("DialogObject or prefab is not assigned.");
            return;
        }

        dialogObject.prefab.SetActive(true);
        // Listeners are cleared before rebinding. Otherwise every earlier ShowDialog call would
        // also fire on one click.
        dialogObject.acceptButton.OnClick.RemoveAllListeners();
        dialogObject.denyButton.OnClick.RemoveAllListeners();

        dialogObject.acceptButton.OnClick.AddListener(() =>
        {
            Debug.Log("Accepted: " + eventType.ToString());
            switch (eventType)
            {
                case Events.demo:
                    Debug.Log("Demo event triggered.");
                    break;
                case Events.multiplayer:
                    HandleMultiplayer();
                    break;
                case Events.minigames:
                    HandleMinigames();
                    break;
                case Events.sceneDesigner:
                    HandleSceneDesigner();
                    break;
            }
            CloseDialog();
        });

        dialogObject.denyButton.OnClick.AddListener(() =>
        {
            Debug.Log("Denied");
            CloseDialog();
        });
    }

    private void CloseDialog()
    {
        if (dialogObject != null && dialogObject.prefab != null)
        {
            dialogObject.prefab.SetActive(false);
        }
    }

    private void HandleMultiplayer()
    {
        SceneManager.LoadScene("HandMenuLayoutExamples");
    }

    private void HandleMinigames()
    {
        SceneManager.LoadScene("Minigame");
    }

    private void HandleSceneDesigner()
    {
        SceneManager.LoadScene("CustomSceneDesigner");
    }
}
