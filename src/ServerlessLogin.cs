/*
 * Signs in locally without contacting a server: the nickname typed on the current platform becomes
 * the stored name and email, the Photon nickname and the current email, while fixed company
 * values, a paid flag and every module flag are set before the inactivity timer starts and the
 * GameManager scene loads.
 */
using TMPro;
using UnityEngine;
using Photon.Pun;
using UnityEngine.SceneManagement;
using Photon.Realtime;
using UnityEngine.Networking;

public class ServerlessLogin : MonoBehaviour
{
    public TextMeshProUGUI nicknameText;
    public TextMeshProUGUI nicknameTextAndroid;

    public CompanyGet Company;

    public void OnLogin() {
        
        TextMeshProUGUI nickname = nicknameText;
        if (GlobalVariables.instance.isAndroid) {
            nickname = nicknameTextAndroid;
        }

        PlayerPrefs.SetString("name", nickname.text);
        PlayerPrefs.SetString("email", nickname.text);
        PlayerPrefs.SetString("company", "demo");
        PlayerPrefs.SetString("companyName", "demo");

        PhotonNetwork.LocalPlayer.NickName = nickname.text;
        PhotonNetwork.NickName = nickname.text;

        ModuleManager.instance.isPreventLogin = false;
        UsersInRoomServerSync.instance.currentEmail = nickname.text;
        UsersInRoomServerSync.instance.isPaid = true;
        ModuleManager.instance.isClassModuleActive = true;
        ModuleManager.instance.isMrModuleActive = true;
        ModuleManager.instance.isQuizModuleActive = true;
        ModuleManager.instance.isMinigameModuleActive = true;

        InactivityTimeout.instance.StartInactivityTimer();

        // Only touched when a RoomSessionTracker instance exists, and always before the scene
        // load.
        if(RoomSessionTracker.Instance != null)
            RoomSessionTracker.Instance.preventLoad = true;

        SceneManager.LoadScene("GameManager");
    }

    
}
