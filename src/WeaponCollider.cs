using UnityEngine;

/// <summary>
/// Forwards weapon contacts to PlayerWeapons.
/// </summary>
public class WeaponCollider : MonoBehaviour
{
    public PlayerWeapons playerWeapons {get; private set;}
    public PlayerCombat playerCombat {get; private set;}

    public GameObject player;
    public Collider weaponCollider;
    private int timer;




    private void Start() 
    {
        weaponCollider = GetComponent<Collider>();
        playerWeapons = player.GetComponent<PlayerWeapons>();
        playerCombat = player.GetComponent<PlayerCombat>();
        weaponCollider.enabled = true;
    }

    public bool IsActive()
    {
        return weaponCollider.enabled;
    }

    /// <summary>
    /// Leaving a trigger also switches the collider off.
    /// </summary>
    private void OnTriggerExit(Collider other) {
        weaponCollider.enabled = false;
    }

    /// <summary>
    /// Switching off on entry means a contact reports once. The collider stays off until enabled
    /// again.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        weaponCollider.enabled = false;
        playerWeapons.WeaponCollision(other);
    }
}
