// The lobby scene, the two result scenes and the lobby's row prefabs.
using Photon.Chat.UtilityScripts;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;

public static class MenuScenes
{
    public static void Register()
    {
        EngineHost.RegisterScene(0, "Menu", Menu);
        EngineHost.RegisterScene(2, "VictoryScene", () => Result("Victory"));
        EngineHost.RegisterScene(3, "LooseScene", () => Result("Defeat"));
        EngineHost.RegisterPrefab("Prefabs/Menu/Room", () =>
        {
            var room = new GameObject("Room").AddComponent<RoomButton>();
            room.nameText = Child<Text>(room.gameObject, "Name");
            room.sizeText = Child<Text>(room.gameObject, "Size");
            room.gameObject.AddComponent<Button>().onClick.AddPersistentListener(room, "JoinRoomOnClick");
            return room.gameObject;
        });
        EngineHost.RegisterPrefab("Prefabs/Menu/PlayerName", () =>
        {
            var row = new GameObject("PlayerName");
            row.AddComponent<PlayerName>().playerName = row.AddComponent<Text>();
            return row;
        });
        EngineHost.RegisterPrefab("Prefabs/Menu/PlayerOptions", () =>
        {
            var options = new GameObject("PlayerOptions").AddComponent<PlayerRoomOptions>();
            options.playerName = Child<Text>(options.gameObject, "Name");
            options.playerTeam = Child<Image>(options.gameObject, "Team");
            options.teamChange = ButtonTo(options.gameObject, "TeamChange", options, "OnClickTeamChange");
            return options.gameObject;
        });
    }

    static void Menu()
    {
        var root = new GameObject("Lobby");
        root.AddComponent<Canvas>();
        root.AddComponent<PhotonView>().ViewID = 1;
        var lobby = root.AddComponent<PhotonLobbyController>();

        lobby.loginWindow = Node(root, "LoginWindow");
        var input = Child<InputField>(lobby.loginWindow, "LoginInput");
        input.textComponent = Child<Text>(input.gameObject, "Text");
        input.onValueChanged.AddPersistentListener(lobby, "LoginNameChange", input.textComponent);
        lobby.loginButton = ButtonTo(lobby.loginWindow, "Login", lobby, "LoginIntoLobby", input.textComponent);
        lobby.loginButton.interactable = false;

        lobby.connectingWindow = Node(root, "ConnectingWindow");
        Child<Text>(lobby.connectingWindow, "Text").text = "Connecting...";

        lobby.lobbyWindow = Node(root, "LobbyWindow");
        lobby.playersInLobby = Child<Text>(lobby.lobbyWindow, "playersInLobby");
        lobby.lobbyRoomListing = Node(lobby.lobbyWindow, "lobbyRoomListing");
        ButtonTo(lobby.lobbyWindow, "CreateRoom", lobby, "CreateRoom");
        var exit = ButtonTo(lobby.lobbyWindow, "Exit", lobby, "ExitGame");
        var label = Child<Text>(exit.gameObject, "Text");
        label.text = "Exit";
        label.gameObject.AddComponent<TextButtonTransition>().Selectable = exit;

        lobby.roomWindow = Node(root, "RoomWindow");
        lobby.roomName = Child<Text>(lobby.roomWindow, "roomName");
        lobby.roomPlayersListing = Node(lobby.roomWindow, "roomPlayersListing");
        lobby.roomPlayersOption = Node(lobby.roomWindow, "roomPlayersOption");
        lobby.startGameButton = ButtonTo(lobby.roomWindow, "startGameButton", lobby, "StartGame");
        ButtonTo(lobby.roomWindow, "LeaveRoom", lobby, "LeaveRoomOnClick");

        new GameObject("EventSystemSpawner").AddComponent<EventSystemSpawner>();
    }

    static void Result(string text)
    {
        var canvas = new GameObject("Canvas");
        canvas.AddComponent<Canvas>();
        var result = canvas.AddComponent<VictoryController>();
        Child<Text>(canvas, "Result").text = text;
        result.buttonBackToLobby = ButtonTo(canvas, "BackToLobby", result, "BackToLobby");
    }

    static GameObject Node(GameObject parent, string name)
    {
        var node = new GameObject(name);
        node.transform.SetParent(parent.transform, false);
        return node;
    }

    static T Child<T>(GameObject parent, string name) where T : Component
    {
        return Node(parent, name).AddComponent<T>();
    }

    static Button ButtonTo(GameObject parent, string name, Object target, string method, object arg = null)
    {
        var button = Child<Button>(parent, name);
        button.onClick.AddPersistentListener(target, method, arg);
        return button;
    }
}
