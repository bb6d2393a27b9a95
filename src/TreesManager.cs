/*
 * Makes terrain trees removable one by one across the network. Start copies the terrain's tree
 * instances into a list and creates one TreeInfo object per instance, keyed by its list index.
 * Prototypes 0, 1 and 3 get a capsule collider tagged Tree; the rest are tagged Bush. RemoveTree
 * sends an RPC so every client drops the same index from both lists and writes the shorter array
 * back to the terrain. OnDestroy restores the array saved at startup.
 */
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

public class TreesManager : MonoBehaviour
{
    public TerrainData terrain;
    public GameObject particles;
    List<TreeInstance> treeInstances = new List<TreeInstance>();
    List<TreeInfo> treeInfos = new List<TreeInfo>();
    TreeInstance[] originalTrees;

    PhotonView PV;

    void Start()
    {
        PV = GetComponent<PhotonView>();

        GameObject instancesContainner = new GameObject();
        instancesContainner.transform.position = new Vector3(0, 1000, 0);

        originalTrees = terrain.treeInstances;

        int nrOfInstances = 0;

        foreach (TreeInstance treeInstance in terrain.treeInstances)
        {
            treeInstances.Add(treeInstance);

            //Creating Tree Manager
            GameObject g = new GameObject();
            g.transform.parent = instancesContainner.transform;

            TreeInfo treeInfo = g.AddComponent<TreeInfo>();
            treeInfo.SetupParams(nrOfInstances, 100, this, particles);
            treeInfos.Add(treeInfo);

            //Collider
            if (treeInstance.prototypeIndex == 0 || treeInstance.prototypeIndex == 1 || treeInstance.prototypeIndex == 3)
            {
                CapsuleCollider capsuleCollider = g.AddComponent<CapsuleCollider>();
                capsuleCollider.center = new Vector3(
                            treeInstance.position.x * terrain.size.x,
                            treeInstance.position.y * terrain.size.y + 5,
                            treeInstance.position.z * terrain.size.z);

                capsuleCollider.radius = 0.4f;
                capsuleCollider.height = 10f;
                capsuleCollider.isTrigger = false;
                g.tag = "Tree";
            }
            else
                g.tag = "Bush";

            nrOfInstances++;
        }
        Debug.Log(nrOfInstances);
    }

    public void RemoveTree(int index)
    {
        PV.RPC("RPC_RemoveTree", RpcTarget.All, new object[]{ index });
    }

    private void OnDestroy()
    {
        terrain.treeInstances = originalTrees;
    }

    [PunRPC]
    void RPC_RemoveTree(int index)
    {
        if (index < 0 || index >= treeInstances.Count || index >= treeInfos.Count)
            return;

        // Removal shifts every later entry down one place, so each later TreeInfo's stored ID no
        // longer matches its index and is set to -1.
        for (int i = index + 1; i < treeInfos.Count; i++)
        {
            treeInfos[i].SetTreeInstanceID(-1);
        }

        // The removed tree's ID would now name the next tree; -1 makes a later RemoveTree of it
        // do nothing. Its collider goes on every client, as on the one that felled it.
        treeInfos[index].treeInstanceID = -1;
        Destroy(treeInfos[index].gameObject, 1.0f);
        treeInstances.RemoveAt(index);
        treeInfos.RemoveAt(index);

        terrain.treeInstances = treeInstances.ToArray();
    }
}
