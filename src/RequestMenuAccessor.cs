/*
 * Holds inspector references for the join request, user list and reject list menus: grid
 * collections, containers with their row prefabs, a player prefab and the waiting and accepted
 * panels. It has no logic of its own.
 */
using Microsoft.MixedReality.Toolkit.UI;
using Microsoft.MixedReality.Toolkit.Utilities;
using Photon.Pun;
using TMPro;
using UnityEngine;

public class RequestMenuAccessor : MonoBehaviour
{
    [Header("Grid Collection")]
    public GridObjectCollection requestGrid;
    public GridObjectCollection rejectGrid;

    [Header("Join Request")]
    public GameObject container;
    public GameObject joinRequestPrefab;

    [Header("Userlist")]
    public GameObject userListContainer;
    public GameObject userListPrefab;

    [Header("Rejectlist")]
    public GameObject rejectListContainer;
    public GameObject rejectListPrefab;

    public GameObject playerPrefab;

    public GameObject waitingUI;
    public GameObject acceptedUI;

    public GameObject acceptList;
}
