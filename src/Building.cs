/*
 * Base for networked buildings that store and produce resources and hold action points,
 * expansions, villagers and lower buildings. When superiorBuilding is set, resource, capacity and
 * villager calls forward up to it, so the top building's storage serves the whole group. The
 * owning client sets the team in Start with a buffered RPC, and subclasses raise the building
 * through BuildingProcess until it stands, which turns its action points on. Damage arrives by
 * RPC, and reaching zero health marks it Destroyed; only then does OnDestroy play an effect,
 * reopen an expansion slot on the superior and tear down attached parts.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Photon.Pun;

public enum BuildingState
{
    Stand,
    Building,
    Destroyed,
    None
}

public enum Team
{
    RED,
    BLUE,
    NONE
}

public enum Resource
{
    WOOD,
    SHIELD,
    SWORD,
    AXE,
    ALL,
    NONE
}

public abstract class Building : MonoBehaviourPun
{
    public LayerMask playersLayer;
    /// <summary>
    /// Starts in Building; BuildingProcess switches it to Stand, RPC_DamageBuilding to Destroyed,
    /// and OnDestroy to None after cleanup.
    /// </summary>
    public BuildingState buildingState = BuildingState.Building;
    public PhotonView PV;

    public bool Destroyable {get; set;} = true;

    [SerializeField] protected GameObject destroyEffect;

    protected List<Interactable> actionPoints = new List<Interactable>();
    protected List<Expansion> expansions = new List<Expansion>();
    protected List<Building> inferiorBuildings = new List<Building>();
    protected List<VillagerAI> activeVillagers = new List<VillagerAI>();
    protected string buildingName;
    protected float goalYPosition;
    protected float height;
    protected bool playerInInteraction;
    [SerializeField] protected float buildTime;
    protected int healthPoints;
    protected GameObject objectAttachedTo;
    public Resource buildingType = Resource.ALL;
    protected BuildingResources buildingResources;
    protected BuildingGUI buildingGUIManager;
    [SerializeField] protected Team ownerTeam;

    protected int woodProduction;
    protected int shieldProduction;
    protected int swordProduction;
    protected int axeProduction;

    protected ResourcesAmount resourcesCapacity;

    protected int expansionPriceWood;
    protected int expansionPriceOther;

    protected Building superiorBuilding;

    /// <summary>
    /// Raised with the resource that changed, or ALL; BuildingGUI refreshes its labels from it.
    /// </summary>
    public event Action <Resource> ResourcesChanged;
    /// <summary>
    /// Carries the health to show: during construction a share of healthPoints, after damage the
    /// remaining healthPoints.
    /// </summary>
    public event Action <float> BuildingHealth;
    protected event Action<Team> TeamSet; 

    protected Transform AIPoint;

    protected VillagersAP villagersAP;

    protected PlayerInfo localPlayer;

    protected virtual void Start() 
    {
        PV = GetComponent<PhotonView>();
        SetLocalPlayer();
        if (PV.IsMine)
        {
            ownerTeam = localPlayer.playerTeam;
            // Only the owner decides the team; AllBuffered makes every client, including later
            // joiners, run RPC_SetTeam and raise TeamSet.
            PV.RPC("RPC_SetTeam", RpcTarget.AllBuffered, ownerTeam);
        }
    }

    protected virtual void OnDestroy() {

        // Any removal while not in the Destroyed state skips all cleanup below; only
        // RPC_DamageBuilding sets that state.
        if (buildingState != BuildingState.Destroyed) 
            return;

        if (destroyEffect) 
        {
            GameObject effect = Instantiate(destroyEffect, transform.position, Quaternion.identity);
            // The effect object lives for its particle system's main duration and is then
            // destroyed.
            float effectTime = effect.GetComponent<ParticleSystem>().main.duration;
            Destroy(effect, effectTime);
        }

        if (superiorBuilding)
        {
            // A destroyed lower building gives its place back as an expansion slot attached to the
            // superior's view, then unregisters itself there.
            GameObject.FindWithTag("Manager").GetComponent<NetworkFunctions>().CreateActionPoint("ExpansionSlot", transform.position, superiorBuilding.PV.ViewID);
            superiorBuilding.RemoveInferiorBuilding(this);
        }

        // Destroy on a component removes only that component, so action points and expansions lose
        // their scripts, while inferior buildings are removed as whole objects.
        actionPoints.ForEach(AP => Destroy(AP));
        expansions.ForEach(EX => Destroy(EX));
        inferiorBuildings.ForEach(IB => Destroy(IB.gameObject));

        buildingState = BuildingState.None;
        Destroy(gameObject);
    }

    protected void SetLocalPlayer()
    {
        // Picks the first Player-tagged object this client owns; localPlayer stays unset when
        // there is none, and Start reads it for an owned building.
        GameObject[] playerList = GameObject.FindGameObjectsWithTag("Player");

        foreach (GameObject p in playerList)
        {
            if (p.GetComponent<PhotonView>().IsMine)
            {
                localPlayer = p.GetComponent<PlayerInfo>();
                return;
            }
        } 
    }

    public void AddInferiorBuilding(Building building)
    {
        inferiorBuildings.Add(building);
    }

    public void RemoveInferiorBuilding(Building building)
    {
        inferiorBuildings.Remove(building);
    }

    public void AssignBuildingGUIManager(BuildingGUI buildingGUI)
    {
        buildingGUIManager = buildingGUI;
    }

    public void AssignTeam(Team team)
    {
        ownerTeam = team;
    }

    public Team GetTeam()
    {
        return ownerTeam;
    }

    public int GetHealth()
    {
        return healthPoints;
    }


    public virtual void ResourcesProduction()
    {
        // Only the owner adds production, because BuildingResources already sends each add to all
        // clients as an RPC.
        if (PV.IsMine)
        {
            if(superiorBuilding)
            {
                superiorBuilding.AddResources(new ResourcesAmount(woodProduction, shieldProduction, swordProduction, axeProduction));
            }
            else
            {
                buildingResources.AddResources(new ResourcesAmount(woodProduction, shieldProduction, swordProduction, axeProduction));
            }
            // Each expansion adds its own profit after the building's base production.
            foreach (Expansion e in expansions)
            {
                e.ExpansionProfit();
            }
        }
    }

    public virtual int GetResource(Resource res)
    {
        if(superiorBuilding)
        {
            return superiorBuilding.GetResource(res);
        }
        
        return buildingResources.GetResource(res);
        
    }

    public virtual int GetResourceCapacity(Resource res)
    {
        if(superiorBuilding)
        {
            return superiorBuilding.GetResourceCapacity(res);
        }

        // ALL and NONE have no single capacity and give 0.
        switch (res)
        {
            case Resource.WOOD:
                return resourcesCapacity.wood;
            case Resource.SHIELD:
                return resourcesCapacity.shield;
            case Resource.SWORD:
                return resourcesCapacity.sword;
            case Resource.AXE:
                return resourcesCapacity.axe;
        }

        return 0;


    }

    public virtual ResourcesAmount GetResourcesCapacity()
    {
        if(superiorBuilding)
        {
            return superiorBuilding.GetResourcesCapacity();
        }
        
        return resourcesCapacity;
    }

    public virtual ResourcesAmount GetResources()
    {
        if(superiorBuilding)
        {
            return superiorBuilding.GetResources();
        }
        
        return buildingResources.GetResources();
    }

    public virtual void RemoveResources(ResourcesAmount resources)
    {
        if(superiorBuilding)
        {
            superiorBuilding.RemoveResources(resources);
            return;
        }
        
        buildingResources.RemoveResources(resources);
    }

    public virtual void AddResources(ResourcesAmount resources)
    {
        if(superiorBuilding)
        {
            superiorBuilding.AddResources(resources);
            return;
        }
        
        buildingResources.AddResources(resources);
    }

    public void UpgradeStorageCapacity(int amount)
    {
        if(superiorBuilding)
        {
            superiorBuilding.UpgradeStorageCapacity(amount);
        }

        // The RPC reaches every client, but RPC_UpgradeStorageCapacity applies it only on the
        // owner; a building with a superior forwards the upgrade and also runs it on itself.
        PV.RPC("RPC_UpgradeStorageCapacity", RpcTarget.All, amount);
    }

    public virtual void SetPlayerInInteraction(bool playerInteraction)
    {
        playerInInteraction = playerInteraction;
    }

    public virtual void OnResourcesChanged(Resource res)
    {
        if(ResourcesChanged != null)
            ResourcesChanged(res);
    }

    protected void OnTeamSet(Team team)
    {
        if(TeamSet != null)
            TeamSet(team);
    }

    protected void BuildingProcess(Vector3 deltaY)
    {
        //v porabljanjo se izraza
        //height + goalYPosition - |objectAttachedTo.transform.position.y - goalYPosition|
        //podeli z (height + goalYPosition) za zgoraj omejen value. nikoli ne pride previsok
        
        objectAttachedTo.transform.position += deltaY * Time.deltaTime;

        // With height 10 and goalYPosition 0, y = -10 gives (10 - 10) / 10 = 0, y = -5 gives 0.5
        // and y = 0 gives 1, so the shown health grows from 0 to healthPoints as the object rises.
        float normalize_y = ( height + goalYPosition - Mathf.Abs( objectAttachedTo.transform.position.y - goalYPosition) ) / (height + goalYPosition);

        OnBuildingHealth(normalize_y * healthPoints);

        // Reaching or passing the goal height finishes construction: the state becomes Stand, the
        // GUI refreshes all resources, action points turn on and full health is shown.
        if (objectAttachedTo.transform.position.y >= goalYPosition) 
        {
            buildingState = BuildingState.Stand;
            OnResourcesChanged(Resource.ALL);

            actionPoints.ForEach(AP => AP.SetActive(true));

            OnBuildingHealth(healthPoints);
        }
    }

    //AssignSuperior should be called before superior building boots, else statement is always true.
    protected void AssignSuperior() {

        // Takes the first MainBuilding-tagged object owned by this client as the superior; if none
        // is found, superiorBuilding stays null and this building keeps its own resources.
        GameObject[] mainBuildings = GameObject.FindGameObjectsWithTag("MainBuilding");
        foreach (GameObject mainBuilding in mainBuildings)
        {
            if(mainBuilding.GetComponent<PhotonView>().IsMine)
            {
                superiorBuilding = mainBuilding.GetComponent<Building>();
                return;
            }
        }
    }

    protected virtual void OnBuildingHealth(float health)
    {
        if(BuildingHealth != null)
            BuildingHealth(health);
    }

    public virtual void AddExpansion(Expansion ex)
    {
        expansions.Add(ex);
        SetExpansionSlotParameters(ex);
    }

    protected virtual void SetExpansionSlotParameters(Expansion ex)
    {
    }

    public void AddActionPoint(Interactable actionPoint)
    {
        // A duplicate is ignored. A new action point starts active only if the building already
        // stands, and one carrying VillagersAP becomes the target of UpgradeVillagers, with the
        // last such one winning.
        if(!actionPoints.Contains(actionPoint))
        {   
            actionPoints.Add(actionPoint);
            actionPoint.SetActive(buildingState == BuildingState.Stand);

            VillagersAP avp = actionPoint.gameObject.GetComponent<VillagersAP>();
            if (avp)
                villagersAP = avp;
        }
    }

    public void RemoveActionPoint(Interactable actionPoint)
    {
        if(actionPoints.Contains(actionPoint))
        {
            actionPoints.Remove(actionPoint);
        }
    }

    public virtual void SetActionPointsActive(bool active)
    {
        foreach (Interactable AP in actionPoints)
        {
            AP.SetActive(active);
        }
    }

    public Transform GetAIPoint()
    {
        return AIPoint;
    }

    public virtual void RemoveVillager(VillagerAI villager)
    {
        // With a superior, the villager is tracked both there and here, so the superior's list
        // covers the whole group.
        if (superiorBuilding)
            superiorBuilding.RemoveVillager(villager);
        activeVillagers.Remove(villager);
    }
    public virtual void AddVillager(VillagerAI villager)
    {
        if (superiorBuilding)
            superiorBuilding.AddVillager(villager);
        activeVillagers.Add(villager);
    }

    public virtual List<VillagerAI> GetActiveVillagers()
    {
        if (superiorBuilding)
            return superiorBuilding.GetActiveVillagers();
        return activeVillagers;
    }

    public virtual void UpgradeVillagers()
    {
        if (superiorBuilding) {
            superiorBuilding.UpgradeVillagers();
            return;
        }

        // Runs only on the top building: every villager it tracks is upgraded, then the stored
        // VillagersAP, which AddActionPoint must have supplied beforehand.
        foreach (VillagerAI villager in activeVillagers)
        {
            villager.UpgradeVillager();
        }
        villagersAP.UpgradeVillager();
    }

    public virtual ResourcesAmount GetExpansionPrice(Resource typeOfExpansion)
    {
        // Returns zero in every resource unless a subclass overrides it.
        return new ResourcesAmount(0);
    }

    [PunRPC]
    protected void RPC_UpgradeStorageCapacity(int amount)
    {
        // Capacity changes only on the owner; other clients receive the RPC and change nothing.
        if(!PV.IsMine)
            return;
        
        resourcesCapacity = resourcesCapacity + amount;
        OnResourcesChanged(Resource.ALL);
    }

    [PunRPC]
    protected void RPC_DamageBuilding(int amount)
    {
        // Runs on all clients, and health may drop below zero; at zero or less, the Destroyed
        // state lets OnDestroy do its cleanup when the object is removed.
        healthPoints -= amount;
        if (healthPoints <= 0)
        {
            buildingState = BuildingState.Destroyed;
        }
        OnBuildingHealth(healthPoints);
    }

    [PunRPC]
    protected void RPC_SetTeam(Team team)
    {
        Debug.Log("RPC_SetTeam");
        ownerTeam = team;
        OnTeamSet(ownerTeam);
    }
}
