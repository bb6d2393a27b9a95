// Stand-in for the Photon server: clients, the lobby, rooms, actor numbers, the event cache and the relay between a room's clients.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ExitGames.Client.Photon;

namespace PhotonServer
{
    public static class Server
    {
        class Client
        {
            public Stream Stream;
            public string Nick;
            public bool Connected;
            public bool InLobby;
            public Room Room;
            public int Actor;
        }

        class Room
        {
            public string Name;
            public int Max;
            public bool Open;
            public bool Visible;
            public int NextActor = 1;
            public readonly List<Client> Players = new List<Client>();
            public readonly List<Cached> Cache = new List<Cached>();
            public Client Master => Players.MinBy(p => p.Actor);
        }

        record Cached(int Sender, int ViewId, byte Flags, byte[] Frame);

        static readonly object gate = new object();
        static readonly List<Client> clients = new List<Client>();
        static readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();

        public static void Main(string[] args)
        {
            // The listener binds to the loopback address, so only clients on this machine can
            // connect, unlike Photon's servers, which accept remote clients.
            var listener = new TcpListener(IPAddress.Loopback, args.Length > 0 ? int.Parse(args[0]) : 5055);
            listener.Start();
            Console.WriteLine("listening " + ((IPEndPoint)listener.LocalEndpoint).Port);
            Console.Out.Flush();
            while (true)
            {
                TcpClient tcp = listener.AcceptTcpClient();
                tcp.NoDelay = true;
                var client = new Client { Stream = tcp.GetStream() };
                new Thread(() => Serve(client, tcp)) { IsBackground = true }.Start();
            }
        }

        static void Serve(Client c, TcpClient tcp)
        {
            byte[] frame;
            while ((frame = Wire.Receive(c.Stream)) != null)
            {
                lock (gate)
                {
                    try
                    {
                        Handle(c, frame);
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine("bad message from " + c.Nick + ": " + e.Message);
                    }
                }
            }
            lock (gate)
            {
                if (c.Room != null)
                {
                    Leave(c, false);
                }
                clients.Remove(c);
                Counts();
            }
            tcp.Close();
        }

        static void Handle(Client c, byte[] frame)
        {
            var r = new BinaryReader(new MemoryStream(frame));
            switch ((Op)r.ReadByte())
            {
                // Hello carries only a nickname: no app id, app version or authentication is
                // checked, unlike a connect to Photon.
                case Op.Hello:
                    c.Nick = r.ReadString();
                    c.Connected = true;
                    clients.Add(c);
                    Send(c, Op.Connected, null);
                    Counts();
                    break;
                case Op.JoinLobby:
                    c.InLobby = true;
                    Send(c, Op.JoinedLobby, null);
                    Send(c, RoomList(rooms.Values.Where(room => room.Visible).ToList()));
                    Counts();
                    break;
                case Op.CreateRoom:
                {
                    string name = r.ReadString();
                    c.Nick = r.ReadString();
                    if (rooms.ContainsKey(name))
                    {
                        Fail(c, Op.CreateFailed, 32766, "A game with the specified id already exist.");
                        break;
                    }
                    var room = new Room { Name = name, Max = r.ReadInt32(), Open = r.ReadBoolean(), Visible = r.ReadBoolean() };
                    rooms[name] = room;
                    Enter(c, room);
                    break;
                }
                case Op.JoinRoom:
                {
                    string name = r.ReadString();
                    c.Nick = r.ReadString();
                    if (!rooms.TryGetValue(name, out Room room))
                    {
                        Fail(c, Op.JoinFailed, 32758, "Game does not exist");
                    }
                    else if (!room.Open)
                    {
                        Fail(c, Op.JoinFailed, 32764, "Game closed");
                    }
                    else if (room.Max > 0 && room.Players.Count >= room.Max)
                    {
                        Fail(c, Op.JoinFailed, 32765, "Game full");
                    }
                    else
                    {
                        Enter(c, room);
                    }
                    break;
                }
                case Op.LeaveRoom:
                    if (c.Room != null)
                    {
                        Leave(c, true);
                    }
                    break;
                case Op.SetRoom:
                {
                    Room room = c.Room;
                    if (room == null)
                    {
                        break;
                    }
                    room.Open = r.ReadBoolean();
                    room.Visible = r.ReadBoolean();
                    byte[] props = Wire.Frame(Op.RoomProps, w =>
                    {
                        w.Write(room.Open);
                        w.Write(room.Visible);
                    });
                    SendOthers(room, c, props);
                    ListChanged(room);
                    break;
                }
                case Op.Event:
                    Relay(c, r.ReadByte(), r.ReadByte(), r.ReadByte(), r.ReadInt32(), r.ReadBytes(frame.Length - 8));
                    break;
            }
        }

        static void Relay(Client c, byte kind, byte target, byte flags, int viewId, byte[] payload)
        {
            Room room = c.Room;
            if (room == null)
            {
                return;
            }
            byte[] frame = Wire.Frame(Op.Event, w =>
            {
                w.Write(kind);
                w.Write(c.Actor);
                w.Write(viewId);
                w.Write(payload);
            });
            if ((flags & Wire.Uncache) != 0)
            {
                room.Cache.RemoveAll(e => e.ViewId == viewId);
            }
            if ((flags & Wire.Cache) != 0)
            {
                room.Cache.Add(new Cached(c.Actor, viewId, flags, frame));
            }
            if (target == Wire.ToMaster)
            {
                Send(room.Master, frame);
                return;
            }
            SendOthers(room, c, frame);
        }

        static void Enter(Client c, Room room)
        {
            c.Actor = room.NextActor++;
            c.Room = room;
            c.InLobby = false;
            room.Players.Add(c);
            Send(c, Op.Joined, w =>
            {
                w.Write(room.Name);
                w.Write(room.Max);
                w.Write(room.Open);
                w.Write(room.Visible);
                w.Write(c.Actor);
                w.Write(room.Players.Count);
                foreach (var p in room.Players)
                {
                    w.Write(p.Actor);
                    w.Write(p.Nick);
                }
            });
            foreach (var e in room.Cache)
            {
                Send(c, e.Frame);
            }
            byte[] entered = Wire.Frame(Op.Entered, w =>
            {
                w.Write(c.Actor);
                w.Write(c.Nick);
            });
            SendOthers(room, c, entered);
            ListChanged(room);
            Counts();
        }

        static void Leave(Client c, bool tell)
        {
            Room room = c.Room;
            room.Players.Remove(c);
            c.Room = null;
            var gone = room.Cache.Where(e => e.Sender == c.Actor && (e.Flags & Wire.Creates) != 0 && (e.Flags & Wire.RoomObject) == 0)
                .Select(e => e.ViewId).ToHashSet();
            room.Cache.RemoveAll(e => gone.Contains(e.ViewId) || (e.Sender == c.Actor && (e.Flags & Wire.Creates) == 0));
            if (tell)
            {
                Send(c, Op.Left, null);
                Send(c, Op.Connected, null);
            }
            byte[] left = Wire.Frame(Op.PlayerLeft, w => w.Write(c.Actor));
            foreach (var p in room.Players)
            {
                Send(p, left);
            }
            // An empty room is deleted at once, whatever EmptyRoomTtl a client asked for, whereas
            // Photon keeps an empty room alive for that many milliseconds.
            if (room.Players.Count == 0)
            {
                rooms.Remove(room.Name);
            }
            ListChanged(room);
            Counts();
        }

        static void Fail(Client c, Op op, short code, string message)
        {
            Send(c, op, w =>
            {
                w.Write(code);
                w.Write(message);
            });
        }

        static byte[] RoomList(List<Room> list)
        {
            return Wire.Frame(Op.RoomList, w =>
            {
                w.Write(list.Count);
                foreach (var room in list)
                {
                    bool listed = room.Visible && rooms.ContainsKey(room.Name);
                    w.Write(room.Name);
                    w.Write(listed ? room.Players.Count : 0);
                    w.Write(listed ? room.Max : 0);
                    w.Write(room.Open);
                    w.Write(room.Visible);
                    w.Write(!listed);
                }
            });
        }

        static void ListChanged(Room room)
        {
            byte[] frame = RoomList(new List<Room> { room });
            foreach (var c in clients.Where(c => c.InLobby && c.Room == null))
            {
                Send(c, frame);
            }
        }

        static void Counts()
        {
            var onMaster = clients.Where(c => c.Connected && c.Room == null).ToList();
            byte[] frame = Wire.Frame(Op.MasterCount, w => w.Write(onMaster.Count));
            foreach (var c in onMaster)
            {
                Send(c, frame);
            }
        }

        static void Send(Client c, Op op, Action<BinaryWriter> fields)
        {
            Send(c, Wire.Frame(op, fields));
        }

        static void SendOthers(Room room, Client c, byte[] frame)
        {
            foreach (var p in room.Players.Where(p => p != c))
            {
                Send(p, frame);
            }
        }

        static void Send(Client c, byte[] frame)
        {
            try
            {
                Wire.Send(c.Stream, frame);
            }
            catch (Exception)
            {
            }
        }
    }
}
