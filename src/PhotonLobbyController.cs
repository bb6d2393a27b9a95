/*
 * Persistent menu controller that takes the player from login through the Photon lobby and a
 * two-player room into the game scene. Logging in stores the nickname and connects, and reaching
 * the master server turns on scene sync and joins the lobby. In the lobby, room-list updates are
 * mirrored into buttons. Inside a room it keeps the player rows and team choices in step with the
 * other client through the ChangeTeam RPC, and the master starts the match by loading the game
 * scene for everyone. On each scene load it spawns the local character at one of its team's spawn
 * points, or shows the lobby window again when scene 0 loads.
 */
using ExitGames.Client.Photon.StructWrapping;
using Photon.Pun;
using Photon.Realtime;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;
using Image = UnityEngine.UI.Image;
using Player = Photon.Realtime.Player;
using Text = UnityEngine.UI.Text;

public class PhotonLobbyController : MonoBehaviourPunCallbacks, ILobbyCallbacks
{


    #region VARIABLES
    public static PhotonLobbyController lobby;

    public GameObject loginWindow;
    public Button loginButton;

    public GameObject connectingWindow;

    public GameObject lobbyWindow;
    public Text playersInLobby;
    public GameObject lobbyRoomListing;
    


    public GameObject roomWindow;
    public Text roomName;
    public GameObject roomPlayersListing;
    public GameObject roomPlayersOption;
    public Button startGameButton;

    private int multiplayerScene = 1;
    private int vicotryScene = 2;
    private int looseScene = 3;


    #region private variables


    /// <summary>
    /// Parallel to the children of lobbyRoomListing: entry i is the button at child index i.
    /// </summary>
    private List<RoomInfo> roomsList = new List<RoomInfo>();
    private PhotonView PV;


    #region player in pre game
    
    /// <summary>
    /// Parallel to the children of both roomPlayersListing and roomPlayersOption, one entry and two
    /// UI rows per player.
    /// </summary>
    private List<Player> playersRoomList = new List<Player>();
    private string region = "";
    /// <summary>
    /// Local team choice; at spawn 0 means blue and any other value red.
    /// </summary>
    private int colorIndexOfTeam;

    #endregion


    #region player in game

    private System.Random random = new System.Random();
    private string localPlayerName = "";
    /// <summary>
    /// Build index of the last loaded scene; 0 counts as the menu scene, the only one where rows
    /// are removed or the start button enabled.
    /// </summary>
    private int currentScene;

    #endregion
    #endregion

    #endregion

    #region MONOBEHAVIOUR METHODS
    // Start is called before the first frame update
    void Start()
    {

        // first start the login window
        if (PhotonNetwork.NickName == "")
        {
            // An empty nickname means no login yet, so only the login window is shown.
            loginWindow.SetActive(true);
            connectingWindow.SetActive(false);
            lobbyWindow.SetActive(false);
            roomWindow.SetActive(false);
        }
        else
        {
            Debug.Log(PhotonNetwork.LocalPlayer.NickName);
            localPlayerName = PhotonNetwork.LocalPlayer.NickName;
        }
       

        // When this scene is reached while already connected to the master server, the lobby is
        // joined directly.
        if (PhotonNetwork.NetworkClientState == ClientState.ConnectedToMaster)
        {
            PhotonNetwork.JoinLobby();
        }
    }

    void Awake()
    {
        // The newest instance wins: an older one is destroyed and replaced, and the survivor is
        // kept across scene loads.
        if (lobby == null)
        {
            lobby = this;
        }
        else if (lobby != this)
        {
            Destroy(lobby.gameObject);
            lobby = this;
        }

        DontDestroyOnLoad(this.gameObject);

        PV = GetComponent<PhotonView>();

    }

    // Update is called once per frame
    void Update()
    {
        if (lobbyWindow && lobbyWindow.activeSelf)
        {
            playersInLobby.text = PhotonNetwork.CountOfPlayersOnMaster.ToString();
        }
    }
    #endregion
    #region GUI FUNCTIONS
    /// <summary>
    /// ON LOBBY WINDOW
    /// </summary>
    #region LOGIN WINDOW

    public void LoginNameChange(Text name)
    {
        // Names shorter than three characters keep the login button disabled.
        loginButton.interactable = name.text.Length >= 3;

        Debug.Log("CHANGE" + name.text);
    }

    public void LoginIntoLobby(Text name)
    {
        loginWindow.SetActive(false);
        connectingWindow.SetActive(true);
        PhotonNetwork.NickName = name.text;
        localPlayerName = name.text;

        PhotonNetwork.PhotonServerSettings.AppSettings.FixedRegion = "eu";
        PhotonNetwork.ConnectUsingSettings();
    }

    public override void OnConnectedToMaster()
    {
        Debug.Log("Connected to master " + PhotonNetwork.CloudRegion);
        region = PhotonNetwork.CloudRegion;
        // With scene sync on, LoadLevel called by the master client also loads that scene on the
        // other client in the room.
        PhotonNetwork.AutomaticallySyncScene = true;
        PhotonNetwork.JoinLobby();
    }
    #endregion

    #region LOBBY WINDOW

    public override void OnJoinedLobby()
    {
        base.OnJoinedLobby();
        Debug.Log("Joined LOBBY");
        connectingWindow.SetActive(false);
        lobbyWindow.SetActive(true);
    }
    #region CREATE ROOM
    public void CreateRoom()
    {
        // Names use a random number from 0 to 10023; when creation fails, OnCreateRoomFailed calls
        // this again with a new draw and no retry limit.
        int roomNumber = random.Next(0, 10024);

        Debug.Log(roomNumber);
        PhotonNetwork.CreateRoom("Room N. " + roomNumber.ToString(), new RoomOptions() { IsVisible = true, IsOpen = true, MaxPlayers = 2, EmptyRoomTtl = 0 }, null);

    }

    public override void OnCreateRoomFailed(short returnCode, string message)
    {
        base.OnCreateRoomFailed(returnCode, message);
        Debug.Log("Failed to create room");
        CreateRoom();
    }
    #endregion
    #region EXIT GAME

    public void ExitGame()
    {
        Application.Quit();
    }
    #endregion

    #region LIST GAME
    /// <summary>
    /// An empty update clears every button and the cached list. Otherwise a known room that is now
    /// empty or full is removed. A known room whose player count changed is removed and listed
    /// again, which moves its button to the end. An unknown room is listed unless empty or full.
    /// </summary>
    public override void OnRoomListUpdate(List<RoomInfo> roomList)
    {
        base.OnRoomListUpdate(roomList);
        Debug.Log("ROOM UPDATE");
        
        int tempIndex;

        if (roomList.Count == 0)
        {
            foreach (Transform child in lobbyRoomListing.gameObject.transform)
            {
                Destroy(child.gameObject);
            }
            roomsList.Clear();
            return;
        }

        // Each entry is one changed room, not the full list. roomsList index i is used as child i
        // of lobbyRoomListing, so both must change together, and a button is removed at once
        // rather than at the end of the frame.
        foreach (RoomInfo room in roomList)
        {
            

            if (roomsList != null)
            {
                tempIndex = roomsList.FindIndex(ByName(room.Name));
            }
            else
            {
                tempIndex = -1;
            }

            if (tempIndex != -1)
            {
                if (room.PlayerCount == 0 || room.PlayerCount == room.MaxPlayers)
                {
                    roomsList.RemoveAt(tempIndex);
                    // DestroyImmediate shifts child indices at once, so they still match roomsList
                    // for the next room in this loop.
                    DestroyImmediate(lobbyRoomListing.transform.GetChild(tempIndex).gameObject);
                }
                else if (room.PlayerCount != roomsList[tempIndex].PlayerCount)
                {
                    roomsList.RemoveAt(tempIndex);
                    DestroyImmediate(lobbyRoomListing.transform.GetChild(tempIndex).gameObject);
                    ListRoom(room);
                }

            }
            else
            {
                if (room.PlayerCount == 0 || room.PlayerCount == room.MaxPlayers)
                    continue;

                ListRoom(room);
            }
        }

    }


    private void ListRoom(RoomInfo room)
    {

        // Closed or hidden rooms get no button and are not added to roomsList.
        if (room.IsOpen && room.IsVisible)
        {
            roomsList.Add(room);

            // Instantiated under the listing it becomes the last child, matching the index of the
            // entry just added.
            GameObject tempListing = Instantiate(Resources.Load<GameObject>("Prefabs/Menu/Room"),
                                                 lobbyRoomListing.transform);

            var roomButton = tempListing.GetComponent<RoomButton>();
            roomButton.playersInRoom = room.PlayerCount;
            roomButton.roomName = room.Name;
            roomButton.roomSize = room.MaxPlayers;
            roomButton.SetRoom();
        }
    }


    /// <summary>
    /// Matches on exact room name for FindIndex, which gives -1 when nothing matches.
    /// </summary>
    static Predicate<RoomInfo> ByName(string name)
    {
        return delegate (RoomInfo room)
        {
            return room.Name == name;
        };
    }
    #endregion
    #endregion
    #region ROOM WINDOW

    public void LeaveRoomOnClick()
    {
        PhotonNetwork.LeaveRoom();
    }

    public override void OnLeftRoom()
    {
        base.OnLeftRoom();
        connectingWindow?.SetActive(true);
        roomWindow?.SetActive(false);
        
    }

    public override void OnJoinedRoom()
    {

        lobbyWindow.SetActive(false);
        roomWindow.SetActive(true);
        // Both columns are rebuilt from the room's current players, as leftover rows would break
        // the index pairing.
        playersRoomList.Clear();

        foreach (Transform child in roomPlayersListing.gameObject.transform)
        {
            Destroy(child.gameObject);
        }

        foreach (Transform child in roomPlayersOption.gameObject.transform)
        {
            Destroy(child.gameObject);
        }
        roomName.text = PhotonNetwork.CurrentRoom.Name;

        foreach (Player player in PhotonNetwork.CurrentRoom.Players.Values)
        {
            AddListPlayer(player);

        }
       

        EnableStartGameButton();

    }

    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        base.OnPlayerLeftRoom(otherPlayer);
        RemoveListPlayer(otherPlayer);
        EnableStartGameButton();
    }

    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        base.OnPlayerEnteredRoom(newPlayer);
        AddListPlayer(newPlayer);
        EnableStartGameButton();

        // Re-sends the local team choice so the newcomer's rows show it.
        OnChangeTeam(colorIndexOfTeam);
    }

    
    private void AddListPlayer(Player player)
    {
        
        GameObject tempName = Resources.Load<GameObject>("Prefabs/Menu/PlayerName");
        GameObject tempOption = Resources.Load<GameObject>("Prefabs/Menu/PlayerOptions"); 
        GameObject temPlayerGameObject = Instantiate(tempName, roomPlayersListing.transform);
        GameObject tempPlayerOptionGameObject = Instantiate(tempOption, roomPlayersOption.transform);

        PlayerName tempPlayer = temPlayerGameObject.GetComponent<PlayerName>();
        PlayerRoomOptions tempPlayerOption = tempPlayerOptionGameObject.GetComponent<PlayerRoomOptions>();

        tempPlayer.SetPlayerName(player.NickName);
        // The last argument is true only for the master client's row, compared by nickname.
        tempPlayerOption.Set(player.NickName, false, null, PhotonNetwork.MasterClient.NickName == player.NickName);

        if (player.IsLocal)
        {
            colorIndexOfTeam = tempPlayerOption.colorIndex;
        }

        playersRoomList.Add(player);
    }

    private void RemoveListPlayer(Player player)
    {
        int position = playersRoomList.IndexOf(player);
        // Outside the menu scene the lobby rows are left alone.
        if (position == -1 || currentScene != 0)
            return;

        playersRoomList.RemoveAt(position);
        DestroyImmediate(roomPlayersListing.gameObject.transform.GetChild(position).gameObject);
        DestroyImmediate(roomPlayersOption.gameObject.transform.GetChild(position).gameObject);

        // Child 0 is taken as the master's row and recoloured; if someone else left, the local
        // team copies that row's colour index, which in a two-player room is the local row.
        var master = roomPlayersOption.gameObject.transform.GetChild(0).gameObject.GetComponent<PlayerRoomOptions>();
        master.UpdateTeamColor(PhotonNetwork.MasterClient.NickName);

        if (!player.IsLocal)
        {
            colorIndexOfTeam = master.colorIndex;
        }
    }

    private void EnableStartGameButton()
    {
        // Starting needs the master client, exactly two listed players and the menu scene.
        if (PhotonNetwork.IsMasterClient && playersRoomList.Count == 2 && currentScene == 0)
        {
            startGameButton.interactable = true;
        }
        else
            startGameButton.interactable = false;
    }
    public void OnChangeTeam(int colorIndex)
    {
        colorIndexOfTeam = colorIndex;
        // Sent to Others only, so each remote client recolours this player's row.
        PV.RPC("ChangeTeam", RpcTarget.Others, new object[]{ localPlayerName, colorIndex });
    }

    [PunRPC]
    public void ChangeTeam(string name, int colorIndex)
    {

        // Looks the player up by nickname; First() throws if no listed player has that name, and
        // duplicates resolve to the first match.
        var player = from p in playersRoomList
                         where p.NickName == name
                         select p;

        int position = playersRoomList.IndexOf(player.First());
        var playerOption = roomPlayersOption.gameObject.transform.GetChild(position).gameObject;
        playerOption.GetComponent<PlayerRoomOptions>().ChangeTeam(colorIndex);
    }

    public void StartGame()
    {
        if (PhotonNetwork.IsMasterClient)
        {
            // A hidden room drops out of other clients' lobby lists.
            PhotonNetwork.CurrentRoom.IsVisible = false;
            Debug.Log("Loading Level");
            PhotonNetwork.LoadLevel(multiplayerScene);
        }
    }

    #endregion

    #endregion


    #region IN GAME FUNCTIONS

    #region SCENE CHANGING
    private void OnSceneFinishedLoading(Scene scene, LoadSceneMode mode)
    {
        currentScene = scene.buildIndex;
        if (currentScene == multiplayerScene)
        {
            Debug.Log("Creating player");
            CreatePlayer();
        }
        if (currentScene == 0)
        {
            loginWindow.SetActive(false);
            connectingWindow.SetActive(false);
            lobbyWindow.SetActive(true);
            roomWindow.SetActive(false);
        }
    }
    #region CREATE PLAYER
    private void CreatePlayer()
    {
        GameSetup setupManager = GameObject.FindGameObjectWithTag("Manager").GetComponent<GameSetup>();

        Vector3 tempSpawnPoint;
        if (colorIndexOfTeam == 0)
        {

            // The upper bound of Next is exclusive, so every spawn point can be picked; an empty
            // array throws.
            tempSpawnPoint = setupManager.blueSpawnPoints[random.Next(0, setupManager.blueSpawnPoints.Length)].position;
        }
        else
        {
            tempSpawnPoint = setupManager.redSpawnPoints[random.Next(0, setupManager.redSpawnPoints.Length)].position;

        }

        Team tempTeam = colorIndexOfTeam == 0 ? Team.BLUE : Team.RED;

        // The team travels as instantiation data, so each client creating this character receives
        // it.
        PhotonNetwork.Instantiate(Path.Combine("Prefabs/MainCharacter", 
                                          "PaladinPhoton"), 
                                          tempSpawnPoint, 
                                          Quaternion.identity, 
                                          0,
                                          new object[] { tempTeam });
    }
    #endregion
    #endregion

    #endregion



    #region PHOTON FUNCTIONS

    public override void OnEnable()
    {
        base.OnEnable();
        // Both registrations are undone in OnDisable, so a destroyed duplicate stops receiving
        // callbacks and scene events.
        PhotonNetwork.AddCallbackTarget(this);
        SceneManager.sceneLoaded += OnSceneFinishedLoading;
    }
    public override void OnDisable()
    {
        base.OnDisable();
        PhotonNetwork.RemoveCallbackTarget(this);
        SceneManager.sceneLoaded -= OnSceneFinishedLoading;
    }
    #endregion
}
