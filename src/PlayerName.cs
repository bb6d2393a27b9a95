/*
 * Writes a nickname into the Text component on the same object, which Start fetches.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerName : MonoBehaviour
{
    public Text playerName;

    private void Start()
    {
        playerName = gameObject.GetComponent<Text>();
    }

    public void SetPlayerName(string name)
    {
        playerName.text = name;
    }
}
