/*
 * Shows one player's row in the room lobby with a name and a team color, where index 0 is blue and
 * 1 is red, and reports every team choice through the Click event. The master client starts on
 * blue and all others on red.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PlayerRoomOptions : MonoBehaviour
{
    public Text playerName;
    public Image playerTeam;
    public Button teamChange;
    public int colorIndex;

    Color[] colors = { Color.blue, Color.red };
    public event Action<int> Click;

    public void Set(string name, bool buttonActive, Action<int> onClick, bool isMasterClient)
    {
        playerName.text = name;
        colorIndex = isMasterClient ? 0 : 1;
        playerTeam.color = colors[colorIndex];
        teamChange.interactable = buttonActive;
        // Subscribes the handler, then fires it at once so the owner learns the starting team.
        Click += onClick;
        OnClick(colorIndex);
    }

    public void UpdateTeamColor(string masterClientNickname)
    {
        colorIndex = masterClientNickname == playerName.text ? 0 : 1;
        playerTeam.color = colors[colorIndex];
        OnClick(colorIndex);
    }

    public void OnClickTeamChange()
    {
        // Cycles through the colors: with two entries, 0 becomes 1 and 1 wraps back to 0.
        colorIndex = colorIndex + 1 > colors.Length - 1 ? 0 : ++colorIndex;
        playerTeam.color = colors[colorIndex];
        OnClick(colorIndex);

    }

    /// <summary>
    /// Only recolors the row and does not raise Click.
    /// </summary>
    public void ChangeTeam(int colorIndex)
    {
        playerTeam.color = colors[colorIndex];
    }
    private void OnClick(int colorIndex)
    {
        if (Click != null)
            Click(colorIndex);
    }
}
