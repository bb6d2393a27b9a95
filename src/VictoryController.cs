/*
 * Victory screen that makes its back button clickable on Start and loads the Menu scene when it is
 * pressed.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class VictoryController : MonoBehaviour
{
    public Button buttonBackToLobby;

    void Start()
    {
        buttonBackToLobby.interactable = true;
    }

    public void BackToLobby()
    {
        Debug.Log("Loeve to Lobby");
        SceneManager.LoadScene("Menu");
    }

    
}
