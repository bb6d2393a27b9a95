/*
 * An expansion that rises out of the ground while it is built, showing its progress as health.
 * Once it is standing, it hands a fixed amount of one resource to its assigned building on each
 * profit call. SetParameters sinks the object by goalYPosition + height before building starts.
 * Update then raises it until it reaches goalYPosition.
 */
using UnityEngine;
using Photon.Pun;

public class ResourceExpansion : Expansion
{
    public Resource resource;
    private Vector3 deltaY;
    private const float height = 3.0f;
    private const float goalYPosition = 2.5f;
    
    // Start is called before the first frame update
    protected override void Start()
    {
        base.Start();
        // Rise speed covers the sunk distance in buildTime, e.g. 5.5 / 10 = 0.55 units per second.
        deltaY = (goalYPosition + height) / buildTime * Vector3.up;
        // The health bar starts empty and fills as the expansion rises.
        expansionGUI.HealthBarBounds(health, 0);
        OnExpansionHealth(0.0f);
    }

    private void Update() {
        switch(state)
        {
            case BuildingState.Stand:
                break;
            case BuildingState.Building:
                gameObject.transform.position += deltaY * Time.deltaTime;
                // Progress is the sunk distance already covered. With a total of 5.5, y = -3 gives
                // (5.5 - 5.5) / 5.5 = 0, y = -0.25 gives 0.5, and y = 2.5 gives 1.
                float precentageHPVisualiser = (goalYPosition + height - Mathf.Abs(gameObject.transform.position.y - goalYPosition)) / (goalYPosition + height);
                OnExpansionHealth(precentageHPVisualiser * health);
                // The last frame may carry it slightly past the goal; health is then set to full,
                // and the position is left as it is.
                if(gameObject.transform.position.y >= goalYPosition)
                {
                    state = BuildingState.Stand;
                    OnExpansionHealth(health);
                }
                break;
            case BuildingState.Destroyed:
                // Only the owner removes it from the network.
                if(PV.IsMine)
                    PhotonNetwork.Destroy(gameObject);
                break;
        }
    }

    public override void SetParameters(int buildTime, int production, Building building)
    {
        deltaY = (goalYPosition + height) / buildTime * Vector3.up;
        // Sinks the object so that its rise of 5.5 ends at y = 2.5 when it was placed at ground
        // level 0.
        gameObject.transform.position -= new Vector3(0, (goalYPosition + height), 0);
        base.SetParameters(buildTime, production, building);
    }

    // Just add resource generated form expansion to building assigned
    public override void ExpansionProfit()
    {
        // Produces nothing while it is still building or destroyed.
        if(state != BuildingState.Stand)
            return;
        assignedTo.AddResources(new ResourcesAmount(resource, profitAmount));
    }
}
