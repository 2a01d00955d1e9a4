/*
 * Tracks demo mode and enables or disables two lists of buttons based on the selected role and
 * package state. Demo mode is cleared on Start and on each OnEnable, and only SelectDemo and
 * ExitDemo change it otherwise. Role changes flow through the shared static OnStudentRoleSelected
 * event. SetRoleStateToStudent raises that event after storing the role, so every subscribed
 * component refreshes its buttons.
 */
using Microsoft.MixedReality.Toolkit.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using UnityEngine.UI;

public class DemoReset : MonoBehaviour
{
    [SerializeField] private List<Interactable> xrButtonsToHideFromDemoUser;
    [SerializeField] private List<Button> uiButtonsToHideFromDemoUser;

    private void Start()
    {
        if (SceneManager.GetActiveScene().name == "LoginScene")
        {
            UserPackageInfo.Instance.SetStudentRole(false);
        }
        GlobalVariables.instance.IsDemo = false;
    }
    
    private void OnEnable()
    {
        UserRoleObjectActivator.OnStudentRoleSelected += OnStudentRoleSelected;
        GlobalVariables.instance.IsDemo = false;
    }

    private void OnStudentRoleSelected()
    {
        // Buttons are disabled only for a student role with no active package; any other
        // combination enables them again. Objects tagged CreateAvatar are skipped in both
        // branches, so their state is never changed here.
        if(!UserPackageInfo.Instance.HasActivePackage() && UserPackageInfo.Instance.IsStudentRole())
        {
            Debug.Log("student paket aktif değil");
            foreach(var interactableButton in xrButtonsToHideFromDemoUser)
            {
                if (interactableButton.gameObject.CompareTag("CreateAvatar")) continue;
                interactableButton.enabled = false; 
            }

            foreach(var uIButton in uiButtonsToHideFromDemoUser)
            {
                if (uIButton.gameObject.CompareTag("CreateAvatar")) continue;
                uIButton.interactable = false;
            }

        }
        else
        {
            Debug.Log("student paket aktif ve öğretmen");
            foreach(var interactableButton in xrButtonsToHideFromDemoUser)
            {
                if (interactableButton.gameObject.CompareTag("CreateAvatar")) continue;
                interactableButton.enabled = true;
            }

            foreach(var uIButton in uiButtonsToHideFromDemoUser)
            {
                if (uIButton.gameObject.CompareTag("CreateAvatar")) continue;
                uIButton.interactable = true;
            }
        }
    }

    public void SetRoleStateToStudent(bool isStudent)
    {
        UserPackageInfo.Instance.SetStudentRole(isStudent);
        // With no subscribers the role is still stored, but no buttons refresh.
        UserRoleObjectActivator.OnStudentRoleSelected?.Invoke();
    }

    private void OnDisable()
    {
        UserRoleObjectActivator.OnStudentRoleSelected -= OnStudentRoleSelected;
    }

    public void SelectDemo()
    {
        GlobalVariables.instance.IsDemo = true;
    }

    public void ExitDemo() 
    {
        GlobalVariables.instance.IsDemo = false;
    }
}
