/*
 * Wraps Photon network calls that spawn and remove shared objects, and handles the local player's
 * death and respawn cycle. Building, expansion and action-point creation instantiate prefabs from
 * Resources over the network, then send RPCs that link the new objects to their owners by view ID.
 * Destruction and player despawn go out as RPCs to all clients, and only the owning client
 * performs the network destroy. Resource boxes are created only on the master client.
 * DespawnPlayer records the team, equipment and death count, which SpawnPlayer and
 * GetPlayerEquipment read later.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Photon.Pun;
using Photon;

public class NetworkFunctions : MonoBehaviourPun
{
    PhotonView PV;
    GameManager gameManager;

    //Player Respawn Data
    Team playerTeam;
    EquipmentInfo playerEquipment;
    int playerDeathCount = 0;

    private void Start()
    {
        PV = GetComponent<PhotonView>();
        gameManager = GetComponent<GameManager>();
        // Registering ResourcesAmount as a custom Photon type under a one-byte code lets it travel
        // as an RPC argument, as RPC_CreateBox requires. Every client must register the same code.
        ExitGames.Client.Photon.PhotonPeer.RegisterType(typeof(ResourcesAmount), (byte)'A', ResourcesAmount.Serialize, ResourcesAmount.Deserialize);

    }

    //Create buildings
    public void CreateBuilding(GameObject objectToBuild, Vector3 position, string path, Transform parent = null, object[] data = null)
    {
        // The prefab is loaded from a Resources folder built from the path argument and the passed
        // object's name, so the prefab must exist there under that name.
        GameObject building = PhotonNetwork.Instantiate(System.IO.Path.Combine("Prefabs/Buildings/" + path, objectToBuild.name), position, Quaternion.identity, 0, data);

        PhotonView buildingsPV = building.GetComponent<PhotonView>();

        Transform actionPoints = building.transform.Find("ActionPoints")?.transform;
        // Parenting is a local transform change and happens only on this client.
        if (parent)
        {
            building.transform.parent = parent;
        }

        if (!actionPoints)
            return;

        // A marker under ActionPoints gets a networked action point only if a prefab with the
        // marker's name exists in Prefabs/ActionPoints; other markers are skipped. The RPC hands
        // all clients the building's view ID.
        for (int i = 0; i < actionPoints.childCount; i++)
        {
            Transform AP = actionPoints.GetChild(i).transform;
            if (Resources.Load<GameObject>("Prefabs/ActionPoints/" + AP.gameObject.name) == null)
                continue;

            GameObject actionPoint = PhotonNetwork.Instantiate(System.IO.Path.Combine("Prefabs/ActionPoints/", AP.gameObject.name), AP.position, Quaternion.identity, 0);
            actionPoint.transform.SetParent(AP);
            actionPoint.GetComponent<PhotonView>().RPC("RPC_SetupAPReferences", RpcTarget.All, new object[] { buildingsPV.ViewID });
        }
    }

    public void DestroyObject(PhotonView photonView)
    {
        // Sent to all clients because only the owner of a view may network-destroy it;
        // RPC_DestroyObject returns on the other clients.
        PV.RPC("RPC_DestroyObject", RpcTarget.All, new object[] { photonView.ViewID });

    }

    public void CreateExpansion(string prefabName, Vector3 position, int assignedToID)
    {
        GameObject expansion = PhotonNetwork.Instantiate(System.IO.Path.Combine("Prefabs/Buildings/Expansions/", prefabName), position, Quaternion.identity, 0);

        PhotonView expansionPV = expansion.GetComponent<PhotonView>();

        expansionPV.RPC("RPC_SetupExpansionReferences", RpcTarget.All, new object[] { assignedToID });
    }


    public void CreateBox(ResourcesAmount resources, Vector3 position)
    {
        // InstantiateSceneObject is limited to the master client, so other clients forward the
        // request by RPC. The four resource counts go as instantiation data in wood, shield,
        // sword, axe order.
        if (PhotonNetwork.IsMasterClient)
        {
            Debug.Log("Box res MC local" + resources.wood + " " + resources.shield + " " + resources.sword + " " + resources.axe);
            PhotonNetwork.InstantiateSceneObject(System.IO.Path.Combine("Prefabs", "ResourcesBox"), position, Quaternion.identity, 0, new object[] { resources.wood, resources.shield, resources.sword, resources.axe });
            return;
        }

        PV.RPC("RPC_CreateBox", RpcTarget.Others, new object[] { resources,position });
    }

    public void CreateActionPoint(string prefabName, Vector3 position, int assignedToID)
    {
        // The height is forced to 1 whatever the caller passes.
        position.y = 1;

        GameObject AP = PhotonNetwork.Instantiate(System.IO.Path.Combine("Prefabs/ActionPoints/", prefabName), position, Quaternion.identity, 0);

        GameObject building = PhotonView.Find(assignedToID).gameObject;

        // If the building has no ActionPoints child, this is null and the action point stays at
        // the scene root.
        Transform actionPointsT = building.GetComponent<Building>().transform.Find("ActionPoints")?.transform;

        AP.transform.SetParent(actionPointsT);

        PhotonView APPV = AP.GetComponent<PhotonView>();

        APPV.RPC("RPC_SetupAPReferences", RpcTarget.All, new object[] { assignedToID });
    }

    public void SpawnPlayer()
    {
        GameSetup gameSetup = GameObject.FindGameObjectWithTag("Manager").GetComponent<GameSetup>();
        Vector3 spawnPoint;

        // Any team other than BLUE spawns at a red point. Random.Range with ints excludes the
        // upper bound, so every index of the array can be chosen.
        if (playerTeam == Team.BLUE)
        {
            spawnPoint = gameSetup.blueSpawnPoints[Random.Range(0, gameSetup.blueSpawnPoints.Length)].position;
        }
        else
        {
            spawnPoint = gameSetup.redSpawnPoints[Random.Range(0, gameSetup.redSpawnPoints.Length)].position;
        }

        // The team goes along as instantiation data.
        PhotonNetwork.Instantiate(System.IO.Path.Combine("Prefabs/MainCharacter", "PaladinPhoton"), spawnPoint, Quaternion.identity, 0,new object[] { playerTeam });
        gameManager.RespawningPlayer(playerTeam, false);

    }

    /// <summary>
    /// Saves the team and equipment for the next spawn and counts the death. Drops the player's
    /// personal resources as a box where they fell, schedules a respawn unless the player is being
    /// destroyed, then despawns the player object on its owner.
    /// </summary>
    public void DespawnPlayer(GameObject player, Team playerTeam)
    {
        Debug.Log("Despawn");
        ResourcesAmount personalResources = player.GetComponent<PlayerResources>().GetResources();
        int playerViewID = player.GetComponent<PhotonView>().ViewID;
        bool shouldRespawn = !player.GetComponent<PlayerMovement>().playerDestroying;
        PlayerWeapons weapons = player.GetComponent<PlayerWeapons>();

        this.playerTeam = playerTeam;
        playerEquipment = weapons.GetEquipment();

        playerDeathCount++;

        CreateBox(personalResources, player.transform.position);

        if (shouldRespawn)
        {
            gameManager.RespawningPlayer(playerTeam, true);
            StartCoroutine(RespawnPlayer(playerDeathCount));
        }

        //RPC  Despawn Player
        PV.RPC("RPC_DespawnPlayer", RpcTarget.All, new object[] { playerViewID });

    }

    IEnumerator RespawnPlayer(int deathCount)
    {
        Debug.Log("Start Respawn");
        // The wait grows with each death: 3 seconds after the first and 9 after the third. The
        // count is the one passed in when the coroutine started.
        yield return new WaitForSeconds(deathCount * 3);
        Debug.Log("Respawning");
        SpawnPlayer();
    }

    public EquipmentInfo GetPlayerEquipment()
    {
        // Before any death this returns a fresh EquipmentInfo(10); after one, it returns the
        // equipment saved at the latest death.
        if (playerDeathCount == 0)
            return new EquipmentInfo(10);
        return playerEquipment;
    }

    [PunRPC]
    void RPC_DestroyObject(int viewID)
    {
        PhotonView photonView = PhotonView.Find(viewID);

        // Every client receives the RPC, but only the owner of the view destroys it, and
        // PhotonNetwork.Destroy then removes it everywhere.
        if (!photonView.IsMine)
            return;

        PhotonNetwork.Destroy(photonView.gameObject);
    }

    [PunRPC]
    void RPC_DespawnPlayer(int viewID)
    {
        Debug.Log("DespawnRPC");
        PhotonView photonView = PhotonView.Find(viewID);
        if (!photonView.IsMine)
            return;

        PhotonNetwork.Destroy(photonView.gameObject);
    }

    [PunRPC]
    void RPC_CreateBox(ResourcesAmount resources,Vector3 position)
    {
        // The RPC goes to Others, so when a non-master sends it the master client is among the
        // receivers and is the only one that acts.
        if(PhotonNetwork.IsMasterClient)
        {
            Debug.Log("Box res MC" + resources.wood + " " + resources.shield + " " + resources.sword + " " + resources.axe);
            PhotonNetwork.InstantiateSceneObject(Path.Combine("Prefabs", "ResourcesBox"), position, Quaternion.identity, 0, new object[] { resources.wood, resources.shield, resources.sword, resources.axe });
        }
        
    }

}
