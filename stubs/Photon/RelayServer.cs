// Stand-in of the Photon server: a relay of rooms on loopback TCP, and the wire format (Photon's Protocol) of its messages.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ExitGames.Client.Photon;

namespace Photon
{
    /// Rooms by name; player IDs from 1 in order of joining; RPCs forwarded by target;
    /// buffered calls kept for later joiners until removed or their sender leaves.
    public class RelayServer
    {
        class Room
        {
            public string Name;
            public int LastID;
            public readonly List<Peer> Players = new List<Peer>();
            public readonly List<(int sender, object[] message)> Buffer = new List<(int, object[])>();
        }

        class Peer
        {
            public int ID;
            public Room Room;
            public BinaryWriter Output;
        }

        readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();

        public static void Start(int port)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            try
            {
                listener.Start();
            }
            catch (SocketException)
            {
                return; // another process started it first
            }
            RelayServer server = new RelayServer();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    client.NoDelay = true;
                    new Thread(() => server.Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        void Serve(TcpClient client)
        {
            Peer peer = new Peer { Output = new BinaryWriter(client.GetStream()) };
            BinaryReader reader = new BinaryReader(client.GetStream());
            try
            {
                while (true)
                {
                    object[] message = (object[])Protocol.Read(reader);
                    lock (rooms) Handle(peer, message);
                }
            }
            catch (Exception)
            {
            }
            lock (rooms) Leave(peer);
        }

        void Handle(Peer peer, object[] message)
        {
            switch ((string)message[0])
            {
                case "join":
                    string name = (string)message[1];
                    // Any name creates a room, and rooms take any number of players; a Photon room
                    // can be capped by MaxPlayers.
                    if (!rooms.TryGetValue(name, out Room room)) rooms[name] = room = new Room { Name = name };
                    peer.ID = ++room.LastID;
                    peer.Room = room;
                    room.Players.ForEach(other => Send(other, "entered", peer.ID));
                    room.Players.Add(peer);
                    Send(peer, "joined", peer.ID, room.Players.Select(p => (object)p.ID).ToArray());
                    room.Buffer.ForEach(buffered => Send(peer, buffered.message));
                    break;
                case "rpc" when peer.Room != null:
                    int to = (int)message[1];
                    object[] forward = { "rpc", peer.ID, message[3], message[4], message[5] };
                    if ((bool)message[2]) peer.Room.Buffer.Add((peer.ID, forward));
                    foreach (Peer other in peer.Room.Players.Where(p => to == -1 || (to == 0 ? p != peer : p.ID == to)))
                    {
                        Send(other, forward);
                    }
                    break;
                case "unbuffer" when peer.Room != null:
                    peer.Room.Buffer.RemoveAll(buffered => buffered.sender == (int)message[1]);
                    break;
                case "leave":
                    Leave(peer);
                    break;
            }
        }

        void Leave(Peer peer)
        {
            Room room = peer.Room;
            if (room == null) return;
            peer.Room = null;
            room.Players.Remove(peer);
            room.Buffer.RemoveAll(buffered => buffered.sender == peer.ID);
            room.Players.ForEach(other => Send(other, "left", peer.ID));
            if (room.Players.Count == 0) rooms.Remove(room.Name);
        }

        static void Send(Peer peer, params object[] message)
        {
            try
            {
                Protocol.Write(peer.Output, message);
                peer.Output.Flush();
            }
            catch (Exception)
            {
                // the peer dropped; its own thread cleans it up
            }
        }
    }
}

namespace ExitGames.Client.Photon
{
    /// The wire format: int, float, bool, string, Vector3, Quaternion and object[], each behind a type byte.
    public static class Protocol
    {
        public static void Write(BinaryWriter writer, object value)
        {
            switch (value)
            {
                case int i: writer.Write((byte)1); writer.Write(i); break;
                case float f: writer.Write((byte)2); writer.Write(f); break;
                case bool b: writer.Write((byte)3); writer.Write(b); break;
                case string s: writer.Write((byte)4); writer.Write(s); break;
                case UnityEngine.Vector3 v: writer.Write((byte)5); writer.Write(v.x); writer.Write(v.y); writer.Write(v.z); break;
                case UnityEngine.Quaternion q: writer.Write((byte)6); writer.Write(q.x); writer.Write(q.y); writer.Write(q.z); writer.Write(q.w); break;
                case object[] array:
                    writer.Write((byte)7);
                    writer.Write(array.Length);
                    foreach (object item in array) Write(writer, item);
                    break;
                // Null, and types Photon can send such as byte, long, double or Hashtable, throw
                // here.
                default: throw new ArgumentException("Photon cannot send " + value);
            }
        }

        public static object Read(BinaryReader reader)
        {
            switch (reader.ReadByte())
            {
                case 1: return reader.ReadInt32();
                case 2: return reader.ReadSingle();
                case 3: return reader.ReadBoolean();
                case 4: return reader.ReadString();
                case 5: return new UnityEngine.Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                case 6: return new UnityEngine.Quaternion(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                default: return Enumerable.Range(0, reader.ReadInt32()).Select(_ => Read(reader)).ToArray();
            }
        }
    }
}
