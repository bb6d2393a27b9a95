/*
 * Action points are trigger zones on buildings. While the local player stands inside one, its
 * scroll wheel and mouse buttons drive that point instead of the player's weapons. Interactable
 * records the player, turns off the player's weapon and combat input, and moves a wrapping option
 * index on each scroll step. It then calls hooks that each subclass overrides and raises events
 * for the GUI windows. Subclasses move resources, buy building upgrades, queue villagers, refill
 * or upgrade weapons, or build on an empty slot. The villager queue is kept on every client
 * through Photon RPCs, and only the master client spawns the villagers.
 */
using Photon.Pun;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;


/// <summary>
/// Parameterless signature used by the events that hide the information and mouse-hint windows.
/// </summary>
public delegate void OnChangeHandler();

/// <summary>
/// Subclasses must set activnessIndicator and call ProcessInput from their own Update; the building
/// is attached through AssignToBuilding or RPC_SetupAPReferences.
/// </summary>
public abstract class Interactable : MonoBehaviourPun
{
    /// <summary>
    /// Options the wheel cycles through, each a prefab paired with the price shown for it;
    /// optionListIndex selects one.
    /// </summary>
    protected List<Tuple<GameObject, ResourcesAmount>> optionList = new List<Tuple<GameObject, ResourcesAmount>>();
    protected int optionListIndex = 0;
    /// <summary>
    /// View of the locally owned player currently inside the trigger, or null; it gates input
    /// handling and window updates throughout.
    /// </summary>
    protected PhotonView playerInInteraction;

    /// <summary>
    /// assignedToID is set only by the int overload of AssignToBuilding, and is the building ID
    /// sent over the network when villagers or expansions are created.
    /// </summary>
    protected Building assignedTo;
    public int assignedToID;

    /// <summary>
    /// Starts false; while false, trigger entry is ignored and ProcessInput does nothing.
    /// </summary>
    protected bool isActive = false;

    protected Renderer activnessIndicator;


    protected NetworkFunctions networkFunctions;
    protected PhotonView PV;
    protected GUIManager UIManager;
    protected Team team;

    #region Events
    /// <summary>
    /// Raised only through the On... wrappers below, which skip the call when nothing is
    /// subscribed.
    /// </summary>
    public event Action<Tuple<GameObject, ResourcesAmount>> ShowInformationWindow;
    public event OnChangeHandler HideInformationWindow;

    /// <summary>
    /// Takes three flags, WB, LB and RB, in that order; each subclass passes the combination that
    /// fits its current menu.
    /// </summary>
    public event Action<bool,bool,bool> ShowMouseWindowUI;
    public event OnChangeHandler HideMouseWindowUI;
    #endregion

    /// <summary>
    /// Runs once per frame from a subclass Update. The index is moved before the wheel hook runs,
    /// so the hook already sees the new selection. With 3 options, scrolling down from index 2
    /// gives 0, and scrolling up from 0 gives 2.
    /// </summary>
    protected virtual void ProcessInput()
    {
        if (!playerInInteraction||!isActive) return;
        // Only the sign of the axis is used, so one frame with any scroll counts as a single step
        // whatever its size.
        float scroll = Input.GetAxis("Mouse ScrollWheel");

        int maximumOptionIndex = optionList.Count - 1;
        if (scroll < 0) 
        {
            optionListIndex = optionListIndex != maximumOptionIndex? optionListIndex+1 : 0;

            MouseWheelDOWN();
        }
        else if (scroll > 0) 
        {

            optionListIndex = optionListIndex != 0 ? optionListIndex-1 : maximumOptionIndex;
            MouseWheelUP();
        }
        // Both buttons are checked independently, so pressing both in one frame runs the left
        // handler first and then the right.
        if (Input.GetMouseButtonDown(0))
        {
            OnLMBPress();
        }
        if (Input.GetMouseButtonDown(1))
        {
            OnRMBPress();
        }

    }

    protected abstract void MouseWheelUP();
    protected abstract void MouseWheelDOWN();
    protected virtual void OnLMBPress() { }
    protected virtual void OnRMBPress() { }
    /// <summary>
    /// Needs an object tagged "Manager" that carries both GUIManager and NetworkFunctions;
    /// UIManager and networkFunctions stay null for subclasses that skip this call.
    /// </summary>
    protected virtual void RegisterActionPointManagers()
    {
        GameObject manager = GameObject.FindWithTag("Manager");
        UIManager = manager.GetComponent<GUIManager>();
        UIManager.RegisterActionPointHandlers(this);
        networkFunctions = manager.GetComponent<NetworkFunctions>();
    }
    /// <summary>
    /// Runs on every client for every collider. An opposing player entering switches off all of the
    /// building's action points. Only the locally owned player can then become the interacting
    /// player, and only if none is recorded yet.
    /// </summary>
    protected virtual void OnTriggerEnter(Collider other)
    {
        if (!isActive) return;
        if (other.gameObject.CompareTag("Player"))
        {

            PhotonView playerPhotonView = other.gameObject.GetComponent<PhotonView>();
            // The team check needs an assigned building; without one, any player's team is
            // accepted.
            if (assignedTo!=null&&playerPhotonView.gameObject.GetComponent<PlayerInfo>().playerTeam != this.assignedTo.GetTeam())
            {
                this.assignedTo.SetActionPointsActive(false);
                return;
            }
            if (!playerPhotonView.IsMine) return;
            if (!playerInInteraction)
            {
                playerInInteraction = playerPhotonView;
                // Turning off weapon and combat input keeps mouse clicks from firing or attacking
                // while they drive this point.
                playerInInteraction.gameObject.GetComponent<PlayerWeapons>().InputEnabled(false);
                playerInInteraction.gameObject.GetComponent<PlayerCombat>().InputEnabled(false);
                if (assignedTo)
                {
                    assignedTo.SetPlayerInInteraction(true);
                }
            }
        }

    }
    /// <summary>
    /// Reads prices from the Text children of the child called name, in child order, so list index
    /// i is the price of step i. Each text holds four integers split by '^', used as wood, shield,
    /// sword and axe; "100^0^0^50" gives wood 100 and axe 50. A non-numeric field makes int.Parse
    /// throw, and fewer than four fields throws on indexing.
    /// </summary>
    protected void InitializeCosts(List<ResourcesAmount> costList, string name)
    {

        Transform costText = transform.Find(name);
        for (int i = 0; i < costText.transform.childCount; i++)
        {
            // ResourcesAmount is a value type here; all four fields are set before Add stores it.
            ResourcesAmount cost;
            string[] costs = costText.transform.GetChild(i).GetComponent<Text>().text.Split('^');
            cost.wood = int.Parse(costs[0]);
            cost.shield = int.Parse(costs[1]);
            cost.sword = int.Parse(costs[2]);
            cost.axe = int.Parse(costs[3]);
            costList.Add(cost);
        }
    }
    /// <summary>
    /// Reverses OnTriggerEnter. An opposing player leaving while the point is inactive turns the
    /// building's points back on. When the local player leaves, their input is restored, the
    /// building is told, and both windows are hidden.
    /// </summary>
    protected virtual void OnTriggerExit(Collider other)
    {
        if (other.gameObject.CompareTag("Player"))
        {
            PhotonView playerPhotonView = other.gameObject.GetComponent<PhotonView>();
            if (!isActive&&assignedTo!=null&&playerPhotonView.gameObject.GetComponent<PlayerInfo>().playerTeam != this.assignedTo.GetTeam())
            {
                this.assignedTo.SetActionPointsActive(true);
                return;
            }
            if (!playerPhotonView.IsMine) return;

            if (playerInInteraction)
            {
                playerInInteraction.gameObject.GetComponent<PlayerWeapons>().InputEnabled(true);
                playerInInteraction.gameObject.GetComponent<PlayerCombat>().InputEnabled(true);
                playerInInteraction = null;

                if (assignedTo)
                {
                    assignedTo.SetPlayerInInteraction(false);
                }

            }
            // Hiding happens for any locally owned player leaving, even if it was never recorded
            // as the interacting player.
            OnHideInformationWindow();
            OnHideMouseWindowUI();
        }



    }
    protected virtual void OnShowInformationWindow(Tuple<GameObject,ResourcesAmount> info)
    {
        if (ShowInformationWindow != null)
        {
            ShowInformationWindow(info);
        }
    }
    protected virtual void OnHideInformationWindow()
    {
        if (HideInformationWindow != null)
        {
            HideInformationWindow();
        }
    }
    protected virtual void OnShowMouseWindowUI(bool WB,bool LB,bool RB)
    {
        if (ShowMouseWindowUI != null)
        {
            ShowMouseWindowUI(WB,LB,RB);
        }
    }
    protected virtual void OnHideMouseWindowUI()
    {
        if (HideMouseWindowUI != null)
        {
            HideMouseWindowUI();
        }
    }
    /// <summary>
    /// Sets only the reference: assignedToID is left unchanged and the building's action-point list
    /// is not updated.
    /// </summary>
    public virtual void AssignToBuilding(Building building)
    {
        this.assignedTo = building;

    }
    /// <summary>
    /// Resolves the building from its Photon view ID, keeps both the reference and the ID, and
    /// registers this point with the building.
    /// </summary>
    public virtual void AssignToBuilding(int buildingViewID)
    {

        Building building = PhotonView.Find(buildingViewID).gameObject.GetComponent<Building>();
        this.assignedTo = building;
        this.assignedToID = buildingViewID;
        building.AddActionPoint(this);
        Debug.Log("ADD ACtion point " + this.name);
    }
    /// <summary>
    /// Does nothing when no player is inside.
    /// </summary>
    public virtual void EnablePlayerInput(bool enable)
    {
        if (playerInInteraction)
        {
            playerInInteraction.gameObject.GetComponent<PlayerWeapons>().InputEnabled(enable);
            playerInInteraction.gameObject.GetComponent<PlayerCombat>().InputEnabled(enable);
        }
    }
    /// <summary>
    /// The indicator may still be null before a subclass finds it; the flag is stored either way,
    /// and the colour is set only once the indicator exists.
    /// </summary>
    public virtual void SetActive(bool active)
    {
        isActive = active;
        if (!activnessIndicator) return;
        if (isActive)
        {
            activnessIndicator.material.color = Color.green;
        }
        else
        {
            this.activnessIndicator.material.color = Color.red;
        }
    }
    /// <summary>
    /// Invoked through Photon on each client: it caches this view, parents the point under the
    /// building so it follows it, and then registers it.
    /// </summary>
    [PunRPC]
    public void RPC_SetupAPReferences(int buildingViewID)
    {
        PV = GetComponent<PhotonView>();
        GameObject building = PhotonView.Find(buildingViewID).gameObject;
        transform.SetParent(building.transform);
        this.AssignToBuilding(buildingViewID);
    }

}

/// <summary>
/// Moves the building's stock of one resource to and from the visiting player, up to 10 units per
/// wheel step: scrolling down takes from the building, and scrolling up deposits.
/// </summary>
public class ResourceAP : Interactable
{

    public Resource resource;
    private PlayerResources playerResources;
    /// <summary>
    /// Registers with GUIManager directly instead of calling RegisterActionPointManagers, so
    /// UIManager and networkFunctions stay unset on this class.
    /// </summary>
    private void Start()
    {
        GameObject.FindWithTag("Manager").GetComponent<GUIManager>().RegisterActionPointHandlers(this);
        this.activnessIndicator = this.transform.Find("ActivnessIndicator").gameObject.GetComponent<Renderer>();
        PV = GetComponent<PhotonView>();

    }
    /// <summary>
    /// The indicator is repainted every frame from isActive, independent of SetActive.
    /// </summary>
    private void Update()
    {
        if (isActive)
        {
            this.activnessIndicator.material.color = Color.green;
        }
        else
        {
            this.activnessIndicator.material.color = Color.red;
        }
        if (playerInInteraction && isActive)
        {
            this.ProcessInput();

            // Timers rate-limit the wheel. The first step runs a transfer and zeroes the timer,
            // and later steps only raise the counter. Once more than 0.1 s has passed, the counter
            // clears and the next step transfers again. Rapid scrolling therefore moves at most
            // one batch per direction about every 0.1 s.
            timerDown += Time.deltaTime;
            if (countDown > 0 && timerDown > 0.1)
            {
                countDown = 0;
                timerDown = 0;
            }
            timerUp += Time.deltaTime;
            if (countUp > 0 && timerUp > 0.1)
            {
                countUp = 0;
                timerUp = 0;
            }
        }
    }




    /// <summary>
    /// PlayerResources is cached from the first local player seen and is reused afterwards.
    /// </summary>
    protected override void OnTriggerEnter(Collider other)
    {
        base.OnTriggerEnter(other);
        if (playerInInteraction)
        {
            this.OnShowMouseWindowUI(true, false, false);
            if (!playerResources)
            {
                playerResources = playerInInteraction.gameObject.GetComponent<PlayerResources>();
            }
        }
    }
    /// <summary>
    /// The hint window is hidden on every collider exit, not only the local player's.
    /// </summary>
    protected override void OnTriggerExit(Collider other)
    {
        this.OnHideMouseWindowUI();
        base.OnTriggerExit(other);
    }
    int countDown;
    double timerDown;
    /// <summary>
    /// Transfers min(stock, 10): a building holding 7 gives 7, and one holding 25 gives 10. The
    /// player side has no capacity check.
    /// </summary>
    protected override void MouseWheelDOWN()
    {

        Interlocked.Increment(ref countDown);
        // Any step after the first within the current window is ignored.
        if (!Equals(countDown, 1))
        {

            return;
        }
        timerDown = 0;
        int currentResource = assignedTo.GetResource(resource);
        if (currentResource > 0)
        {
            Debug.Log(currentResource);
            int amount = currentResource < 10 ? currentResource : 10;
            assignedTo.RemoveResources(new ResourcesAmount(resource, amount));
            playerResources.AddResources(new ResourcesAmount(resource, amount));
        }
    }
    int countUp;
    double timerUp;
    /// <summary>
    /// Deposits min(player stock, 10), but only if the whole batch fits. With capacity 100, 95
    /// stored and a batch of 8, the total would be 103, so nothing moves; no partial deposit is
    /// made.
    /// </summary>
    protected override void MouseWheelUP()
    {
        Interlocked.Increment(ref countUp);
        if (!Equals(countUp, 1))
        {

            return;
        }
        timerUp = 0;
        int currentPlayerResource = playerResources.GetResource(resource);
        if (currentPlayerResource > 0)
        {
            Debug.Log(currentPlayerResource);
            int amount = currentPlayerResource < 10 ? currentPlayerResource : 10;
            if (assignedTo.GetResourceCapacity(resource) >= assignedTo.GetResource(resource) + amount)
            {
                assignedTo.AddResources(new ResourcesAmount(resource, amount));
                playerResources.RemoveResources(new ResourcesAmount(resource, amount));
            }
        }
    }

}
/// <summary>
/// Buys a series of building upgrades with the left button. Prices come from the "UpgradeCosts"
/// child, and numberOfUpgrades is the index of the next price. The wheel has no effect on these
/// points.
/// </summary>
public abstract class UpgradeAP : Interactable
{
    protected List<ResourcesAmount> upgradeCost = new List<ResourcesAmount>();
    /// <summary>
    /// Counts upgrades bought; once it reaches upgradeCost.Count, no further upgrade is possible.
    /// </summary>
    protected int numberOfUpgrades;

    protected abstract void Upgrade();
    /// <summary>
    /// Managers are registered before costs are read; InitializeCosts needs the "UpgradeCosts"
    /// child to exist.
    /// </summary>
    protected virtual void Start()
    {
        RegisterActionPointManagers();
        this.activnessIndicator = this.transform.Find("ActivnessIndicator").gameObject.GetComponent<Renderer>();
        InitializeCosts(upgradeCost, "UpgradeCosts");
    }
    protected virtual void Update()
    {
        if (isActive)
        {
            this.activnessIndicator.material.color = Color.green;
        }
        else
        {
            this.activnessIndicator.material.color = Color.red;
        }
        if (playerInInteraction && isActive)
        {
            this.ProcessInput();


        }
    }




    /// <summary>
    /// Empty hooks; ProcessInput still moves optionListIndex, which these classes do not read.
    /// </summary>
    protected override void MouseWheelDOWN()
    {

    }
    protected override void MouseWheelUP()
    {
    }
    protected override void OnLMBPress()
    {
        Upgrade();
    }
    protected override void OnTriggerEnter(Collider other)
    {
        base.OnTriggerEnter(other);
        if (playerInInteraction)
        {
            // As in Upgrade, no price is shown once every listed cost has been used.
            if (numberOfUpgrades < upgradeCost.Count)
                OnShowInformationWindow(new Tuple<GameObject, ResourcesAmount>(this.gameObject, upgradeCost[numberOfUpgrades]));
            // Only the left and right hints are shown, because the wheel has no effect here.
            OnShowMouseWindowUI(false, true, true);
        }
    }
}


/// <summary>
/// Each purchase raises the building's storage capacity by 1000. It requires the building's
/// resources to be &gt;= the current price, then pays and shows the next price if one exists.
/// </summary>
public class UpgradeStorageAP : UpgradeAP
{

    protected override void Upgrade()
    {
        if (numberOfUpgrades < upgradeCost.Count && assignedTo.GetResources() >= upgradeCost[numberOfUpgrades])
        {
            // Capacity is raised before the cost is removed.
            assignedTo.UpgradeStorageCapacity(1000);
            assignedTo.RemoveResources(upgradeCost[numberOfUpgrades]);
            numberOfUpgrades++;
            if (numberOfUpgrades < upgradeCost.Count)
            {
                OnShowInformationWindow(new Tuple<GameObject, ResourcesAmount>(this.gameObject, upgradeCost[numberOfUpgrades]));
            }
        }
    }
}
/// <summary>
/// Same purchase sequence as UpgradeStorageAP, but each step calls the building's UpgradeVillagers.
/// </summary>
public class UpgradeVillagerAP : UpgradeAP
{

    protected override void Upgrade()
    {
        if (numberOfUpgrades < upgradeCost.Count && assignedTo.GetResources() >= upgradeCost[numberOfUpgrades])
        {
            assignedTo.UpgradeVillagers();
            assignedTo.RemoveResources(upgradeCost[numberOfUpgrades]);
            numberOfUpgrades++;
            if (numberOfUpgrades < upgradeCost.Count)
            {
                OnShowInformationWindow(new Tuple<GameObject, ResourcesAmount>(this.gameObject, upgradeCost[numberOfUpgrades]));
            }
        }
    }


}
/// <summary>
/// Players choose how many villagers to buy with the wheel, then confirm with the left button. Each
/// client keeps its own queue, which is filled and shortened by RPC. The right button takes back
/// the last queued villager and refunds its price.
/// </summary>
public class VillagersAP : Interactable
{
    /// <summary>
    /// Price of one villager; currentBuyCost is this times villagersToCreate for the unconfirmed
    /// selection.
    /// </summary>
    private ResourcesAmount buyCost = new ResourcesAmount(80,0,0,20);
    private ResourcesAmount currentBuyCost = new ResourcesAmount(0);
    /// <summary>
    /// Each entry pairs a prefab path with a flag telling whether this client spawns it.
    /// </summary>
    private List<Tuple<string,bool>> villagersQueue = new List<Tuple<string,bool>>();
    private string villagerPrefabPath = "Prefabs/AI/Villager";
    /// <summary>
    /// Caps pending plus queued villagers: with 3 queued, at most 2 more can be chosen.
    /// </summary>
    private static int maxVillagersInQueue = 5;
    /// <summary>
    /// Seconds each villager at the front of the queue takes.
    /// </summary>
    private static int spawnTime = 3;
    private int villagersToCreate = 0;
    /// <summary>
    /// Sent as villagerLevel * 10 to the spawned villager, so level 2 sends 20.
    /// </summary>
    private int villagerLevel = 1;
    private float timer = 0;
    private PlayerResources playerResources;

    #region Events
    public event Action<float> CreatingProgress;
    public event Action<bool> SetCreationWindowActive;
    public event Action<int> CreationQueueSize;


    #endregion
    private void Start()
    {
        PV = GetComponent<PhotonView>();
        RegisterActionPointManagers();
        this.activnessIndicator = this.transform.Find("ActivnessIndicator").gameObject.GetComponent<Renderer>();
        // Only prefabs whose "Image" child has an Image component become options.
        foreach (GameObject option in Resources.LoadAll<GameObject>("Prefabs/ActionPoints/VillagersOptions/"))
        {

            if (option.transform.Find("Image").GetComponent<Image>())
            {
                optionList.Add(new Tuple<GameObject, ResourcesAmount>(option, new ResourcesAmount(-1)));
            }
        };
    }



    /// <summary>
    /// The queue advances every frame, whether or not a player is inside or the point is active.
    /// </summary>
    private void Update()
    {
        if (isActive)
        {
            this.activnessIndicator.material.color = Color.green;
        }
        else
        {
            this.activnessIndicator.material.color = Color.red;
        }
        if (playerInInteraction && isActive)
        {
            this.ProcessInput();


        }
     
        if (villagersQueue.Count != 0)
        {
            timer += Time.deltaTime;
            // Progress is timer / spawnTime, so 1.5 s into a 3 s spawn reports 0.5; timer is
            // zeroed when the front entry finishes.
            if (timer > spawnTime)
            {
                timer = 0;
                // The flag is true only on the client that was master when the villagers were
                // queued, so one villager is spawned per entry across the room; the other clients
                // only drop the entry.
                if (villagersQueue[0].Item2)
                {
                    // Created as a room object, then every client is told the building ID and the
                    // level-derived value.
                    PhotonNetwork.InstantiateSceneObject(villagersQueue[0].Item1, assignedTo.GetAIPoint().position, Quaternion.identity).GetComponent<PhotonView>().RPC("RPC_SetupVillagerReferences", RpcTarget.All, assignedToID, villagerLevel*10);
                }
                villagersQueue.RemoveAt(0);
            }
            // Progress and queue size are reported every frame while the queue is non-empty, and
            // the creation window is hidden every frame while it is empty.
            OnCreatingProgress(timer / spawnTime);
            OnCreationQueueSize(villagersQueue.Count);
        }
        else
        {
            timer = 0;
            OnSetCreationWindowActive(false);
        }
    }
    /// <summary>
    /// base runs first because it sets UIManager, which the villager registration uses.
    /// </summary>
    protected override void RegisterActionPointManagers()
    {
        base.RegisterActionPointManagers();
        UIManager.RegisterVillagersAP(this);
    }

    protected override void OnTriggerEnter(Collider other)
    {
        base.OnTriggerEnter(other);
        // The pending selection is cleared whenever any collider enters, before checking whether
        // it is the local player.
        villagersToCreate = 0;
        currentBuyCost = new ResourcesAmount(0);
        if (playerInInteraction)
        {
            OnShowInformationWindow(optionList[optionListIndex]);
            OnShowMouseWindowUI(true, false, false);
            if (villagersQueue.Count != 0)
            {
                OnSetCreationWindowActive(true);
                OnCreationQueueSize(villagersQueue.Count);
            }

            if(!playerResources){
                playerResources = playerInInteraction.gameObject.GetComponent<PlayerResources>();
            }

        }
    }
    /// <summary>
    /// Clears the pending selection on any collider's exit, like entry does.
    /// </summary>
    protected override void OnTriggerExit(Collider other)
    {
        OnHideMouseWindowUI();
        OnSetCreationWindowActive(false);
        base.OnTriggerExit(other);
        currentBuyCost = new ResourcesAmount(0);
        villagersToCreate = 0;
    }

    /// <summary>
    /// Drops one villager from the pending selection while the pending price can still fall by one
    /// villager's price. At zero pending, only the wheel hint remains.
    /// </summary>
    protected override void MouseWheelDOWN()
    {
        if (currentBuyCost - buyCost >= 0)
        {
            currentBuyCost -= buyCost;
            villagersToCreate--;
            OnShowInformationWindow(new Tuple<GameObject, ResourcesAmount>(optionList[optionListIndex].Item1, currentBuyCost));
        }
        if (villagersToCreate == 0)
        {
            OnShowMouseWindowUI(true, false, false);
        }

    }

    protected override void MouseWheelUP()
    {
        
        // Adds a villager only if the building can pay for the new total and the queue cap is not
        // reached. With 2 pending and 3 queued, 5 is not below 5, so the step is refused.
        if (assignedTo.GetResources() - (currentBuyCost + buyCost) >= 0 && villagersToCreate + villagersQueue.Count < maxVillagersInQueue)
        {
            currentBuyCost += buyCost;
            villagersToCreate++;
            OnShowInformationWindow(new Tuple<GameObject, ResourcesAmount>(optionList[optionListIndex].Item1, currentBuyCost));
        }
        if (villagersToCreate > 0)
        {
            OnShowMouseWindowUI(true, true, true);
        }
    }
    /// <summary>
    /// Nothing happens without a pending selection.
    /// </summary>
    protected override void OnLMBPress()
    {
        if (villagersToCreate == 0) return;
        // Paid here, on the client whose player chose the villagers, so the price is paid once.
        assignedTo.RemoveResources(currentBuyCost);
        // Sent to all clients, this one included, with the master client's actor number, so every
        // queue grows alike and only that client's entries spawn.
        PV.RPC("RPC_CreateVillagers", RpcTarget.All, villagersToCreate, PhotonNetwork.MasterClient.ActorNumber);
        return;
    }
    /// <summary>
    /// Uses this client's queue count to decide whether there is anything to take back.
    /// </summary>
    protected override void OnRMBPress()
    {
        if (villagersQueue.Count == 0) return;
        // A refund goes to the building if it fits within capacity, and otherwise to the local
        // player's resources. Paid here, on the client that takes the villager back, so it is paid
        // once.
        if (assignedTo.GetResourcesCapacity() >= assignedTo.GetResources()+buyCost)
        {
            assignedTo.AddResources(buyCost);
        }
        else
        {
            playerResources.AddResources(buyCost);
        }
        PV.RPC("RPC_RemoveVillagerFromQueue", RpcTarget.All);
        return;
    }
    #region Event_Functions
    /// <summary>
    /// These three wrappers raise the creation-window events and do nothing without subscribers.
    /// </summary>
    public void OnCreationQueueSize(int size)
    {
        if (CreationQueueSize != null)
        {
            CreationQueueSize(size);
        }
    }
    public void OnCreatingProgress(float progress)
    {
        if (CreatingProgress != null)
        {
            CreatingProgress(progress);
        }
    }
    public void OnSetCreationWindowActive(bool active)
    {
        if (SetCreationWindowActive != null)
        {
            SetCreationWindowActive(active);
        }
    }
    #endregion
    /// <summary>
    /// Raises the level on this client only; RPC_UpgradeVillagers makes the same change when
    /// invoked through Photon.
    /// </summary>
    public void UpgradeVillager()
    {
        villagerLevel++;
    }

    #region RPC_CALLS
    [PunRPC]
    private void RPC_UpgradeVillagers()
    {
        villagerLevel++;
    }
    /// <summary>
    /// Every client appends the same number of entries, flagged only where the local actor number
    /// matches playerNumber. The pending selection is also cleared on every client, including one
    /// another player may have been building here.
    /// </summary>
    [PunRPC]
    private void RPC_CreateVillagers(int numberOfVillagers, int playerNumber)
    {
        UnityEngine.Debug.Log("Create villagers "+numberOfVillagers);
        for (int i = 0; i < numberOfVillagers; i++)
        {
            villagersQueue.Add(new Tuple<string, bool>(villagerPrefabPath, PhotonNetwork.LocalPlayer.ActorNumber == playerNumber));
        }
        villagersToCreate = 0;
        currentBuyCost = new ResourcesAmount(0);
        if (playerInInteraction)
        {
            OnShowInformationWindow(new Tuple<GameObject, ResourcesAmount>(optionList[optionListIndex].Item1, currentBuyCost));
            OnSetCreationWindowActive(true);
            OnShowMouseWindowUI(true, false, false);
        }
    }
    [PunRPC]
    private void RPC_RemoveVillagerFromQueue()
    {
        // The last entry is removed, which is the most recently queued villager and not the one
        // in progress.
        villagersQueue.RemoveAt(villagersQueue.Count - 1);
        // Zeroing the timer restarts the front entry's progress whenever a villager is taken back.
        timer = 0;
        OnCreatingProgress(0);
        if (villagersQueue.Count == 0)
        {
            if (playerInInteraction)
            {
                OnShowMouseWindowUI(true, false, false);
                OnCreatingProgress(0);
                OnCreationQueueSize(0);
            }
        }



    }
    #endregion
}


/// <summary>
/// Option index 0 opens a refill menu, where the wheel sets how many units to buy at
/// refillCost[currentWeaponLevel] each. Any other index opens an upgrade menu priced at
/// upgradeCost[currentWeaponLevel]. Left confirms and right goes back to browsing.
/// </summary>
public class WeaponAP : Interactable
{

    [SerializeField]
    private Resource resource;
    [SerializeField]
    private Equipment equipment;
    private bool refillMenu, upgradeMenu;
    /// <summary>
    /// Indexes both cost lists. It can reach upgradeCost.Count, so a refill at that level reads
    /// refillCost at that index.
    /// </summary>
    private int currentWeaponLevel;
    private int refillAmount;
    private List<ResourcesAmount> upgradeCost = new List<ResourcesAmount>();
    private List<ResourcesAmount> refillCost = new List<ResourcesAmount>();

    private GameObject selectedOption;

    private ResourcesAmount currentRefillPrice = new ResourcesAmount(0);

    private PlayerWeapons playerWeapons;

    void Start()
    {
        RegisterActionPointManagers();
        this.activnessIndicator = this.transform.Find("ActivnessIndicator").gameObject.GetComponent<Renderer>();
        foreach (GameObject option in Resources.LoadAll<GameObject>("Prefabs/ActionPoints/WeaponOptions/"))
        {

            if (option.transform.Find("Image").GetComponent<Image>())
            {
                optionList.Add(new Tuple<GameObject, ResourcesAmount>(option, new ResourcesAmount(-1)));
            }
        };
        InitializeCosts(upgradeCost, "UpgradeCosts");
        InitializeCosts(refillCost, "RefillCosts");
        // The point is rotated -90 degrees about the x axis on start.
        this.gameObject.transform.Rotate(Vector3.right, -90);
    }


    private void Update()
    {
        if (isActive)
        {
            this.activnessIndicator.material.color = Color.green;
        }
        else
        {
            this.activnessIndicator.material.color = Color.red;
        }
        // isActive is not checked here, but ProcessInput returns early when the point is inactive.
        if (playerInInteraction)
        {
            this.ProcessInput();
        }
    }

    /// <summary>
    /// Opening hints cover the wheel and left button, and the current option is shown.
    /// </summary>
    protected override void OnTriggerEnter(Collider other)
    {
        base.OnTriggerEnter(other);

        // Menu state and pending price are reset on every entry and on the local player's exit, so
        // nothing carries over between visits.
        refillMenu = upgradeMenu = false;

        currentRefillPrice = new ResourcesAmount(0);

        if (playerInInteraction)
        {
            OnShowInformationWindow(optionList[optionListIndex]);
            OnShowMouseWindowUI(true, true, false);
            if (!playerWeapons)
            {
                playerWeapons = playerInInteraction.gameObject.GetComponent<PlayerWeapons>();
            }
        }
    }

    protected override void OnTriggerExit(Collider other)
    {
        base.OnTriggerExit(other);
        // While the local player is still inside, another collider leaving changes nothing.
        if (playerInInteraction) return;

        refillMenu = upgradeMenu = false;

        currentRefillPrice = new ResourcesAmount(0);
    }



    /// <summary>
    /// In the refill menu this adds one unit if the building can afford the new total. While
    /// browsing, it shows the option the wheel moved to. In the upgrade menu it changes nothing on
    /// screen, though the index still moves and takes effect once the menu closes.
    /// </summary>
    protected override void MouseWheelUP()
    {
        if (refillMenu)
        {
            if (assignedTo.GetResources() - (currentRefillPrice + refillCost[currentWeaponLevel]) >= 0)
            {
                currentRefillPrice += refillCost[currentWeaponLevel];
                refillAmount++;
                OnShowInformationWindow(new Tuple<GameObject, ResourcesAmount>(selectedOption, currentRefillPrice));
            }
        }
        else if (!upgradeMenu && playerInInteraction)
        {
            OnShowInformationWindow(optionList[optionListIndex]);
        }
    }

    /// <summary>
    /// Removes one unit while the pending refill price can still fall by one unit's price.
    /// </summary>
    protected override void MouseWheelDOWN()
    {
        if (refillMenu)
        {
            if (currentRefillPrice - refillCost[currentWeaponLevel] >= 0)
            {

                currentRefillPrice -= refillCost[currentWeaponLevel];
                refillAmount--;

                OnShowInformationWindow(new Tuple<GameObject, ResourcesAmount>(selectedOption, currentRefillPrice));
            }
        }
        else if (!upgradeMenu && playerInInteraction)
        {
            OnShowInformationWindow(optionList[optionListIndex]);
        }
    }

    /// <summary>
    /// Acts as a small state machine. While browsing, a click opens a menu based on the index. In
    /// the refill menu it pays and refills. In the upgrade menu it buys only if affordable and
    /// otherwise stays open.
    /// </summary>
    protected override void OnLMBPress()
    {

        if (!refillMenu && !upgradeMenu)
        {
            if (optionListIndex == 0)
            {
                refillMenu = true;


                if (playerInInteraction)
                {
                    OnShowInformationWindow(new Tuple<GameObject, ResourcesAmount>(optionList[optionListIndex].Item1, currentRefillPrice));
                    OnShowMouseWindowUI(true, true, true);
                }

                refillAmount = 0;
                selectedOption = optionList[optionListIndex].Item1;
            }
            // Past the last listed upgrade cost the upgrade menu no longer opens.
            else if (currentWeaponLevel < upgradeCost.Count)
            {
                upgradeMenu = true;
                if (playerInInteraction)
                {
                    OnShowInformationWindow(new Tuple<GameObject, ResourcesAmount>(optionList[optionListIndex].Item1, upgradeCost[currentWeaponLevel]));
                    OnShowMouseWindowUI(false, true, true);
                }
                selectedOption = optionList[optionListIndex].Item1;
            }
        }
        else if (refillMenu)
        {
            // The pending refill price comes from the building's stock, and refillAmount units are
            // sent to the player's equipment; with no units chosen, the price is zero.
            assignedTo.RemoveResources(currentRefillPrice);
            playerWeapons.RefillEquipment(equipment, refillAmount);
            // Reusing the cancel handler resets the menu state and shows the browsing view after
            // each purchase.
            OnRMBPress();
        }
        else if (upgradeMenu)
        {
            Debug.Log("Upgrade Menu");
            // Level rises only after payment, so the next upgrade and refill use the following
            // list entries.
            if (assignedTo.GetResources() >= upgradeCost[currentWeaponLevel])
            {
                Debug.Log("Upgrading Weapon");
                assignedTo.RemoveResources(upgradeCost[currentWeaponLevel]);
                playerWeapons.UpgradeEquipment(equipment);
                currentWeaponLevel++;
                OnRMBPress();
            }
        }
    }

    /// <summary>
    /// Closes either menu, discards the pending refill, and shows the option at the current index.
    /// </summary>
    protected override void OnRMBPress()
    {
        refillMenu = upgradeMenu = false;
        currentRefillPrice = new ResourcesAmount(0);
        refillAmount = 0;
        selectedOption = null;
        OnShowMouseWindowUI(true, true, false);
        OnShowInformationWindow(optionList[optionListIndex]);

    }


}

/// <summary>
/// One-use spot that offers village buildings (except those tagged MainBuilding) and expansions. A
/// left click pays the selected price, has NetworkFunctions create the chosen prefab here, and then
/// removes the slot over the network.
/// </summary>
public class ExpansionSlot : Interactable
{
    private bool used = false;

    /// <summary>
    /// The indicator is found in Awake so SetActive can colour it even before Start runs.
    /// </summary>
    void Awake()
    {
        this.activnessIndicator = this.transform.Find("ActivnessIndicator").gameObject.GetComponent<Renderer>();
    }

    /// <summary>
    /// The options are priced by the building the slot belongs to: village buildings by their
    /// buildingType, expansions by their resource.
    /// </summary>
    void Start()
    {
        PV = GetComponent<PhotonView>();
        RegisterActionPointManagers();
        // Prices are read from assignedTo, so the slot must be attached to a building before Start
        // runs.
        foreach (GameObject option in Resources.LoadAll<GameObject>("Prefabs/Buildings/VillageBuildings/"))
        {
            if (!option.CompareTag("MainBuilding"))
            {
                optionList.Add(new Tuple<GameObject, ResourcesAmount>(option, assignedTo.GetExpansionPrice(option.GetComponent<Building>().buildingType)));
            }
        }
        foreach (GameObject option in Resources.LoadAll<GameObject>("Prefabs/Buildings/Expansions/"))
        {
            optionList.Add(new Tuple<GameObject, ResourcesAmount>(option, assignedTo.GetExpansionPrice(option.GetComponent<ResourceExpansion>().resource)));
        }
    }

    /// <summary>
    /// Unlike the other points, Update here does not repaint the indicator; only SetActive colours
    /// it.
    /// </summary>
    void Update()
    {
        if (playerInInteraction && isActive)
        {
            this.ProcessInput();
        }
    }

    protected override void OnTriggerEnter(Collider other)
    {
        base.OnTriggerEnter(other);
        if (playerInInteraction)
        {
            OnShowInformationWindow(optionList[optionListIndex]);
            OnShowMouseWindowUI(true, true, false);
        }
    }

    /// <summary>
    /// Both wheel hooks only redisplay the option that ProcessInput just selected.
    /// </summary>
    protected override void MouseWheelUP()
    {
        OnShowInformationWindow(optionList[optionListIndex]);
    }

    protected override void MouseWheelDOWN()
    {
        OnShowInformationWindow(optionList[optionListIndex]);
    }

    protected override void OnLMBPress()
    {
        Tuple<GameObject, ResourcesAmount> option = optionList[optionListIndex];
        // As at the build spot, the used flag allows one build before the network destroy lands.
        if (assignedTo.GetResources() >= option.Item2 && !used)
        {
            used = true;
            assignedTo.RemoveResources(option.Item2);
            // Prefabs with an Expansion component are created by name and tied to the building ID;
            // all others are created as village buildings.
            if (option.Item1.GetComponent<Expansion>())
            {
                networkFunctions.CreateExpansion(option.Item1.name, transform.position, assignedToID);
            }
            else
            {
                networkFunctions.CreateBuilding(option.Item1, transform.position, "VillageBuildings");
            }
            // The slot leaves the building's list before its window is hidden and it is destroyed.
            assignedTo.RemoveActionPoint(this);

            OnHideInformationWindow();
            OnHideMouseWindowUI();
            // Only combat input is restored here; weapon input is restored in OnDestroy.
            playerInInteraction.gameObject.GetComponent<PlayerCombat>().InputEnabled(true);
            networkFunctions.DestroyObject(PV);
        }
    }

    /// <summary>
    /// Gives weapon input back to a player still recorded when the object goes away.
    /// </summary>
    public void OnDestroy()
    {
        if (playerInInteraction)
            playerInInteraction.gameObject.GetComponent<PlayerWeapons>().InputEnabled(true);
        playerInInteraction = null;
    }
}

/// <summary>
/// A building with no production. It starts lowered by its height, and deltaY spreads that height
/// over buildTime steps passed to BuildingProcess.
/// </summary>
public class Blacksmith : Building
{
    Vector3 deltaY = new Vector3();

    #region Unity_functions
    void Awake()
    {
        objectAttachedTo = this.gameObject;
        buildingResources = this.gameObject.GetComponent<BuildingResources>();
        PV = GetComponent<PhotonView>();
    }
    protected override void Start()
    {

        buildingName = "Blacksmith";
        healthPoints = 1000;
        woodProduction = 0;
        shieldProduction = 0;
        swordProduction = 0;
        axeProduction = 0;

        this.goalYPosition = 1.5f;
        height = 6.5f;
        // For a height of 6.5 and a buildTime of 10, each step is 0.65 units upward.
        deltaY = height / buildTime * Vector3.up;
        this.objectAttachedTo.transform.position -= new Vector3(0, height, 0);


        // The building and each child under "ActionPoints" are rotated -90 degrees about x.
        this.gameObject.transform.Rotate(Vector3.right, -90);

        // Every action point already in the list is switched on at start.
        actionPoints.ForEach((Interactable AP) => { AP.SetActive(true); });
        Transform apTransform = this.gameObject.transform.Find("ActionPoints");
        for (int i = 0; i < apTransform.transform.childCount; i++)
        {
            apTransform.transform.GetChild(i).transform.Rotate(Vector3.right, -90);
        }
        // The health bar is given healthPoints and 0, and the building reports 0 health at start.
        buildingGUIManager.HealthBarBounds(healthPoints, 0);
        OnBuildingHealth(0);
        // Only the owning client links this building to a superior building.
        if (PV.IsMine)
        {
            AssignSuperior();
            this.superiorBuilding.AddInferiorBuilding(this);
        }
        // base.Start runs last, after the fields above are set.
        base.Start();
    }


    #endregion
    private float timer;
    void Update()
    {
        switch (buildingState)
        {
            case BuildingState.Building:
                BuildingProcess(deltaY);
                break;
            case BuildingState.Stand:
                // While standing, the timer wraps every second with no other effect.
                timer += Time.deltaTime;
                if (timer >= 1)
                {
                    timer = 0;

                }
                break;
            // Destroyed is handled locally with Unity's Destroy, not a network destroy.
            case BuildingState.Destroyed:
                Destroy(this.gameObject);
                break;
        }
    }
    /// <summary>
    /// Every expansion offered against a Blacksmith is free: the price is a zero amount whatever
    /// the resource.
    /// </summary>
    public override ResourcesAmount GetExpansionPrice(Resource typeOfExpansion)
    {
        return new ResourcesAmount(0);
    }


}
