using Photon.Pun;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Master-client seating for presentations: picks a seat group, teleports attendees and freezes or
/// unfreezes them.
/// </summary>
public class LansmanManager : MonoBehaviourPunCallbacks
{

    #region Variables
    [SerializeField] private List<Collider> chairCols; // All Chair Collider List
    public static LansmanManager instance; // Instance
    [SerializeField] private Transform[] seats; // Seat Position and rotations

    [Header("Seat Group Parents")]
    [SerializeField] private Transform seats10Parent;
    [SerializeField] private Transform seats20Parent;
    [SerializeField] private Transform seats50Parent;

    [Header("Hand Menu")]
    public SittingHandMenu sittingHandMenu; // Hand Menu Game Object for Teleportation

    [HideInInspector] public bool callFreeze = false; // For overriding the Freezing

    [SerializeField] private bool freezeCharacterToggle = false; // For set the freezeing and unfreezing the characters

    #endregion
    void Update()
    {
        // When a teleport has completed call freeze
        if (callFreeze)
        {
            FreezeCharacters();
            callFreeze = false;
        }
    }

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        // Seats must be chosen before use; if the module count is 0, this object is deactivated.
        AssignSeatsFromGroup();
        chairCols.Clear(); // Clear the list for security

        // Find all ChairBoundryControllers in scene and get the BoxCollider components
        foreach (ChairBoundryController chair in FindObjectsOfType<ChairBoundryController>())
        {
            BoxCollider col = chair.gameObject.GetComponent<BoxCollider>();

            // Prevent duplicate
            if (!chairCols.Contains(col))
            {
                chairCols.Add(col);
            }
        }
    }

    // For Hand Menu Button
    public void ToggleFreezeCharacter()
    {
        // The flag starts false, so the first press unfreezes; each call flips it through Freeze
        // and Unfreeze.
        if (freezeCharacterToggle)
        {

            foreach (Collider col in chairCols)
            {
                col.enabled = false;
            }

            // Set Player to Seats position First
            SetCharactersToSeats();
            // Freeze State call
            FreezeCharacters();
        }
        else
        {

            foreach (Collider col in chairCols)
            {
                col.enabled = true;
            }
            // unfreeze state call
            UnfreezeCharacters();
        }
    }


    #region Character Freeze and Teleportaion Methods
    // Freeze Characters State on All Clients
    public void FreezeCharacters()
    {
        // For Security
        if (!PhotonNetwork.IsMasterClient)
            return;

        foreach (var character in FindObjectsOfType<FreezeCharacterControl>())
        {

            // Master Client should not freeze
            if (!character.photonView.Owner.IsMasterClient)
            {
                // Sends the RPC through each character's own view; the master is never frozen.
                character.photonView.RPC("SetFreezeState", RpcTarget.AllBuffered, true);
            }
        }
        freezeCharacterToggle = false;
    }

    // Unfreeze Characters State on All Clients
    public void UnfreezeCharacters()
    {
        // For Security
        if (!PhotonNetwork.IsMasterClient)
            return;


        foreach (var character in FindObjectsOfType<FreezeCharacterControl>())
        {
            // Player Y is teleported to startingY position
            // Master Client should not unfreeze
            if (!character.photonView.Owner.IsMasterClient)
            {
                character.photonView.RPC("SetFreezeState", RpcTarget.AllBuffered, false);
                // Runs on the master's copy of each character, not on the owner's device.
                character.SetPlayerPlayscapeToInitialPos();
            }
        }
        freezeCharacterToggle = true;

    }

    // Teleport Characters to Their seats.
    public void SetCharactersToSeats()
    {
        // For Security
        if (!PhotonNetwork.IsMasterClient)
            return;

        Debug.Log("Finding seats");

        // Create Temporary Array for Characers
        var characters = FindObjectsOfType<FreezeCharacterControl>()
            // Except MasterClient
            .Where(p => !p.photonView.Owner.IsMasterClient)
            // Get according to Photon Player Join order for static seat reservation
            .OrderBy(p => p.photonView.Owner.ActorNumber)
            .ToArray();

        // Iterate Through each Player and send them to their own seats. 
        // Iteration stops when there are no players left in the array
        // Iteration stops when there are no seats left in the array 
        for (int i = 0; i < characters.Length && i < seats.Length; i++)
        {
            Vector3 pos = seats[i].position;// Get Position
            float yaw = seats[i].rotation.eulerAngles.y; // Get Rotation
            // RPC for client's to teleport themselves using Local Authority.
            characters[i].photonView.RPC("TeleportCamera", characters[i].photonView.Owner, pos, yaw);
            Debug.Log(yaw);
        }

    }
    #endregion

    // For Assign the seats according to player count
    public void AssignSeatsFromGroup()
    {
        // Acquire the correct Seat Group
        SetModuleAndSeats(out Transform parent);

        // Check if it exists before assigning
        if (parent == null)
            return;

        seats = new Transform[parent.childCount];
        for (int i = 0; i < parent.childCount; i++)
        {
            seats[i] = parent.GetChild(i);
        }

        Debug.Log($"Seats assigned from {parent.name}, total: {seats.Length}");
    }

    // Method to Set Module and seats Group according to attendees count
    void SetModuleAndSeats(out Transform parent)
    {
        parent = null;
        Debug.Log("Count");
        if (seats10Parent != null)
            seats10Parent.gameObject.SetActive(false);
        if (seats20Parent != null)
            seats20Parent.gameObject.SetActive(false);
        if (seats50Parent != null)
            seats50Parent.gameObject.SetActive(false);




        // The count decides which seat group is used; values other than 0, 10, 20 and 50 leave
        // the seats unchanged.
        int count = ModuleManager.instance.isConceferenceModuleActive;

        Debug.Log("Count: " + count);
        switch (count)
        {
            case 0:
                Debug.Log("burdayim");
                gameObject.SetActive(false);
                break;
            case 10:
                Debug.Log("burdayim1");
                parent = seats10Parent;
                break;
            case 20:
                Debug.Log("burdayim2");
                parent = seats20Parent;
                break;
            case 50:
                parent = seats50Parent;
                break;
            default:
                Debug.LogWarning($"Tanımlanmamış oturma sayısı: {count}");
                return;
        }

        if (parent == null)
        {
            Debug.LogWarning("Seçilen seat parent atanmadı veya null.");
            return;
        }

        parent.gameObject.SetActive(true);


    }

}
