/*
 * Lets a player in range spend resources to turn this spot into a town center. Start takes the
 * spot's team from the network instantiation data and reads the price from the blue prefab's Price
 * text. A left click checks the player's resources and charges them once, then spawns the red or
 * blue town center over the network and removes the spot.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Photon.Pun;

public class BuildSpot : Interactable
{
    [SerializeField] private GameObject townCenterBlue;
    [SerializeField] private GameObject townCenterRed;
    private bool used = false;

    void Start()
    {
        PV = GetComponent<PhotonView>();
        if(PV.InstantiationData != null)
        {
            // object.Equals also compares the boxed types, so only an int 0 or the enum value
            // Team.BLUE choose blue; any other first value, such as Team.RED, gives red.
            if(object.Equals(PV.InstantiationData[0], 0) || object.Equals(PV.InstantiationData[0], Team.BLUE))
            {
                team = Team.BLUE;
            }
            else
               team = Team.RED;

        }

        RegisterActionPointManagers();
        // The price text holds four '^'-separated integers in wood, shield, sword, axe order, e.g.
        // "200^50^0^0" becomes ResourcesAmount(200, 50, 0, 0); fewer than four parts or a
        // non-number throws here.
        string[] prices = townCenterBlue.transform.Find("Price").GetComponent<Text>().text.Split('^');
        ResourcesAmount price = new ResourcesAmount(int.Parse(prices[0]), int.Parse(prices[1]), int.Parse(prices[2]), int.Parse(prices[3]));

        isActive = true;
        if (townCenterBlue.transform.Find("Image").GetComponent<Image>())
            optionList.Add(new Tuple<GameObject, ResourcesAmount>(townCenterBlue, price));
    }

    void Update()
    {
        if(playerInInteraction)
        {
            ProcessInput();            
        }
    }

    protected override void OnTriggerEnter(Collider other) {
        base.OnTriggerEnter(other);

        if(playerInInteraction)
        {
            OnShowInformationWindow(optionList[optionListIndex]);
            OnShowMouseWindowUI(false, true, false);
        }

    }

    protected override void MouseWheelUP()
    {
        if(playerInInteraction)
        {
            OnShowInformationWindow(optionList[optionListIndex]);
        }
    }
    
    protected override void MouseWheelDOWN()
    {
        if(playerInInteraction)
        {
            OnShowInformationWindow(optionList[optionListIndex]);
        }
    }

    protected override void OnLMBPress() {
        if(!playerInInteraction)
            return;

        PlayerResources resources = playerInInteraction.gameObject.GetComponent<PlayerResources>();

        // used lets the spot be bought only once, even if more clicks arrive before it is gone.
        if(resources.GetResources() >= optionList[optionListIndex].Item2 && !used)
        {
            used = true;
            resources.RemoveResources(optionList[optionListIndex].Item2);
            GameObject objectToBuild = team == Team.RED ? townCenterRed : townCenterBlue;
            Build(objectToBuild);
            
            OnHideInformationWindow();
            playerInInteraction.gameObject.GetComponent<PlayerCombat>().InputEnabled(true);
        }
    }

    public void OnDestroy()
    {
        if(playerInInteraction)
            playerInInteraction.gameObject.GetComponent<PlayerWeapons>().InputEnabled(true);
        playerInInteraction = null;
    }

    private void Build(GameObject objectToBuild)
    {
        // The building appears at this spot's position under the same parent, then the spot itself
        // is removed through its PhotonView.
        PhotonView buildSpotView = gameObject.GetComponent<PhotonView>();

        networkFunctions.CreateBuilding(objectToBuild, transform.position, "VillageBuildings", transform.parent);
        networkFunctions.DestroyObject(buildSpotView);
    }
}
