/*
 * Builds the board from a seed. It flood-fills squares whose Perlin noise stays under a height
 * threshold, grows two spawn zones at the top and bottom, places random armies for both colours,
 * and rolls a weighted list of promotion types. The master tries seeds in GenerateLevel() until
 * one succeeds. Other clients then receive the seed and every setting through the
 * GenerateAndSpawnLevel RPC and rebuild the same result, since all the randomness comes from a
 * System.Random seeded with it. SpawnLevel turns SquareList and Pieces into scene objects, and
 * Cleanup removes them along with the piece lists shared with PieceBrain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = System.Random;

public class LevelGenerator : Photon.MonoBehaviour {
    public static LevelGenerator ST;
    public bool LevelGenerated { get; private set; }

    [Header("Prefabs")]
    public GameObject PrefabBlackSquare;
    public GameObject PrefabWhiteSquare;
    
    public int LevelSeed { get; private set; }

    [Header("Generator Settings")]
    public float FailAggression = 1.2f;
    public int SquaresMin = 128;
    public int SquaresMax = 256;
    public float PerlinMaxHeight = 0.3f;
    public float PerlinScale = 2;
    public int ArmyScale = 1;
    /// <summary>
    /// Target size of each spawn zone; generation raises it to at least 16 per army scale.
    /// </summary>
    public int SpawnSquares = 32; 
    /// <summary>
    /// Number of entries in PromotionOrder, which GetNextPromotionType cycles through.
    /// </summary>
    public int PromotionLength = 1000;
    /// <summary>
    /// Relative odds for the promotion types. With the defaults the total is 2.6, so a knight has a
    /// 1 in 2.6 chance.
    /// </summary>
    public float KnightWeight = 1;
    public float BishopWeight = 1;
    public float RookWeight = 0.5f;
    public float QueenWeight = 0.1f;
    
    

    public readonly List<Square> SquareList = new List<Square>();
    public readonly List<PieceRepresentation> Pieces = new List<PieceRepresentation>();

    public readonly List<Square> BlackSpawn = new List<Square>();
    public readonly List<Square> WhiteSpawn = new List<Square>();

    /// <summary>
    /// Lets SpawnLevel skip Cleanup the first time it runs.
    /// </summary>
    private bool firstGeneration = true;
    private readonly List<GameObject> spawnedSquares = new List<GameObject>();
    private int PromotionIndex = 0;
    public readonly List<PieceRepresentation.PieceType> PromotionOrder = new List<PieceRepresentation.PieceType>();


    void Start () {
		if (ST == null)
		{
			ST = this;
		}
		else if (ST != this)
		{
			Destroy(gameObject);
		}
	}
	
	void Update ()
    {
        // The master generates whenever no level exists, including after a frame that used up all
        // its attempts.
        if (PhotonNetwork.isMasterClient && !LevelGenerated)
        {
            GenerateLevel();
        }
    }

    public void GenerateLevel()
    {
        // Only the master rolls seeds; clients receive one instead.
        Random masterOnly = new Random(Environment.TickCount);
        for (int i = 0; ; i++)
        {
            // Limits the attempts in one frame; LevelGenerated stays false, so Update tries again
            // next frame.
            if (i > 1000)
            {
                Debug.LogWarning("Warning: Failed to generate 1000 of 1000 levels in one frame");
                break;
            }

            LevelSeed = masterOnly.Next(Int32.MinValue, Int32.MaxValue);
            if (GenerateLevel(LevelSeed))
            {
                Debug.Log("Generated level with " + SquareList.Count + " squares, and an adjusted perlin scale of " + PerlinScale + " and max height of " + PerlinMaxHeight+ " after "+i+" failed attempts ON THIS FRAME.");
                break;
            }
            // Failures change the fields themselves, so the adjustment carries into later
            // generations and into the settings sent to clients.
            PerlinScale *= FailAggression;
            PerlinMaxHeight *= FailAggression;
        }
    }
    
	public bool GenerateLevel(int seed)
    {
        return GenerateLevel(seed, SquaresMin, SquaresMax, PerlinMaxHeight, PerlinScale, ArmyScale, SpawnSquares,
            PromotionLength, KnightWeight, BishopWeight, RookWeight, QueenWeight);
    }

    public bool GenerateLevel(int seed, int squaresMin, int squaresMax, float perlinMaxHeight, float perlinScale, int armyScale, int spawnSquares, int promotionLength, float knightWeight, float bishopWeight, float rookWeight, float queenWeight)
    {
        // All outputs are reset first, so a failed attempt leaves no partial board marked as
        // generated.
        LevelGenerated = false;
        SquareList.Clear();
        Pieces.Clear();
        WhiteSpawn.Clear();
        BlackSpawn.Clear();
        
        PromotionIndex = 0;
        PromotionOrder.Clear();
        

        Random rand = new Random(seed);
        List<Square> fresh = new List<Square>();
        
        //if returns false, need to re-roll
        
        int offset1 = rand.Next(0, 1000000);
        int offset2 = rand.Next(0, 1000000);
        
        //Create starting square
        int spawnAttempts = 0;
        // Shifts the noise origin until the point that becomes square (0,0) is under the height
        // threshold; 4000 shifts without finding one counts as a failure.
        while (CoordsToPerlin(offset1, offset2, perlinScale) > perlinMaxHeight)
        {
            offset1 += Mathf.CeilToInt(perlinScale);

            spawnAttempts++;
            if (spawnAttempts > 4000)
            {
                //retry, too many attempts
                return false;
            }
        }
        
        //first square
        Square first = new Square(0, 0);
        SquareList.Add(first);
        fresh.Add(first);

        
        // Grows breadth-first: each pass takes the squares added in the previous pass and tries
        // their eight neighbours.
        while (true)
        {
            
            //Find new squares
            List<Square> theNew = new List<Square>();
            foreach (Square square in fresh)
            {
                for (int x = -1; x < 2; x++)
                {
                    for (int y = -1; y < 2; y++)
                    {
                        //Dont work on self
                        if (x == 0 && y == 0)
                        {
                            continue;
                        }

                        Square newSquare = new Square(square, x, y);
                        // Neighbours sample the noise at board coordinates plus the offsets, so
                        // the board is the low region connected to the origin.
                        if (CoordsToPerlin(newSquare.x+offset1, newSquare.y+offset2, perlinScale) > perlinMaxHeight)
                        {
                            continue;
                        }

                        // A square is added only if no entry in SquareList compares equal to it;
                        // the size cap is checked after each addition and breaks out of all three
                        // loops.
                        if (SquareList.All(sq => sq != newSquare))
                        {
                            theNew.Add(newSquare);
                            SquareList.Add(newSquare);
                            if (SquareList.Count >= squaresMax)
                            {
                                break;
                            }
                        }
                    }

                    if (SquareList.Count >= squaresMax)
                    {
                        break;
                    }
                }

                if (SquareList.Count >= squaresMax)
                {
                    break;
                }
            }

            // Growth stops when a pass adds nothing, and the seed is rejected if fewer than
            // squaresMin squares were reached.
            if (theNew.Count < 1)
            {
                //the two offsets, are not able to make enough squares
                if (SquareList.Count < squaresMin)
                {
                    return false;
                }
                
                break;
            }

            fresh = theNew;

            if (SquareList.Count >= squaresMax)
            {
                break;
            }
        }
        armyScale = Mathf.Max(1, armyScale);
        // Makes room for both armies: 8+2+2+2+1 pieces per scale plus one king is 15*armyScale+1,
        // which is at most 16*armyScale, so the random picks below never run out of squares.
        spawnSquares = Mathf.Max(spawnSquares, 16*armyScale);

        Square highest = null;
        Square lowest = null;
        
        // The square with the highest y seeds the black spawn zone and the one with the lowest y
        // seeds the white zone.
        foreach (Square square in SquareList)
        {
            if (highest == null || square.y > highest.y)
            {
                highest = square;
            }
            else if (lowest == null || square.y <= lowest.y)
            {
                lowest = square;
            }
        }
        
        // Each zone grows from its seed square, and the seed is rejected if either zone cannot
        // reach spawnSquares squares.
        SpreadSpawnArea(BlackSpawn, new List<Square>{highest}, spawnSquares);
        SpreadSpawnArea(WhiteSpawn, new List<Square>{lowest}, spawnSquares);
        if (BlackSpawn.Count < spawnSquares || WhiteSpawn.Count < spawnSquares)
        {
            return false;
        }
        //GENERATE PIECES
        Dictionary<PieceRepresentation.PieceType, int> typesToSpawnLimits = new Dictionary<PieceRepresentation.PieceType, int>
        {
            {PieceRepresentation.PieceType.Pawn, 8*armyScale},
            {PieceRepresentation.PieceType.Knight, 2*armyScale},
            {PieceRepresentation.PieceType.Bishop, 2*armyScale},
            {PieceRepresentation.PieceType.Rook, 2*armyScale},
            {PieceRepresentation.PieceType.Queen, 1*armyScale},
            {PieceRepresentation.PieceType.King, 1},
        };
        for (int color = 0; color < 2; color++)
        {
            PieceRepresentation.ColorType currentColor = color == 0 ? PieceRepresentation.ColorType.Black : PieceRepresentation.ColorType.White;
            // Works on a copy, so removing claimed squares leaves the spawn lists intact and no
            // two pieces of one colour share a square.
            List<Square> availableSquares = (color == 0 ? BlackSpawn : WhiteSpawn).ToList();

            foreach (KeyValuePair<PieceRepresentation.PieceType, int> kvp in typesToSpawnLimits)
            {
                for (int i = 0; i < kvp.Value; i++)
                {
                    //Get an unclaimed square
                    int index = rand.Next(0, availableSquares.Count);
                    Square newSquare = availableSquares[index];
                    availableSquares.RemoveAt(index);
                    
                    
                    //Create the thing with that square
                    Pieces.Add(new PieceRepresentation(newSquare, kvp.Key, currentColor));
                }
            }
        }

        //promotion
        float totalWeight = knightWeight + bishopWeight + rookWeight  + queenWeight;
        for (int i = 0; i < promotionLength; i++)
        {
            //Random, over Total weight, if comes under the weight,
            double randNum = rand.NextDouble() * totalWeight;
            PieceRepresentation.PieceType selectedType;
            
            if (randNum <= knightWeight)
            {
                selectedType = PieceRepresentation.PieceType.Knight;
            }
            else if (randNum - knightWeight <= bishopWeight)
            {
                selectedType = PieceRepresentation.PieceType.Bishop;
            }
            else if (randNum - knightWeight - bishopWeight <= rookWeight)
            {
                selectedType = PieceRepresentation.PieceType.Rook;
            }
            else
            {
                selectedType = PieceRepresentation.PieceType.Queen;
            }
            
            PromotionOrder.Add(selectedType);
        }
        
        
        LevelGenerated = true;
        return true;

    }

    public PieceRepresentation.PieceType GetNextPromotionType()
    {
        PieceRepresentation.PieceType ret = PromotionOrder[PromotionIndex];
        // Wraps around, so promotions repeat the list after promotionLength picks.
        PromotionIndex = (PromotionIndex+1) % PromotionOrder.Count;
        return ret;
    }

    private float CoordsToPerlin(float x, float y, float perlinScale)
    {
        // Dividing by the scale stretches the noise, so larger scales bring neighbouring squares'
        // values closer. Mathf.PerlinNoise returns values around 0 to 1, and these are compared
        // against PerlinMaxHeight.
        x /= perlinScale;
        y /= perlinScale;

        float noise = Mathf.PerlinNoise(x, y);
        

        return noise;
    }

    /// <summary>
    /// Flood-fills a spawn zone over existing board squares, outward from seedList, until it holds
    /// max squares or no neighbour is left. The seed squares themselves are not added, only their
    /// neighbours.
    /// </summary>
    public void SpreadSpawnArea(List<Square> spawnList, List<Square> seedList, int max)
    {
        while (true)
        {
            List<Square> theNew = new List<Square>();
            foreach (Square square in seedList)
            {
                for (int x = -1; x < 2; x++)
                {
                    for (int y = -1; y < 2; y++)
                    {
                        if (spawnList.Count >= max)
                        {
                            return;
                        }
                        //Dont work on self
                        if (x == 0 && y == 0)
                        {
                            continue;
                        }

                        Square newSquare = new Square(square, x, y);

                        // Squares already in either zone are skipped, which keeps the black and
                        // white zones apart.
                        if (BlackSpawn.Any(sq => sq == newSquare) || spawnList.Any(sq => sq == newSquare) || WhiteSpawn.Any(sq => sq == newSquare))
                        {
                            continue;
                        }
                        
                        // Only squares that exist on the board can join a zone.
                        if (SquareList.All(sq => sq != newSquare))
                        {
                            continue;
                        }
                        {
                            spawnList.Add(newSquare);
                            theNew.Add(newSquare);
                        }
                        
                        
                    }
                }

                
            }

            if (theNew.Count > 0)
            {
                seedList = theNew;
                continue;
            }

            break; //If no new spawns made, break earlier
        }
    }
    
    public void CallGenerateAndSpawnLevel(PhotonTargets targets = PhotonTargets.Others)
    {
        // Sends the seed and every generation setting, so receivers rebuild this exact board
        // rather than using their own inspector values.
        photonView.RPC("GenerateAndSpawnLevel", targets, LevelSeed, SquaresMin, SquaresMax, PerlinMaxHeight, PerlinScale, ArmyScale, SpawnSquares, PromotionLength, KnightWeight, BishopWeight, RookWeight, QueenWeight);
    }
    
    public void CallGenerateAndSpawnLevel(PhotonPlayer player)
    {
        photonView.RPC("GenerateAndSpawnLevel", player, LevelSeed, SquaresMin, SquaresMax, PerlinMaxHeight, PerlinScale, ArmyScale, SpawnSquares, PromotionLength, KnightWeight, BishopWeight, RookWeight, QueenWeight);
    }

    [PunRPC]
    public void GenerateAndSpawnLevel(int seed, int squaresMin, int squaresMax, float perlinMaxHeight, float perlinScale, int armyScale, int spawnSquares, int promotionLength, float knightWeight, float bishopWeight, float rookWeight, float queenWeight)
    {
        GenerateLevel(seed, squaresMin, squaresMax, perlinMaxHeight, perlinScale, armyScale, spawnSquares, promotionLength, knightWeight, bishopWeight, rookWeight, queenWeight);
        SpawnLevel();
    }

    public void Cleanup()
    {
        // Also resets the player's dropping currency.
        GameManager.ST.DroppingCurrency = 0;
        foreach (GameObject gameObject in spawnedSquares)
        {
            Destroy(gameObject);
        }
        spawnedSquares.Clear();
        foreach (PieceBrain pieceBrain in PieceBrain.PieceList)
        {
            Destroy(pieceBrain.gameObject);
        }

        // Removes this player's buffered RPCs on the server, so players who join later do not
        // replay calls from the previous level.
        PhotonNetwork.RemoveRPCs(PhotonNetwork.player);
        
        PieceBrain.OwnedPieceList.Clear();
        PieceBrain.PieceList.Clear();
    }

    public void SpawnLevel()
    {
        // Every spawn after the first replaces the previous board.
        if (!firstGeneration)
        {
            Cleanup();
        }
        firstGeneration = false;
        //Spawn in the squares
        foreach (Square square in SquareList)
        {
            // Colours squares by coordinate parity; a negative odd sum gives -1, which is still
            // not 0, so the colours keep alternating across the origin.
            bool isBlack = (square.y + square.x) % 2 == 0; //determine color
            GameObject prefab = isBlack ? PrefabBlackSquare : PrefabWhiteSquare;
            spawnedSquares.Add(Instantiate(prefab, square.ToVector3(), Quaternion.identity, transform));
        }

        // Each player spawns only the pieces of its own colour and the camera moves to that
        // player's king; spectators spawn no pieces.
        if (!GameManager.ST.IsSpectator)
        {
            PieceRepresentation.ColorType myColor = GameManager.ST.MyColor;
            foreach (PieceRepresentation pieceRepresentation in Pieces)
            {
                if (pieceRepresentation.Color != myColor)
                {
                    continue;
                }
                
                //If it's mine, spawn the brain and set the GO up in the brain after spawning
                PieceBrain.SpawnPiece(pieceRepresentation, false);
                if (pieceRepresentation.Piece == PieceRepresentation.PieceType.King)
                {
                    CameraScript.ST.GoToTarget(pieceRepresentation.Square.ToVector3(), true);
                }
            }
        }
        
        MinimapCameraBehaviour.ST.UpdateCameraSize();
    }
}
