/*
 * A sword that, in Awake, links to its owner's PlayerWeapons and PlayerCombat, its model, and its
 * right-hand joint. It uses Weapon's hit rules unchanged.
 */
using UnityEngine;

public class WeaponSword : Weapon
{
    void Awake()
    {
        if(!player)
        {
            Debug.Log("Player for Sword not set");
            return;
        }
        playerWeapons = player.GetComponent<PlayerWeapons>();
        playerCombat = player.GetComponent<PlayerCombat>();
        weaponName = "Sword";
        weaponPrefab = player.transform.Find(weaponName).gameObject;
        typeOfEquipment = Equipment.SWORD;

        weaponJoint = player.transform.Find("Hips/Spine/Spine1/Spine2/RightShoulder/RightArm/RightForeArm/RightHand/Weapon_joint/Sword_joint").gameObject;

    }
    
    
}
