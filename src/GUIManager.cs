/*
 * Drives the in-game HUD from events raised elsewhere. Awake finds every widget by name under the
 * object tagged MainCanvas, sets health to full and progress to zero, and hides the popup windows.
 * The Register methods then attach private handlers to events on the player, villager action
 * points, the town center, interactables and the game manager. Each handler writes numbers,
 * sprites or visibility into the cached widgets. Register calls must come after Awake, because the
 * handlers use the references it fills.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class GUIManager : MonoBehaviour
{
    GameObject player;

    //Canvas
    Canvas canvas;

    //TeamResources
    GameObject teamResources;
    Text teamWood;
    Text teamShield;
    Text teamSword;
    Text teamAxe;

    //PersonalResources
    GameObject personalResources;
    Text personalWood;
    Text personalShield;
    Text personalSword;
    Text personalAxe;

    //PlayerInfo
    GameObject playerInfo;
    Image healthSlider;
    /// <summary>
    /// Index 0 holds the shield group root, and indexes 1 to 3 hold its level icons, filled in
    /// Awake. The sword and axe arrays use the same layout.
    /// </summary>
    GameObject[] shield = new GameObject[4];
    Text shieldAmount;
    GameObject[] sword = new GameObject[4];
    Text swordAmount;
    GameObject[] axe = new GameObject[4];
    Text axeAmount;

    //MouseWindow
    GameObject mouseWindow;
    GameObject mouseWB;
    GameObject mouseLB;
    GameObject mouseRB;

    //InformationWindow
    GameObject informationWindow;
    Text informationWindowText;

    //CostWindow
    GameObject costWindow;
    Text woodCost;
    Text shieldCost;
    Text swordCost;
    Text axeCost;

    //OptionsWindow
    GameObject optionWindow;
    Image optionWindowImage;

    //CreateWindow
    GameObject createWindow;
    Slider progres;
    /// <summary>
    /// One RawImage per child of SlotsWindow, in child order; ChangeCreationQueueSize lights them
    /// from the front.
    /// </summary>
    List<RawImage> slots = new List<RawImage>();
    GameObject slotsWindow;

    //ExitWindow
    GameObject exitWindow;

    private void Awake()
    {
        //Canvas
        this.canvas = GameObject.FindGameObjectWithTag("MainCanvas").GetComponent<Canvas>();

        //MouseWindow
        mouseWindow = this.canvas.transform.Find("MouseWindow").gameObject;
        mouseLB = mouseWindow.transform.Find("MouseLB").gameObject;
        mouseRB = mouseWindow.transform.Find("MouseRB").gameObject;
        mouseWB = mouseWindow.transform.Find("MouseWB").gameObject;

        //ExitWindow
        exitWindow = canvas.transform.Find("ExitWindow").gameObject;

        //InformationWindow
        informationWindow = this.canvas.transform.Find("InformationWindow").gameObject;
        informationWindowText = informationWindow.transform.Find("Text").GetComponent<Text>();

        //OptionsWindow
        optionWindow = informationWindow.transform.Find("OptionsWindow").gameObject;
        optionWindowImage = optionWindow.transform.Find("Image").GetComponent<Image>();

        //CreateWindow
        createWindow = informationWindow.transform.Find("CreateWindow").gameObject;
        progres = createWindow.transform.Find("Progress").GetComponent<Slider>();
        slotsWindow = createWindow.transform.Find("SlotsWindow").gameObject;
        // The slot count follows the scene: each child of SlotsWindow becomes one queue slot.
        for (int i = 0; i < slotsWindow.transform.childCount; i++)
        {
            var image = slotsWindow.transform.GetChild(i).GetComponent<RawImage>();
            slots.Add(image);
        }

        //CostWindow
        costWindow = informationWindow.transform.Find("CostInfo").gameObject;
        // The cost, team and personal panels share one layout: one child per resource with an
        // Ammount text under it.
        woodCost = costWindow.transform.Find("Wood/Ammount").GetComponent<Text>();
        shieldCost = costWindow.transform.Find("Shield/Ammount").GetComponent<Text>();
        swordCost = costWindow.transform.Find("Sword/Ammount").GetComponent<Text>();
        axeCost = costWindow.transform.Find("Axe/Ammount").GetComponent<Text>();

        //TeamResources
        teamResources = this.canvas.transform.Find("TeamResources").gameObject;
        teamWood = teamResources.transform.Find("Resources/Wood/Ammount").GetComponent<Text>();
        teamShield = teamResources.transform.Find("Resources/Shield/Ammount").GetComponent<Text>();
        teamSword = teamResources.transform.Find("Resources/Sword/Ammount").GetComponent<Text>();
        teamAxe = teamResources.transform.Find("Resources/Axe/Ammount").GetComponent<Text>();

        //PersonalResources
        personalResources = this.canvas.transform.Find("PersonalResources").gameObject;
        personalWood = personalResources.transform.Find("Resources/Wood/Ammount").GetComponent<Text>();
        personalShield = personalResources.transform.Find("Resources/Shield/Ammount").GetComponent<Text>();
        personalSword = personalResources.transform.Find("Resources/Sword/Ammount").GetComponent<Text>();
        personalAxe = personalResources.transform.Find("Resources/Axe/Ammount").GetComponent<Text>();

        //PlayersInformation
        playerInfo = this.canvas.transform.Find("PlayerInfo").gameObject;
        healthSlider = playerInfo.transform.Find("PlayerHealth/HealthSlider").GetComponent<Image>();
        shield[0] = playerInfo.transform.Find("Shield").gameObject;
        // The last child of each group is its amount text, and every child before it is a level
        // icon. With four children, children 0 to 2 go to shield[1] to shield[3] and child 3 is
        // the text. More than four children would run past the four-slot array.
        shieldAmount = shield[0].transform.GetChild(shield[0].transform.childCount - 1).GetComponent<Text>();
        for (int i = 0; i < shield[0].transform.childCount - 1; i++)
        {
            shield[i + 1] = shield[0].transform.GetChild(i).gameObject;
        }

        sword[0] = playerInfo.transform.Find("Sword").gameObject;
        swordAmount = sword[0].transform.GetChild(sword[0].transform.childCount - 1).GetComponent<Text>();
        for (int i = 0; i < sword[0].transform.childCount - 1; i++)
        {
            sword[i + 1] = sword[0].transform.GetChild(i).gameObject;
        }

        axe[0] = playerInfo.transform.Find("Axe").gameObject;
        axeAmount = axe[0].transform.GetChild(axe[0].transform.childCount - 1).GetComponent<Text>();
        for (int i = 0; i < axe[0].transform.childCount - 1; i++)
        {
            axe[i + 1] = axe[0].transform.GetChild(i).gameObject;
        }

        // A fill of 1 shows a full bar until the first health event arrives.
        healthSlider.fillAmount = 1;
        progres.value = 0;

        // The create and cost windows sit under the information window, so hiding it hides them
        // too.
        optionWindow.SetActive(false);
        informationWindow.SetActive(false);
        mouseWindow.SetActive(false);
        exitWindow.SetActive(false);
    }

    /// <summary>
    /// Keeps the player and subscribes to its health, equipment, active-weapon and
    /// personal-resource events. The player must carry PlayerHealth, PlayerWeapons and
    /// PlayerResources, or GetComponent returns null and the subscription throws.
    /// </summary>
    public void RegisterPlayer(GameObject player)
    {

        this.player = player;
        player.GetComponent<PlayerHealth>().HealthUIChange += ChangeHealthUIPlayer;
        PlayerWeapons playerWeapons = player.GetComponent<PlayerWeapons>();
        playerWeapons.EquipmentUIChange += ChangeUIPlayerEquipment;
        playerWeapons.WeaponUIChange += ChangeActiveWeapon;
        player.GetComponent<PlayerResources>().ResourceUIChange += ChangeUIPlayerResources;
    }

    /// <summary>
    /// Action-point events drive the creation panel: its progress bar, its queue slots and its
    /// visibility.
    /// </summary>
    public void RegisterVillagersAP(VillagersAP villagerAP)
    {
        villagerAP.CreatingProgress += ChangeCreatingProgress;
        villagerAP.CreationQueueSize += ChangeCreationQueueSize;
        villagerAP.SetCreationWindowActive += SetCreationWindowActive;
    }

    public void RegisterMainBuilding(TownCenter townCenter)
    {
        townCenter.TeamResourcesChange += ChangeUITeamResources;
    }

    /// <summary>
    /// Interactables toggle both the information popup and the mouse-button hint.
    /// </summary>
    public void RegisterActionPointHandlers(Interactable actionPoint)
    {
        actionPoint.ShowInformationWindow += ShowInformationWindow;
        actionPoint.HideInformationWindow += HideInformationWindow;

        actionPoint.ShowMouseWindowUI += ShowMouseWindow;
        actionPoint.HideMouseWindowUI += HideMouseWindow;
    }

    public void RegisterExitWindowHandlers(GameManager gameManager)
    {
        gameManager.ShowExitWindow += ShowExitWindow;
    }

    void ShowExitWindow(bool show)
    {
        exitWindow.SetActive(show);
    }

    /// <summary>
    /// health is used directly as a fill fraction, so 0.35 fills 35 percent of the bar; Unity
    /// clamps fillAmount to the 0 to 1 range.
    /// </summary>
    void ChangeHealthUIPlayer(float health)
    {
        Debug.Log("GUI Health "+health);
        healthSlider.fillAmount = health;
    }

    void ChangeUIPlayerResources(ResourcesAmount resources)
    {
        personalWood.text = resources.wood.ToString();
        personalShield.text = resources.shield.ToString();
        personalSword.text = resources.sword.ToString();
        personalAxe.text = resources.axe.ToString();
    }

    /// <summary>
    /// Each team text reads amount over capacity; for example, 40 wood with a capacity of 100 shows
    /// "40 / 100".
    /// </summary>
    void ChangeUITeamResources(ResourcesAmount amount, ResourcesAmount capacity)
    {
        teamWood.text = amount.wood.ToString() + " / " + capacity.wood.ToString();
        teamShield.text = amount.shield.ToString() + " / " + capacity.shield.ToString();
        teamSword.text = amount.sword.ToString() + " / " + capacity.sword.ToString();
        teamAxe.text = amount.axe.ToString() + " / " + capacity.axe.ToString();

    }

    void ChangeUIPlayerEquipment(EquipmentInfo eq)
    {
        // Here only the shield group's visibility follows the amount; ChangeActiveWeapon switches
        // the sword and axe groups.
        shield[0].SetActive(eq.shieldAmount > 0 ? true : false);

        shieldAmount.text = eq.shieldAmount.ToString();
        swordAmount.text = eq.swordAmount.ToString();
        axeAmount.text = eq.axeAmount.ToString();

        // Only the icon whose index equals the level stays on: shieldLevel 2 shows shield[2] and
        // hides 1 and 3. A level of 0, or above 3, hides all three icons.
        for (int i = 1; i < 4; i++)
        {
            shield[i].SetActive(i == eq.shieldLevel);
            sword[i].SetActive(i == eq.swordLevel);
            axe[i].SetActive(i == eq.axeLevel);
        }


    }

    void ChangeCreatingProgress(float progres)
    {
        this.progres.value = progres;
    }

    void ChangeCreationQueueSize(int size)
    {
        // The first size slots are enabled and the rest disabled. Size 3 with five slots lights
        // slots 0 to 2, and a size of zero or less lights none.
        for (int i = 0; i < slots.Count; i++)
        {
            slots[i].enabled = i < size ? true : false;
        }
    }

    void SetCreationWindowActive(bool active)
    {
        createWindow.SetActive(active);
    }

    /// <summary>
    /// weapon 0 shows the axe group, 1 shows the sword group, and any other value hides both; the
    /// shield group is left as it is.
    /// </summary>
    void ChangeActiveWeapon(int weapon)
    {
        axe[0].SetActive(weapon == 0);
        sword[0].SetActive(weapon == 1);
    }

    /// <summary>
    /// Item1 supplies the UI object: its Image child gives the sprite and its optional InfoText
    /// child gives the text. Item2 is the cost.
    /// </summary>
    void ShowInformationWindow(System.Tuple<GameObject, ResourcesAmount> info)
    {
        GameObject actionPointUIReferences = info.Item1;
        ResourcesAmount cost = info.Item2;

        informationWindow.SetActive(true);
        optionWindow.SetActive(true);

        optionWindowImage.sprite = actionPointUIReferences.transform.Find("Image").GetComponent<Image>().sprite;
        // The null-conditional skips a missing InfoText, leaving the text null and the field
        // blank; a missing Image child instead throws on the line above.
        informationWindowText.text = actionPointUIReferences.transform.Find("InfoText")?.GetComponent<Text>().text;

        // Relies on the comparison operator that ResourcesAmount defines. When it holds, the cost
        // panel is hidden and the cost fields keep their old values.
        if (cost < 0)
        {
            costWindow.SetActive(false);
            return;
        }


        costWindow.SetActive(true);
        woodCost.text = cost.wood.ToString();
        shieldCost.text = cost.shield.ToString();
        swordCost.text = cost.sword.ToString();
        axeCost.text = cost.axe.ToString();
    }

    /// <summary>
    /// The option, create and cost windows under it are hidden with it but keep their own active
    /// flags for the next show.
    /// </summary>
    void HideInformationWindow()
    {
        informationWindow.SetActive(false);
    }

    /// <summary>
    /// The parameters run wheel, left, right, unlike the field order, and each flag shows only its
    /// own button hint.
    /// </summary>
    void ShowMouseWindow(bool WB, bool LB, bool RB)
    {
        this.mouseWindow.SetActive(true);
        this.mouseLB.SetActive(LB);
        this.mouseRB.SetActive(RB);
        this.mouseWB.SetActive(WB);
    }

    void HideMouseWindow()
    {
        this.mouseWindow.SetActive(false);
    }
}
