/*
 * Each frame, when a local player is set, moves to that player's x at a fixed height of 50 and z
 * of 100.
 */
using UnityEngine;

public class MiniMap : MonoBehaviour
{
    public GameObject localPlayer;

    private void Update()
    {
        if(localPlayer)
        {
            this.gameObject.transform.position= new Vector3(localPlayer.transform.position.x, 50, 100);
        }
    }
}
