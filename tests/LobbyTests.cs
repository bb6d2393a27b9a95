/*
 * Drives scripted clients through the lobby with text commands that type into a field or click a
 * named object, then checks each client's screen dump, whose lines read as a UI path followed by
 * its state. Where a change has to arrive before it can be seen, the tests wait for a matching
 * dump line instead of asserting at once. The last test builds a label with a button in-process
 * and hovers it through EngineHost.
 */
using Photon.Chat.UtilityScripts;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LobbyTests
{
    [Fact]
    public void L1_LogIn()
    {
        using var s = Session.Start(1);
        // A three-letter name must be rejected: with (?m), some line must start with error, and a
        // later line must show the Login button disabled.
        s[0].Send("type LoginInput Al");
        s[0].Send("click Login");
        Assert.Matches("(?m)^error .*\n(.*\n)*Button Lobby/LoginWindow/Login = disabled", s[0].Show());
        s[0].Send("type LoginInput Alice");
        s[0].WaitFor("^Button Lobby/LoginWindow/Login = interactable$");
        s[0].Send("click Login");
        s[0].WaitFor("^Text Lobby/LobbyWindow/playersInLobby = 1$");
    }

    [Fact]
    public void L2_CreateRoom()
    {
        using var s = Session.Lobby(1);
        s[0].Send("click CreateRoom");
        s[0].WaitFor(@"^Text Lobby/RoomWindow/roomName = Room N\. \d+$");
        s[0].WaitFor(@"roomPlayersListing/PlayerName\(Clone\) = Alice$");
        // The room creator lands on the blue team; the join test expects the second player to land
        // on red.
        s[0].WaitFor(@"roomPlayersOption/PlayerOptions\(Clone\)/Team = color=blue");
    }

    [Fact]
    public void L3_FindAndJoin()
    {
        using var s = Session.Start(3);
        for (int i = 0; i < 3; i++)
        {
            s[i].Send("type LoginInput " + new[] { "Alice", "Bob", "Carol" }[i]);
            s[i].Send("click Login");
        }
        s[0].WaitFor("playersInLobby");
        s[0].Send("click CreateRoom");
        // Both non-creators must see the room listed with one of its two places taken before Bob
        // clicks it.
        s[2].WaitFor(@"lobbyRoomListing/Room\(Clone\)/Size = Player \(s\) in room - 1/2$");
        s[1].WaitFor(@"lobbyRoomListing/Room\(Clone\)/Size = Player \(s\) in room - 1/2$");
        s[1].Send("click Room(Clone)");
        for (int i = 0; i < 2; i++)
        {
            s[i].WaitFor(@"PlayerOptions\(Clone\)/Name = Bob$");
            // Both Alice's and Bob's views must list Alice with a blue team image ahead of Bob
            // with a red one, with any lines allowed between them.
            Assert.Matches(@"Name = Alice\nImage \S+/Team = color=blue(.*\n)+.*Name = Bob\nImage \S+/Team = color=red", s[i].Show());
        }
        // Only the creator gets an interactable start button, and the now full two-place room must
        // vanish from the third client's lobby listing.
        s[0].WaitFor("^Button Lobby/RoomWindow/startGameButton = interactable$");
        s[1].WaitFor("^Button Lobby/RoomWindow/startGameButton = disabled$");
        s[2].WaitGone(@"Room\(Clone\)");
    }

    [Fact]
    public void L4_LeaveRoom()
    {
        using var s = Session.Room();
        s[1].Send("click LeaveRoom");
        s[1].WaitFor("^Text Lobby/LobbyWindow/playersInLobby = ");
        // After Bob leaves, Alice's view drops him and her start button returns to disabled with
        // one player left.
        s[0].WaitGone("= Bob$");
        s[0].WaitFor("^Button Lobby/RoomWindow/startGameButton = disabled$");
        s[1].WaitFor(@"lobbyRoomListing/Room\(Clone\)/Size = Player \(s\) in room - 1/2$");
        s[1].Send("click Room(Clone)");
        s[1].WaitFor(@"PlayerOptions\(Clone\)/Name = Alice$");
        s[0].Send("click LeaveRoom");
        // Once Alice leaves, the team entry still shown to Bob must read blue.
        s[1].WaitGone("= Alice$");
        s[1].WaitFor(@"PlayerOptions\(Clone\)/Team = color=blue");
    }

    [Fact]
    public void L5_Exit()
    {
        using var s = Session.Lobby(1);
        s[0].Send("click Exit");
        Assert.True(s[0].WaitExit(10));
    }

    [Fact]
    public void P1_EventSystemSpawnerAddsAnEventSystem()
    {
        using var s = Session.Start(1);
        s[0].WaitFor("^object EventSystem ", showName: "EventSystem");
    }

    [Fact]
    public void P3_TextButtonTransitionColoursOnHoverWhileInteractable()
    {
        var label = new GameObject("Label").AddComponent<Text>();
        var button = label.gameObject.AddComponent<Button>();
        label.gameObject.AddComponent<TextButtonTransition>().Selectable = button;
        // The label must turn black on hover while the button is interactable, and stay white on
        // hover once it is disabled.
        EngineHost.Hover("Label", true);
        Assert.Equal(Color.black, label.color);
        EngineHost.Hover("Label", false);
        button.interactable = false;
        EngineHost.Hover("Label", true);
        Assert.Equal(Color.white, label.color);
        Object.Destroy(label.gameObject);
    }
}
