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
    private int hitFrame = -1;




    private void Start() 
    {
        weaponCollider = GetComponent<Collider>();
        playerWeapons = player.GetComponent<PlayerWeapons>();
        playerCombat = player.GetComponent<PlayerCombat>();
        weaponCollider.enabled = true;
    }

    /// <summary>
    /// A weapon that switched itself off on a contact still counts as active for the rest of
    /// that frame, so the other side of the contact sees the hit whichever is told first.
    /// </summary>
    public bool IsActive()
    {
        return weaponCollider.enabled || hitFrame == Time.frameCount;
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
        hitFrame = Time.frameCount;
        weaponCollider.enabled = false;
        playerWeapons.WeaponCollision(other);
    }
}
