/*
 * Holds the current user's role flags as three booleans and maps role names onto them, ignoring
 * case. SetRoles replaces the list of available roles and applies every entry, so several flags
 * can be true at once. SelectRoleByEnum instead clears the flags and sets one from an enum index.
 * HasRole and GetActiveRoles read the flags back. The first instance persists across scenes, and
 * later copies destroy themselves.
 */
using System.Collections.Generic;
using UnityEngine;

public class UserRoleManager : MonoBehaviour
{
    public static UserRoleManager instance;

    [Header("Current Roles")]
    public bool isStudent;
    public bool isTeacher;
    public bool isAdmin;

    [SerializeField] List<string> availableRoles;
    public string selectedRole;

    public enum Roles
    {
        StudentEnrollment,
        TeacherEnrollment,
        AccountAdmin
    }

    private void Awake()
    {
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
        DontDestroyOnLoad(gameObject);
        // availableRoles is reset here, replacing any list set in the inspector.
        availableRoles = new();
    }

    private void ApplyRoles()
    {
        // Initialize all bools to false
        isStudent = false;
        isTeacher = false;
        isAdmin = false;

        // loop the roles
        foreach (var role in availableRoles)
        {
            // SelectRole only sets flags and never clears them, so the loop accumulates. For
            // example, StudentEnrollment then TeacherEnrollment makes isStudent and isTeacher true
            // and leaves selectedRole as TeacherEnrollment.
            SelectRole(role);
        }

    }

    public void SelectRole(string roleName)
    {
        // roleName must not be null. An unknown name sets no flag but still becomes selectedRole.
        switch (roleName.ToLower())
        {
            case "studentenrollment":
                isStudent = true;
                break;
            case "teacherenrollment":
                isTeacher = true;
                break;
            case "accountadmin":
                isAdmin = true;
                break;
            default:
                Debug.LogWarning("Unknown role: " + roleName);
                break;
        }

        selectedRole = roleName;
        Debug.Log("Role selected: " + roleName);
    }

    public void SelectRoleByEnum(int role)
    {
        // Initialize all bools to false
        isStudent = false;
        isTeacher = false;
        isAdmin = false;

        // set the role
        string roleName = ((UserRoleManager.Roles)role).ToString();
        switch (roleName.ToLower())
        {
            case "studentenrollment":
                isStudent = true;
                break;
            case "teacherenrollment":
                isTeacher = true;
                break;
            case "accountadmin":
                isAdmin = true;
                break;
            default:
                Debug.LogWarning("Unknown role: " + roleName);
                break;
        }

        selectedRole = roleName;
        Debug.Log("Role selected: " + roleName);
    }

    public bool HasRole(string roleName)
    {
        switch (roleName.ToLower())
        {
            case "studentenrollment": return isStudent;
            case "teacherenrollment": return isTeacher;
            case "accountadmin": return isAdmin;
            default: return false;
        }
    }

    public List<string> GetActiveRoles()
    {
        List<string> activeRoles = new();

        // These display names differ from the enrollment names that HasRole accepts.
        if (isStudent) activeRoles.Add("Student");
        if (isTeacher) activeRoles.Add("Teacher");
        if (isAdmin) activeRoles.Add("Admin");

        return activeRoles;
    }

    internal void SetRoles(string[] roles)
    {
        // The earlier roles are replaced, not merged. A null array throws after the old list has
        // already been cleared.
        availableRoles.Clear();
        availableRoles.AddRange(roles);

        ApplyRoles();
    }
}
