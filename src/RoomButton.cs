/*
 * One entry in the room list: SetRoom shows the room's name and its occupancy, for example "Player
 * (s) in room - 2/4", and clicking asks Photon to join that room by name.
 */
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;


public class RoomButton : MonoBehaviour
{
    public Text nameText;
    public Text sizeText;
    
    public string roomName;
    public int roomSize;
    public int playersInRoom;

    public void SetRoom()
    {
        nameText.text = roomName;
        sizeText.text = "Player (s) in room - " + playersInRoom + "/" + roomSize;
    }

    public void JoinRoomOnClick()
    {
        PhotonNetwork.JoinRoom(roomName);
    }
}
