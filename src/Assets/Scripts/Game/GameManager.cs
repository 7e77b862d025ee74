/*
 * Runs the networked match lifecycle: joining a room, pairing with an opponent, and stepping the
 * master client through pregame, play and post-game states. Each frame Update samples the player
 * count, lets the master advance the state, pairs an opponent and checks whether the opponent
 * left, then stores the count for the next frame's comparison. The master pushes its state,
 * scores, colour and remaining time to the others through SendUpdateGameState, and UpdateGameState
 * mirrors those values from the receiver's side. A timeout gives each side 1 point and a king
 * capture gives the winner 2, and CalculatePostGameState groups these results into halves and full
 * matches.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameManager : Photon.MonoBehaviour
{
    public enum GameState
    {
        WaitingForPlayers, //Master is waiting
        Pregame, //Game started, players have time
        GameInProgress,
        PostGameDraw,
        PostGameFinished,
        PostGameHalf
    }

    public static GameManager ST;
    
    public PieceRepresentation.ColorType MyColor { get; private set; }
    public GameState CurrentGameState { get; private set; }

    public float PostGameDelay = 5;
    public float GameLength = 300; //5 Minutes
    public float PreGameDelay = 5; //wait for lag

    public int MyScore { get; private set; }
    public int OpponentScore { get; private set; }
    
    public float GameOverTime { get; private set; }

    private int lastPlayerCount;
    private int currentPlayerCount;
    public int OpponentID = -1;

    public int DroppingCurrency;

    private float waitOverTime;

    public bool IsSpectator; //Is this person a spectator

    public int MasterOpponentID; //who is the masterclients opponent

    private void Start()
    {
        if (ST == null)
        {
            ST = this;
            // Room name and visibility come from MenuHandler, and OnJoinedRoom continues the setup
            // once the room is joined.
            NetworkManager.JoinOrCreateRoom(MenuHandler.RoomToJoin, MenuHandler.RoomVisibility);
        }
        else if (ST != this)
        {
            Destroy(gameObject);
        }
    }

    public virtual void OnJoinedRoom()
    {
        ResetGame();

        waitOverTime = Time.time;
        
        //If in a room with more than 2 players, you're a spectator
        IsSpectator = PhotonNetwork.room.playerCount > 2;
        
        // Spectators ask the master for the level; GenerateLevelRequest only answers once a game
        // has started.
        if (IsSpectator)
        {
            photonView.RPC("GenerateLevelRequest",PhotonTargets.MasterClient);
        }

    }

    void ResetGame()
    {
        CurrentGameState = GameState.WaitingForPlayers;
        OpponentScore = 0;
        MyScore = 0;
        SetRandomColor();
        DroppingCurrency = 0;
    }

    void Update()
    {
        currentPlayerCount = PhotonNetwork.playerList.Length;
        MasterUpdate();
        FindOpponent();
        CheckOpponentLeave();
        // The count is stored last so that the next frame's MasterUpdate compares against this
        // frame.
        lastPlayerCount = currentPlayerCount;
    }

    void FindOpponent()
    {
        if (OpponentID >= 0)
        {
            return;
        }

        // A client that is not the master always treats the master client as its opponent.
        if (!PhotonNetwork.isMasterClient)
        {
            if (PhotonNetwork.masterClient != null)
            {
                OpponentID = PhotonNetwork.masterClient.ID;
            }
            return;
        }
        
        //I am the master
        MasterOpponentID = PhotonNetwork.player.ID;
        // The master takes the first non-local player in the list; once OpponentID is set, players
        // who join later are never picked.
        PhotonPlayer possibleOpponent = PhotonNetwork.playerList.FirstOrDefault(player => !player.isLocal);
        if (possibleOpponent != null)
        {
            
            OpponentID = possibleOpponent.ID;
        }
    }

    void MasterUpdate()
    {
        if (!PhotonNetwork.isMasterClient)
        {
            return;
        }
        
        // A newly joined player receives the current state right away.
        if (lastPlayerCount < currentPlayerCount)
        {
            SendUpdateGameState();
        }
        
        if (currentPlayerCount <= 1)
        {
            return;
        }
        
        // State changes wait for a frame where the player count did not change and for the SetWait
        // delay to pass.
        if (lastPlayerCount != currentPlayerCount)
        {
            return;
        }

        if (Time.time < waitOverTime)
        {
            return;
        }

        switch (CurrentGameState)
        {
            case GameState.WaitingForPlayers:
                // On the master, LevelGenerator.Update keeps generating until a level exists; the
                // game starts on the first stable frame after that.
                if (LevelGenerator.ST.LevelGenerated)
                {
                    StartGame(false);
                }
                break;
            case GameState.Pregame:
                // Reached once the PreGameDelay set by StartGame has passed.
                CurrentGameState = GameState.GameInProgress;
                SendUpdateGameState();
                break;
            case GameState.GameInProgress:
                //If reached game over time

                if (Time.time > GameOverTime)
                {
                    TimeIsUp();
                }
                
                break;
            case GameState.PostGameDraw:
                //generate a new level
                SetRandomColor();
                // A drawn match gets a new random colour and a new seed, and play continues with
                // the scores carried over.
                LevelGenerator.ST.GenerateLevel();
                StartGame(false);
                break;
            case GameState.PostGameHalf:
                // Between halves the colours swap, and StartGame(true) regenerates the level from
                // the unchanged LevelSeed on every client, the master included, so the same map is
                // played again with sides exchanged.
                MyColor = MyColor == PieceRepresentation.ColorType.Black ? PieceRepresentation.ColorType.White : PieceRepresentation.ColorType.Black;
                StartGame(true);
                break;
            case GameState.PostGameFinished:
                // Every client, the master included, runs PostGameFinished and returns to the
                // menu.
                photonView.RPC("PostGameFinished", PhotonTargets.All);
                break;
        }
    }

    [PunRPC]
    public void GenerateLevelRequest(PhotonMessageInfo context)
    {
        if (!PhotonNetwork.isMasterClient)
        {
            return;
        }
        // Before play has started there is no level to share, so the request gets no reply.
        if (CurrentGameState != GameState.GameInProgress && CurrentGameState != GameState.Pregame)
        {
            //Not yet in a started game
            return;
        }
        // The seed and settings are sent only to the player who asked.
        LevelGenerator.ST.CallGenerateAndSpawnLevel(context.sender);
    }

    [PunRPC]
    public void PostGameFinished()
    {
        if (!IsSpectator)
        {
            SkinManager.MatchComplete();
        }
        DisconnectGame();
    }

    public void DisconnectGame()
    {
        LevelGenerator.ST.Cleanup();
        PhotonNetwork.LeaveRoom();
        Jukebox.ST.NextTrack();
        SceneManager.LoadScene("Menu");
        
    }

    /// <summary>
    /// A timeout counts as a tied half, worth one point to each side.
    /// </summary>
    void TimeIsUp()
    {
        MyScore++;
        OpponentScore++;
        CurrentGameState = CalculatePostGameState();
        SendUpdateGameState();
        SetWait(PostGameDelay);
    }

    GameState CalculatePostGameState()
    {
        // Each half adds exactly 2 points in total, so a multiple of 4 marks two finished halves.
        // Example: a timeout makes it 1-1, total 2, so PostGameHalf; a king capture by me then
        // makes it 3-1, total 4 and unequal, so PostGameFinished. Two timeouts make it 2-2, so
        // PostGameDraw.
        int finishedGames = MyScore + OpponentScore;
        bool bigGameDone = finishedGames % 4 == 0;
        if (!bigGameDone)
        {
            return GameState.PostGameHalf;
        }
        return (MyScore == OpponentScore) ? GameState.PostGameDraw : GameState.PostGameFinished;
    }

    void SetRandomColor()
    {
        MyColor = Random.Range(0, 2) == 0 ? PieceRepresentation.ColorType.White : PieceRepresentation.ColorType.Black;
    }
    
    void StartGame(bool generateLocally)
    {
        // Stops a game that is already under way from being restarted.
        if (CurrentGameState == GameState.GameInProgress)
        {
            return;
        }
        CurrentGameState = GameState.Pregame;
        SetWait(PreGameDelay);
        // The clock includes the pregame wait, so play lasts GameLength after Pregame ends.
        GameOverTime = Time.time + GameLength + PreGameDelay;
        SendUpdateGameState();
        
        // Remote clients always rebuild the level from the seed. With generateLocally the master
        // rebuilds it too; otherwise the master only spawns the level it already generated.
        if (generateLocally)
        {
            LevelGenerator.ST.CallGenerateAndSpawnLevel(PhotonTargets.AllViaServer);
        }
        else
        {
            LevelGenerator.ST.CallGenerateAndSpawnLevel(PhotonTargets.Others);
            LevelGenerator.ST.SpawnLevel();
        }
    }

    void CheckOpponentLeave()
    {
        if (OpponentID < 0)
        {
            return;
        }

        // If the opponent's ID is no longer in the player list, this client leaves the match.
        PhotonPlayer playerCheck = PhotonNetwork.playerList.FirstOrDefault(player => player.ID == OpponentID);
        if (playerCheck != null)
        {
            return;
        }
        
        //I think my opponent left!
        DisconnectGame();
    }

    void SendUpdateGameState()
    {
        // Ping is a round trip in milliseconds, so dividing by 2000 gives half of it in seconds; a
        // 100 ms ping removes 0.05 s.
        float timeLeft = GameOverTime - Time.time - (PhotonNetwork.GetPing() / 2000f);
        photonView.RPC("UpdateGameState", PhotonTargets.Others, (int)CurrentGameState, MyScore, OpponentScore, (int) MyColor, timeLeft, OpponentID);
        ShiftMusicIfPregame();
    }

    [PunRPC]
    void UpdateGameState(int gameState, int callerScore, int callersOpponentScore, int callerColor, float timeLeft, int masterOpponent)
    {
        CurrentGameState = (GameState)gameState;
        // The values are from the sender's point of view, so the receiver takes the opposite
        // colour and swaps the two scores.
        MyColor = (PieceRepresentation.ColorType) callerColor == PieceRepresentation.ColorType.Black ? PieceRepresentation.ColorType.White : PieceRepresentation.ColorType.Black;
        MyScore = callersOpponentScore;
        OpponentScore = callerScore;
        
        // The receiver also subtracts half its own ping, then turns the remaining time into a
        // point on its local Time.time.
        GameOverTime = timeLeft - PhotonNetwork.GetPing()/2000f + Time.time;
        ShiftMusicIfPregame();
        MasterOpponentID = masterOpponent;
        // Only the player the master reports as its opponent plays; every other receiver becomes a
        // spectator.
        IsSpectator = !(MasterOpponentID == PhotonNetwork.player.ID);


    }

    void ShiftMusicIfPregame()
    {
        if (CurrentGameState == GameState.Pregame)
        {
            Jukebox.ST.NextTrack();
        }
    }

    void SetWait(float waitTime)
    {
        waitOverTime = Time.time + waitTime;
    }

    public void KingCaptured(PieceRepresentation.ColorType loser)
    {
        //I lost, so they get 2 points;
        if (!PhotonNetwork.isMasterClient)
        {
            // Only the master scores captures, and only while the game is in progress.
            return;
        }

        if (CurrentGameState != GameState.GameInProgress)
        {
            return;
        }
        bool iLost = loser == MyColor;
        if (iLost)
        {
            // The winner of a capture gets 2 points, which settles the half; for example 0-0
            // becomes 0-2, total 2, so PostGameHalf.
            OpponentScore += 2;
        }
        else
        {
            MyScore += 2;
        }
        CurrentGameState = CalculatePostGameState();
        SendUpdateGameState();
        SetWait(PostGameDelay);
        
    }

    

    [PunRPC]
    public void SpawnPiece(string prefabName, Vector3 position, Quaternion rotation, int group, object[] instantiationData, int viewId, PhotonMessageInfo context)
    {
        //Custom network instantiation
        
        GameObject newPiece = Instantiate(Resources.Load<GameObject>(prefabName), position, rotation);
        // The new view takes the sender's view ID and instantiation data, with the sender as
        // owner, so it matches the sender's object.
        PhotonView piecePhotonView = newPiece.GetPhotonView();
        
        piecePhotonView.viewID = viewId;
        piecePhotonView.instantiationData = instantiationData;
        piecePhotonView.ownerId = context.sender.ID;
    }
}
