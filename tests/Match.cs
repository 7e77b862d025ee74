using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the start's Game scene in this process, one game client, frame by frame.
/// </summary>
static class Match
{
    /// <summary>
    /// PHOTON_PORT is set to this value for this process and for every launched one, and each
    /// RawPeer connects to it, so all of them meet on one port.
    /// </summary>
    public const int Port = 5791;
    static int rooms;
    static readonly List<Process> processes = new List<Process>();
    public static readonly List<RawPeer> peers = new List<RawPeer>();
    public static StringWriter Output;

    /// <summary>
    /// A static constructor runs before any member of Match is used, so the variable is set before
    /// the first game is built here.
    /// </summary>
    static Match()
    {
        Environment.SetEnvironmentVariable("PHOTON_PORT", Port.ToString());
    }

    /// <summary>
    /// Ends the last game: its other players, then this client's game through the game's own way back to the menu
    /// </summary>
    public static void Leave()
    {
        // Kill or dispose first, then clear, so the next Start begins with both lists empty.
        processes.ForEach(process => process.Kill());
        processes.Clear();
        peers.ForEach(peer => peer.Dispose());
        peers.Clear();
        // With no game running there is no GameManager, so the menu is loaded directly.
        if (GameManager.ST != null) GameManager.ST.DisconnectGame();
        else SceneManager.LoadScene("Menu");
        // A short pause and one frame let the disconnect and the scene change take effect before
        // the lists below are cleared.
        Thread.Sleep(100);
        Frame();
        // Static state outlives scene loads, so it is reset by hand for the next game.
        PieceBrain.PieceList.Clear();
        PieceBrain.OwnedPieceList.Clear();
        Player.Stopped = false;
        // Console output is captured anew, so a test reads only what its own game printed.
        Output = new StringWriter();
        Console.SetOut(Output);
    }

    public static string NewRoom()
    {
        // The process ID keeps rooms of separate test processes apart, and the counter keeps games
        // within this process apart, e.g. "room3-4120".
        return "room" + ++rooms + "-" + Environment.ProcessId;
    }

    /// <summary>
    /// Builds the Game scene anew and joins that room, else leaves the last game and joins a new room
    /// </summary>
    public static string Join(string room = null)
    {
        if (room == null)
        {
            Leave();
            room = NewRoom();
        }
        MenuHandler.RoomToJoin = room;
        GameScene.Build();
        // Returns only once this client is in the room.
        Until(() => PhotonNetwork.room != null);
        return room;
    }

    /// <summary>
    /// A game in progress between this client, the master, and a bare second connection
    /// </summary>
    public static RawPeer Start(Action<GameManager> setup = null)
    {
        string room = Join();
        // Settings are applied before the second connection joins.
        setup?.Invoke(GameManager.ST);
        RawPeer opponent = new RawPeer(room);
        // Waits for the game itself to run, not just for the room.
        Until(() => GameManager.ST.CurrentGameState == GameManager.GameState.GameInProgress);
        return opponent;
    }

    public static void Frame()
    {
        // Game time moves a 30th of a second per frame, whatever the real time, so 2 seconds of
        // game take 60 frames.
        Player.Tick(1f / 30);
    }

    /// <summary>
    /// Runs frames until done, waiting for the network up to a bound
    /// </summary>
    public static void Until(Func<bool> done, float seconds = 20)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!done())
        {
            // The bound is on wall time, not frames. The assert throws, so the test fails instead
            // of hanging.
            Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out");
            Frame();
            // Gives data from other connections and processes time to arrive between frames.
            Thread.Sleep(5);
        }
    }

    public static void Type(string line)
    {
        Player.Do(line, Frame);
    }

    public static PieceRepresentation.ColorType Enemy => GameManager.ST.MyColor == PieceRepresentation.ColorType.White
        ? PieceRepresentation.ColorType.Black : PieceRepresentation.ColorType.White;

    /// <summary>
    /// First throws if no owned piece has that sprite.
    /// </summary>
    public static PieceBrain Mine(PieceRepresentation.PieceType type) =>
        PieceBrain.OwnedPieceList.First(piece => piece.DefaultSprite == type.ToString());

    /// <summary>
    /// Another process of the start in that room: what it printed so far, and its typed input
    /// </summary>
    public static Func<string> Launch(string room, out StreamWriter input)
    {
        // The quotes keep a path with spaces as one argument.
        ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + typeof(GameScene).Assembly.Location + "\" " + room)
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true
        };
        start.Environment["PHOTON_PORT"] = Port.ToString();
        Process process = Process.Start(start);
        processes.Add(process);
        input = process.StandardInput;
        // Each write reaches the child without an explicit flush.
        input.AutoFlush = true;
        StringBuilder output = new StringBuilder();
        // Lines arrive on another thread, so the builder is locked against the returned reader.
        process.OutputDataReceived += (sender, line) => { lock (output) output.AppendLine(line.Data); };
        process.BeginOutputReadLine();
        return () => { lock (output) return output.ToString(); };
    }
}

/// <summary>
/// A second player as a bare connection to the Photon stand-in's server: it sends RPCs and keeps what it receives.
/// </summary>
class RawPeer : IDisposable
{
    readonly TcpClient tcp = new TcpClient();
    readonly BinaryWriter output;
    /// <summary>
    /// The reader thread enqueues while the test thread reads.
    /// </summary>
    readonly ConcurrentQueue<object[]> received = new ConcurrentQueue<object[]>();
    public readonly int ID;
    int lastViewID;

    public RawPeer(string room)
    {
        tcp.Connect(IPAddress.Loopback, Match.Port);
        output = new BinaryWriter(tcp.GetStream());
        BinaryReader reader = new BinaryReader(tcp.GetStream());
        // A background thread does not keep the process alive. The loop ends when reading throws,
        // e.g. once Dispose closes the socket.
        new Thread(() =>
        {
            try
            {
                while (true) received.Enqueue((object[])Protocol.Read(reader));
            }
            catch (Exception)
            {
            }
        }) { IsBackground = true }.Start();
        Send("join", room);
        // The peer is listed before the wait, so the next Leave disposes it even if the wait times
        // out.
        Match.peers.Add(this);
        Match.Until(() => received.Any(message => (string)message[0] == "joined"));
        ID = (int)received.First(message => (string)message[0] == "joined")[1];
    }

    public void Send(params object[] message)
    {
        Protocol.Write(output, message);
        output.Flush();
    }

    /// <summary>
    /// An RPC to the others in the room
    /// </summary>
    public void Rpc(int viewID, string method, params object[] parameters)
    {
        Send("rpc", 0, false, viewID, method, parameters);
    }

    /// <summary>
    /// Each RPC of that name received: "rpc", sender, view ID, method, arguments
    /// </summary>
    public object[][] Got(string method)
    {
        // Messages are never dequeued, so this returns every match received so far.
        return received.Where(message => (string)message[0] == "rpc" && (string)message[3] == method).ToArray();
    }

    /// <summary>
    /// Spawns a piece of its own, as the game does, and waits for it here
    /// </summary>
    public PieceBrain Spawn(PieceRepresentation.PieceType type, PieceRepresentation.ColorType color, int x, int y)
    {
        // Each ID gets its own block of 1000 view IDs: ID 2 on its third spawn gets 2003.
        int viewID = ID * 1000 + ++lastViewID;
        Rpc(1, "SpawnPiece", "Prefabs/Game/Pieces/" + type, new Vector3(x, y, 0), Quaternion.identity, 0,
            new object[] { x, y, type.ToString(), (int)color, false }, viewID);
        Match.Until(() => PieceBrain.PieceList.Any(piece => piece.photonView.viewID == viewID));
        return PieceBrain.PieceList.First(piece => piece.photonView.viewID == viewID);
    }

    public void Dispose()
    {
        tcp.Close();
    }
}
