/*
 * Gives a villager three hit points and takes one per qualifying weapon trigger hit. On death it
 * drops any carried wood as a box, destroys the networked villager and removes it from the main
 * building. Every client detects hits, but only the client that owns the attacking player sends
 * the damage RPC, which then runs on all clients so each copy counts down in step.
 */
using Photon.Pun;
using UnityEngine;

public class VillagerHealth : MonoBehaviourPun
{
    [SerializeField]
    private GameObject bloodParticles;

    private PhotonView PV;
    private Animator animator;
    private NetworkFunctions networkFunctions;
    private VillagerAI villagerAI;

    private Building mainBuilding;

    /// <summary>
    /// Three hits of one take it 3, 2, 1, then 0, which triggers Death.
    /// </summary>
    private int health = 3;

    /// <summary>
    /// Requires objects tagged Manager and MainBuilding in the scene.
    /// </summary>
    private void Start()
    {
        PV = GetComponent<PhotonView>();
        GameObject managerObject = GameObject.FindWithTag("Manager");
        networkFunctions = managerObject.GetComponent<NetworkFunctions>();
        villagerAI = GetComponent<VillagerAI>();
        animator = GetComponent<Animator>();
        mainBuilding = GameObject.FindGameObjectWithTag("MainBuilding").GetComponent<Building>();
    }

    private void Update()
    {
        
    }

    private void OnTriggerEnter(Collider other)
    {
        if(other.CompareTag("Weapon"))
        {
            var weapon = other.gameObject.GetComponent<WeaponCollider>();
            // Weapons held by non-player objects and inactive swings are ignored.
            if(weapon.player.CompareTag("Player") && weapon.player.GetComponent<PhotonView>().IsMine && weapon.IsActive())
            {
                Debug.Log("HIT TRIGGER");
                // Blood appears only on the attacker's client, raised one unit, and is destroyed
                // after the particle system's main duration.
                var particles = Instantiate(bloodParticles, transform.position + new Vector3(0f,1f,0f), Quaternion.identity);
                Destroy(particles, particles.GetComponent<ParticleSystem>().main.duration);
                PV.RPC(nameof(RPC_ReduceHealth), RpcTarget.All, 1);
            }
        }
    }

    /// <summary>
    /// Reached through the RPC, so each client runs these steps; the dropped box holds only the
    /// carried wood.
    /// </summary>
    private void Death()
    {
        animator.SetBool("Death", true);

        if(villagerAI.CarryingWood())
        {
            networkFunctions.CreateBox(new ResourcesAmount(villagerAI.CarryAmount, 0, 0, 0), transform.position);
        }

        networkFunctions.DestroyObject(PV);

        mainBuilding.RemoveVillager(villagerAI);
    }

    [PunRPC]
    void RPC_ReduceHealth(int amount)
    {
        Debug.Log("VILLAGER HIT");
        health -= amount;
        // Only the hit that reaches zero kills; later hits before the destroy lands do nothing.
        if (health <= 0 && health + amount > 0)
        {
            Death();
            Debug.Log("VILLAGER DEAD");
        }
    }
}
