/*
 * A storage building that rises out of the ground and, on the owning client, links to a superior
 * building and raises that building's storage capacity by 1000. Once standing it runs the base
 * production routine each second, though all its own rates are zero.
 */
using Photon.Pun;
using UnityEngine;

public class Warehouse : Building
{
    Vector3 deltaY;
    private float timer;

    private void Awake()
    {
        PV = GetComponent<PhotonView>();

        objectAttachedTo = this.gameObject;
        buildingResources = this.gameObject.GetComponent<BuildingResources>();

    }

    protected override void Start()
    {
        buildingName = "Warehouse";                                                     // set the name of this building
        healthPoints = 500;                                                               // start counting health from 500   
        woodProduction = 0;                                                                 // amount of resources generated in PTU
        shieldProduction = 0;
        swordProduction = 0;
        axeProduction = 0;
        goalYPosition = 1;                                                                  // used to build fancy buildings -_-
        height = 7;

        deltaY = (height / buildTime) * Vector3.up;
        // Sunk by its full height of 7 units for the rise.
        objectAttachedTo.transform.position -= new Vector3(0.0f, height, 0.0f);

        // Only the owner raises the capacity, so the 1000 is added once rather than once per
        // client.
        if (PV.IsMine)
        {
            AssignSuperior();
            superiorBuilding.AddInferiorBuilding(this);
            superiorBuilding.UpgradeStorageCapacity(1000);
        }
        actionPoints.ForEach(AP => AP.SetActive(true));

        OnBuildingHealth(0);
        buildingGUIManager.HealthBarBounds(healthPoints);
        base.Start();
    }

    private void Update()
    {
        switch (buildingState)
        {
            case BuildingState.Building:
                BuildingProcess(deltaY);
                break;


            case BuildingState.Stand:
                timer += Time.deltaTime;
                if (timer >= 1)
                {
                    ResourcesProduction();
                    timer = 0;
                }
                break;

            case BuildingState.Destroyed:
                // Removed with the local Destroy, not PhotonNetwork.Destroy as the town center
                // uses.
                Destroy(this.gameObject);
                break;



        }
    }




    public override ResourcesAmount GetExpansionPrice(Resource typeOfExpansion)
    {
        // Expansions are free.
        return new ResourcesAmount(0);
    }
}
