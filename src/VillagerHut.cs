/*
 * A small building that rises out of the ground after placement and then stands idle, producing
 * nothing. On the owning client it links itself to a superior building, and it is destroyed
 * locally once its state becomes Destroyed.
 */
using Photon.Pun;
using UnityEngine;

public class VillagerHut : Building
{
    Vector3 deltaY;


    private void Awake()
    {
        objectAttachedTo = this.gameObject;
        PV = GetComponent<PhotonView>();
    }

    protected override void Start()
    {
        buildingName = "VillagerHut";                                                     // set the name of this building
        healthPoints = 200;                                                                // start counting health from 200
        woodProduction = 0;                                                                 // amount of resources generated in PTU
        shieldProduction = 0;
        swordProduction = 0;
        axeProduction = 0;
        goalYPosition = 2.2f;                                                               // used to build fancy buildings -_-
        height = 3;

        deltaY = (height / buildTime) * Vector3.up;
        // Sunk by its height alone, 3 units, without adding goalYPosition as the town center does.
        objectAttachedTo.transform.position -= new Vector3(0.0f, height, 0.0f);

        // Only the owner picks the superior building and registers as its inferior, so the link is
        // made once, not on every client.
        if (PV.IsMine)
        {
            AssignSuperior();
            superiorBuilding.AddInferiorBuilding(this);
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


            case BuildingState.Destroyed:
                Destroy(this.gameObject);
                break;

            case BuildingState.Stand:
                break;

        }
    }



    public override ResourcesAmount GetExpansionPrice(Resource typeOfExpansion)
    {
        // Expansions cost nothing here.
        return new ResourcesAmount(0);
    }
}
