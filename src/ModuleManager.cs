/*
 * Persistent holder of the module access flags that button and menu scripts read, plus the
 * free-demo countdown. While isCountdown is set, Update adds frame time to freeTimer until
 * freeTimeInMinutes has passed, then loads the Plan Upgrade scene. A one-shot sceneLoaded handler
 * then sets isPreventLogin, clears the timer and tells the user the demo is over.
 */
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ModuleManager : MonoBehaviour
{
    public static ModuleManager instance;
    public bool isMrModuleActive;
    public bool isClassModuleActive;
    public bool isQuizModuleActive;
    public bool isMinigameModuleActive;
    public int isConceferenceModuleActive;
    public string type;
    
    [Space]
    public bool isSinglePlayerModuleActive;
    public GameObject singlePlayerPanel;
    
    [Space]
    public bool isPreventLogin;
    
    [Space]
    public int freeTimeInMinutes;
    public float freeTimer;
    public bool isCountdown;
    
    [Space]
    public bool isDemo;
    
    // Start is called before the first frame update
    void Start()
    {
        // Set in Start, not Awake, so scripts that read instance earlier in the same frame can
        // find it null.
        instance = this;
        
        DontDestroyOnLoad(gameObject);

        singlePlayerPanel.SetActive(isSinglePlayerModuleActive);
    }

    // Update is called once per frame
    void Update()
    {
        if (!isCountdown) return;
        
        freeTimer += Time.deltaTime;

        // Threshold in seconds: freeTimeInMinutes 5 gives 300.
        if (freeTimer > 60 * freeTimeInMinutes)
        {
            if (PhotonNetwork.InRoom)
            {
                PhotonNetwork.LoadLevel("Plan Upgrade");
            }
            else
            {
                SceneManager.LoadScene("Plan Upgrade");
            }

            isCountdown = false;
            // Subscribed only once the timer fires; the handler removes itself once Plan Upgrade
            // has loaded.
            SceneManager.sceneLoaded += OnSceneLoaded;
        }
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == "Plan Upgrade")
        {
            isCountdown = false;
            isPreventLogin = true;
            freeTimer = 0f;
            
            UserNotification.instance.ShowMessage("Free demo is over.");

            SceneManager.sceneLoaded -= OnSceneLoaded;
        }
    }
}
