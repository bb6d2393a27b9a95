/*
 * Sets a networked player's team from its instantiation data and wires it to the scene's manager
 * object. For the owning client it also connects the camera, minimap and UI. The owner broadcasts
 * its team by a buffered RPC, so every client, including later joiners, colours the minimap icon,
 * and the owner registers with GameManager by team. Every client also registers the view ID in
 * Start. Death hands the object to NetworkFunctions to despawn, and the owner unregisters in
 * OnDestroy.
 */
using Photon.Pun;
using UnityEngine;

public class PlayerInfo : MonoBehaviourPun
{
    public Team playerTeam = Team.NONE;
    public PhotonView PV;

    private GameManager gameManager;
    private GUIManager uiManager;
    private NetworkFunctions networkFunctions;
    private Vector3 startingPosition;

    private void Awake()
    {
        PV = GetComponent<PhotonView>();

        // Without instantiation data the team stays NONE; otherwise any first value other than
        // BLUE, as int or Team, gives RED.
        if (PV.InstantiationData != null)
        {
            if (object.Equals(PV.InstantiationData[0], (int)Team.BLUE) || object.Equals(PV.InstantiationData[0], Team.BLUE))
            {
                playerTeam = Team.BLUE;
            }
            else
            {
                playerTeam = Team.RED;
            }
        }

        // Requires an object tagged Manager that carries GameManager, GUIManager and
        // NetworkFunctions.
        var manager = GameObject.FindGameObjectWithTag("Manager");
        gameManager = manager.GetComponent<GameManager>();
        uiManager = manager.GetComponent<GUIManager>();
        networkFunctions = manager.GetComponent<NetworkFunctions>();
        startingPosition = transform.position;

        if (PV.IsMine)
        {
            uiManager.RegisterPlayer(gameObject);
            Debug.Log("Iam team " + playerTeam);
        }
    }

    void Start()
    {
        if (PV.IsMine)
        {
            Debug.Log("Iam team " + playerTeam);
            gameManager.SetLocalPlayer(this);
            // AllBuffered keeps the call for players who join later, so their copy also gets the
            // team colour.
            PV.RPC(nameof(RPC_SetTeamColor), RpcTarget.AllBuffered, playerTeam);
            GameObject.Find("MinimapCamera").GetComponent<MiniMap>().localPlayer = gameObject;
            PlayerCamera.character = gameObject;
            Cursor.lockState = CursorLockMode.Locked;
        }

        // Runs on every client for every player object, owned or not.
        gameManager.AddPlayer(PV.ViewID);
    }

    /// <summary>
    /// Any team other than BLUE, including NONE, is shown in red.
    /// </summary>
    void SetMinimapColor(Team team)
    {
        Color color = team == Team.BLUE ? Color.blue : Color.red;
        gameObject.transform.Find("MinimapIcon").gameObject.GetComponent<MeshRenderer>().material.color = color;
    }

    public void Death()
    {
        Debug.Log("dEATH " + playerTeam);
        networkFunctions.DespawnPlayer(gameObject, playerTeam);
    }
    private void OnDestroy() {
        if(PV.IsMine)
        {
           gameManager?.RemoveConnectedPlayer(PV.ViewID,this);
        }
    }

    /// <summary>
    /// Runs on each client; only the owner adds itself to GameManager with its team.
    /// </summary>
    [PunRPC]
    private void RPC_SetTeamColor(Team team)
    {
        playerTeam = team;
        SetMinimapColor(team);
        if (PV.IsMine)
        {
            gameManager.AddPlayerWithTeam(PV.ViewID, playerTeam);
        }
    }
}
