// Stand-in for Photon PUN's PhotonNetwork: only the members the scripts call, talking TCP to the server stand-in.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Photon.Pun
{
    public class ServerSettings
    {
        public AppSettings AppSettings = new AppSettings();
    }

    public static class PhotonNetwork
    {
        enum Kind : byte
        {
            Instantiate, Rpc, Destroy, LoadLevel, Transform
        }

        const int RoomViewBase = 500000;

        static readonly ConcurrentQueue<byte[]> inbox = new ConcurrentQueue<byte[]>();
        static readonly List<object> targets = new List<object>();
        static TcpClient tcp;
        static NetworkStream stream;
        static GameObject handler;
        static ClientState stateBeforeJoin;
        static int lastViewId;
        static int lastRoomViewId;

        public static ServerSettings PhotonServerSettings { get; } = new ServerSettings();
        public static bool AutomaticallySyncScene { get; set; }
        public static Player LocalPlayer { get; } = new Player(-1, "", true);
        public static Room CurrentRoom { get; private set; }
        public static ClientState NetworkClientState { get; private set; } = ClientState.PeerCreated;
        public static int CountOfPlayersOnMaster { get; private set; }
        public static bool InRoom => CurrentRoom != null;
        /// <summary>
        /// Picks the player with the lowest ActorNumber, whereas Photon takes the master from the
        /// room's MasterClientId, which the server sets.
        /// </summary>
        public static Player MasterClient => CurrentRoom?.Players.Values.MinBy(p => p.ActorNumber);
        public static bool IsMasterClient => InRoom && MasterClient == LocalPlayer;
        /// <summary>
        /// Reports AppSettings.FixedRegion, or "eu" when that is null, whenever a stream exists,
        /// instead of the region Photon actually connected to.
        /// </summary>
        public static string CloudRegion => stream == null ? null : PhotonServerSettings.AppSettings.FixedRegion ?? "eu";

        public static string NickName
        {
            get => LocalPlayer.NickName;
            set => LocalPlayer.NickName = value;
        }

        public static bool ConnectUsingSettings()
        {
            if (stream != null)
            {
                return false;
            }
            string address = Environment.GetEnvironmentVariable("PHOTON_SERVER");
            if (string.IsNullOrEmpty(address))
            {
                address = "127.0.0.1:5055";
            }
            int colon = address.LastIndexOf(':');
            try
            {
                tcp = new TcpClient { NoDelay = true };
                tcp.Connect(address.Substring(0, colon), int.Parse(address.Substring(colon + 1)));
                stream = tcp.GetStream();
            }
            catch (Exception e)
            {
                Debug.LogError("Photon could not connect to " + address + ": " + e.Message);
                tcp = null;
                NetworkClientState = ClientState.Disconnected;
                return false;
            }
            if (handler == null)
            {
                handler = new GameObject("PhotonMono");
                Object.DontDestroyOnLoad(handler);
                handler.AddComponent<PhotonHandler>();
            }
            NetworkStream reading = stream;
            new Thread(() =>
            {
                byte[] frame;
                while ((frame = Wire.Receive(reading)) != null)
                {
                    inbox.Enqueue(frame);
                }
                inbox.Enqueue(new byte[0]);
            }) { IsBackground = true }.Start();
            NetworkClientState = ClientState.ConnectingToMasterServer;
            Send(Op.Hello, w => w.Write(NickName));
            return true;
        }

        public static bool JoinLobby()
        {
            if (stream == null || InRoom)
            {
                return false;
            }
            Send(Op.JoinLobby, null);
            return true;
        }

        /// <summary>
        /// typedLobby is ignored here, and of roomOptions only MaxPlayers, IsOpen and IsVisible
        /// reach the server.
        /// </summary>
        public static bool CreateRoom(string roomName, RoomOptions roomOptions = null, TypedLobby typedLobby = null)
        {
            if (stream == null || InRoom)
            {
                return false;
            }
            roomOptions ??= new RoomOptions();
            stateBeforeJoin = NetworkClientState;
            NetworkClientState = ClientState.Joining;
            Send(Op.CreateRoom, w =>
            {
                w.Write(roomName);
                w.Write(NickName);
                w.Write(roomOptions.MaxPlayers);
                w.Write(roomOptions.IsOpen);
                w.Write(roomOptions.IsVisible);
            });
            return true;
        }

        public static bool JoinRoom(string roomName)
        {
            if (stream == null || InRoom)
            {
                return false;
            }
            stateBeforeJoin = NetworkClientState;
            NetworkClientState = ClientState.Joining;
            Send(Op.JoinRoom, w =>
            {
                w.Write(roomName);
                w.Write(NickName);
            });
            return true;
        }

        /// <summary>
        /// becomeInactive is ignored in this stub.
        /// </summary>
        public static bool LeaveRoom(bool becomeInactive = true)
        {
            if (!InRoom)
            {
                return false;
            }
            NetworkClientState = ClientState.Leaving;
            Send(Op.LeaveRoom, null);
            return true;
        }

        /// <summary>
        /// Loads the scene at once with LoadScene and tells the others by an uncached event, so a
        /// player who joins later is not moved; PUN loads asynchronously and syncs the scene
        /// through a room property that late joiners also follow.
        /// </summary>
        public static void LoadLevel(int levelNumber)
        {
            if (AutomaticallySyncScene && IsMasterClient)
            {
                SendEvent(Kind.LoadLevel, Wire.ToOthers, 0, 0, levelNumber);
            }
            SceneManager.LoadScene(levelNumber);
        }

        public static void AddCallbackTarget(object target)
        {
            if (!targets.Contains(target))
            {
                targets.Add(target);
            }
        }

        public static void RemoveCallbackTarget(object target)
        {
            targets.Remove(target);
        }

        /// <summary>
        /// group is ignored here; PUN uses it for interest groups.
        /// </summary>
        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            if (!InRoom)
            {
                Debug.LogError("PhotonNetwork.Instantiate of " + prefabName + " needs a room");
                return null;
            }
            int actor = LocalPlayer.ActorNumber;
            return Create(prefabName, position, rotation, actor * 1000 + ++lastViewId, actor, data);
        }

        public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            if (!IsMasterClient)
            {
                Debug.LogError("PhotonNetwork.InstantiateSceneObject of " + prefabName + " needs the master client");
                return null;
            }
            return Create(prefabName, position, rotation, ++lastRoomViewId, 0, data);
        }

        public static void Destroy(GameObject targetGo)
        {
            PhotonView view = targetGo == null ? null : targetGo.GetComponent<PhotonView>();
            if (view == null || !view.instantiated)
            {
                Debug.LogError("PhotonNetwork.Destroy needs an object made by PhotonNetwork.Instantiate");
                return;
            }
            if (!view.IsMine)
            {
                Debug.LogError("PhotonNetwork.Destroy of " + targetGo.name + ": not its owner (or the master for room objects)");
                return;
            }
            SendEvent(Kind.Destroy, Wire.ToOthers, Wire.Uncache, view.ViewID, null);
            Object.Destroy(targetGo);
        }

        internal static void Rpc(PhotonView view, string methodName, RpcTarget target, object[] args)
        {
            if (!InRoom)
            {
                Debug.LogWarning("RPC " + methodName + " needs a room; not sent");
                return;
            }
            object call = new object[] { methodName, args };
            if (target == RpcTarget.MasterClient)
            {
                if (IsMasterClient)
                {
                    view.Invoke(methodName, args);
                }
                else
                {
                    SendEvent(Kind.Rpc, Wire.ToMaster, 0, view.ViewID, call);
                }
                return;
            }
            bool buffered = target == RpcTarget.AllBuffered || target == RpcTarget.OthersBuffered;
            SendEvent(Kind.Rpc, Wire.ToOthers, buffered ? Wire.Cache : (byte)0, view.ViewID, call);
            if (target == RpcTarget.All || target == RpcTarget.AllBuffered)
            {
                view.Invoke(methodName, args);
            }
        }

        internal static void SendTransform(PhotonView view, Vector3 position, Quaternion rotation)
        {
            SendEvent(Kind.Transform, Wire.ToOthers, 0, view.ViewID, new object[] { position, rotation });
        }

        internal static void SendRoomProps(Room room)
        {
            if (room == CurrentRoom)
            {
                Send(Op.SetRoom, w =>
                {
                    w.Write(room.IsOpen);
                    w.Write(room.IsVisible);
                });
            }
        }

        static GameObject Create(string path, Vector3 position, Quaternion rotation, int viewId, int owner, object[] data)
        {
            GameObject go = Spawn(path, position, rotation, viewId, owner, data);
            if (go != null)
            {
                byte flags = (byte)(Wire.Cache | Wire.Creates | (owner == 0 ? Wire.RoomObject : 0));
                SendEvent(Kind.Instantiate, Wire.ToOthers, flags, viewId, new object[] { path, position, rotation, owner == 0, data });
            }
            return go;
        }

        static GameObject Spawn(string path, Vector3 position, Quaternion rotation, int viewId, int owner, object[] data)
        {
            if (owner == 0)
            {
                lastRoomViewId = Math.Max(lastRoomViewId, viewId);
            }
            var prefab = Resources.Load<GameObject>(path);
            if (prefab == null)
            {
                Debug.LogError("PhotonNetwork found no prefab at Resources path " + path);
                return null;
            }
            bool active = prefab.activeSelf;
            prefab.SetActive(false);
            GameObject go = Object.Instantiate(prefab, position, rotation);
            prefab.SetActive(active);
            var view = go.GetComponent<PhotonView>();
            if (view == null)
            {
                Debug.LogError("Prefab " + path + " has no PhotonView on its root");
                Object.Destroy(go);
                return null;
            }
            view.ownerActor = owner;
            view.InstantiationData = data;
            view.instantiated = true;
            view.ViewID = viewId;
            go.SetActive(true);
            return go;
        }

        static void SendEvent(Kind kind, byte target, byte flags, int viewId, object value)
        {
            if (!InRoom)
            {
                return;
            }
            byte[] payload = Codec.Encode(value);
            Send(Op.Event, w =>
            {
                w.Write((byte)kind);
                w.Write(target);
                w.Write(flags);
                w.Write(viewId);
                w.Write(payload);
            });
        }

        static void Send(Op op, Action<BinaryWriter> fields)
        {
            if (stream == null)
            {
                return;
            }
            try
            {
                Wire.Send(stream, Wire.Frame(op, fields));
            }
            catch (IOException e)
            {
                Debug.LogError("Photon lost the server: " + e.Message);
            }
        }

        internal static void Dispatch()
        {
            while (!EngineHost.LoadPending && inbox.TryDequeue(out byte[] frame))
            {
                try
                {
                    Handle(frame);
                }
                catch (Exception e)
                {
                    Debug.LogError("Photon message failed: " + e);
                }
            }
        }

        static void Handle(byte[] frame)
        {
            // A disconnect only logs a warning here; no OnDisconnected callback fires as it would
            // in PUN.
            if (frame.Length == 0)
            {
                Debug.LogWarning("Photon disconnected from the server");
                LeftRoom();
                tcp?.Close();
                tcp = null;
                stream = null;
                NetworkClientState = ClientState.Disconnected;
                return;
            }
            var r = new BinaryReader(new MemoryStream(frame));
            switch ((Op)r.ReadByte())
            {
                case Op.Connected:
                    NetworkClientState = ClientState.ConnectedToMaster;
                    Call<MonoBehaviourPunCallbacks>(t => t.OnConnectedToMaster());
                    break;
                case Op.JoinedLobby:
                    NetworkClientState = ClientState.JoinedLobby;
                    Call<ILobbyCallbacks>(t => t.OnJoinedLobby());
                    break;
                case Op.RoomList:
                {
                    var list = new List<RoomInfo>();
                    for (int n = r.ReadInt32(); n > 0; n--)
                    {
                        list.Add(new RoomInfo(r.ReadString(), r.ReadInt32(), r.ReadInt32(), r.ReadBoolean(), r.ReadBoolean(), r.ReadBoolean()));
                    }
                    Call<ILobbyCallbacks>(t => t.OnRoomListUpdate(list));
                    break;
                }
                case Op.MasterCount:
                    CountOfPlayersOnMaster = r.ReadInt32();
                    break;
                case Op.Joined:
                {
                    var room = new Room(r.ReadString(), r.ReadInt32(), r.ReadBoolean(), r.ReadBoolean());
                    LocalPlayer.ActorNumber = r.ReadInt32();
                    for (int n = r.ReadInt32(); n > 0; n--)
                    {
                        int actor = r.ReadInt32();
                        string nick = r.ReadString();
                        room.Add(actor == LocalPlayer.ActorNumber ? LocalPlayer : new Player(actor, nick, false));
                    }
                    CurrentRoom = room;
                    lastViewId = 0;
                    lastRoomViewId = RoomViewBase;
                    NetworkClientState = ClientState.Joined;
                    Call<MonoBehaviourPunCallbacks>(t => t.OnJoinedRoom());
                    break;
                }
                case Op.CreateFailed:
                {
                    NetworkClientState = stateBeforeJoin;
                    short code = r.ReadInt16();
                    string message = r.ReadString();
                    Call<MonoBehaviourPunCallbacks>(t => t.OnCreateRoomFailed(code, message));
                    break;
                }
                // A failed join only logs a warning; OnJoinRoomFailed, which PUN raises here, is
                // never called.
                case Op.JoinFailed:
                    NetworkClientState = stateBeforeJoin;
                    r.ReadInt16();
                    Debug.LogWarning("Photon could not join the room: " + r.ReadString());
                    break;
                case Op.Entered:
                {
                    var player = new Player(r.ReadInt32(), r.ReadString(), false);
                    CurrentRoom?.Add(player);
                    Call<MonoBehaviourPunCallbacks>(t => t.OnPlayerEnteredRoom(player));
                    break;
                }
                case Op.PlayerLeft:
                {
                    int actor = r.ReadInt32();
                    if (CurrentRoom == null || !CurrentRoom.Players.TryGetValue(actor, out Player player))
                    {
                        break;
                    }
                    // When the leaving actor had the lowest number the master changes silently,
                    // with no OnMasterClientSwitched callback as PUN would give.
                    CurrentRoom.Remove(actor);
                    DestroyObjectsOf(actor);
                    Call<MonoBehaviourPunCallbacks>(t => t.OnPlayerLeftRoom(player));
                    break;
                }
                case Op.Left:
                    LeftRoom();
                    NetworkClientState = ClientState.ConnectingToMasterServer;
                    Call<MonoBehaviourPunCallbacks>(t => t.OnLeftRoom());
                    break;
                case Op.RoomProps:
                    CurrentRoom?.SetProps(r.ReadBoolean(), r.ReadBoolean());
                    break;
                case Op.Event:
                    OnEvent((Kind)r.ReadByte(), r.ReadInt32(), r.ReadInt32(), r.ReadBytes(frame.Length - 10));
                    break;
            }
        }

        static void OnEvent(Kind kind, int sender, int viewId, byte[] payload)
        {
            if (!InRoom)
            {
                return;
            }
            object value = Codec.Decode(payload);
            PhotonView view = PhotonView.Find(viewId);
            switch (kind)
            {
                case Kind.Instantiate:
                {
                    var a = (object[])value;
                    Spawn((string)a[0], (Vector3)a[1], (Quaternion)a[2], viewId, (bool)a[3] ? 0 : sender, (object[])a[4]);
                    break;
                }
                case Kind.Rpc:
                {
                    var a = (object[])value;
                    if (view == null)
                    {
                        Debug.LogWarning("RPC " + a[0] + " for missing PhotonView " + viewId);
                    }
                    else
                    {
                        view.Invoke((string)a[0], (object[])a[1]);
                    }
                    break;
                }
                case Kind.Destroy:
                    if (view != null)
                    {
                        Object.Destroy(view.gameObject);
                    }
                    break;
                case Kind.LoadLevel:
                    if (AutomaticallySyncScene)
                    {
                        SceneManager.LoadScene((int)value);
                    }
                    break;
                case Kind.Transform:
                {
                    var a = (object[])value;
                    var transformView = view == null ? null : view.GetComponent<PhotonTransformView>();
                    if (transformView != null)
                    {
                        transformView.Apply((Vector3)a[0], (Quaternion)a[1]);
                    }
                    break;
                }
            }
        }

        static void LeftRoom()
        {
            DestroyObjectsOf(LocalPlayer.ActorNumber);
            CurrentRoom = null;
            LocalPlayer.ActorNumber = -1;
        }

        static void DestroyObjectsOf(int actor)
        {
            foreach (var view in PhotonView.All)
            {
                if (view != null && view.instantiated && view.ownerActor == actor)
                {
                    Object.Destroy(view.gameObject);
                }
            }
        }

        /// <summary>
        /// Most callbacks here are typed to MonoBehaviourPunCallbacks, so a target that only
        /// implements PUN's callback interfaces, other than ILobbyCallbacks, gets none of them,
        /// unlike PUN, which dispatches by interface.
        /// </summary>
        static void Call<T>(Action<T> callback) where T : class
        {
            foreach (object target in targets.ToArray())
            {
                if (targets.Contains(target) && target is T t && !(target is Object o && o == null))
                {
                    callback(t);
                }
            }
        }
    }
}
