/*
 * The team's main building, holding its resources and raising TeamResourcesChange whenever they
 * change. Awake hooks SetTeam to the base TeamSet event, and SetTeam registers this building with
 * the GUI and GameManager only when the local player's team owns it. Start fills in its parameters
 * and sinks it below ground. Update then raises it, produces every five seconds while standing,
 * and on destruction lets only the owning client inform the GameManager and remove it.
 */
using Photon.Pun;
using System;
using System.Linq;
using UnityEngine;

public class TownCenter : Building
{
    Vector3 deltaY;
    private float timer;
    private GUIManager managerGUI;
    private GameManager gameManager;

    public event Action<ResourcesAmount, ResourcesAmount> TeamResourcesChange;

    #region MONOBEHAVIOUR METHODS

    private void Awake()
    {
        objectAttachedTo = this.gameObject;
        buildingResources = this.gameObject.GetComponent<BuildingResources>();

        var managerObj = GameObject.FindWithTag("Manager");
        managerGUI = managerObj.GetComponent<GUIManager>();
        gameManager = managerObj.GetComponent<GameManager>();
        TeamSet += SetTeam;
        SetLocalPlayer();
        // Red town centers are turned half a turn about the vertical axis, facing the other way
        // from blue ones.
        if (ownerTeam == Team.RED)
        {
            this.transform.Rotate(Vector3.up, 180);
        }
    }

    protected override void Start()
    {
        buildingName = "Town Center";                                                     // set the name of this building

        healthPoints = 10000;                                                              // start counting health from 10000


        woodProduction = 0;                                                                 // amount of resources generated in PTU
        shieldProduction = 0;
        swordProduction = 0;
        axeProduction = 0;

        goalYPosition = 1;                                                                  // used to build fancy buildings -_-
        height = 10;

        resourcesCapacity = new ResourcesAmount(100);                                       // how much a player can accumulate

        buildingType = Resource.ALL;                                                        // its not useful

        Destroyable = false;                                                                // town centers cant be destroyed

        // All the values above are in place before base.Start runs.
        base.Start();

        AIPoint = transform.Find("AIPoint").transform;

        expansionPriceWood = 10000;                                                         // how much expansions cost
        expansionPriceOther = 5000;


        // The rise step divides height by buildTime; the model is sunk by height plus
        // goalYPosition, here 10 + 1 = 11 units.
        deltaY = (height / buildTime) * Vector3.up;
        objectAttachedTo.transform.position -= new Vector3(0.0f, (height + goalYPosition), 0.0f);
        OnBuildingHealth(0);
        buildingGUIManager.HealthBarBounds(healthPoints);          
        actionPoints.ForEach(AP => AP.SetActive(true));
    }

    private void Update()
    {
        switch (buildingState)
        {
            case BuildingState.Building:
                BuildingProcess(deltaY);
                Debug.Log(ownerTeam);
                break;

            case BuildingState.Stand:
                timer += Time.deltaTime;
                // Production runs every five seconds here, slower than the one-second cycle of
                // warehouses and captured villages.
                if (timer >= 5)
                {
                    ResourcesProduction();
                    timer = 0;
                }
                break;

            case BuildingState.Destroyed:
                // Only the owner reports the loss, and PhotonNetwork.Destroy removes the object on
                // every client.
                if (PV.IsMine)
                {
                    gameManager.DestroyTC(ownerTeam);
                    PhotonNetwork.Destroy(this.gameObject);
                }
                break;
        }
    }
    #endregion


    #region PUBLIC METHODS

    public override void OnResourcesChanged(Resource res)
    {
        // The team event is raised before the base handler runs.
        OnTeamResourcesChange(GetResources(), resourcesCapacity);
        base.OnResourcesChanged(res);
    }

    protected override void SetExpansionSlotParameters(Expansion ex)
    {
        // ex must be a ResourceExpansion; otherwise the as-cast gives null and reading resource
        // throws. All four resources get the same parameters.
        switch ((ex as ResourceExpansion).resource)
        {
            case Resource.WOOD:
                ex.SetParameters(5, 5, this);
                break;

            case Resource.SHIELD:
                ex.SetParameters(5, 5, this);
                break;

            case Resource.SWORD:
                ex.SetParameters(5, 5, this);
                break;

            case Resource.AXE:
                ex.SetParameters(5, 5, this);
                break;
        }
    }

    /// <summary>
    /// The argument order follows the SHIELD, SWORD and AXE cases: wood, shield, sword, axe. A wood
    /// expansion costs 2 × 10000 = 20000 wood plus 1000 shield and 1000 sword. A shield one costs
    /// 10000 wood and 5000 shield. Any other type, such as ALL, costs nothing.
    /// </summary>
    public override ResourcesAmount GetExpansionPrice(Resource typeOfExpansion)
    {
        ResourcesAmount amount;

        switch (typeOfExpansion)
        {
            case Resource.WOOD:
                amount = new ResourcesAmount(2 * expansionPriceWood, 1000, 1000, 0);
                break;

            case Resource.SHIELD:
                amount = new ResourcesAmount(expansionPriceWood, expansionPriceOther, 0, 0);
                break;

            case Resource.SWORD:
                amount = new ResourcesAmount(expansionPriceWood, 0, expansionPriceOther, 0);
                break;

            case Resource.AXE:
                amount = new ResourcesAmount(expansionPriceWood, 0, 0, expansionPriceOther);
                break;


            default:
                amount = new ResourcesAmount(0);
                break;

        }
        return amount;
    }

    private void OnTeamResourcesChange(ResourcesAmount amount, ResourcesAmount capacity)
    {
        TeamResourcesChange?.Invoke(amount, capacity);
    }


    #endregion

    #region PRIVATE METHODS
    private void SetTeam(Team team)
    {
        Debug.Log("SetTeamFunction");
        // The team argument is unused; each client registers only its own team's town center.
        if (localPlayer.playerTeam == ownerTeam)
        {
            managerGUI.RegisterMainBuilding(this);
            GameObject.FindWithTag("Manager").gameObject.GetComponent<GameManager>().SetTownCenter(this, ownerTeam);
        }
    }
    #endregion

}
