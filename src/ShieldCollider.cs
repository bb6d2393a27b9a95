/*
 * Exposes a shield's owner and that owner's PlayerWeapons to Weapon.OnCollision when it strikes a
 * Shield-tagged object, and lets callers toggle the shield's collider.
 */
using UnityEngine;

public class ShieldCollider : MonoBehaviour
{
    public PlayerWeapons playerWeapons {get; private set;}

    public GameObject player;
    public Collider shieldCollider;
    private int count;

    void Start()
    {
        playerWeapons = player.GetComponent<PlayerWeapons>();
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void ColliderEnabled(bool enabled)
    {
        shieldCollider.enabled = enabled;
    }

    

}
