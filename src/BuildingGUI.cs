/*
 * Shows a building's health bar and stored resources on its own world canvas. Awake finds the
 * child Canvas with an optional HealthBar slider and Resources panel, then subscribes to the
 * Building's BuildingHealth and ResourcesChanged events and registers itself with the building.
 * After that the building's events drive every update, with the resource numbers read from the
 * BuildingResources on the same object.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuildingGUI : MonoBehaviour
{
    private Canvas canvasBuilding;
    private Slider healthBar;
    private GameObject resourcesPanelBuilding;
    private Text woodBuilding;
    private Text shieldBuilding;
    private Text swordBuilding;
    private Text axeBuilding;
    
    private Building attachedTo;
    private BuildingResources buildingResources;

    void Awake()
    {
        attachedTo = gameObject.GetComponent<Building>();
        buildingResources = gameObject.GetComponent<BuildingResources>();

        canvasBuilding = transform.Find("Canvas").GetComponent<Canvas>();

        // The null-conditional lookup leaves healthBar or the panel null when the child is
        // missing, and the handlers below then do nothing for it.
        healthBar = canvasBuilding.transform.Find("HealthBar")?.GetComponent<Slider>();
        resourcesPanelBuilding = canvasBuilding.transform.Find("Resources")?.gameObject;
        
        if(resourcesPanelBuilding != null)
        {
            woodBuilding = resourcesPanelBuilding?.transform.Find("Wood/Amount").GetComponent<Text>();
            shieldBuilding = resourcesPanelBuilding?.transform.Find("Shield/Amount")?.GetComponent<Text>();
            swordBuilding = resourcesPanelBuilding?.transform.Find("Sword/Amount")?.GetComponent<Text>();
            axeBuilding = resourcesPanelBuilding?.transform.Find("Axe/Amount")?.GetComponent<Text>();
        }

        attachedTo.BuildingHealth += BuildingHealth;
        attachedTo.ResourcesChanged += ResourcesChangedAboveBuilding; 

        attachedTo.AssignBuildingGUIManager(this);
    }

    private void BuildingHealth(float value)
    {
        if(!healthBar)
        {
            return;
        }

        healthBar.gameObject.SetActive(true);
        healthBar.value = value;

        if(!resourcesPanelBuilding)
        {
            return;
        }

        // The panel is shown only when the health value is at least 0.95 and is hidden otherwise,
        // e.g. at the start of construction when BuildingProcess reports 0.
        if(value >= 0.95)
        {
            resourcesPanelBuilding.SetActive(true);
        }
        else
        {
            resourcesPanelBuilding.SetActive(false);
        }
    }

    public void HealthBarBounds(int max, int min = 0)
    {
        // Sets the slider range to match the values the building reports; it needs the HealthBar
        // child.
        healthBar.minValue = min;
        healthBar.maxValue = max;
    }

    private void ResourcesChangedAboveBuilding(Resource res) {
        if(resourcesPanelBuilding == null)
            return;
            
        // Wood is refreshed on every event, other labels only for their own resource or all three
        // for ALL, so WOOD or NONE update wood alone.
        woodBuilding.text = buildingResources.GetResource(Resource.WOOD).ToString();        
        switch(res) {
            case Resource.SHIELD:
                shieldBuilding.text = buildingResources.GetResource(Resource.SHIELD).ToString();
                break;
            case Resource.SWORD:
                swordBuilding.text = buildingResources.GetResource(Resource.SWORD).ToString();
                break;
            case Resource.AXE:
                axeBuilding.text = buildingResources.GetResource(Resource.AXE).ToString();
                break;
            case Resource.ALL:
                shieldBuilding.text = buildingResources.GetResource(Resource.SHIELD).ToString();
                swordBuilding.text = buildingResources.GetResource(Resource.SWORD).ToString();
                axeBuilding.text = buildingResources.GetResource(Resource.AXE).ToString();
                break;
        }

    }
}
