/*
 * A capturable village that starts unowned and passes to whichever team keeps more players nearby
 * long enough. Only the client owning its PhotonView runs the per-frame logic. That client counts
 * players within 10 units and moves a signed capture timer toward blue or red. When the timer
 * passes five seconds either way, it sends an RPC that sets the owner on every client. Once owned,
 * the village runs the base production routine once per second, and its row comes from the master
 * client through a buffered RPC.
 */
using System;
using Photon.Pun;
using System.Linq;
using UnityEngine;

public class NeutralVillage : Building
{
    private const float capturingTime = 5f;                 // 5 seconds of capturing time for each side


    protected GameObject redFlags;                          // red team side visuals
    protected GameObject blueFlags;                         // blue team side visuals

    private Collider[] playersInRange;                      // used to calculate which team will capture this village


    private float timer;                                    // used to measure time
    protected int row;                                      // id used to select target waypoints for workers
    private float timeToCapture;                            // both of teams can capture this village, so this is a capturing factor 
    private Renderer minimapIcon;
    private GameManager gameManager;
    /// <summary>
    /// Layer bitmask passed to OverlapSphere, so only colliders on the layers it sets are counted.
    /// </summary>
    private int layerMaskPlayers = 1024;

    public event Action<NeutralVillage> Captured;           // event to inform GUI



    #region PUBLIC METHODS
    private void Awake()
    {
        objectAttachedTo = this.gameObject;

        buildingResources = this.gameObject.GetComponent<BuildingResources>();

        actionPoints.ForEach(AP => AP.SetActive(false));
    }

    protected override void Start()
    {
        buildingName = "Neutral Village";                                       // set the name of this building

        woodProduction = 2;                                                     // this produces wood
        resourcesCapacity = new ResourcesAmount(1000);                          // amount of resources able to hold

        ownerTeam = Team.NONE;                                               // no one owns neutral village, so it doesnt work either

        SetBuildingProduction();                                                // check which resource it produces


        redFlags = this.gameObject.transform.Find("TeamRedCaptured").gameObject;
        blueFlags = this.gameObject.transform.Find("TeamBlueCaptured").gameObject;
        
        
        // With the owner still NONE this only hides both flag sets and never touches the minimap
        // icon, which matters because that icon is looked up further down.
        UpdateBuildingVisuals();

        actionPoints.ForEach(AP => AP.SetActive(false));
        actionPoints.ForEach(AP => AP.transform.rotation = Quaternion.Euler(90, 0, 0));

        this.transform.rotation = Quaternion.Euler(-90, 0, 0);

        PV = GetComponent<PhotonView>();
        // Only the master reads the row from the parent's NeutrallVillageBuildInfo, so the parent
        // must carry one; AllBuffered replays the RPC to clients joining later.
        if (PhotonNetwork.IsMasterClient)
        {
            int localrow = this.gameObject.transform.parent.gameObject.GetComponent<NeutrallVillageBuildInfo>().row;
            PV.RPC("RPC_AssignRow", RpcTarget.AllBuffered, localrow);
        }
        minimapIcon = transform.Find("MinimapIcon").GetComponent<Renderer>();

        gameManager = GameObject.FindGameObjectWithTag("Manager").GetComponent<GameManager>();
        gameManager.AddVillage(this);
    }

    private void Update()
    {
        // Capture counting and production run only on the PhotonView owner; other clients learn
        // the result through RPC_VillageCaptured.
        if (!PV.IsMine)
            return;

        if (ownerTeam != Team.NONE)
        {
            timer += Time.deltaTime;
            if (timer >= 1)
            {
                ResourcesProduction();
                timer = 0;
            }
        }



        CheckCapturing(Physics.OverlapSphere(this.transform.position, 10, layerMaskPlayers));

    }

    #endregion


    #region PROTECTED METHODS
    /// <summary>
    /// The queries are deferred, so each Count() re-runs GetComponent over every collider. A tie,
    /// including nobody in range, matches neither branch and keeps timeToCapture as it is. Example:
    /// blue leads for 3 s (timer 3), then red leads; the timer reaches -5 after 8 more seconds and
    /// red captures.
    /// </summary>
    protected void CheckCapturing(Collider[] coliders)
    {
        var blue = from colider in coliders
                   let player = colider.gameObject.GetComponent<PlayerInfo>()
                   where player != null && player.playerTeam == Team.BLUE
                   select player;

        var red = from colider in coliders
                  let player = colider.gameObject.GetComponent<PlayerInfo>()
                  where player != null && player.playerTeam == Team.RED
                  select player;

        if (blue.Count() > red.Count() && ownerTeam != Team.BLUE)
        {
            // If the GameManager refuses this team, the method returns before the timer moves, so
            // progress freezes.
            if (!gameManager.CanCapture(Team.BLUE))
            {
                return;
            }

            timeToCapture += Time.deltaTime;
            if (timeToCapture > capturingTime)
                PV.RPC("RPC_VillageCaptured", RpcTarget.All, 0);
        }

        if (blue.Count() < red.Count() && ownerTeam != Team.RED)
        {
            if (!gameManager.CanCapture(Team.RED))
            {
                return;
            }

            timeToCapture -= Time.deltaTime;
            if (timeToCapture < -capturingTime)
                PV.RPC("RPC_VillageCaptured", RpcTarget.All, 1);
        }
    }

    /// <summary>
    /// Shows the owning team's flags and hides the other set; with no owner both are hidden and the
    /// minimap colour is left unchanged.
    /// </summary>
    protected void UpdateBuildingVisuals()
    {
        blueFlags.SetActive(ownerTeam == Team.BLUE);
        redFlags.SetActive(ownerTeam == Team.RED);

        if (ownerTeam == Team.BLUE)
        {
            blueFlags.SetActive(true);
            redFlags.SetActive(false);
            minimapIcon.material.color = Color.blue;
        }

        if (ownerTeam == Team.RED)
        {
            redFlags.SetActive(true);
            blueFlags.SetActive(false);
            minimapIcon.material.color = Color.red;
        }
    }

    /// <summary>
    /// Wood is set in Start regardless; this adds one unit of whichever resource buildingType
    /// names, and any other type adds nothing.
    /// </summary>
    protected void SetBuildingProduction()
    {
        switch (buildingType)
        {
            case Resource.SHIELD:
                shieldProduction = 1;
                break;

            case Resource.SWORD:
                swordProduction = 1;
                break;

            case Resource.AXE:
                axeProduction = 1;
                break;
        }
    }
    #endregion


    #region PUBLIC FUNCTIONS
    public int GetRow()
    {
        return row;
    }
    #endregion

    #region PRIVATE FUNCTIONS
    private void OnCaptured(NeutralVillage village)
    {
        Captured?.Invoke(village);
    }




    #endregion



    #region RPC_FUNCTIONS
    [PunRPC]
    private void RPC_AssignRow(int rowNumber)
    {
        row = rowNumber;
    }


    [PunRPC]
    private void RPC_VillageCaptured(int ownerTeam)
    {
        this.ownerTeam = ownerTeam == 0 ? Team.BLUE : Team.RED;
        UpdateBuildingVisuals();
        timeToCapture = 0;
        actionPoints.ForEach(AP => AP.SetActive(true));
        OnCaptured(this);
    }

    #endregion


}
