/*
 * Checks piece movement and the scoring cycle in a live game begun with Match.Start. Each movement
 * case builds its own 5 by 7 board away from the level, places pieces with the local spawn, and
 * compares a piece's valid squares with the expected squares shifted by the board's left column.
 * The scoring test shortens the timings, then waits state by state, checking scores, the colour
 * swap, a changed level seed and the end of the match.
 */
using System.Linq;
using Xunit;
using ColorType = PieceRepresentation.ColorType;
using PieceType = PieceRepresentation.PieceType;
using State = GameManager.GameState;

/// <summary>
/// The rules that the jobs rest on.
/// </summary>
public class RuleTests
{
    /// <summary>
    /// Counts boards made so far and is never reset, so every board in the run gets columns of its
    /// own.
    /// </summary>
    static int board;

    /// <summary>
    /// A new 5 by 7 board away from the level; the squares of the pieces put on it, relative to its corner
    /// </summary>
    static int NewBoard()
    {
        // Boards start 10 columns apart and are 5 wide, so they never overlap: the first spans
        // columns 1000 to 1004, the second 1010 to 1014, with rows 0 to 6.
        int left = 1000 + 10 * board++;
        for (int x = 0; x < 5; x++)
        {
            for (int y = 0; y < 7; y++) LevelGenerator.ST.SquareList.Add(new Square(left + x, y));
        }
        return left;
    }

    static PieceBrain Put(PieceType type, bool mine, int x, int y)
    {
        // Uses this client's colour for mine, else the enemy's, and runs one frame before the
        // lookup; Last takes the newest piece on that square.
        PieceBrain.SpawnPiece(new PieceRepresentation(new Square(x, y), type, mine ? GameManager.ST.MyColor : Match.Enemy));
        Match.Frame();
        return PieceBrain.PieceList.Last(piece => piece.CurrentSquare == new Square(x, y));
    }

    static void AssertMoves(PieceBrain piece, int left, params (int x, int y)[] expected)
    {
        // Both sides are sorted (x, y) tuples, so the order GetValidSquares returns does not
        // matter; expected squares are relative and get left added.
        Assert.Equal(expected.Select(sq => (left + sq.x, sq.y)).OrderBy(sq => sq), piece.GetValidSquares().Select(sq => (sq.x, sq.y)).OrderBy(sq => sq));
    }

    [Fact]
    public void Movement_BlockingEdgesAndCaptures()
    {
        Match.Start();
        int b = NewBoard();
        PieceBrain rook = Put(PieceType.Rook, true, b, 0);
        Put(PieceType.Rook, true, b, 2);
        Put(PieceType.Rook, false, b + 3, 0);
        AssertMoves(rook, b, (0, 1), (1, 0), (2, 0), (3, 0));
        // The enemy rook at column 3 stops the slide, so column 4 is refused by MoveToSquare as
        // well as absent from the list.
        Assert.False(rook.MoveToSquare(new Square(b + 4, 0)));

        b = NewBoard();
        PieceBrain bishop = Put(PieceType.Bishop, true, b + 2, 2);
        Put(PieceType.Rook, true, b + 3, 3);
        Put(PieceType.Rook, false, b + 1, 1);
        // From (2,2) the own rook at (3,3) closes that diagonal, the enemy at (1,1) is taken but
        // ends it, and the other two run to the edge.
        AssertMoves(bishop, b, (1, 1), (3, 1), (4, 0), (1, 3), (0, 4));

        b = NewBoard();
        PieceBrain knight = Put(PieceType.Knight, true, b, 0);
        Put(PieceType.Rook, true, b + 1, 2);
        // From the corner only (1,2) and (2,1) are on the board, and the own rook holds (1,2).
        AssertMoves(knight, b, (2, 1));

        b = NewBoard();
        PieceBrain queen = Put(PieceType.Queen, true, b, 0);
        Put(PieceType.Rook, true, b, 1);
        Put(PieceType.Rook, false, b + 2, 2);
        AssertMoves(queen, b, (1, 0), (2, 0), (3, 0), (4, 0), (1, 1), (2, 2));

        b = NewBoard();
        PieceBrain king = Put(PieceType.King, true, b + 2, 2);
        Put(PieceType.Rook, true, b + 2, 3);
        Put(PieceType.Rook, false, b + 1, 1);
        // The eight neighbours of (2,2), less the own rook's square; the enemy's square stays.
        AssertMoves(king, b, (1, 1), (2, 1), (3, 1), (1, 2), (3, 2), (1, 3), (3, 3));

        // the pawn: one or two ahead before its first move, one after; diagonal only to capture; blocked ahead
        int ahead = GameManager.ST.MyColor == ColorType.White ? -1 : 1;
        b = NewBoard();
        PieceBrain pawn = Put(PieceType.Pawn, true, b + 2, 3);
        Put(PieceType.Rook, false, b + 1, 3 + ahead);
        Put(PieceType.Rook, true, b + 3, 3 + ahead);
        // The enemy diagonal is a capture, while the own rook's diagonal is not a move.
        AssertMoves(pawn, b, (2, 3 + ahead), (2, 3 + 2 * ahead), (1, 3 + ahead));
        Assert.True(pawn.MoveToSquare(new Square(b + 2, 3 + ahead)));
        // After one step only the square one further ahead is left, not two.
        AssertMoves(pawn, b, (2, 3 + 2 * ahead));
        b = NewBoard();
        PieceBrain blocked = Put(PieceType.Pawn, true, b, 3);
        Put(PieceType.Rook, false, b, 3 + ahead);
        // A pawn whose square ahead holds an enemy, with no enemy diagonal, has no moves.
        AssertMoves(blocked, b);
    }

    [Fact]
    public void PostGame_AfterEachScore()
    {
        RawPeer opponent = Match.Start(game =>
        {
            game.GameLength = 2;
            game.PreGameDelay = 1;
            game.PostGameDelay = 1;
        });
        ColorType color = GameManager.ST.MyColor;

        // time up: a point each, then the second half with colours swapped
        Match.Until(() => GameManager.ST.CurrentGameState == State.PostGameHalf);
        Assert.Equal((1, 1), (GameManager.ST.MyScore, GameManager.ST.OpponentScore));
        Match.Until(() => GameManager.ST.CurrentGameState == State.GameInProgress && GameManager.ST.MyColor != color);

        // even after both halves: a draw, and a new level
        int seed = LevelGenerator.ST.LevelSeed;
        Match.Until(() => GameManager.ST.CurrentGameState == State.PostGameDraw);
        Assert.Equal((2, 2), (GameManager.ST.MyScore, GameManager.ST.OpponentScore));
        // Waiting for 16 owned pieces means the new level's king exists before Mine looks it up.
        Match.Until(() => GameManager.ST.CurrentGameState == State.GameInProgress && PieceBrain.OwnedPieceList.Count == 16);
        Assert.NotEqual(seed, LevelGenerator.ST.LevelSeed);

        // a king lost, then time up: uneven, the match is finished and this client back to the menu
        opponent.Rpc(Match.Mine(PieceType.King).photonView.viewID, "DieRPC", true);
        Match.Until(() => GameManager.ST.CurrentGameState == State.PostGameHalf);
        // From (2, 2), the lost king adds 2 to the opponent, then the next time up adds 1 to each:
        // (3, 5).
        Assert.Equal((2, 4), (GameManager.ST.MyScore, GameManager.ST.OpponentScore));
        Match.Until(() => GameManager.ST.CurrentGameState == State.PostGameFinished);
        Assert.Equal((3, 5), (GameManager.ST.MyScore, GameManager.ST.OpponentScore));
        // Waits for both the local Player to stop and exactly one PostGameFinished RPC at the
        // opponent.
        Match.Until(() => UnityEngine.Player.Stopped && opponent.Got("PostGameFinished").Length == 1);
    }
}
