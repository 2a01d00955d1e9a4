/*
 * Shows role-specific object groups according to the flags in UserRoleManager, then re-lays out an
 * optional grid. Awake applies the current flags even when isStartOnly is set. A later pick
 * through OnRoleSelected sets one role and reapplies, unless isStartOnly is set, which keeps the
 * Awake state.
 */
using System;
using System.Collections.Generic;
using Microsoft.MixedReality.Toolkit.UI;
using Microsoft.MixedReality.Toolkit.Utilities;
using UnityEngine;

public class UserRoleObjectActivator : MonoBehaviour
{

    public static UserRoleObjectActivator instance;
    public static Action OnStudentRoleSelected;

    public List<GameObject> studentOnlyObjects;
    public List<GameObject> teacherOnlyObjects;
    public List<GameObject> adminOnlyObjects;
    public bool isStartOnly;
    public GridObjectCollection grid;
    private void Awake()
    {
        // UserRoleManager.instance must already exist when this Awake runs, and each object list
        // must be non-null.
        instance = this;
        SetObjectStates(false);

    }

    private void SetObjectStates(bool checkForStartOnly = true)
    {
        // Awake passes false to skip this check.
        if (checkForStartOnly && isStartOnly) return;

        foreach (var obj in studentOnlyObjects)
        {
            obj.SetActive(UserRoleManager.instance.isStudent);
        }

        foreach (var obj in teacherOnlyObjects)
        {

            obj.SetActive(UserRoleManager.instance.isTeacher);
        }

        foreach (var obj in adminOnlyObjects)
        {

            obj.SetActive(UserRoleManager.instance.isAdmin);
        }

        if (grid != null)
        {
            grid.UpdateCollection();
        }

    }

    public void OnRoleSelected(int roleIdx)
    {
        // roleIdx follows the Roles enum order: 0 is student, 1 is teacher and 2 is admin.
        UserRoleManager.instance.SelectRoleByEnum(roleIdx);
        SetObjectStates(true);
    }



}
