using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadSceneSinglePlayer : MonoBehaviour
{
    public void LoadShowroom()
    {
        SceneManager.LoadScene("Showroom");
    }

    public void LoadMrTestScene()
    {
        SceneManager.LoadScene("MrTestScene");
    }

    public void LoadClass1Scene()
    {
        SceneManager.LoadScene("Class1SinglePlayer");
    }
    public void LoadGame()
    {
        SceneManager.LoadScene("Minigame");
    }

    public void LoadPatientRoom()
    {
        SceneManager.LoadScene("PatientRoom");
    }

    public void LoadAnatomiLabRoom()
    {
        SceneManager.LoadScene("AnatomiLab");
    }

    public void LoadLogin()
    {
        //yüklenen sahnenin offline olduğunu belirtiyoruz.
        LoadLoginSceneManager.instance.DisconnectAndLoadScene(false);
    }

    public void LogoutApp()
    {
        Application.Quit();
#if UNITY_EDITOR
        UnityEditor.EditorApplication.isPlaying = false;
#endif
    }
}
