/*
 * Applies axe hits to the Building or Expansion on the parent object. A Weapon-tagged trigger from
 * a player of another team holding an axe sends 100 damage to every client and spawns hit
 * particles for their duration. This happens only while the target stands and, for a building, is
 * Destroyable.
 */
using UnityEngine;
using Photon.Pun;

public class BuildingHealth : MonoBehaviour
{
    public GameObject buildingHitParticles;
    Building building;
    Expansion expansion;

    private void Start()
    {
        building = transform.parent.gameObject.GetComponent<Building>();
        expansion = transform.parent.gameObject.GetComponent<Expansion>();
    }

    void OnTriggerEnter(Collider other) {
        
        if (!building && !expansion)
            return;

        if (building && building.buildingState != BuildingState.Stand)
            return;

        if (expansion && expansion.state != BuildingState.Stand)
            return;

        if (building && !building.Destroyable)
            return;

        if (other.CompareTag("Weapon")) {
            GameObject attacker = other.GetComponent<WeaponCollider>().player;
            // Team and weapon are read from the player that owns the weapon collider, and both
            // conditions must hold for any damage.
            if (attacker.GetComponent<PlayerInfo>().playerTeam != (building ? building.GetTeam() : expansion.GetTeam()) && (attacker.GetComponent<PlayerWeapons>().GetActiveWeapon() is WeaponAxe)) {
                building?.PV.RPC("RPC_DamageBuilding", RpcTarget.All, 100);
                expansion?.PV.RPC("RPC_DamageExpansion", RpcTarget.All, 100);
                GameObject particles = Instantiate(buildingHitParticles, transform.position, Quaternion.identity);
                float particleTime = particles.GetComponent<ParticleSystem>().main.duration;
                Destroy(particles, particleTime);                
            }
        }
    }
}
