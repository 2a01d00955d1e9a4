/*
 * Holds two session flags, student role and active package, in a single instance reached through
 * the static Instance. The first instance survives scene loads, and any later duplicate destroys
 * its own GameObject.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class UserPackageInfo : MonoBehaviour
{
    public static UserPackageInfo Instance;
    private bool hasActivePackage;
    private bool isStudent;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            // This destroys the whole duplicate GameObject, so any other components on it are
            // removed too.
            Destroy(gameObject);
        }
    }

    public void SetStudentRole(bool isStudent)
    {
        this.isStudent = isStudent;
        Debug.Log("User role set to student: " + this.isStudent);
    }

    public bool IsStudentRole()
    {
        return isStudent;
    }

    public void SetActivePackageInfo(bool hasActivePackage)
    {
        this.hasActivePackage = hasActivePackage;
        Debug.Log("Active package bool set : " + this.hasActivePackage);
    }

    public bool HasActivePackage()
    {
        return hasActivePackage;
    }
}
