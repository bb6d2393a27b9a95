using UnityEngine;

/// <summary>
/// Tree health and wood reservations.
/// </summary>
public class TreeInfo : MonoBehaviour
{
    public int treeInstanceID;

    private int health;

    // Reserved means that some object "is in the way" to get this tree and therefore is in a process of getting wood
    private int reservedWood;

    private TreesManager treeManager;

    private CapsuleCollider collider;

    private GameObject particles;

    // Start is called before the first frame update
    void Start()
    {
        collider = GetComponent<CapsuleCollider>();
    }

    public void SetupParams(int ID, int health, TreesManager manager, GameObject particles)
    {
        treeInstanceID = ID;
        this.health = health;
        treeManager = manager;
        this.particles = particles;
    }

    /// <summary>
    /// A reservation is reduced only when it covers the amount, otherwise it stays as is. Returns
    /// true once health reaches 0 or less, when the tree leaves the manager and is destroyed after
    /// 1 second.
    /// </summary>
    public bool ReduceTreeHealth(int amount)
    {
        if(reservedWood >= amount)
        {
            reservedWood = reservedWood - amount;
        }
        health -= amount;
        if(health <= 0)
        {
            treeManager.RemoveTree(treeInstanceID);
            Destroy(gameObject, 1.0f);
            return true;
        }
        return false;
    }

    private void OnTriggerEnter(Collider other)
    {
        GameObject hit = other.gameObject;
        // Only an active WeaponCollider does damage. Other colliders, or ones without the
        // component, do none.
        if(hit.GetComponent<WeaponCollider>()?.IsActive() ?? false)
        {
            Debug.Log("HIT");
            ReduceTreeHealth(1);

            // Spawn and destroy hit particles
            Vector3 spawnPoint = GetPosition();
            spawnPoint.y = 2.5f;

            GameObject particle = Instantiate(particles, spawnPoint, Quaternion.identity);
            // Each particle lives for one run of its system.
            float destroyDurationTime = particle.GetComponent<ParticleSystem>().main.duration;

            Destroy(particle, destroyDurationTime);
        }

    }

    public Vector3 GetPosition()
    {
        return collider.center;
    }

    /// <summary>
    /// Because -1 means decrement, -1 itself can never be set explicitly.
    /// </summary>
    public void SetTreeInstanceID(int newID = -1)
    {
        // Basic derement for the build with destroyed tree, if no value is specified
        if(newID == -1)
        {
            this.treeInstanceID = this.treeInstanceID - 1; 
            return;
        }
        this.treeInstanceID = newID;
    }

    /// <summary>
    /// A reservation succeeds only while total reserved stays within health. With health 5 and 3
    /// reserved, 2 more succeeds and 3 fails.
    /// </summary>
    public bool ReserveWood(int amount)
    {
        if(reservedWood + amount <= health)
        {
            reservedWood += amount;
            return true;
        }
        return false;
    }

    public bool HasEnoughWood(int amountToGet) // does not reserve wood, only returns if object is able to take N amount of wood from this tree
    {
        return reservedWood + amountToGet <= health;
    }

}
