using System.Linq;
using Microsoft.MixedReality.Toolkit.UI;
using Microsoft.MixedReality.Toolkit.Utilities.Solvers;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Shows a participant's shortened nickname on the name tag and label card, switches the microphone
/// icon, and spawns a hand menu when the nickname is exactly "Demo Tester".
/// </summary>
public class AvatarName : MonoBehaviour
{
    [SerializeField] private GameObject nameText; // Reference to the UI Text or TMP_Text in the Canvas

    [SerializeField]
    private GameObject labelCardText; // Reference to the UI Text or TMP_Text in the Canvas

    [SerializeField] private Photon.Pun.PhotonView view;
    [SerializeField] private GameObject micIcon;
    
    [Header("Solver Tester")]
    [SerializeField]
    private SolverHandler handMenuSolver;

    [SerializeField]
    private SolverHandler handMenuSolverMR;
    
    private string avatarName;

    private float updateIntervalForUpdateName = 0.5f; // The interval in seconds to update the name
    private float elapsedTime = 0f;             // Tracks elapsed time

    private void Start()
    {
        SetAvatarName(view.Controller.NickName);
    }

    private void Update()
    {
        // Once a name has been applied, the polling below stops for good, so a later nickname
        // change is never picked up.
        if (avatarName != null)
        {
            return;
        }
        
        // Increment elapsed time
        elapsedTime += Time.deltaTime;

        // Check if the interval has passed
        if (elapsedTime >= updateIntervalForUpdateName)
        {
            // Retries every 0.5 s until the nickname is applied. SetAvatarName always sets
            // avatarName, so in practice this runs at most once after Start.
            SetAvatarName(view.Controller.NickName);
            elapsedTime = 0f; // Reset the timer
        }
    }


    private void SetAvatarName(string name)
    {
       // Check if Schedule Board exists
        if (nameText != null)
        {
            string formattedName;
            // Empty parts from extra spaces are dropped, so a nickname with one word left, or none,
            // is shown unchanged.
            string[] splitName = name.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);

            // Example: "Ada Lovelace" becomes "Ada L.", and "Mary Ann Smith" becomes "Mary Ann
            // S.". Every part but the last is kept, and the last is cut to its initial plus a
            // period.
            if (splitName.Length >= 2)
            {
                // Take first name and first letter of last name
                formattedName = splitName.Length == 2
                    ? splitName[0] + " " + splitName[1][0] + "."
                    : string.Join(" ", splitName.Take(splitName.Length - 1)) + " " + splitName.Last()[0] + ".";
            }
            else
            {
                formattedName = name; // Use the name as is if it's a single name
            }

            // Update the TMP text with the formatted name
            nameText.GetComponent<TextMeshPro>().text = formattedName;
        }
        
        
        // Check if Label Card exists
        if (labelCardText != null)
        {
            string formattedName;
            string[] splitName = name.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);

            if (splitName.Length >= 2)
            {
                // Take first name and first letter of last name
                formattedName = splitName.Length == 2
                    ? splitName[0] + " " + splitName[1][0] + "."
                    : string.Join(" ", splitName.Take(splitName.Length - 1)) + " " + splitName.Last()[0] + ".";
            }
            else
            {
                formattedName = name; // Use the name as is if it's a single name
            }

            // Update the TMP text with the formatted name
            labelCardText.GetComponent<TextMeshPro>().text = formattedName;
        }
        
        
        // The comparison is exact and case-sensitive, so only this one account gets the hand menu.
        if (name == "Demo Tester")
        {
            Debug.LogError("Test Student Detected");

            var sceneName = SceneManager.GetActiveScene().name;
            SolverHandler solver;
            
            // Both "Class 1" and any other scene use handMenuSolver. Only "MrTestScene" uses the
            // MR variant.
            if (sceneName == "MrTestScene")
            {
                solver = handMenuSolverMR;
            }
            else if (sceneName == "Class 1")
            {
                solver = handMenuSolver;
            }
            else
            {
                solver = handMenuSolver;
            }
            
            // The clone is stored on the PIPManager singleton so other code can reach it. Calling
            // this a second time would replace the reference and leave the earlier clone in the
            // scene.
            PIPManager.instance.spawnedSolver =
                Instantiate(solver.gameObject).GetComponent<SolverHandler>();

            // CustomOverride stops the solver from following its default tracked target.
            PIPManager.instance.spawnedSolver.TrackedTargetType = Microsoft.MixedReality.Toolkit.Utilities.TrackedObjectType.CustomOverride;
            Debug.LogError("Hand Menu Spawned");
            
            // Hide the costumer care button completely
            PIPManager.instance.spawnedSolver.transform.GetChild(0).gameObject.SetActive(false);
        }
        else
        {
            Debug.LogError("name " + name + " is not Demo Tester");
        }

        // Set last, so Update keeps retrying if anything above throws before this line.
        avatarName = name;
    }

    public string GetAvatarName()
    {
        return avatarName;
    }

    /// <summary>
    /// Called with true to show the voice chat icon and with false to show the muted icon. The
    /// names must match icons in the button's icon set.
    /// </summary>
    public void MuteInfo(bool status)
    {
        if (status)
        {
            micIcon.GetComponent<ButtonConfigHelper>().SetCharIconByName("Icon 46"); // Voice Chat Icon
        }
        else
        {
            micIcon.GetComponent<ButtonConfigHelper>().SetCharIconByName("Icon 47"); // Voice Chat Muted Icon
        }
    }
}
