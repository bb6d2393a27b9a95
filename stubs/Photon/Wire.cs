// Stand-in for Photon's wire protocol, shared by the client and server stand-ins: frames of a big-endian length, an opcode and its fields.
using System;
using System.IO;

namespace ExitGames.Client.Photon
{
    internal enum Op : byte
    {
        Hello = 1, JoinLobby, CreateRoom, JoinRoom, LeaveRoom, SetRoom, Event,
        Connected = 20, JoinedLobby, RoomList, MasterCount, Joined, CreateFailed, JoinFailed, Entered, PlayerLeft, Left, RoomProps
    }

    internal static class Wire
    {
        public const byte ToOthers = 0, ToMaster = 1;
        public const byte Cache = 1, RoomObject = 2, Uncache = 4, Creates = 8;

        public static byte[] Frame(Op op, Action<BinaryWriter> fields)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(0);
            w.Write((byte)op);
            fields?.Invoke(w);
            w.Flush();
            byte[] frame = ms.ToArray();
            int n = frame.Length - 4;
            frame[0] = (byte)(n >> 24);
            frame[1] = (byte)(n >> 16);
            frame[2] = (byte)(n >> 8);
            frame[3] = (byte)n;
            return frame;
        }

        public static void Send(Stream stream, byte[] frame)
        {
            lock (stream)
            {
                stream.Write(frame, 0, frame.Length);
            }
        }

        public static byte[] Receive(Stream stream)
        {
            try
            {
                byte[] head = new byte[4];
                stream.ReadExactly(head);
                byte[] body = new byte[head[0] << 24 | head[1] << 16 | head[2] << 8 | head[3]];
                stream.ReadExactly(body);
                return body;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
