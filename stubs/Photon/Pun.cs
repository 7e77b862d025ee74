// Stand-in of Photon PUN (classic): PhotonNetwork, PhotonView and their types, as the scripts call them.
// It talks to the stand-in of the Photon server (RelayServer.cs) on loopback.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using ExitGames.Client.Photon;
using UnityEngine;

public enum PhotonTargets
{
    All,
    Others,
    MasterClient,
    AllBuffered,
    AllViaServer
}

public class PunRPC : Attribute
{
}

public class PhotonPlayer
{
    public readonly int ID;
    public readonly bool isLocal;

    public PhotonPlayer(bool isLocal, int id)
    {
        this.isLocal = isLocal;
        ID = id;
    }
}

public struct PhotonMessageInfo
{
    public readonly PhotonPlayer sender;

    /// <summary>
    /// The timestamp and view arguments are dropped, so only sender can be read; PUN's
    /// PhotonMessageInfo also carries the timestamp and the view.
    /// </summary>
    public PhotonMessageInfo(PhotonPlayer player, int timestamp, PhotonView view)
    {
        sender = player;
    }
}

public class RoomOptions
{
    public bool IsVisible = true;
}

public class TypedLobby
{
    public static readonly TypedLobby Default = new TypedLobby();
}

public class Room
{
    public int playerCount => PhotonNetwork.playerList.Length;
}

public static class Extensions
{
    public static PhotonView GetPhotonView(this GameObject go) => go.GetComponent<PhotonView>();
}

public static class PhotonNetwork
{
    static BinaryWriter output;
    static readonly ConcurrentQueue<object[]> incoming = new ConcurrentQueue<object[]>();
    static readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
    internal static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
    static readonly Stopwatch joinClock = new Stopwatch();
    static int lastViewID, ping;

    public static bool connected => output != null;
    public static Room room { get; private set; }
    public static PhotonPlayer player { get; private set; } = new PhotonPlayer(true, -1);
    public static PhotonPlayer[] playerList => players.ToArray();
    public static PhotonPlayer masterClient => players.OrderBy(p => p.ID).FirstOrDefault();
    public static bool isMasterClient => masterClient != null && masterClient.isLocal;

    /// Connects to the server at the port of PHOTON_PORT (default 5055) on loopback, starting it in this process where none answers.
    public static bool ConnectUsingSettings(string gameVersion)
    {
        int port = int.TryParse(Environment.GetEnvironmentVariable("PHOTON_PORT"), out int p) ? p : 5055;
        TcpClient tcp = new TcpClient();
        try
        {
            tcp.Connect(IPAddress.Loopback, port);
        }
        catch (SocketException)
        {
            Photon.RelayServer.Start(port);
            tcp = new TcpClient();
            tcp.Connect(IPAddress.Loopback, port);
        }
        tcp.NoDelay = true;
        output = new BinaryWriter(tcp.GetStream());
        BinaryReader reader = new BinaryReader(tcp.GetStream());
        new Thread(() =>
        {
            try
            {
                while (true) incoming.Enqueue((object[])Protocol.Read(reader));
            }
            catch (Exception)
            {
                incoming.Enqueue(new object[] { "disconnected" });
            }
        }) { IsBackground = true }.Start();
        GameObject handler = new GameObject("PhotonMono");
        handler.AddComponent<PhotonHandler>();
        UnityEngine.Object.DontDestroyOnLoad(handler);
        return true;
    }

    public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        joinClock.Restart();
        Send("join", roomName);
        return true;
    }

    public static bool LeaveRoom()
    {
        // The room is dropped at once and no OnLeftRoom message is sent. PUN leaves asynchronously
        // and then calls OnLeftRoom.
        Send("leave");
        room = null;
        players.Clear();
        return true;
    }

    /// <summary>
    /// The ping here is the time from the last join request to its answer and stays fixed until the
    /// next join. PUN's GetPing gives a measured round trip instead.
    /// </summary>
    public static int GetPing() => ping;

    public static int AllocateViewID() => player.ID * 1000 + ++lastViewID;

    public static void RemoveRPCs(PhotonPlayer targetPlayer) => Send("unbuffer", targetPlayer.ID);

    internal static void Send(params object[] message)
    {
        if (output == null) return;
        Protocol.Write(output, message);
        output.Flush();
    }

    /// Runs what the server sent, on the main thread, once a frame.
    internal static void Dispatch()
    {
        while (incoming.TryDequeue(out object[] message))
        {
            // what a room sent after this client left it is lost, as in PUN
            if (room == null && (string)message[0] != "joined") continue;
            switch ((string)message[0])
            {
                // Losing the server sends no OnDisconnectedFromPhoton message here, unlike PUN.
                // Scripts see it only as connected turning false and room turning null.
                case "disconnected":
                    output = null;
                    room = null;
                    players.Clear();
                    break;
                case "joined":
                    ping = (int)joinClock.ElapsedMilliseconds;
                    player = new PhotonPlayer(true, (int)message[1]);
                    players.Clear();
                    players.AddRange(((object[])message[2]).Select(id => (int)id == player.ID ? player : new PhotonPlayer(false, (int)id)));
                    room = new Room();
                    foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<UnityEngine.MonoBehaviour>().Select(b => b.gameObject).Distinct())
                    {
                        go.SendMessage("OnJoinedRoom");
                    }
                    break;
                case "entered":
                    players.Add(new PhotonPlayer(false, (int)message[1]));
                    break;
                case "left":
                    players.RemoveAll(p => p.ID == (int)message[1]);
                    break;
                case "rpc":
                    PhotonPlayer sender = players.FirstOrDefault(p => p.ID == (int)message[1]) ?? new PhotonPlayer(false, (int)message[1]);
                    if (views.TryGetValue((int)message[2], out PhotonView view) && view != null)
                    {
                        view.Execute((string)message[3], (object[])message[4], sender);
                    }
                    break;
            }
        }
    }
}

class PhotonHandler : UnityEngine.MonoBehaviour
{
    void Update() => PhotonNetwork.Dispatch();
}

public class PhotonView : Photon.MonoBehaviour
{
    int id;
    public int ownerId;
    public object[] instantiationData;

    public int viewID
    {
        get => id;
        set
        {
            id = value;
            PhotonNetwork.views[value] = this;
        }
    }

    /// The owner is the local player; a scene view (owner 0) belongs to the master.
    public bool isMine => ownerId == PhotonNetwork.player.ID || (ownerId == 0 && PhotonNetwork.isMasterClient);

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        bool runHere = target == PhotonTargets.All || target == PhotonTargets.AllBuffered;
        int to = target == PhotonTargets.AllViaServer ? -1 : target == PhotonTargets.MasterClient ? PhotonNetwork.masterClient.ID : 0;
        Route(methodName, to, runHere, target == PhotonTargets.AllBuffered, parameters);
    }

    public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters) => Route(methodName, targetPlayer.ID, false, false, parameters);

    // to: 0 the others, -1 everyone through the server, else that player's ID
    void Route(string methodName, int to, bool runHere, bool buffered, object[] parameters)
    {
        if (to != PhotonNetwork.player.ID) PhotonNetwork.Send("rpc", to, buffered, viewID, methodName, parameters);
        if (runHere || to == PhotonNetwork.player.ID) Execute(methodName, parameters, PhotonNetwork.player);
    }

    internal void Execute(string methodName, object[] parameters, PhotonPlayer sender)
    {
        foreach (UnityEngine.MonoBehaviour behaviour in GetComponents<UnityEngine.MonoBehaviour>())
        {
            foreach (MethodInfo method in behaviour.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                         .Where(m => m.Name == methodName && m.IsDefined(typeof(PunRPC))))
            {
                ParameterInfo[] wanted = method.GetParameters();
                object[] arguments = wanted.Length > 0 && wanted[^1].ParameterType == typeof(PhotonMessageInfo)
                    ? parameters.Append(new PhotonMessageInfo(sender, 0, this)).ToArray()
                    : parameters;
                try
                {
                    method.Invoke(behaviour, arguments);
                }
                catch (TargetInvocationException e)
                {
                    Console.Error.WriteLine(e.InnerException);
                }
            }
        }
    }
}

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        public PhotonView photonView => GetComponent<PhotonView>();
    }
}
