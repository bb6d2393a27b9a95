/*
 * A pickup box holding amounts of wood, shields, swords and axes, read from its Photon
 * instantiation data. When the client that owns a touching player sees the contact, it gives the
 * box's amounts to that player and asks all clients to remove the box; only the box's owner
 * actually destroys it.
 */
using UnityEngine;
using Photon.Pun;

public class ResourceBox : MonoBehaviourPun
{
    private ResourcesAmount boxResources;
    private PhotonView PV;

    private void Start() 
    {
        PV = GetComponent<PhotonView>();
        transform.position += new Vector3(0,0.3f,0);
        // The data is read in the order wood, shield, sword, axe, and each entry must be a boxed
        // int for the casts to succeed.
        if(PV.InstantiationData != null)
        {
            boxResources.wood   = (int)PV.InstantiationData[0];
            boxResources.shield = (int)PV.InstantiationData[1];
            boxResources.sword  = (int)PV.InstantiationData[2];
            boxResources.axe    = (int)PV.InstantiationData[3];
            Debug.Log("Box res " + boxResources.wood + " " + boxResources.shield + " " + boxResources.sword + " " + boxResources.axe);
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // Only the client that owns the touching player grants the resources, so each touch is
        // granted on one client.
        if(other.CompareTag("Player") && other.gameObject.GetPhotonView().IsMine)
        {
            // dodaj zasoby graczowi
            Debug.Log("Adding res");
            Debug.Log("Box res " + boxResources.wood + " " + boxResources.shield + " " + boxResources.sword + " " + boxResources.axe);
            other.gameObject.GetComponent<PlayerResources>().AddResources(boxResources);
            PV.RPC("RPC_DestroyBox", RpcTarget.All);
        }
    }

    [PunRPC]
    public void RPC_DestroyBox()
    {
        // Only the box owner may call PhotonNetwork.Destroy, so the RPC goes to all clients and
        // the owner carries it out.
        if(PV.IsMine)
        {
            PhotonNetwork.Destroy(gameObject);
        }
    }
    
}
