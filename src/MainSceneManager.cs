/*
 * Shows the username stored under the PlayerPrefs "name" key at start.
 */
using TMPro;
using UnityEngine;

public class MainSceneManager : MonoBehaviour
{
   public TMP_Text userText;
    void Start()
    {
        userText.text = PlayerPrefs.GetString("name");
    }
}
