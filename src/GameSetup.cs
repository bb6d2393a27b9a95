/*
 * Builds the shared map at match start, on the master client only. Start sorts the children of the
 * neutralVillages container by resource type, spawns the matching village prefab at each child,
 * then places one build spot per team, passing the team as spawn data. Other clients only cache
 * their components and receive these objects through Photon.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using Photon.Pun;

public class GameSetup : MonoBehaviourPun {

	public Transform[] blueSpawnPoints;
	public Transform[] redSpawnPoints;

	public GameObject TreeManagerPrefab;

	[SerializeField]
	private GameObject buildSpotPrefab;

	[SerializeField]
	private GameObject neutralVillageShieldPrefab;

	[SerializeField]
	private GameObject neutralVillageSwordPrefab;

	[SerializeField]
	private GameObject neutralVillageAxePrefab;

	[SerializeField]
	private Transform buildSpotBlue;

	[SerializeField]
	private Transform buildSpotRed;

	[SerializeField]
	private GameObject neutralVillages;
	private List<Transform> neutrallVillagesShield = new List<Transform>();
	private List<Transform> neutrallVillagesSword = new List<Transform>();
	private List<Transform> neutrallVillagesAxe = new List<Transform>();

	private NetworkFunctions networkFunctions;
	private PhotonView PV;
	// Use this for initialization
	void Start() {
		networkFunctions = GetComponent<NetworkFunctions>();
		PV = GetComponent<PhotonView>();
		// Only the master spawns, so each object exists once in the room, not once per client.
		if(!PhotonNetwork.IsMasterClient)
		return;

		// Loaded from a Resources path built from the prefab's name and created as a room-owned
		// scene object.
		PhotonNetwork.InstantiateSceneObject(Path.Combine("Prefabs", TreeManagerPrefab.name),transform.position,Quaternion.identity,0);

		for(int i=0; i<neutralVillages.transform.childCount; i++) {
			NeutrallVillageBuildInfo neutralVillage = neutralVillages.transform.GetChild(i).GetComponent<NeutrallVillageBuildInfo>();
			switch(neutralVillage.type) {
				// Wood and the catch-all type have no village prefab, so such children are logged
				// as errors and skipped.
				case Resource.WOOD:
				Debug.LogError("Incorrect type of neutral village");
				break;
				case Resource.SHIELD:
				neutrallVillagesShield.Add(neutralVillage.gameObject.transform);
				break;
				case Resource.SWORD:
				neutrallVillagesSword.Add(neutralVillage.gameObject.transform);
				break;
				case Resource.AXE:
				neutrallVillagesAxe.Add(neutralVillage.gameObject.transform);
				break;
				case Resource.ALL:
				Debug.LogError("Incorrect type of neutral village");
				break;
				default:
				break;
			}
		}
		
		SpawnNeutralVillages(neutrallVillagesShield, neutralVillageShieldPrefab);
		SpawnNeutralVillages(neutrallVillagesSword, neutralVillageSwordPrefab);
		SpawnNeutralVillages(neutrallVillagesAxe, neutralVillageAxePrefab);

		// The team in the data array tells each spawned build spot which side it belongs to.
		networkFunctions.CreateBuilding(buildSpotPrefab, buildSpotBlue.position, "", buildSpotBlue, new object[]{Team.BLUE});
		networkFunctions.CreateBuilding(buildSpotPrefab, buildSpotRed.position, "", buildSpotRed, new object[]{ Team.RED});

	}

    /// <summary>
    /// Spawns one copy of the given prefab at each marker, parented under that marker.
    /// </summary>
    void SpawnNeutralVillages(List<Transform> villagesTransforms, GameObject spawnGO) {
		foreach(Transform villageTransform in villagesTransforms) {
			networkFunctions.CreateBuilding(spawnGO, villageTransform.position,"NeutralBuildings",villageTransform, null);
		}
	}
}
