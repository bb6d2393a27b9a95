/*
 * Holds a building's stored resources and keeps every client's copy in step by running each add or
 * remove as an RPC on all clients, then raising the building's ResourcesChanged with its
 * buildingType.
 */
using UnityEngine;
using Photon.Pun;

//Component for resources
public class BuildingResources : MonoBehaviourPun
{
    private Building assignedTo;

    public ResourcesAmount Resources;

    protected PhotonView PV;

    private void Start()
    {
        assignedTo = gameObject.GetComponent<Building>();
        PV = GetComponent<PhotonView>();

        // Storage starts empty on each client when the component starts.
        Resources = new ResourcesAmount(0);
    }

    public void AddResources(ResourcesAmount resources)
    {
        PV.RPC("RPC_AddResources", RpcTarget.All, resources);
    }

    public void RemoveResources(ResourcesAmount resources)
    {
        PV.RPC("RPC_RemoveResources", RpcTarget.All, resources);
    }

    [PunRPC]
    private void RPC_AddResources(ResourcesAmount resources)
    {
        // An add is all or nothing: it applies only when the sum still fits the building's
        // capacity, and otherwise the whole amount is dropped.
        if(assignedTo.GetResourcesCapacity() >= resources + GetResources())
        {
            Resources = Resources + resources;

            assignedTo.OnResourcesChanged(assignedTo.buildingType);
        }
    }

    [PunRPC]
    private void RPC_RemoveResources(ResourcesAmount resources)
    {
        // Each field is clamped at zero after the subtraction, e.g. 30 wood minus 50 gives -20 and
        // is stored as 0.
        Resources = Resources - resources;

        if(Resources.wood < 0)
        {
            Resources.wood = 0;
        }
        if(Resources.shield < 0)
        {
            Resources.shield = 0;
        }
        if(Resources.sword < 0)
        {
            Resources.sword = 0;
        }
        if(Resources.axe < 0)
        {
            Resources.axe = 0;
        }
        assignedTo.OnResourcesChanged(assignedTo.buildingType);
    }

    public int GetResource(Resource res)
    {
        return Resources.GetResource(res);
    }

    private void ChangeResourcesUI()
    {
        //Broadcast event for change..
        assignedTo.OnResourcesChanged(assignedTo.buildingType);
    }

    public ResourcesAmount GetResources()
    {
        return Resources;
    }
    
}
