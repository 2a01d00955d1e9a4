using UnityEngine;
using UnityEngine.UI;

public class DeviceDetect : MonoBehaviour
{
    public Text deviceTypeText;
    /// <summary>
    /// Picks a label from the runtime platform. The Windows editor counts as desktop and UWP
    /// x86/x64 players count as HoloLens. Any other platform, including macOS and Linux, leaves the
    /// text as it is.
    /// </summary>
    void Start()
    {
        if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
        {
            Debug.Log("Masaüstü");
            deviceTypeText.text = "Desktop";
            
        }
        else if (Application.platform == RuntimePlatform.WSAPlayerX86 || Application.platform == RuntimePlatform.WSAPlayerX64)
        {
            Debug.Log("Hololens");
            deviceTypeText.text = "Hololens";
        }

        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            Debug.Log("Apple");
            deviceTypeText.text = "Apple";
        }

        else if (Application.platform == RuntimePlatform.Android)
        {
            Debug.Log("Android");
            deviceTypeText.text = "Android";
        }

        else if (Application.platform == RuntimePlatform.PS4)
        {
            Debug.Log("PS4");
            deviceTypeText.text = "PS4";
        }

        else if(Application.platform == RuntimePlatform.XboxOne)
        {
            Debug.Log("xbOX");
            deviceTypeText.text = "xbOX";
        }



    }


}
