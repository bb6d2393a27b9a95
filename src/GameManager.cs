/*
 * Runs one networked match on every client: it keeps the team rosters, the town centers and the
 * neutral villages each team holds, decides win or loss, and leaves the room to load the result
 * scene. Public setters send buffered Photon RPCs so every client, including late joiners, builds
 * the same state in the RPC handlers. Village capture events feed the captured lists, and a full
 * chain of rows makes the opposing town center destroyable. Two coroutines poll every two seconds:
 * one prunes departed players, the other checks the end conditions until the state leaves
 * INPROGRESS.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using Photon.Pun;
using System.Linq;
using Photon.Realtime;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Raised by OnShowExitWindow with true to show the exit window and false to hide it; a
    /// GUIManager subscribes in Awake.
    /// </summary>
    public System.Action<bool> ShowExitWindow;
    /// <summary>
    /// Each entry pairs a village with the row it reported when registered.
    /// </summary>
    private List<Tuple<NeutralVillage, int>> villages = new List<Tuple<NeutralVillage, int>>();
    private List<int> currentlyConnectedPlayers = new List<int>();
    private Dictionary<int, PlayerInfo> blueTeam = new Dictionary<int, PlayerInfo>();
    private Dictionary<int, PlayerInfo> redTeam = new Dictionary<int, PlayerInfo>();
    /// <summary>
    /// Villages currently held by each team; a capture moves an entry from the opponent's list to
    /// the capturer's.
    /// </summary>
    private List<Tuple<NeutralVillage, int>> blueTeamCaptured = new List<Tuple<NeutralVillage, int>>();
    private List<Tuple<NeutralVillage, int>> redTeamCaptured = new List<Tuple<NeutralVillage, int>>();
    private TownCenter blueTeamTownCenter;
    private TownCenter redTeamTownCenter;
    private PlayerInfo localPlayer;
    /// <summary>
    /// One more than the highest village row seen, so it is the number of rows PathExists must
    /// cover.
    /// </summary>
    private int maxRow = 0;
    private PhotonView PV;
    /// <summary>
    /// Snapshot of the room's players, compared by count with the live room to detect departures.
    /// </summary>
    private Dictionary<int, Player> connectedToRoom = new Dictionary<int, Player>();
    private int maxPlayers = -1;

    private enum GameState
    {
        INPROGRESS,
        WIN,
        LOOSE
    }
    private GameState gameState = GameState.INPROGRESS;

    bool blueTeamTCDestroyed = false;
    bool redTeamTCDestroyed = false;

    /// <summary>
    /// While set, a team with no listed players is not counted as defeated, because a respawn is
    /// pending.
    /// </summary>
    bool redTeamRespawnPlayer = false;
    bool blueTeamRespawnPlayer = false;
    bool inExitMode = false;
    private void Awake() {
        PV = GetComponent<PhotonView>();
        GetComponent<GUIManager>().RegisterExitWindowHandlers(this);
        // Taken from the room as this scene loads.
        maxPlayers = PhotonNetwork.CurrentRoom.PlayerCount;
        CopyRoomPlayers();
    }
    private void Start()
    {
        StartCoroutine(CheckWinCondition());
        StartCoroutine(CheckingPlayersCount());
    }

    // Update is called once per frame
    void Update()
    {
        // Returning right after opening keeps the same Escape press from reaching the block below
        // and closing the window in the same frame.
        if(!inExitMode && Input.GetKeyDown(KeyCode.Escape)) {
            OnShowExitWindow(true);
            inExitMode = true;
            return;
        }
        if(inExitMode) {
            if(Input.GetKeyDown(KeyCode.Escape)) {
                OnShowExitWindow(false);
                inExitMode = false;
            }
            // Confirming with keypad Enter leaves while gameState is still INPROGRESS, so
            // DisconnectAndLoad loads the losing scene.
            if(Input.GetKeyDown(KeyCode.KeypadEnter)) {
                OnShowExitWindow(false);
                DisconnectPlayer();
            }
        }
    }

    private IEnumerator CheckingPlayersCount() {
        Debug.Log("StartPlayers");
        while(gameState == GameState.INPROGRESS) {
            // Only a change in count triggers pruning; the team lists are otherwise left
            // untouched.
            if(connectedToRoom.Count != PhotonNetwork.CurrentRoom.Players.Count) {
                RemoveMissingPlayersFromTeam(PhotonNetwork.CurrentRoom.Players);
            }
            yield return new WaitForSeconds(2f);
        }
    }

    private void RemoveMissingPlayersFromTeam(Dictionary<int, Player> currentRoomPlayers) {
        // A destroyed PlayerInfo compares equal to null under Unity's overloaded equality, so this
        // keeps only players whose objects still exist.
        var blueTemp = blueTeam.Where(entry => entry.Value != null).ToList(); 
        blueTeam.Clear();
        foreach(var entry in blueTemp) {
            blueTeam.Add(entry.Key, entry.Value);
        }
        var redTemp = redTeam.Where(entry => entry.Value != null).ToList(); 
        redTeam.Clear();
        foreach(var entry in redTemp) {
            redTeam.Add(entry.Key, entry.Value);
        }
        // Refreshing the snapshot stops the pruning from repeating until the count changes again.
        CopyRoomPlayers();
    }

    private void CopyRoomPlayers() {
        connectedToRoom.Clear();
        foreach(var entry in PhotonNetwork.CurrentRoom.Players) {
            connectedToRoom.Add(entry.Key, entry.Value);
        }
    }

    private IEnumerator CheckWinCondition()
    {
        // Gives the local player time to register before the first check, since the branches below
        // read localPlayer.playerTeam.
        if(!localPlayer)
            yield return new WaitForSeconds(10f);
        while (gameState == GameState.INPROGRESS)
        {
            Debug.Log("+"+PhotonNetwork.CurrentRoom.Players.Count+" -> "+blueTeam.Count+" -> "+ redTeam.Count);
            // Red is checked first, so if both teams meet a losing condition in the same pass, red
            // is treated as the loser.
            if ((redTeam.Count == 0 && !redTeamRespawnPlayer) || redTeamTCDestroyed)
            {
                Debug.Log("Red team lost "+redTeam.Count+" "+redTeamRespawnPlayer+" "+redTeamTCDestroyed+ " ");
                Debug.Log(localPlayer.playerTeam);
                gameState = localPlayer.playerTeam == Team.RED ? GameState.LOOSE : GameState.WIN;
                DisconnectPlayer();
            }
            else if (blueTeam.Count == 0 && !blueTeamRespawnPlayer || blueTeamTCDestroyed)
            {
                Debug.Log("Blue team lost "+blueTeam.Count+" "+blueTeamRespawnPlayer + " "+ blueTeamTCDestroyed);
                Debug.Log(localPlayer.playerTeam);
                gameState = localPlayer.playerTeam == Team.BLUE ? GameState.LOOSE : GameState.WIN;
                DisconnectPlayer();
            }
            yield return new WaitForSeconds(2f);
        }
    }

    private IEnumerator DisconnectAndLoad()
    {
        Cursor.lockState = CursorLockMode.None;
        PhotonNetwork.LeaveRoom();
        // Waits a frame at a time until Photon reports the client out of the room before tearing
        // down the lobby and switching scenes.
        while (PhotonNetwork.InRoom)
            yield return null;

        Destroy(PhotonLobbyController.lobby.gameObject);
        if (gameState == GameState.WIN)
        {
            SceneManager.LoadScene("VictoryScene");
        }
        else {
            SceneManager.LoadScene("LooseScene");
        }
    }

    private void Captured(NeutralVillage village)
    {
        // Tuple equality compares the village and the row, so Contains below finds the entry added
        // by an earlier capture of the same village.
        Tuple<NeutralVillage, int> t = new Tuple<NeutralVillage, int>(village, village.GetRow());
        if (village.GetTeam() == Team.BLUE)
        {
            if (redTeamCaptured.Contains(t))
            {
                redTeamCaptured.Remove(t);
            }
            blueTeamCaptured.Add(t);
        }

        if (village.GetTeam() == Team.RED)
        {
            if (blueTeamCaptured.Contains(t))
            {
                blueTeamCaptured.Remove(t);
            }
            redTeamCaptured.Add(t);
        }

        Debug.Log("Blue Team captured " + blueTeamCaptured.Count);
        Debug.Log("Red Team captured " + redTeamCaptured.Count);

        CheckVillagePath();
    }

    /// <summary>
    /// A complete chain for one team makes the other team's town center destroyable; otherwise it
    /// is reset to false, and every client receives both results.
    /// </summary>
    private void CheckVillagePath()
    {
        if (PathExists(blueTeamCaptured))
        {
            Debug.Log("Path Exists BLUE");
            PV.RPC("RPC_SetTownCenterDestoyable",RpcTarget.All, Team.RED, true);             
        }
        else
        {
            PV.RPC("RPC_SetTownCenterDestoyable", RpcTarget.All, Team.RED, false);
        }

        if (PathExists(redTeamCaptured))
        {
            Debug.Log("Path Exists RED");
            PV.RPC("RPC_SetTownCenterDestoyable", RpcTarget.All, Team.BLUE, true);
        }
        else
        {
            PV.RPC("RPC_SetTownCenterDestoyable", RpcTarget.All, Team.BLUE, false);
        }
    }

    bool PathExists(List<Tuple<NeutralVillage, int>> villages)
    {
        // For example, with maxRow 3 and captured rows {0, 2}, row 1 stays false and the result is
        // false; rows {0, 1, 2} give true. With no villages registered the array is empty and the
        // result is true.
        bool[] rowBool = new bool[maxRow];
        foreach(var t in villages)
        {
            rowBool[t.Item2] = true;
        }

        foreach(var row in rowBool)
        {
            if (!row) { return false; }
        }

        return true;

    }

    public void DestroyTC(Team team)
    {
        PV.RPC("RPC_DestroyTownCenter", RpcTarget.All, team);
    }

    public void AddPlayer(int viewID) {
        if(!currentlyConnectedPlayers.Contains(viewID)) {
            currentlyConnectedPlayers.Add(viewID);
        }
    }
    public void RemoveConnectedPlayer(int viewID, PlayerInfo playerInfo) {
        currentlyConnectedPlayers.Remove(viewID);
        Debug.Log("Removing players");
        if(playerInfo.playerTeam == Team.BLUE) {
            blueTeam.Remove(viewID);
        }
        else if(playerInfo.playerTeam == Team.RED) {
            redTeam.Remove(viewID);
        }
        Debug.Log("Removing players "+redTeam.Count+" "+blueTeam.Count);
    }

    public void AddPlayerWithTeam(int viewID, Team team)
    {
        // Buffered so clients that join later replay the registration.
        PV.RPC("RPC_AddPlayerWithTeam", RpcTarget.AllBuffered, viewID, team);
    }

    public void SetTownCenter(TownCenter townCenter,Team team) {
        PV.RPC("RPC_SetTownCenter", RpcTarget.AllBuffered, townCenter.gameObject.GetComponent<PhotonView>().ViewID, team);
    }

    public void SetLocalPlayer(PlayerInfo player)
    {
        localPlayer = player;
    }

    public void AddVillage(NeutralVillage village)
    {
        PV.RPC("RPC_AddVillage", RpcTarget.AllBuffered, village.gameObject.GetComponent<PhotonView>().ViewID);
    }

    public void DisconnectPlayer()
    {
        StartCoroutine(DisconnectAndLoad());
    }
    public void RespawningPlayer(Team team, bool isRespawning)
    {
        if(team == Team.BLUE)
            blueTeamRespawnPlayer = isRespawning;
        else
            redTeamRespawnPlayer = isRespawning;
    }
    
    /// <summary>
    /// A team can capture only while its town center reference is set and its object has not been
    /// destroyed.
    /// </summary>
    public bool CanCapture(Team team)
    {
        if(team == Team.BLUE)
        {
            return blueTeamTownCenter != null;
        }
        if(team == Team.RED)
        {
            return redTeamTownCenter != null;
        }
        return false;
    }

    public void OnShowExitWindow(bool show){
		if(ShowExitWindow != null)
			ShowExitWindow(show);
	}

    #region PUNRPC

    [PunRPC]
    public void RPC_AddPlayerWithTeam(int viewID, Team team)
    {
        Debug.Log("Adding "+viewID+" with "+team+"| ViewID: "+ viewID);
        // Resolves the networked view ID to the PlayerInfo on this client; the key and value
        // checks keep a repeated RPC from adding a player twice.
        PlayerInfo pI = PhotonView.Find(viewID).gameObject.GetComponent<PlayerInfo>();
        if(team == Team.BLUE) {
            if(!blueTeam.ContainsValue(pI) && !blueTeam.ContainsKey(viewID)) {
                blueTeam.Add(viewID, pI);
            }        
        }
        else if(team == Team.RED) {
            if(!redTeam.ContainsValue(pI) && !redTeam.ContainsKey(viewID)) {
                redTeam.Add(viewID, pI);
            }   
        }
    }

    [PunRPC]
    public void RPC_SetTownCenter(int viewID, Team team) {
        Debug.Log("Setting TC for "+ team);
        TownCenter tc = PhotonView.Find(viewID).gameObject.GetComponent<TownCenter>();
        if (team == Team.BLUE)
            blueTeamTownCenter = tc;
        else if(team == Team.RED)
            redTeamTownCenter = tc;
        
    }

    [PunRPC]
    public void RPC_AddVillage(int viewID)
    {
        NeutralVillage village = PhotonView.Find(viewID).gameObject.GetComponent<NeutralVillage>();
        villages.Add(new Tuple<NeutralVillage, int>(village,village.GetRow()));
        // Every client subscribes, so captures update the local lists everywhere, but each
        // client's CheckVillagePath also broadcasts its own result.
        village.Captured += Captured;
        // For example, villages in rows 0, 2 and 1 registered in that order leave maxRow at 3.
        maxRow = village.GetRow() + 1 > maxRow ? village.GetRow() + 1 : maxRow; 
    }

    [PunRPC]
    public void RPC_SetTownCenterDestoyable(Team team, bool destroyable) {
        Debug.Log("RPC DestroyableTC "+team+" "+destroyable);
        if(team == Team.BLUE) {
            if(blueTeamTownCenter) {
                blueTeamTownCenter.Destroyable = destroyable;
            }
        }
        else {
            if(redTeamTownCenter) {
                redTeamTownCenter.Destroyable = destroyable;
            }
        }
        
    }
    [PunRPC]
    public void RPC_DestroyTownCenter(Team team)
    {
        // Marks only the named team; the other team's flag is reset to false.
        blueTeamTCDestroyed = team == Team.BLUE;
        redTeamTCDestroyed = team == Team.RED;
    }

    #endregion  
}
