/*
 * An axe that links to its owner in Awake. On a hit it grants wood for trees and then applies the
 * shared hit rules from Weapon.
 */
using UnityEngine;

public class WeaponAxe : Weapon
{    
    private PlayerResources resources;

    void Awake()
    {
        if(!player)
        {
            Debug.Log("Player for AXE not set");
            return;
        }
        playerWeapons = player.GetComponent<PlayerWeapons>();
        playerCombat = player.GetComponent<PlayerCombat>();
        weaponName = "Axe";
        weaponPrefab = player.transform.Find(weaponName).gameObject;
        resources = player.GetComponent<PlayerResources>();
        typeOfEquipment = Equipment.AXE;

        // Unlike Shield, this lookup is not null-conditional, so a missing bone path throws here.
        weaponJoint = player.transform.Find("Hips/Spine/Spine1/Spine2/RightShoulder/RightArm/RightForeArm/RightHand/Weapon_joint/Axe_joint").gameObject;
    }
    
    override public void OnCollision(Collider other)
    {
        if(!collisionEnabled || !playerWeapons.isLocalPlayer)
            return;
            
        // Each tree contact on the owner's client adds 5 wood. Base.OnCollision then checks only
        // for Player and Shield tags.
        if(other.gameObject.CompareTag("Tree"))
        {
            Debug.Log("TREE HIT");
            resources.AddResources(new ResourcesAmount(Resource.WOOD, 5));
        }

        if(other.gameObject.CompareTag("Building"))
        {
        }

        base.OnCollision(other);
        return;
    }

    

}
