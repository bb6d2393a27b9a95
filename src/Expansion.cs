/*
 * Base for add-ons attached to a building that give profit through ExpansionProfit, which the
 * building calls during its production. SetParameters or the setup RPC links the expansion to its
 * building. Damage arrives by RPC, and once health reaches zero, the Destroyed state lets
 * OnDestroy play an effect and have the owner recreate an expansion slot on the building's view.
 */
using UnityEngine;
using Photon.Pun;


//Add expnasion to the building.
//Expansion will add to it, like Wood in wood colector
public abstract class Expansion : MonoBehaviourPun
{
    public BuildingState state;
    
    protected Building assignedTo;
    /// <summary>
    /// Every expansion starts with 1000 health, so ten 100-point axe hits destroy it.
    /// </summary>
    protected int health = 1000;

    protected int profitAmount;
    protected int buildTime;

    protected ExpansionGUI expansionGUI;
    public PhotonView PV;
    public abstract void ExpansionProfit();

    [SerializeField]
    private GameObject destroyEffect;
    public event System.Action <float> ExpansionHealth;

    protected virtual void Start()
    {
        PV = GetComponent<PhotonView>();
    }

    public void AssignExpansionGUIManager(ExpansionGUI expGUI)
    {
        expansionGUI = expGUI;
    }
    
    protected virtual void AssignTo(Building building)
    {
        assignedTo = building;
    }

    public Team GetTeam()
    {
        // Needs assignedTo to be set through SetParameters or AssignTo before use.
        return assignedTo.GetTeam();
    }

    public virtual void SetParameters(int buildTime, int production, Building building)
    {
        assignedTo = building;
        this.buildTime = buildTime;
        this.profitAmount = production;
        state = BuildingState.Building;
    }

    private void OnDestroy()
    {
        if (state != BuildingState.Destroyed) 
            return;

        if (destroyEffect) 
        {
            GameObject effect = Instantiate(destroyEffect, transform.position, Quaternion.identity);
            float effectTime = effect.GetComponent<ParticleSystem>().main.duration;
            Destroy(effect, effectTime);
        }

        // Only the owner creates the replacement slot; other clients skip it.
        if(assignedTo && PV.IsMine)
        {
            GameObject.FindWithTag("Manager").GetComponent<NetworkFunctions>().CreateActionPoint("ExpansionSlot", transform.position, assignedTo.PV.ViewID);
        }

        state = BuildingState.None;
    }

    public void OnExpansionHealth(float value)
    {
        if(ExpansionHealth != null)
            ExpansionHealth(value);
    }

    [PunRPC]
    public void RPC_SetupExpansionReferences(int assignedToID)
    {
        // Each receiving client looks up the building by its PhotonView id and records this
        // expansion through AddExpansion.
        PhotonView.Find(assignedToID).gameObject.GetComponent<Building>().AddExpansion(this);
    }

    [PunRPC]
    public void RPC_DamageExpansion(int amount)
    {
        health -= amount;
        if (health <= 0)
        {
            state = BuildingState.Destroyed;
        }
        OnExpansionHealth(health);
    }

}
