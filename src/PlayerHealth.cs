/*
 * Tracks a player's hit points and shows them on a slider and, for the owning client, through
 * HealthUIChange as a 0-to-1 fraction. A weapon hit becomes a damage amount that is broadcast by
 * RPC, so every client subtracts it from its own copy and plays the hit animation. Reaching zero
 * calls PlayerMovement.Death.
 */
using System;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;

public class PlayerHealth : MonoBehaviourPun
{
    private const int maxHealth = 100;
    public int currentHealth = maxHealth;

    [SerializeField]
    private Collider playerColider;
    [SerializeField]
    private Slider healthBar;
    private PlayerMovement playerMovement;
    private PhotonView PV;

    public event Action<float> HealthUIChange;

    private void Awake()
    {
        playerMovement = GetComponent<PlayerMovement>();
        PV = GetComponent<PhotonView>();
    }

    void Start()
    {
        currentHealth = maxHealth;
        healthBar.maxValue = maxHealth;
        healthBar.value = currentHealth;

        // Owner-side UI starts at full: 100 / 100 = 1.
        OnHealthUIChange(maxHealth);

        if (PV.IsMine)
        {
            // The owner hides its own bar, while other clients keep showing it.
            healthBar.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Only SWORD (20) and AXE (10) cause damage; any other type sends nothing.
    /// </summary>
    public void ApplyDamage(Equipment weaponType){
        if(weaponType == Equipment.SWORD){
            Debug.Log("WAS HIT SWORD");
            PV.RPC(nameof(RPC_ApplyDamage), RpcTarget.All, 20);
        }

        if(weaponType == Equipment.AXE){
            Debug.Log("WAS HIT AXE");
            PV.RPC(nameof(RPC_ApplyDamage), RpcTarget.All, 10);
        }
    }

    [PunRPC]
    private void RPC_ApplyDamage(int value)
    {
        gameObject.GetComponent<PlayerCombat>().GotHitAnim();
        currentHealth -= value;
        // Every hit that leaves health at or below zero calls Death again; for example, five sword
        // hits take 100 to 0.
        if (currentHealth <= 0)
        {
            playerMovement.Death();
        }
        Debug.Log("Current Health " + currentHealth);
        healthBar.value = currentHealth;
        OnHealthUIChange(currentHealth);
    }

    /// <summary>
    /// Wywołanie eventu zmiany życia dla UI
    /// </summary>
    public void OnHealthUIChange(int health)
    {
        // Only the owning client's subscribers hear this; 80 health gives 0.8.
        if (HealthUIChange != null && PV.IsMine)
        {
            HealthUIChange(health / (float)maxHealth);
        }
    }
}
