// Stand-in for Photon's Photon.Realtime: only the members the scripts call.
using System.Collections.Generic;
using Photon.Pun;

namespace Photon.Realtime
{
    public enum ClientState
    {
        PeerCreated, ConnectingToMasterServer, ConnectedToMaster, JoinedLobby, Joining, Joined, Leaving, Disconnected
    }

    public interface ILobbyCallbacks
    {
        void OnJoinedLobby();
        void OnRoomListUpdate(List<RoomInfo> roomList);
    }

    public class AppSettings
    {
        public string FixedRegion;
    }

    /// <summary>
    /// Holds no Name or Type here, unlike Photon's TypedLobby.
    /// </summary>
    public class TypedLobby
    {
    }

    public class RoomOptions
    {
        public bool IsVisible = true;
        public bool IsOpen = true;
        public int MaxPlayers;
        public int EmptyRoomTtl;
    }

    public class Player
    {
        internal Player(int actorNumber, string nickName, bool isLocal)
        {
            ActorNumber = actorNumber;
            NickName = nickName;
            IsLocal = isLocal;
        }

        public int ActorNumber { get; internal set; }
        /// <summary>
        /// Setting NickName only stores the value here; in Photon, renaming the local player while
        /// in a room also sends the new name to the other players.
        /// </summary>
        public string NickName { get; set; }
        public bool IsLocal { get; }
    }

    public class RoomInfo
    {
        protected int playerCount;
        protected bool isOpen;
        protected bool isVisible;

        internal RoomInfo(string name, int playerCount, int maxPlayers, bool isOpen, bool isVisible, bool removed)
        {
            Name = name;
            this.playerCount = playerCount;
            MaxPlayers = maxPlayers;
            this.isOpen = isOpen;
            this.isVisible = isVisible;
            RemovedFromList = removed;
        }

        public string Name { get; }
        public int PlayerCount => playerCount;
        public int MaxPlayers { get; }
        public bool IsOpen => isOpen;
        public bool IsVisible => isVisible;
        public bool RemovedFromList { get; }
    }

    public class Room : RoomInfo
    {
        internal Room(string name, int maxPlayers, bool isOpen, bool isVisible)
            : base(name, 0, maxPlayers, isOpen, isVisible, false)
        {
        }

        public Dictionary<int, Player> Players { get; } = new Dictionary<int, Player>();

        public new int PlayerCount => Players.Count;

        public new bool IsOpen
        {
            get => isOpen;
            set
            {
                isOpen = value;
                PhotonNetwork.SendRoomProps(this);
            }
        }

        public new bool IsVisible
        {
            get => isVisible;
            set
            {
                isVisible = value;
                PhotonNetwork.SendRoomProps(this);
            }
        }

        internal void Add(Player player)
        {
            Players[player.ActorNumber] = player;
            playerCount = Players.Count;
        }

        internal void Remove(int actorNumber)
        {
            Players.Remove(actorNumber);
            playerCount = Players.Count;
        }

        internal void SetProps(bool open, bool visible)
        {
            isOpen = open;
            isVisible = visible;
        }
    }
}
