/*
 * Turns the local player's mouse and WASD input into attack and block animator flags, and switches
 * the active weapon's and shield's colliders through PlayerWeapons. Only the owning client reads
 * input, because Start copies PhotonView.IsMine into the input gate. Shield state is broadcast to
 * every client by RPC, while weapon colliders are toggled locally. Animation events call the
 * handlers in the EVENTS region to open and close hit windows and to clear one-shot flags such as
 * GotHit, BlockImpact and IsBlocked, which are raised through GotHitAnim, ShieldBlock and
 * BlockImpactAnim.
 */
using Photon.Pun;
using UnityEngine;

public class PlayerCombat : MonoBehaviour
{

    private PlayerWeapons playerWeapons;
    private PlayerMovement playerMovement;
    private Animator animator;
    private PhotonView PV;

    /// <summary>
    /// Start overwrites this with PV.IsMine, so remote copies never read input; InputEnabled can
    /// change it later.
    /// </summary>
    private bool inputEnabled = true;
    private int frameCount = 0;
    private bool wholeAttack = false;
    private const int mouseButtonPressFrames = 7;

    private bool testBlock = false;
    void Start()
    {
        playerMovement = GetComponent<PlayerMovement>();
        playerWeapons = GetComponent<PlayerWeapons>();
        animator = GetComponent<Animator>();
        PV = GetComponent<PhotonView>();

        inputEnabled = PV.IsMine;
    }

    /// <summary>
    /// Runs once per frame, so one-frame button events are not missed, and after PlayerWeapons'
    /// Update, so the next physics step sees the weapon collider as set here.
    /// </summary>
    void LateUpdate()
    {
        if (inputEnabled)
        {
            Combat();
        }
    }

    private enum AttackState
    {
        UP = 0,
        LEFT = 1,
        RIGHT = 2,
        STAB = 3,
        BLOCK = 4,
        NONE = 5
    }

    private void Combat()
    {
        // While testBlock is set, every frame re-sends the shield RPC and shows the block pose,
        // and all other input is skipped.
        if (testBlock == true)
        {
            PV.RPC("RPC_ShieldActive", RpcTarget.All, true);
            SetAnimatorAttack(AttackState.BLOCK);
            return;
        }

        // While the left button is held, the weapon collider is enabled every frame.
        // Releasing it clears all attack flags and disables the collider.
        if (Input.GetMouseButton(0) && playerWeapons.GetActiveWeapon() != null)
        {
            playerWeapons.GetActiveWeapon()?.WeaponEnabled(true);
            // An axe always plays the UP swing, whatever direction key is held.
            if (playerWeapons.GetActiveWeapon() is WeaponAxe)
            {
                SetAnimatorAttack(AttackState.UP);
            }
            else if (Input.GetKey("w"))
            {
                SetAnimatorAttack(AttackState.UP);
            }
            else if (Input.GetKey("a"))
            {
                SetAnimatorAttack(AttackState.LEFT);
            }
            else if (Input.GetKey("s"))
            {
                SetAnimatorAttack(AttackState.STAB);
            }
            else if (Input.GetKey("d"))
            {
                SetAnimatorAttack(AttackState.RIGHT);
            }
            else
            {
                SetAnimatorAttack(AttackState.NONE);
            }
        }
        else
        {
            SetAnimatorAttack(AttackState.NONE);
            playerWeapons.GetActiveWeapon()?.WeaponEnabled(false);
        }

        // The shield is switched on for all clients once, on the press frame; the release frame
        // below switches it off.
        if (Input.GetMouseButtonDown(1) && playerWeapons.GetShield())
        {
            PV.RPC("RPC_ShieldActive", RpcTarget.All, true);
        }

        // Block is set after the attack flags, so holding both buttons shows the block pose. On
        // the release frame GetMouseButton is already false, so the release check below still
        // runs.
        if (Input.GetMouseButton(1) && playerWeapons.GetShield())
        {
            SetAnimatorAttack(AttackState.BLOCK);
            return;
        }
        // This is sent even with no shield equipped; RPC_ShieldActive then does nothing because of
        // its null check.
        if (Input.GetMouseButtonUp(1))
        {
            PV.RPC("RPC_ShieldActive", RpcTarget.All, false);
        }
    }

    /// <summary>
    /// Exactly one of the five flags ends up true, or none for NONE, so changing state never leaves
    /// an old attack flag set.
    /// </summary>
    private void SetAnimatorAttack(AttackState attack)
    {
        animator.SetBool("AttackUP", attack == AttackState.UP);
        animator.SetBool("AttackLEFT", attack == AttackState.LEFT);
        animator.SetBool("AttackRIGHT", attack == AttackState.RIGHT);
        animator.SetBool("AttackSTAB", attack == AttackState.STAB);
        animator.SetBool("Block", attack == AttackState.BLOCK);
    }

    /// <summary>
    /// PlayerWeapons works out the damage to the local shield from the attacker's weapon type and
    /// level.
    /// </summary>
    public void EnemyAttackBlocked(Equipment weaponType, int weaponlevel)
    {
        playerWeapons.ApplyShieldDamage(weaponType, weaponlevel);
    }

    /// <summary>
    /// IsBlocked stays true until OnBlockEndAnimation clears it.
    /// </summary>
    public void ShieldBlock(int shieldLevel)
    {
        Debug.Log("IsBlocked");
        animator.SetBool("IsBlocked", true);
        playerWeapons.ApplyWeaponDamage(shieldLevel, Equipment.NONE);
    }

    /// <summary>
    /// OnGotHitEndAnimation clears this flag again.
    /// </summary>
    public void GotHitAnim()
    {
        animator.SetBool("GotHit", true);
    }

    # region EVENTS
    /// <summary>
    /// Funkcja wywoływana przez animację
    /// </summary>
    public void OnStartAttack()
    {
        // While the left button stays held, Combat re-enables the collider every LateUpdate, so
        // OnEndAttack's disable lasts only until the next LateUpdate.
        playerWeapons.GetActiveWeapon()?.WeaponEnabled(true);
        Debug.Log("ENABLE");
    }

    /// <summary>
    /// Funkcja wywoływana przez animację
    /// </summary>
    public void OnEndAttack()
    {
        playerWeapons.GetActiveWeapon()?.WeaponEnabled(false);
        Debug.Log("DISABLE");
    }
    /// <summary>
    /// Funkcja wywoływana przez animację
    /// </summary>
    public void BlockImpactAnim()
    {
        animator.SetBool("BlockImpact", true);
    }

    /// <summary>
    /// Funkcja wywoływana przez animację
    /// </summary>
    public void OnBlockEndAnimation()
    {
        animator.SetBool("IsBlocked", false);
    }

    /// <summary>
    /// Funkcja wywoływana przez animację
    /// </summary>
    public void OnBlockImpactEndAnimation()
    {
        animator.SetBool("BlockImpact", false);
    }

    /// <summary>
    /// Funkcja wywoływana przez animację
    /// </summary>
    public void OnGotHitEndAnimation(){
        animator.SetBool("GotHit", false);
    }

    /// <summary>
    /// Funkcja wywoływana przez animację
    /// </summary>
    public void OnBlockStartAnimation()
    {
        playerWeapons.GetShield().WeaponEnabled(true);
        Debug.Log("OnBlockStartANim");
    }

    # endregion
    /// <summary>
    /// Start sets the gate from PV.IsMine, so a call made before Start is overwritten.
    /// </summary>
    public void InputEnabled(bool enabled)
    {
        inputEnabled = enabled;
    }

    /// <summary>
    /// Runs on every client; with no shield equipped the call does nothing.
    /// </summary>
    [PunRPC]
    public void RPC_ShieldActive(bool active)
    {
        playerWeapons.GetShield()?.WeaponEnabled(active);
    }
}
