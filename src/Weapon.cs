/*
 * The base class for hand-held equipment. Subclasses fill in the owner links, model and joint, and
 * this class turns them on and off together and resolves hits.
 */
using UnityEngine;

public abstract class Weapon : MonoBehaviour
{   
    public PlayerWeapons playerWeapons {get; protected set;}
    public Equipment typeOfEquipment;
    public GameObject player;
    public Collider weaponColldier;

    protected GameObject particles;

    protected GameObject weaponPrefab;
    protected GameObject weaponJoint;
    protected PlayerCombat playerCombat;
    protected string weaponName;
   
    protected bool collisionEnabled;
    

    public void WeaponEnabled(bool enabled)
    {
        collisionEnabled = enabled;
        weaponColldier.enabled = enabled;
    }

    /// <summary>
    /// Collider, joint and model are switched together; the subclass must have set weaponJoint and
    /// weaponPrefab before this runs.
    /// </summary>
    public void SetActive(bool active)
    {
        WeaponEnabled(active);
        weaponJoint.SetActive(active);
        weaponPrefab.SetActive(active);
    }

    public string GetName()
    {
        return weaponName;
    }

    virtual public void OnCollision(Collider other)
    {
        // Only the owner's client resolves a hit, and only while collisions are enabled, so each
        // hit counts once.
        if(!collisionEnabled || !playerWeapons.isLocalPlayer)
            return;


        Debug.Log(typeOfEquipment + " HIT " + other.gameObject.name + " " + other.gameObject.tag);

        // The victim takes damage by the attacker's equipment type, and the attacker spends one of
        // its own weapons. The team check also rejects hits on the attacker's own body.
        if(other.gameObject.CompareTag("Player"))
        {
            // Do not allow players in the same team to hit each other
            if(other.gameObject.GetComponent<PlayerInfo>().playerTeam == player.GetComponent<PlayerInfo>().playerTeam)
                return;
            
            Debug.Log(typeOfEquipment + " player");
            other.gameObject.GetComponent<PlayerHealth>().ApplyDamage(typeOfEquipment);
            playerWeapons.RemoveEquipmentAmount(typeOfEquipment, 1);
        }


        // A blocked hit removes nothing here. The defender's PlayerCombat receives the attacker's
        // type and level, and the attacker's PlayerCombat receives the defender's shield level.
        if(other.gameObject.CompareTag("Shield"))
        {
            Debug.Log(typeOfEquipment + " shield");
            if(other.gameObject.GetComponent<ShieldCollider>().player.GetComponent<PlayerInfo>().playerTeam == player.GetComponent<PlayerInfo>().playerTeam)
                return;
            PlayerWeapons enemyWeapons = other.gameObject.GetComponent<ShieldCollider>().playerWeapons;
            other.gameObject.GetComponent<ShieldCollider>().player.GetComponent<PlayerCombat>().EnemyAttackBlocked(typeOfEquipment, playerWeapons.GetEquipmentLevel(typeOfEquipment));
            playerCombat.ShieldBlock(enemyWeapons.GetEquipmentLevel(Equipment.SHIELD));
        }

        
    }
    
}
