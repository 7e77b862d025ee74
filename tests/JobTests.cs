using System;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;
using ColorType = PieceRepresentation.ColorType;
using PieceType = PieceRepresentation.PieceType;

/// <summary>
/// One test a job, through the start's own scene.
/// </summary>
public class JobTests
{
    [Fact]
    public void JoinRoom()
    {
        Match.Join();
        Assert.True(PhotonNetwork.isMasterClient);
        Assert.Equal(1, PhotonNetwork.room.playerCount);
        Assert.Equal(GameManager.GameState.WaitingForPlayers, GameManager.ST.CurrentGameState);
        Match.Until(() => LevelGenerator.ST.LevelGenerated);
    }

    [Fact]
    public void LevelGeneration()
    {
        LevelGenerator generator = new GameObject("Level").AddComponent<LevelGenerator>();
        // The same seed and arguments are run twice below, so every list must match exactly:
        // generation may depend on nothing but its arguments.
        Assert.True(generator.GenerateLevel(1234, 128, 256, 0.6f, 4, 1, 32, 100, 1, 1, 0.5f, 0.1f));
        var first = new
        {
            Squares = generator.SquareList.Select(sq => (sq.x, sq.y)).ToList(),
            Black = generator.BlackSpawn.Select(sq => (sq.x, sq.y)).ToList(),
            White = generator.WhiteSpawn.Select(sq => (sq.x, sq.y)).ToList(),
            Pieces = generator.Pieces.Select(p => (p.Square.x, p.Square.y, p.Piece, p.Color)).ToList(),
            Promotion = generator.PromotionOrder.ToList()
        };
        Assert.Equal(16, first.Pieces.Count(p => p.Color == ColorType.White));
        Assert.Equal(16, first.Pieces.Count(p => p.Color == ColorType.Black));
        // Every piece must stand on a spawn square of its own colour.
        Assert.All(first.Pieces, p => Assert.Contains((p.x, p.y), p.Color == ColorType.White ? first.White : first.Black));

        generator.GenerateLevel(1234, 128, 256, 0.6f, 4, 1, 32, 100, 1, 1, 0.5f, 0.1f);
        Assert.Equal(first.Squares, generator.SquareList.Select(sq => (sq.x, sq.y)));
        Assert.Equal(first.Black, generator.BlackSpawn.Select(sq => (sq.x, sq.y)));
        Assert.Equal(first.White, generator.WhiteSpawn.Select(sq => (sq.x, sq.y)));
        Assert.Equal(first.Pieces, generator.Pieces.Select(p => (p.Square.x, p.Square.y, p.Piece, p.Color)));
        Assert.Equal(first.Promotion, generator.PromotionOrder);
    }

    [Fact]
    public void MatchStart()
    {
        string room = Match.Join();
        Match.Launch(room, out _);
        Match.Until(() => PieceBrain.PieceList.Count == 32, 60);
        // A piece's view is ours exactly when the piece has our colour.
        Assert.All(PieceBrain.PieceList, piece => Assert.Equal(piece.photonView.isMine, piece.MyColor == GameManager.ST.MyColor));
        Assert.Equal(16, PieceBrain.OwnedPieceList.Count);
        Vector3 camera = Camera.main.transform.position, king = Match.Mine(PieceType.King).CurrentSquare.ToVector3();
        // Only x and y are compared, because the camera keeps its own z.
        Assert.Equal((king.x, king.y), (camera.x, camera.y));
        Assert.True(MinimapCameraBehaviour.ST.GetComponent<Camera>().orthographicSize > 1);
        Assert.Contains("music: Theme A", Match.Output.ToString());
        Match.Until(() => GameManager.ST.CurrentGameState == GameManager.GameState.GameInProgress);
    }

    static Square[] Near(PieceBrain piece)
    {
        // Keeps valid squares at most 3 away on each axis; the tests centre the camera on the
        // piece before clicking one of these.
        return piece.GetValidSquares().Where(sq => Mathf.Abs(sq.x - piece.CurrentSquare.x) <= 3 && Mathf.Abs(sq.y - piece.CurrentSquare.y) <= 3).ToArray();
    }

    static void Click(Square square)
    {
        // A click is mapped to the screen through the main camera, so the square's screen point
        // depends on where the camera is.
        Match.Type("click " + square.x + " " + square.y);
    }

    [Fact]
    public void Move()
    {
        RawPeer opponent = Match.Start();
        PieceBrain piece = PieceBrain.OwnedPieceList.First(p => !p.PawnMovement && !p.CaptureObjective && Near(p).Length > 0);
        CameraScript.ST.GoToTarget(piece.CurrentSquare.ToVector3());
        Click(piece.CurrentSquare);
        Assert.Equal(piece, DragHandler.ST.CurrentlySelected);
        // One more select object than valid squares: 5 valid squares give 6 objects.
        Assert.Equal(piece.GetValidSquares().Count + 1, DragHandler.ST.SpawnedSelectObjects.Count);
        Square target = Near(piece)[0];
        Click(target);
        Assert.Equal(target, piece.CurrentSquare);
        Assert.Single(piece.GetComponentsInChildren<StopwatchIcon>());
        Assert.Contains("sound: move", Match.Output.ToString());
        // In a received call, index 2 holds the view id and index 4 the arguments, whose first
        // item is the target x.
        Match.Until(() => opponent.Got("MoveRPC").Any(rpc => rpc[2].Equals(piece.photonView.viewID) && ((object[])rpc[4])[0].Equals(target.x)));

        // a move made during the cooldown is queued
        Match.Type("wait 1");
        // Taken from the square the piece now stands on; the first click below selects it there.
        Square next = Near(piece)[0];
        Click(target);
        Click(next);
        Assert.Equal(next, piece.QueuedSquare);
        Assert.Equal(target, piece.CurrentSquare);
        Match.Type("wait 1.5");
        Assert.Equal(next, piece.CurrentSquare);
    }

    [Fact]
    public void Capture()
    {
        RawPeer opponent = Match.Start();
        PieceBrain piece = PieceBrain.OwnedPieceList.First(p => !p.PawnMovement && !p.CaptureObjective && Near(p).Length > 0);
        Square target = Near(piece)[0];
        PieceBrain enemy = opponent.Spawn(PieceType.Rook, Match.Enemy, target.x, target.y);
        CameraScript.ST.GoToTarget(piece.CurrentSquare.ToVector3());
        Click(piece.CurrentSquare);
        Click(target);
        // The == operator is used because the destroyed object still exists as a reference and
        // only compares equal to null.
        Assert.True(enemy == null);
        // One capture gives one unit of dropping currency.
        Assert.Equal(1, GameManager.ST.DroppingCurrency);
        Assert.Contains(Object.FindObjectsOfType<Transform>(), t => t.gameObject.name == "DeathParticle(Clone)");
        Match.Until(() => opponent.Got("DieRPC").Any(rpc => rpc[2].Equals(enemy.photonView.viewID)));

        // the opponent captures one of ours: a tombstone, clicked, takes the camera there
        PieceBrain victim = PieceBrain.OwnedPieceList.First(p => p != piece && !p.CaptureObjective);
        Vector3 death = victim.CurrentSquare.ToVector3();
        opponent.Rpc(victim.photonView.viewID, "DieRPC", true);
        Match.Until(() => Object.FindObjectsOfType<TombstoneBehaviour>().Length == 1);
        // Moves the camera away first so that the jump back after the tombstone click can be seen.
        CameraScript.ST.GoToTarget(death + new Vector3(0, 30, 0));
        Match.Type("wait 0.1");
        Vector3 tombstone = Object.FindObjectsOfType<TombstoneBehaviour>()[0].transform.position;
        Match.Type("click " + tombstone.x + " " + tombstone.y);
        // The 10 on z makes up for the camera's offset from the board plane.
        Assert.True(Vector3.Distance(death, Camera.main.transform.position + new Vector3(0, 0, 10)) < 0.5f);
    }

    [Fact]
    public void Drop()
    {
        Match.Start();
        // Set directly, so a drop is allowed without a capture first.
        GameManager.ST.DroppingCurrency = 1;
        CameraScript.ST.GoToTarget(Match.Mine(PieceType.King).CurrentSquare.ToVector3());
        Vector3 dropping = PieceBrain.TheDroppingPiece.transform.position;
        Match.Type("click " + dropping.x + " " + dropping.y);
        Assert.Equal(PieceBrain.TheDroppingPiece, DragHandler.ST.CurrentlySelected);
        Square first = PieceBrain.TheDroppingPiece.GetValidSquares()[0];
        Assert.Equal((first.x, first.y), (CameraScript.ST.Target.x, CameraScript.ST.Target.y));
        Match.Type("wait 1");
        Click(first);
        // 17 pieces: the starting 16 plus the dropped one.
        Match.Until(() => PieceBrain.OwnedPieceList.Count == 17 && PieceBrain.OwnedPieceList.Any(p => p.CurrentSquare == first));
        Assert.Equal(0, GameManager.ST.DroppingCurrency);
        Assert.Empty(PieceBrain.TheDroppingPiece.GetValidSquares());
        Assert.True(PieceBrain.TheDroppingPiece.CurrentCooldownOver > Time.time);
    }

    [Fact]
    public void Promotion()
    {
        Match.Join();
        Match.Until(() => LevelGenerator.ST.LevelGenerated);
        PieceType next = LevelGenerator.ST.PromotionOrder[0];
        // A square far outside the level, so that no other square lies beyond it.
        Square last = new Square(500, 0);
        LevelGenerator.ST.SquareList.Add(last);
        PieceBrain.SpawnPiece(new PieceRepresentation(last, PieceType.Pawn, GameManager.ST.MyColor));
        // Count 1 holds because Join alone spawns no pieces; the pawn's movement ending marks its
        // promotion.
        Match.Until(() => PieceBrain.OwnedPieceList.Count == 1 && !PieceBrain.OwnedPieceList[0].PawnMovement);
        Assert.Equal(next.ToString(), PieceBrain.OwnedPieceList[0].DefaultSprite);
        Assert.Equal(last, PieceBrain.OwnedPieceList[0].CurrentSquare);
    }

    [Fact]
    public void Scoring()
    {
        RawPeer opponent = Match.Start();
        ColorType color = GameManager.ST.MyColor;
        int seed = LevelGenerator.ST.LevelSeed;
        opponent.Rpc(Match.Mine(PieceType.King).photonView.viewID, "DieRPC", true);
        Match.Until(() => GameManager.ST.CurrentGameState == GameManager.GameState.PostGameHalf);
        // Losing the king ends the half with 2 points to the opponent and 0 to us.
        Assert.Equal((0, 2), (GameManager.ST.MyScore, GameManager.ST.OpponentScore));
        Match.Until(() => GameManager.ST.CurrentGameState == GameManager.GameState.Pregame && PieceBrain.OwnedPieceList.Count == 16);
        // Colours swap for the next half, while the seed stays the same so the level is rebuilt
        // unchanged.
        Assert.NotEqual(color, GameManager.ST.MyColor);
        Assert.All(PieceBrain.OwnedPieceList, piece => Assert.Equal(GameManager.ST.MyColor, piece.MyColor));
        Assert.Equal(seed, LevelGenerator.ST.LevelSeed);
    }

    [Fact]
    public void FogOfWar()
    {
        RawPeer opponent = Match.Start();
        PieceBrain mine = Match.Mine(PieceType.King);
        Square at = mine.CurrentSquare;
        PieceBrain near = opponent.Spawn(PieceType.Rook, Match.Enemy, at.x + 1, at.y);
        PieceBrain far = opponent.Spawn(PieceType.Rook, Match.Enemy, at.x + 100, at.y);
        // One frame lets vision update: the rook 1 square away is shown, the one 100 away gets
        // alpha 0.
        Match.Frame();
        Assert.True(near.SpriteRenderer.color.a > 0);
        Assert.Equal(0, far.SpriteRenderer.color.a);
        Assert.Equal(near.EnemyMinimapColor, near.GetComponentsInChildren<MinimapMarker>()[0].GetComponent<SpriteRenderer>().color);
        Assert.Equal(0, far.GetComponentsInChildren<MinimapMarker>()[0].GetComponent<SpriteRenderer>().color.a);
        Assert.Equal(mine.FriendlyMinimapColor, mine.GetComponentsInChildren<MinimapMarker>()[0].GetComponent<SpriteRenderer>().color);

        // squares are dimmed outside vision, but for the spawn areas
        foreach (SquareBehaviour square in Object.FindObjectsOfType<SquareBehaviour>().Where(sq => sq.gameObject.name.StartsWith("White")))
        {
            Square sq = Square.FromVector3(square.transform.position);
            bool seen = PieceBrain.InVision(square.transform.position) || LevelGenerator.ST.BlackSpawn.Concat(LevelGenerator.ST.WhiteSpawn).Contains(sq);
            // Red is 1 inside vision or on a spawn square and 0.9 elsewhere, compared to 3
            // decimals.
            Assert.Equal(seen ? 1f : 0.9f, square.GetComponent<SpriteRenderer>().color.r, 3);
        }
    }

    [Fact]
    public void CameraControls()
    {
        Match.Start();
        Transform camera = Camera.main.transform;
        int minX = LevelGenerator.ST.SquareList.Min(sq => sq.x), maxX = LevelGenerator.ST.SquareList.Max(sq => sq.x);
        int minY = LevelGenerator.ST.SquareList.Min(sq => sq.y), maxY = LevelGenerator.ST.SquareList.Max(sq => sq.y);
        // The level's centre leaves room to pan both ways; the integer division rounds toward
        // zero.
        CameraScript.ST.GoToTarget(new Vector3((minX + maxX) / 2, (minY + maxY) / 2));
        Vector3 start = camera.position;
        Match.Type("key D 0.5");
        // Half a second of D must move the camera more than half a unit to the right.
        Assert.True(camera.position.x > start.x + 0.5f);
        Match.Type("wait 3");
        Vector3 before = camera.position;
        Match.Type("drag 1 0 0 -2 0");
        // Dragging with button 1 two units to the left moves the camera more than 1.5 units to the
        // right.
        Assert.True(camera.position.x > before.x + 1.5f);
        float size = Camera.main.orthographicSize;
        Match.Type("scroll 1");
        Assert.True(Camera.main.orthographicSize < size);
        Match.Type("key E 0.5");
        // Scroll 1 zooms in; E held for half a second must zoom out past the size before the
        // scroll.
        Assert.True(Camera.main.orthographicSize > size);
        Match.Type("key A+S 30");
        // Thirty seconds of A+S drive the camera to the lowest square x and y, where it must stop.
        Assert.Equal((minX, minY), (camera.position.x, camera.position.y));
    }

    [Fact]
    public void ControlGroups()
    {
        Match.Start();
        PieceBrain piece = PieceBrain.OwnedPieceList.First(p => !p.CaptureObjective);
        CameraScript.ST.GoToTarget(piece.CurrentSquare.ToVector3());
        Click(piece.CurrentSquare);
        Match.Type("key LeftControl+Alpha1");
        DragHandler.ST.Deselect();
        CameraScript.ST.GoToTarget(Match.Mine(PieceType.King).CurrentSquare.ToVector3() + new Vector3(5, 5, 0));
        // Ctrl+1 stored the selection in group 1; pressing 1 must select it again and centre the
        // camera on it.
        Match.Type("key Alpha1");
        Assert.Equal(piece, DragHandler.ST.CurrentlySelected);
        Assert.Equal((piece.transform.position.x, piece.transform.position.y), (CameraScript.ST.Target.x, CameraScript.ST.Target.y));
    }

    [Fact]
    public void Spectator()
    {
        Match.Leave();
        string room = Match.NewRoom();
        Func<string> master = Match.Launch(room, out System.IO.StreamWriter typed);
        Match.Until(() => master().Contains("Generated level"), 60);
        RawPeer opponent = new RawPeer(room);
        Match.Until(() => opponent.Got("UpdateGameState").Any(rpc => ((object[])rpc[4])[0].Equals((int)GameManager.GameState.GameInProgress)), 60);

        // the master moves its pawns one step ahead, and its knights
        object[][] pieces = opponent.Got("SpawnPiece").Select(rpc => (object[])((object[])rpc[4])[4]).ToArray();
        // The first spawned piece gives the master's colour: white pawns step -1 in y, black +1.
        int step = pieces[0][3].Equals((int)ColorType.White) ? -1 : 1;
        (int, int)[] jumps = { (0, step), (1, 2), (-1, 2), (1, -2), (-1, -2), (2, 1), (-2, 1), (2, -1), (-2, -1) };
        foreach (object[] data in pieces)
        {
            foreach ((int dx, int dy) in data[2].Equals("Pawn") ? jumps.Take(1) : data[2].Equals("Knight") ? jumps.Skip(1) : jumps.Take(0))
            {
                // Each line holds two clicks: one selects the piece and one targets the square.
                typed.WriteLine("click " + data[0] + " " + data[1] + "\nclick " + ((int)data[0] + dx) + " " + ((int)data[1] + dy));
            }
        }
        typed.WriteLine("show");
        // Show ends with a row of five spaces and the column numbers; seeing it means every
        // earlier typed line has run, since lines are read in order.
        Match.Until(() => System.Text.RegularExpressions.Regex.IsMatch(master(), "\n {5}-?[0-9]"), 30);
        // The last move of each piece that did not die gives the square it should finally be on.
        var moves = opponent.Got("MoveRPC").Where(rpc => opponent.Got("DieRPC").All(die => !die[2].Equals(rpc[2]))).GroupBy(rpc => (int)rpc[2], rpc => (object[])rpc[4]).ToDictionary(g => g.Key, g => new Square((int)g.Last()[0], (int)g.Last()[1]));
        Assert.NotEmpty(moves);

        // and the opponent has a piece of its own
        opponent.Send("rpc", 0, true, 1, "SpawnPiece", new object[] { "Prefabs/Game/Pieces/Rook", new Vector3(500, 0, 0), Quaternion.identity, 0,
            new object[] { 500, 0, "Rook", 1 - (int)pieces[0][3], false }, opponent.ID * 1000 + 1 });

        Match.Join(room);
        Match.Until(() => PieceBrain.PieceList.Count == 17 && LevelGenerator.ST.SquareList.Count > 0 && GameManager.ST.IsSpectator);
        Match.Until(() => moves.All(move => PieceBrain.PieceList.Any(piece => piece.photonView.viewID == move.Key && piece.CurrentSquare == move.Value)));
        // A spectator may select nothing and has no dropping piece.
        Assert.DoesNotContain(PieceBrain.PieceList, piece => piece.IsSelectable());
        Assert.False(PieceBrain.TheDroppingPiece.gameObject.activeSelf);
    }

    [Fact]
    public void OpponentLeaves()
    {
        RawPeer opponent = Match.Start();
        opponent.Dispose();
        Match.Until(() => Player.Stopped);
        Assert.Empty(PieceBrain.PieceList);
        Assert.Null(PhotonNetwork.room);
    }

    [Fact]
    public void Flip()
    {
        Match.Start();
        bool white = GameManager.ST.MyColor == ColorType.White;
        PieceBrain piece = PieceBrain.OwnedPieceList.First(p => !p.PawnMovement && p.GetValidSquares().Count > 0);
        Assert.True(piece.MoveToSquare(piece.GetValidSquares()[0]));
        Match.Frame();
        Match.Frame();
        Assert.Equal(white, piece.SpriteRenderer.flipY);
        Assert.Equal(white ? 0.5f : -0.5f, piece.GetComponentsInChildren<StopwatchIcon>()[0].transform.localPosition.y);
        PlayerPrefs.SetInt("settings_flip", 0);
        // The setting is restored before the assert, so a failure cannot leave flipping off for
        // later tests.
        Match.Frame();
        PlayerPrefs.SetInt("settings_flip", 1);
        Assert.False(piece.SpriteRenderer.flipY);
        SpriteFlip follower = new GameObject("Follower").AddComponent<SpriteRenderer>().gameObject.AddComponent<SpriteFlip>();
        SpriteFlip orphan = new GameObject("Orphan").AddComponent<SpriteRenderer>().gameObject.AddComponent<SpriteFlip>();
        follower.transform.parent = piece.transform;
        orphan.transform.parent = new GameObject("Holder").transform;
        // After a frame, the follower under a piece keeps its flip, and the orphan, whose parent
        // is no piece, is destroyed.
        follower.RequireParent = orphan.RequireParent = true;
        Match.Frame();
        Assert.True(follower != null && orphan == null);
        Assert.Equal(white, follower.GetComponent<SpriteRenderer>().flipY);
    }

    [Fact]
    public void Skins()
    {
        // Registers a sprite at that Resources path; the Rook skin names no sprite and must fall
        // back to the default.
        Player.Asset(new Sprite { name = "Fancy Knight" }, GameScene.SpriteFolder + "/Fancy Knight");
        PlayerPrefs.SetString("skin_Knight", "Fancy Knight");
        PlayerPrefs.SetString("skin_Rook", "No Such Rook");
        try
        {
            RawPeer opponent = Match.Start();
            Assert.All(PieceBrain.OwnedPieceList.Where(p => p.DefaultSprite == "Knight"), p => Assert.Equal("Fancy Knight", p.SpriteRenderer.sprite.name));
            Assert.All(PieceBrain.OwnedPieceList.Where(p => p.DefaultSprite == "Rook"), p => Assert.Equal("Rook", p.SpriteRenderer.sprite.name));
            int matches = PlayerPrefs.GetInt("matches_complete");
            opponent.Rpc(1, "PostGameFinished");
            Match.Until(() => Player.Stopped);
            Assert.Equal(matches + 1, PlayerPrefs.GetInt("matches_complete"));
        }
        finally
        {
            PlayerPrefs.SetString("skin_Knight", "Knight");
            PlayerPrefs.SetString("skin_Rook", "Rook");
        }
    }

    [Fact]
    public void Sound()
    {
        Match.Start();
        Assert.Contains("music: Theme A", Match.Output.ToString());
        int ahead = GameManager.ST.MyColor == ColorType.White ? -1 : 1;
        // a pawn one step from the last rank
        LevelGenerator.ST.SquareList.AddRange(new[] { new Square(600, 0), new Square(600, ahead) });
        PieceBrain.SpawnPiece(new PieceRepresentation(new Square(600, 0), PieceType.Pawn, GameManager.ST.MyColor));
        Match.Frame();
        Assert.True(PieceBrain.OwnedPieceList.Last().MoveToSquare(new Square(600, ahead)));
        GameManager.ST.DroppingCurrency = 1;
        Assert.True(PieceBrain.TheDroppingPiece.MoveToSquare(PieceBrain.TheDroppingPiece.GetValidSquares()[0]));
        // The pawn's move to the last rank and the drop must between them give all three sounds.
        string output = Match.Output.ToString();
        Assert.Contains("sound: move", output);
        Assert.Contains("sound: orchestra", output);
        Assert.Contains("sound: snare", output);
    }
}
