/*
 * Runs a wood-gathering villager as a state machine on the client that owns its PhotonView. It
 * seeks the nearest tree with enough wood, reserves a load, walks there and cuts for six seconds.
 * It then carries the load to its assigned building, waits until the building has room, and
 * returns to the same tree or seeks again. RPC_CarryWood tells other clients whether it shows the
 * axe or the wood. RPC_SetupVillagerReferences sets the assigned building and load size, and
 * UpgradeVillager raises the load on all clients.
 */
using UnityEngine;
using UnityEngine.AI;
using Photon.Pun;

public class VillagerAI : MonoBehaviour
{
    /// <summary>
    /// The wood per trip, used for the reservation, the cutting damage and the deposit.
    /// </summary>
    public int CarryAmount { get; private set; } = 10;
    NavMeshAgent agent;
    Animator animator;

    TreeInfo tree = null;
    Building pointOfInterest = null;
    [SerializeField] GameObject axe = null;
    [SerializeField] GameObject wood = null;

    VillagerState state = VillagerState.Seeking;
    Vector3 goal;

    float cuttingTimer = 0;
    const int cutTime = 6;

    PhotonView PV;

    void Start()
    {
        agent = GetComponent<NavMeshAgent>();
        animator = GetComponent<Animator>();
        PV = GetComponent<PhotonView>();

        agent.updatePosition = true;
        axe.SetActive(true);
        wood.SetActive(false);

        PV.RPC("RPC_CarryWood", RpcTarget.Others, new object[] { false });
    }

    void Update()
    {
        // Only the owner drives the agent and the state; other clients only receive the RPCs.
        if (!PV.IsMine)
            return;

        switch (state)
        {
            case VillagerState.CarryingIdle:
                CarryIdle();
                break;
            case VillagerState.Walking:
                Walk();
                break;
            case VillagerState.Cutting:
                Cut();
                break;
            case VillagerState.Carrying:
                Carry();
                break;
            case VillagerState.Seeking:
                Seek();
                break;
            default:
                break;
        }
    }

    void CarryIdle()
    {
        // The load is delivered only whole. With a capacity of 100, a stock of 90 plus 10 is
        // deposited, but a stock of 95 plus 10 waits here each frame until space frees.
        if (pointOfInterest.GetResource(Resource.WOOD) + CarryAmount <= pointOfInterest.GetResourceCapacity(Resource.WOOD))
        {
            //Actually give wood where needed
            pointOfInterest.AddResources(new ResourcesAmount(
                this.CarryAmount, 0, 0, 0
            ));
            wood.SetActive(false);
            axe.SetActive(true);

            // Goes back to the same tree if it can reserve another full load.
            if (tree.ReserveWood(CarryAmount))
            {
                SetGoal(tree.GetPosition());

                state = VillagerState.Walking;
            }

            else
            {
                tree = null;
                state = VillagerState.Seeking;
            }

            PV.RPC("RPC_CarryWood", RpcTarget.Others, new object[] {false });

            //Animation
            animator.SetBool("CarryIdle", false);

        }
        else
        {
            animator.SetBool("CarryIdle", true);
        }
    }

    void Walk()
    {
        //Walking
        if (agent.remainingDistance < agent.stoppingDistance)
        {
            if (!tree)
                state = VillagerState.Seeking;
            else
                state = VillagerState.Cutting;

            //Animation
            animator.SetBool("Walk", false);
        }
        else
            animator.SetBool("Walk", true);
    }

    void Cut()
    {
        // Time builds up across frames, and the cut finishes once it exceeds cutTime, just over
        // six seconds.
        cuttingTimer += Time.deltaTime;

        //Cutting
        if (cuttingTimer > cutTime)
        {
            SetGoal(pointOfInterest.transform.position);

            tree.ReduceTreeHealth(CarryAmount);

            wood.SetActive(true);
            axe.SetActive(false);

            PV.RPC("RPC_CarryWood", RpcTarget.Others, new object[] { true });

            cuttingTimer = 0;

            state = VillagerState.Carrying;

            //Animation
            animator.SetBool("Cut", false);


        }
        else
        {
            // goal still holds the tree position while cutting.
            RotateTowards(goal);
            animator.SetBool("Cut", true);
        }
    }

    void Carry()
    {
        //Carrying
        if (agent.remainingDistance < agent.stoppingDistance)
        {
            //Animation
            animator.SetBool("Carry", false);

            state = VillagerState.CarryingIdle;
        }
        else
        {
            animator.SetBool("Carry", true);
        }
    }

    void Seek()
    {
        //Seek new Tree
        tree = FindTreeToCut();

        // With no tree in range the state stays Seeking, and the search runs again next frame.
        if (tree == null)
        {
            Debug.Log("NO TREE");
            return;
        }

        SetTreeGoal(tree);
    }

    void SetTreeGoal(TreeInfo tree)
    {
        // The reservation must succeed before walking; otherwise the villager stays in Seeking.
        if (tree.ReserveWood(CarryAmount))
        {
            SetGoal(tree.GetPosition());
            state = VillagerState.Walking;
        }
        else
        {
            tree = null;
            state = VillagerState.Seeking;
        }
    }

    void SetGoal(Vector3 currentGoal)
    {
        goal = currentGoal;
        agent.SetDestination(goal);
    }

    void RotateTowards(Vector3 target)
    {
        target.y = 1;

        int speed = 10;

        Quaternion _lookRotation =
            Quaternion.LookRotation((target - transform.position).normalized);

        // Slerping by deltaTime times 10 turns about a sixth of the remaining angle per frame at
        // 60 fps.
        transform.rotation = Quaternion.Slerp(transform.rotation, _lookRotation, Time.deltaTime * speed);
    }

    TreeInfo FindTreeToCut()
    {
        TreeInfo closestTree = null;

        // Only colliders tagged Tree within 50 units count, and TreesManager gives colliders and
        // that tag only to some prototypes. Among trees with enough wood for one load, the nearest
        // by tree position wins.
        Collider[] hitColliders = Physics.OverlapSphere(transform.position, 50);
        float minimumDistance = float.MaxValue;

        foreach (var element in hitColliders)
        {
            if (element.gameObject.CompareTag("Tree"))
            {
                TreeInfo currentTree = element.gameObject.GetComponent<TreeInfo>();
                if (currentTree.HasEnoughWood(CarryAmount))
                {
                    float distance = Vector3.Distance(transform.position, currentTree.GetPosition());
                    if (distance < minimumDistance)
                    {
                        closestTree = currentTree;
                        minimumDistance = distance;
                    }
                }
            }
        }
        return closestTree;
    }

    public bool CarryingWood()
    {
        // True while holding wood, whether walking to the building or waiting at it.
        return state == VillagerState.Carrying || state == VillagerState.CarryingIdle ;
    }

    public void UpgradeVillager()
    {
        // Sent to all clients so each copy's CarryAmount rises by 10.
        PV.RPC("RPC_UpgradeVillager", RpcTarget.All,new object[] { 10 });
    }

    [PunRPC]
    void RPC_SetupVillagerReferences(int assignedtoViewID, int carryingAmount)
    {
        // Finds the building by view ID on every client, sets the load size and registers this
        // villager with the building.
        GameObject building = PhotonView.Find(assignedtoViewID).gameObject;

        CarryAmount = carryingAmount;
        pointOfInterest = building.GetComponent<Building>();
        pointOfInterest.AddVillager(this);
    }

    [PunRPC]
    void RPC_UpgradeVillager(int upgradeAmount)
    {
        CarryAmount += upgradeAmount;
    }

    [PunRPC]
    void RPC_CarryWood(bool carryWood)
    {
        axe.SetActive(!carryWood);
        wood.SetActive(carryWood);
    }
    enum VillagerState
    {
        Walking,
        Cutting,
        Carrying,
        CarryingIdle,
        Seeking
    }
}
