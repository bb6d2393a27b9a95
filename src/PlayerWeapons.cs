/*
 * Tracks each player's equipment (a level and an amount for the shield, sword and axe), picks
 * which hand weapon is shown, and applies combat wear, keeping every client's copy in step over
 * Photon. The owner chooses a weapon with the scroll wheel. SetWeapon skips any weapon whose
 * amount is zero, shows only the current one, and tells other clients through a buffered RPC.
 * Equipment changes are sent as RPCs to all clients; each client applies the change to its own
 * EquipmentInfo, rechecks which weapon and shield can be shown, and raises UI events only for the
 * local player.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Photon.Pun;


/// <summary>
/// NONE makes ApplyWeaponDamage fall back to the current weapon; the getters return 0 for it.
/// </summary>
public enum Equipment
{
    SHIELD,
    SWORD,
    AXE,
    NONE
}

/// <summary>
/// This is a value type, so the copies returned by GetEquipment or passed to UI events are
/// snapshots: changing them leaves the player's own copy untouched.
/// </summary>
public struct EquipmentInfo
{
    public int shieldLevel;
    public int shieldAmount;

    public int swordLevel;
    public int swordAmount;

    public int axeLevel;
    public int axeAmount;

    /// <summary>
    /// Every level starts at 1 and every amount at the given value; for example, EquipmentInfo(3)
    /// gives 3 of each item at level 1.
    /// </summary>
    public EquipmentInfo(int amount)
    {
        shieldLevel = 1;
        swordLevel = 1;
        axeLevel = 1;

        shieldAmount = swordAmount = axeAmount = amount;
    }

    /// <summary>
    /// Levels have no upper bound, and NONE is ignored.
    /// </summary>
    public void LevelUP(Equipment eq)
    {
        switch(eq)
        {
            case Equipment.SHIELD:
                shieldLevel++;
                break;
            case Equipment.SWORD:
                swordLevel++;
                break;
            case Equipment.AXE: 
                axeLevel++;
                break;
            default:
                break;
        }
    }

    public void AddEquipmentAmount(Equipment eq, int amount)
    {
        switch(eq)
        {
            case Equipment.SHIELD:
                shieldAmount += amount;
                break;
            case Equipment.SWORD:
                swordAmount += amount;
                break;
            case Equipment.AXE: 
                axeAmount += amount;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Amounts are clamped at zero: 2 minus 5 gives -3, which is stored as 0. AddEquipmentAmount
    /// has no such clamp.
    /// </summary>
    public void RemoveEquipmentAmount(Equipment eq, int amount)
    {
        switch(eq)
        {
            case Equipment.SHIELD:
                shieldAmount -= amount; 
                shieldAmount = shieldAmount < 0 ? 0 : shieldAmount;
                break;
            case Equipment.SWORD:
                swordAmount -= amount;
                swordAmount = swordAmount < 0 ? 0 : swordAmount;
                break;
            case Equipment.AXE:
                axeAmount -= amount; 
                axeAmount = axeAmount < 0 ? 0 : axeAmount;
                break;
            default:
                break;
        }
    }

    public int GetEquipmentLevel(Equipment eq)
    {
        switch (eq)
        {
            case Equipment.SHIELD:
                return shieldLevel;
            case Equipment.SWORD:
                return swordLevel;
            case Equipment.AXE:
                return axeLevel;
            default:
                return 0;
        }
    }

    public int GetEquipmentAmount(Equipment eq)
    {
        switch (eq)
        {
            case Equipment.SHIELD:
                return shieldAmount;
            case Equipment.SWORD:
                return swordAmount;
            case Equipment.AXE:
                return axeAmount;
            default:
                return 0;

        }
    }
}

public class PlayerWeapons : MonoBehaviourPun
{
    private PhotonView PV;

    private int currentWeapon;

    private bool inputEnabled = true;

    // change in weapon function form true (increase index) to false / increase with true 
    private bool? nextWeapon;

    public event Action<int> WeaponUIChange;
    public event Action<EquipmentInfo> EquipmentUIChange;

    public bool isLocalPlayer {get; private set; }

    /// <summary>
    /// Start fills this list in a fixed order: index 0 is the axe and index 1 is the sword. The
    /// shield is kept apart because it is worn alongside them. RPC_ChangeWeapon sends an index into
    /// this list, so every client has to build it in the same order.
    /// </summary>
    private List<Weapon> weapons;

    private GameObject shieldObject;
    private GameObject swordObject;
    private GameObject axeObject;

    private Weapon shieldWeapon;

    private EquipmentInfo equipment;

    private void Awake() 
    {
        PV = GetComponent<PhotonView>();
    }

    private void Start()
    {
        // Only the owning client reads input and raises UI events; remote copies are driven
        // entirely by RPCs.
        inputEnabled = PV.IsMine;
        isLocalPlayer = PV.IsMine;

        weapons = new List<Weapon>();
        currentWeapon = 0;

        axeObject = transform.Find("Axe").gameObject;
        WeaponAxe axe = axeObject.GetComponent<WeaponAxe>();
        weapons.Add(axe);

        swordObject = transform.Find("Sword").gameObject;
        WeaponSword sword = swordObject.GetComponent<WeaponSword>();
        weapons.Add(sword);

        shieldObject = transform.Find("Shield").gameObject;
        shieldWeapon = shieldObject.GetComponent<Shield>();

        // Loading info about equipment 
        NetworkFunctions net = GameObject.FindGameObjectWithTag("Manager").GetComponent<NetworkFunctions>();

        // The equipment comes from the Manager-tagged NetworkFunctions, and its UI is pushed once
        // before the first weapon selection.
        equipment = net.GetPlayerEquipment();
        OnEquipmentUIChange(equipment);

        // A null step does not cycle through weapons; it only hides the others and skips any
        // weapon that is empty.
        SetWeapon(null);
    }

    private void Update() 
    {
        // Both flags are checked because InputEnabled can turn input off even for the owner.
        if(inputEnabled && isLocalPlayer)
        {
            SetWeaponState(Input.GetAxis("Mouse ScrollWheel"));
            SetWeapon(nextWeapon);
        }
        
    }

    /// <summary>
    /// Runs weapon selection again so an emptied weapon is skipped, and shows the shield only while
    /// at least one remains.
    /// </summary>
    private void CheckEquipment()
    {
        SetWeapon(null);

        shieldWeapon.SetActive(equipment.shieldAmount > 0);
    }

    /// <summary>
    /// Shield wear per block. For a sword the difference is shieldLevel - 1 - eqLevel: shield level
    /// 1 against sword level 1 gives -1, so one shield is lost. For an axe it is shieldLevel - 2 -
    /// eqLevel: shield level 3 against axe level 1 gives 0, so none is lost. Any other type leaves
    /// the difference at 0.
    /// </summary>
    private void DamageShield(Equipment eq, int eqLevel)
    {
        int levelDifference = 0;
        switch(eq)
        {
            case Equipment.SWORD:
                levelDifference = equipment.shieldLevel - 1 - eqLevel;
                break;
            case Equipment.AXE:
                levelDifference = equipment.shieldLevel - 2 - eqLevel;
                break;
        }

        if(levelDifference >= 0)
            return;

        // Every client runs this through RPC_ApplyShieldDamage, but RemoveEquipmentAmount only
        // sends from the owner, so the loss is applied once per client by the RPC.
        RemoveEquipmentAmount(Equipment.SHIELD, Math.Abs(levelDifference));

        // Equipment check assures that if the player has no swords/axes left, then can switch weapon for the type of equipment it has
        CheckEquipment();
        OnEquipmentUIChange(equipment);
    }

    /// <summary>
    /// A negative scroll steps backward, a positive one steps forward, and zero leaves nextWeapon
    /// null, which means no step this frame.
    /// </summary>
    private void SetWeaponState(float scrollWheel)
    {
        if(scrollWheel < 0.0f)
        {
            nextWeapon = false;
        }
        else
        if(scrollWheel > 0.0f)
        {
            nextWeapon = true;
        }
        else
        {
            nextWeapon = null;
        }
    }

    private void SetWeapon(bool? next)
    {
        if(weapons == null || weapons.Count == 0)
            return;

        bool changed = false;

        if(next != null)
        {
            if(next == true)
            {
                // Wraps around. With two weapons, stepping forward from index 1 gives 0, and
                // stepping back from 0 gives 1.
                currentWeapon = currentWeapon + 1 >= weapons.Count ? 0 : currentWeapon + 1;
            }
            else
            if(next == false)
            {
                currentWeapon = currentWeapon == 0 ? weapons.Count - 1 : currentWeapon - 1;
            }
            changed = true;
        }

        int counter = 0;
        // Moves forward past empty weapons, at most one full lap. Example: on the axe with 0 axes
        // and 2 swords, it moves to index 1, counter becomes 1, and changed is set. If every
        // weapon is empty, counter reaches Count.
        while(equipment.GetEquipmentAmount(weapons[currentWeapon].typeOfEquipment) <= 0 && counter != weapons.Count)
        {
            currentWeapon = currentWeapon + 1 >= weapons.Count ? 0 : currentWeapon + 1;
            counter++;
            changed = true;
        }
        // The current weapon is shown only if a usable one was found; otherwise it is hidden as
        // well.
        weapons[currentWeapon].SetActive(counter != weapons.Count);

        // Turn off other weapons if they are switched
        for(int i = 0; i < weapons.Count; i++)
        {
            if(i != currentWeapon)
                weapons[i].SetActive(false);
        }

        // Send information to other players about swap
        if(changed && PV.IsMine)
            PV.RPC("RPC_ChangeWeapon", RpcTarget.OthersBuffered, currentWeapon);

        // Inform PlayerUI about change
        if(next != null && PV.IsMine)
        {
            if(counter == weapons.Count)
                WeaponUIChange(-1); // no weapon
            else
                WeaponUIChange(currentWeapon);
        }
    }

    // Check if currently active weapon has collided and updated durbility
    public void WeaponCollision(Collider other)
    {
        // Hits always go to the current index. A hidden weapon had collisions disabled by
        // SetActive(false), so its OnCollision returns early.
        if(weapons[currentWeapon] != null)
            weapons[currentWeapon].OnCollision(other);
    }

    public void ShieldCollision(Collider other)
    {
        shieldWeapon.OnCollision(other);
    }

    public int GetEquipmentLevel(Equipment eq)
    {
        return equipment.GetEquipmentLevel(eq);
    }

    public void InputEnabled(bool enabled)
    {
        inputEnabled = enabled;
    }

    /// <summary>
    /// Sent to all clients so that each copy wears the shield and plays the block animation.
    /// </summary>
    public void ApplyShieldDamage(Equipment eq, int eqLevel)
    {
        PV.RPC("RPC_ApplyShieldDamage", RpcTarget.All, eq, eqLevel);
    }

    [PunRPC]
    public void RPC_ApplyShieldDamage(Equipment eq, int eqLevel)
    {
        DamageShield(eq, eqLevel);
        gameObject.GetComponent<PlayerCombat>().BlockImpactAnim();
    }

    /// <summary>
    /// Weapon wear against a shield. A sword uses swordLevel - 2 - shieldLevel: level 1 against
    /// shield 1 gives -2, so two swords are lost. An axe uses axeLevel - 1 - shieldLevel. A
    /// difference of exactly 0 still passes and sends a removal of 0.
    /// </summary>
    public void ApplyWeaponDamage(int shieldLevel, Equipment eq = Equipment.NONE)
    {
        if(eq == Equipment.NONE)
            eq = weapons[currentWeapon].typeOfEquipment;

        int levelDifference = 0;
        switch(eq)
        {
            case Equipment.SWORD:
                levelDifference = equipment.swordLevel - 2 - shieldLevel;
                break;
            case Equipment.AXE:
                levelDifference = equipment.axeLevel - 1 - shieldLevel;
                break;
        }

        if(levelDifference > 0)
            return;

        RemoveEquipmentAmount(eq, Math.Abs(levelDifference));

        // Equipment check assures that if the player has no swords/axes left, then can switch weapon for the type of equipment it has
        CheckEquipment();
        OnEquipmentUIChange(equipment);
    }

    public Weapon GetActiveWeapon()
    {
        // Returns null when the current weapon's amount is zero, so callers can tell that nothing
        // is usable.
        return equipment.GetEquipmentAmount(weapons[currentWeapon].typeOfEquipment) <= 0 ? null : weapons[currentWeapon];
    }

    public Weapon GetShield()
    {
        return equipment.GetEquipmentAmount(Equipment.SHIELD) <= 0 ? null : shieldWeapon;
    }

    /// <summary>
    /// Replaces the whole snapshot on this client only. It sends no RPC and does not run weapon
    /// selection again.
    /// </summary>
    public void SetEquipment(EquipmentInfo eq)
    {
        equipment = eq;
        Debug.Log("Setting EQUIP");
        OnEquipmentUIChange(equipment);
    }

    public EquipmentInfo GetEquipment()
    {
        return equipment;
    }


    [PunRPC]
    private void RPC_ChangeWeapon(int weaponIndex)
    {
        // The index from the owner is taken as given. SetWeapon may then move past it if this
        // client's amount for that weapon is zero.
        currentWeapon = weaponIndex;
        SetWeapon(null);
    }

    public void RefillEquipment(Equipment eq, int amount)
    {
        // Only the owner sends, and the RPC runs on every client, so each copy adds the same
        // amount.
        if(PV.IsMine)
            PV.RPC("RPC_RefillEquipment", RpcTarget.All, eq, amount);
    }

    [PunRPC]
    private void RPC_RefillEquipment(Equipment eq, int amount)
    {
        equipment.AddEquipmentAmount(eq, amount);

        // Equipment check assures that if the player has no swords/axes left, then can switch weapon for the type of equipment it has
        CheckEquipment();
        OnEquipmentUIChange(equipment);
    }

    public void UpgradeEquipment(Equipment eq)
    {
        if(PV.IsMine)
            PV.RPC("RPC_UpgradeEquipment", RpcTarget.All, eq);
    }

    [PunRPC]
    private void RPC_UpgradeEquipment(Equipment eq)
    {
        // Levels do not affect which weapon can be shown, so no equipment check is needed here.
        equipment.LevelUP(eq);

        OnEquipmentUIChange(equipment);
    }

    public void RemoveEquipmentAmount(Equipment eq, int amount)
    {
        // Weapon.OnCollision calls this once for each player hit, spending one of the attacker's
        // own weapons.
        if(PV.IsMine)
            PV.RPC("RPC_RemoveEquipmentAmount", RpcTarget.All, eq, amount);
    }

    [PunRPC]
    private void RPC_RemoveEquipmentAmount(Equipment eq, int amount)
    {
        equipment.RemoveEquipmentAmount(eq, amount);

        // Equipment check assures that if the player has no swords/axes left, then can switch weapon for the type of equipment it has
        CheckEquipment();
        OnEquipmentUIChange(equipment);
    }

    public void OnEquipmentUIChange(EquipmentInfo equipment)
    {
        // The parameter shadows the field. The event fires only on the local player's instance.
        if(EquipmentUIChange != null && isLocalPlayer)
            EquipmentUIChange(equipment);
    }

    public void OnWeaponUIChange(int weapon)
    {
        if(WeaponUIChange != null && PV.IsMine)
            WeaponUIChange(weapon);
    }

}
