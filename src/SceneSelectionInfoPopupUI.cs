/*
 * Shows a user notification announcing the scene named in labelText as loaded.
 */
using TMPro;
using UnityEngine;

public class SceneSelectionInfoPopupUI : MonoBehaviour
{
    public TMP_Text labelText;
    public void ShowSelectedSceneInfo()
    {
         UserNotification.instance.ShowMessage(labelText.text +" scene is loaded. ", false, false);
    }
}
