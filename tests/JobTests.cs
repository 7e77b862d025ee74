using System.Linq;
using UnityEngine;
using Xunit;
using ColorType = PieceRepresentation.ColorType;
using PieceType = PieceRepresentation.PieceType;

/// <summary>
/// One test a job, through the start's own scene.
/// </summary>
public class JobTests
{
    [Fact]
    public void J1_Join()
    {
        string room = Match.Join();
        Assert.True(PhotonNetwork.isMasterClient);
        Assert.Equal(1, PhotonNetwork.room.playerCount);
        Assert.Equal(GameManager.GameState.WaitingForPlayers, GameManager.ST.CurrentGameState);
        Match.Until(() => LevelGenerator.ST.LevelGenerated);
    }

    [Fact]
    public void J2_Level()
    {
        LevelGenerator generator = new GameObject("Level").AddComponent<LevelGenerator>();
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
        Assert.All(first.Pieces, p => Assert.Contains((p.x, p.y), p.Color == ColorType.White ? first.White : first.Black));

        generator.GenerateLevel(1234, 128, 256, 0.6f, 4, 1, 32, 100, 1, 1, 0.5f, 0.1f);
        Assert.Equal(first.Squares, generator.SquareList.Select(sq => (sq.x, sq.y)));
        Assert.Equal(first.Black, generator.BlackSpawn.Select(sq => (sq.x, sq.y)));
        Assert.Equal(first.White, generator.WhiteSpawn.Select(sq => (sq.x, sq.y)));
        Assert.Equal(first.Pieces, generator.Pieces.Select(p => (p.Square.x, p.Square.y, p.Piece, p.Color)));
        Assert.Equal(first.Promotion, generator.PromotionOrder);
    }
}
