/*
 * Runs a timed matching game over a set of body parts and their triggers, switching between a bone
 * set and an organ set. SwapGames must run first: it fills parts, partTriggers and triggerParent
 * from the chosen set, and StartGame and ResetGame then operate on them. While isInGame is set,
 * Update advances the stopwatch text. UpdateDescription shows part information and also checks for
 * a win once points reach the number of parts. The remaining methods load other scenes.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class BoneGameManager : MonoBehaviour
{
    /// <summary>
    /// Set on each Awake with no duplicate check, so the last manager to wake is the one reached
    /// through it.
    /// </summary>
    public static BoneGameManager instance;

    public List<GameBodyPart> boneParts;
    public List<BoneTrigger> boneTriggers;
    public GameObject boneTriggerParent;
    [Space]
    public List<GameBodyPart> organParts;
    public List<BoneTrigger> organTriggers;
    public GameObject organTriggerParent;
    [Space]
    [HideInInspector] public List<GameBodyPart> parts;
    [HideInInspector] public List<BoneTrigger> partTriggers;
    [HideInInspector] public GameObject triggerParent;

    [Space]
    public TextMeshPro partName;
    public TextMeshPro partDescription;

    [Header("Points")]
    [HideInInspector] public int points = 0;
    public TextMeshPro pointsTitle;
    public TextMeshPro pointsText;

    [Header("Timer")]
    [HideInInspector] public float timer = 0;
    public TextMeshPro timerTitle;
    public TextMeshPro timerText;

    [Header("Other")]
    public bool isScattering;
    [HideInInspector] public bool isInGame = false;
    [Space]
    public GameObject winnerPlate;

    void Awake()
    {
        instance = this;

        //Points
        points = 0;
        pointsTitle.text = "Puan";
        pointsText.text = "0";

        //Timer
        UpdateTimer("Kronometre", "0");

    }


    // Update is called once per frame
    void Update()
    {
        if (isInGame == true)
        {
            //Timer
            timer += Time.deltaTime;
            // Shows two decimals, so 3.14159 seconds displays as 3.14.
            UpdateTimer("Kronometre", string.Format("{0:0.00}", timer));
        }
    }

    public void ResetGame()
    {
        // Calls made while parts are scattering are ignored.
        if (isScattering)
        {
            return;
        }

        foreach (GameBodyPart part in parts)
        {
            part.om.enabled = true;

            part.rb.velocity = Vector3.zero;
            part.rb.angularVelocity = Vector3.zero;
            part.rb.constraints = RigidbodyConstraints.None;

            // Each part runs its own material swap after a random delay of 2.5 to 4 seconds, so
            // the parts change at different moments.
            part.StartCoroutine(part.SwapMaterialRoutine(true, Random.Range(2.5f, 4f)));
        }

        // triggerParent must already have been set by SwapGames before this call.
        triggerParent.SetActive(false);

        //Points
        points = 0;
        //Timer
        timer = 0;
        //UI
        UpdateDescription("Bilgi Ekranı", "");
        UpdateTimer("Kronometre", "0");

        //Game State
        isInGame = false;

    }


    public void StartGame()
    {
        foreach (GameBodyPart part in parts)
        {
            part.om.enabled = true;

            part.rb.velocity = Vector3.zero;
            part.rb.angularVelocity = Vector3.zero;
            part.rb.constraints = RigidbodyConstraints.None;

            part.SwapMaterial(false);
        }
        // Every trigger and its first child are shown again, so a new round starts with all
        // targets visible.
        foreach (BoneTrigger trigger in partTriggers)
        {
            trigger.meshRenderer.enabled = true;
            trigger.transform.GetChild(0).gameObject.SetActive(true);
        }
        triggerParent.SetActive(false);

        //Points
        points = 0;
        pointsTitle.text = "Puan";
        pointsText.text = points.ToString();
        //Timer
        timer = 0;
        //UI
        UpdateDescription("Bilgi Ekranı", "");
        UpdateTimer("Kronometre", "0");

        //Game State
        isInGame = true;

    }

    /// <summary>
    /// Does nothing outside a game. It also checks for a win: with 8 parts, a call made when points
    /// is 8 or more starts YouWon, which ends the game.
    /// </summary>
    public void UpdateDescription(string title, string description)
    {
        if (!isInGame)
        {
            return;
        }

        partName.text = title;
        partDescription.text = description;

        // parts.Count > 0 keeps an empty set from counting as won at zero points.
        if (points >= parts.Count && parts.Count > 0)
        {
            points = 10;
            StartCoroutine(YouWon());
        }

        pointsTitle.text = "Puan:";
        pointsText.text = points.ToString();
    }


    private void UpdateTimer(string title, string timer)
    {
        timerTitle.text = title;
        timerText.text = timer;
    }

    /// <summary>
    /// Points and isInGame are reset at once, and the winner plate stays visible for seven seconds.
    /// </summary>
    public IEnumerator YouWon()
    {
        points = 0;
        isInGame = false;
        winnerPlate.SetActive(true);
        yield return new WaitForSeconds(7f);
        winnerPlate.SetActive(false);

    }


    public void SwapGames(bool isOrgan)
    {
        // Before switching, the outgoing set's trigger group is hidden, and each of its triggers
        // is made visible again for its next use.
        if (triggerParent != null)
        {
            triggerParent.SetActive(false);

            foreach (BoneTrigger trigger in partTriggers)
            {
                trigger.meshRenderer.enabled = true;
                trigger.transform.GetChild(0).gameObject.SetActive(true);
            }
        }

        parts.Clear();
        partTriggers.Clear();

        if (isOrgan)
        {
            parts.AddRange(organParts);
            partTriggers.AddRange(organTriggers);
            triggerParent = organTriggerParent;
        }
        else
        {
            parts.AddRange(boneParts);
            partTriggers.AddRange(boneTriggers);
            triggerParent = boneTriggerParent;
        }



    }

    public void ReturnShowroom()
    {
        SceneManager.LoadScene("Showroom");
    }

    public void ReturnPatientRoom()
    {
        SceneManager.LoadScene("PatientRoom");
    }

    public void LoadGameManager()
    {
        Debug.LogError("GameManager Loaded");
        
        // preventLoad is set on the session tracker, when one exists, before the login scene
        // loads.
        if(RoomSessionTracker.Instance != null && RoomSessionTracker.Instance != null)
        {
            RoomSessionTracker.Instance.preventLoad = true;
        }
        
        // GlobalVariables.instance must exist, because its isServerless flag picks which login
        // scene loads.
        if (GlobalVariables.instance.isServerless)
        {
            SceneManager.LoadScene("ServerlessLoginScene");
        }
        else
        {
            SceneManager.LoadScene("LoginScene");
        }   
    }
}
