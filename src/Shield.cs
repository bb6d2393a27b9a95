/*
 * The shield part of a player's kit. Start links it to its owner, its model and the left-forearm
 * joint. It ignores its own collisions, because blocks are resolved when an attacking Weapon meets
 * a Shield-tagged object.
 */
using UnityEngine;

public class Shield : Weapon
{

    // Start is called before the first frame update
    void Start()
    {
        if(!player)
        {
            Debug.Log("Player for Shield not set");
            return;
        }
        playerWeapons = player.GetComponent<PlayerWeapons>();
        playerCombat = player.GetComponent<PlayerCombat>();
        weaponName = "Shield";
        weaponPrefab = player.transform.Find(weaponName).gameObject;
        typeOfEquipment = Equipment.SHIELD;

        // The null-conditional operator leaves weaponJoint null if the bone path is missing.
        weaponJoint = player.transform.Find("Hips/Spine/Spine1/Spine2/LeftShoulder/LeftArm/LeftForeArm/Shield_joint")?.gameObject;
    }

    // Do not use!
    public override void OnCollision(Collider other)
    {
        return;
    }
}
