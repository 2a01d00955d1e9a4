/*
 * Drives networked freehand drawing. BrushFactory asks every client over RPC to spawn a
 * trail-rendering brush at this controller's position, in the drawer's colour. BrushDestroyer
 * stops the current brush from following while leaving its trail in place. Each client keeps its
 * spawned brushes in brushesList, so DeleteAllBrushes can destroy them locally and then on the
 * others. A buffered chalkboard-mode toggle turns the solver off and parents brushes to the
 * chalkboard, and on Android it also turns MRTK input off; size changes and single deletions act
 * on the tagged brush nearest this object.
 */
using Microsoft.MixedReality.Toolkit;
using Microsoft.MixedReality.Toolkit.Utilities.Solvers;
using Photon.Pun;
using Photon.Realtime;
using System.Collections.Generic;
using UnityEngine;

public class PaintBrushController : MonoBehaviourPun
{
    /// <summary>
    /// Assigned in Awake with no guard, so the last instance to wake is the one held here.
    /// </summary>
    public static PaintBrushController instance;
    public Color selectedColor = Color.white;

    public GameObject brushPrefab;
    public Material pencilMaterial;

    private GameObject createdBrush;
    /// <summary>
    /// Static and toggled locally only, so it is shared by every instance on this client and never
    /// sent to others.
    /// </summary>
    public static bool paintMode;

    private List<GameObject> brushesList = new List<GameObject>();
    private GameObject[] brushes;

    /// <summary>
    /// Running minimum for the nearest-brush search; each search resets it to infinity after a hit
    /// so the next search starts fresh.
    /// </summary>
    private float closest = Mathf.Infinity;
    private float distance;
    private GameObject closestObject;

    public PhotonView view;

    public GameObject handMenu;
    public bool isChalkboardMode;

    public SolverHandler solverHandler;
    public Transform chalkboard;

    private void Awake()
    {
        instance = this;
    }


    private void Start()
    {
        // A null view means offline, where the solver and orbital follow are kept on; online, only
        // the master client keeps them.
        if (view == null) // offline
        {
            gameObject.GetComponent<SolverHandler>().enabled = true;
            gameObject.GetComponent<Orbital>().enabled = true;
        }
        else if (!PhotonNetwork.IsMasterClient) // online
        {
            gameObject.GetComponent<SolverHandler>().enabled = false;
            gameObject.GetComponent<Orbital>().enabled = false;

        }


        handMenu.SetActive(false);


    }

    public void ChangePaintMode()
    {
        ChangeColor(Color.white);
        paintMode = !paintMode;
        Debug.Log(paintMode);
    }

    public void ChangeChalkboardMode()
    {
        // AllBuffered toggles the mode on every client now and replays each toggle for clients who
        // join later. For example, two calls leave a late joiner with the mode off, as it started.
        photonView.RPC("RPC_ChangeChalkboardMode", RpcTarget.AllBuffered);
    }

    [PunRPC]
    public void RPC_ChangeChalkboardMode()
    {
        isChalkboardMode = !isChalkboardMode;
    }

    private void Update()
    {
        // Reapplied every frame, which overrides what Start set and keeps the solver off while
        // chalkboard mode is on.
        solverHandler.enabled = !isChalkboardMode;



        if (GlobalVariables.instance.isAndroid) // query that the user is on AR
        {
            if (isChalkboardMode)
            {
                // The null-conditional skips the call when no MRTK input system is registered.
                CoreServices.InputSystem?.Disable();
            }
            else
            {
                CoreServices.InputSystem?.Enable();
            }
        }
       


    }



    public void BrushFactory()
    {
        // Only one brush can be live at a time; calls are ignored until BrushDestroyer clears
        // createdBrush.
        if (createdBrush != null)
            return;

        if (view != null) //online
        {
            // The colour travels as four floats; RpcTarget.All also runs the RPC locally, which is
            // where the drawer's createdBrush gets set.
            view.RPC("BroadcastBrush", RpcTarget.All, PhotonNetwork.LocalPlayer, selectedColor.r, selectedColor.g, selectedColor.b, selectedColor.a);


        }

        else
        {
            Debug.LogError("Brush controller photonview is null");
        }

    }

    [PunRPC]
    void BroadcastBrush(Player player, float r, float g, float b, float a)
    {
        Debug.Log("Brush Broadcasted");

        GameObject brush = Instantiate(brushPrefab, transform.position, Quaternion.identity);

        if (isChalkboardMode && chalkboard != null)
        {
            brush.transform.parent = chalkboard;
        }

        // The prefab must carry a TrailRenderer, because the colour assignments below use it
        // directly.
        TrailRenderer brushTrailRenderer = brush.GetComponent<TrailRenderer>();

        if (ChalkboardTrailFollow.instance != null)
        {
            ChalkboardTrailFollow.instance.trailRenderers.Add(brushTrailRenderer);
        }


        // The drawer's colour, so every client shows the stroke alike.
        Color color = new Color(r, g, b, a);

        brushTrailRenderer.startColor = color;
        brushTrailRenderer.endColor = color;

        brush.name = brushPrefab.name;
        // Every receiver records this as its createdBrush, so each client tracks the most recently
        // broadcast stroke.
        createdBrush = brush;

        AddBrush(brush);

        if(chalkboard != null)
        {
          brush.transform.SetParent(chalkboard);
        }


    }



    public void BrushDestroyer()
    {
        if (createdBrush == null)
            return;

        // Turning CanFollow off freezes the stroke where it is, while the object and its trail
        // stay in the scene.
        createdBrush.GetComponent<FollowBrushController>().CanFollow = false;

        if (view != null)
        {
            // Only the others are told, since the local brush was handled just above; clearing
            // createdBrush lets the next BrushFactory call through.
            view.RPC("BrushDestroyerBroadcast", RpcTarget.Others, PhotonNetwork.LocalPlayer);
            
        }
        createdBrush = null;
    }

    [PunRPC]
    void BrushDestroyerBroadcast(Player player)
    {
        // Each receiver acts on its own createdBrush, which is the brush most recently spawned by
        // any broadcast.
        createdBrush.GetComponent<FollowBrushController>().CanFollow = false;
        createdBrush = null;
    }
    public void ChangeColor(Color c)
    {
        selectedColor = c;
        pencilMaterial.color = c;
        Debug.LogError(c);



    }


    public void ChangeSize(float size)
    {
        // Searches every object tagged BrushPrefab, not only brushesList. For example, with
        // brushes 0.4 and 1.1 units away, the first sets closest to 0.4, the second fails the
        // less-than test, and the 0.4 brush is chosen.
        brushes = GameObject.FindGameObjectsWithTag("BrushPrefab");

        foreach (GameObject g in brushes)
        {
            distance = Vector3.Distance(this.gameObject.transform.position, g.transform.position);

            if (distance < closest)
            {
                closestObject = null;
                closest = distance;
                closestObject = g;
            }
        }

        if (closestObject == null)
        {
            return;
        }

        // Only the start width changes; the end width keeps its prefab value.
        closestObject.GetComponent<TrailRenderer>().startWidth = size;

        closest = Mathf.Infinity;

    }

    public void DeleteBrush()
    {
        brushes = GameObject.FindGameObjectsWithTag("BrushPrefab");

        foreach (GameObject g in brushes)
        {
            distance = Vector3.Distance(this.gameObject.transform.position, g.transform.position);

            if (distance < closest)
            {
                closestObject = null;
                closest = distance;
                closestObject = g;
            }
        }

        if (closestObject == null)
        {
            return;
        }

        // Runs only on this client; no RPC is sent, so other clients keep their copy of the brush.
        Destroy(closestObject);
        closest = Mathf.Infinity;


    }



    public void AddBrush(GameObject brush)
    {     

        brushesList.Add(brush);

    }



    public void DeleteAllBrushes()
    {
        // The list holds every brush spawned through BroadcastBrush on this client, including
        // strokes drawn by others.
        foreach (GameObject g in brushesList)
        {
            Destroy(g);
        }

        if(ChalkboardTrailFollow.instance != null)
        {
            ChalkboardTrailFollow.instance.trailRenderers.Clear();
        }
        

        brushesList.Clear();

        // The others then repeat the deletion on their own lists.
        view.RPC("DeleteAllBrushesPhoton", RpcTarget.Others);

    }

    [PunRPC]
    public void DeleteAllBrushesPhoton()
    {
        foreach (GameObject g in brushesList)
        {
            Destroy(g);
        }

        brushesList.Clear();

        // Beyond destroying the listed brushes, every TrailRenderer in the scene has its drawn
        // points cleared, including ones not in the list.
        TrailRenderer[] trails = FindObjectsOfType<TrailRenderer>();

        foreach (var trail in trails)
        {
            trail.Clear(); // Clear trail renderer
        }


    }


}
