/*
 * Shows or hides scene objects by platform and by teacher role. A single static instance is kept.
 * In a room, the master client triggers activation on every client through a buffered RPC, so
 * players who join later also run it. Other clients and offline sessions activate locally in
 * Start, and clients in a room run Activate again when the buffered call arrives. Each activation
 * handles the Windows and Android lists first, then the teacher list.
 */
using Photon.Pun;
using System.Collections.Generic;
using UnityEngine;

public class StudentTeacherObjectActivator : MonoBehaviourPun
{
    public static StudentTeacherObjectActivator instance;
    public List<GameObject> teacherOnlyObjects;
    public List<GameObject> windowsOnlyObjects;
    public List<GameObject> androidOnlyObjects;

    private void Awake()
    {
        // Enforce single instance
        if (instance != null && instance != this)
        {
            Debug.LogWarning("Multiple instances of StudentTeacherObjectActivator detected. Destroying duplicate.");
            Destroy(gameObject);
            return;
        }

        instance = this;
    }

    private void Start()
    {
        if (PhotonNetwork.InRoom && PhotonNetwork.IsMasterClient)
        {
            // AllBuffered also runs the call on the master itself and stores it for players who
            // join later.
            photonView.RPC("CallActivateForAllUsers", RpcTarget.AllBuffered);
        }
        else
        {
            Activate();
        }
    }

    [PunRPC]
    public void CallActivateForAllUsers()
    {
        Activate();
    }

    public void Activate()
    {
        ActivatePlatformSpecificObjects();
        ActivateTeacherOnlyObjects();
    }

    void ActivateTeacherOnlyObjects()
    {
        if (teacherOnlyObjects == null)
            return;

        // UserRoleManager.instance must exist here, because its isTeacher flag decides visibility.
        SetActiveForObjects(teacherOnlyObjects, UserRoleManager.instance.isTeacher);
    }

    void ActivatePlatformSpecificObjects()
    {
        if (windowsOnlyObjects != null)
        {
            // A missing GlobalVariables instance counts as not Android, so Windows-only objects
            // show and Android-only ones hide.
            if (GlobalVariables.instance != null && GlobalVariables.instance.isAndroid)
            {
                SetActiveForObjects(windowsOnlyObjects, false);
            }
            else
            {
                SetActiveForObjects(windowsOnlyObjects, true);
            }
        }

        if (androidOnlyObjects != null)
        {
            if (GlobalVariables.instance != null && GlobalVariables.instance.isAndroid)
            {
                SetActiveForObjects(androidOnlyObjects, true);
            }
            else
            {
                SetActiveForObjects(androidOnlyObjects, false);
            }
        }
    }

    /// <summary>
    /// Showing uses SetActive(true), but hiding only scales the object to zero, so it stays active
    /// and its scripts keep running. A later show does not restore the old scale.
    /// </summary>
    void SetActiveForObjects(List<GameObject> objects, bool isActive)
    {
        foreach (var obj in objects)
        {
            if (isActive)
                obj.SetActive(isActive);
            else
                obj.transform.localScale = Vector3.zero;
        }
    }
}
