/*
 * Runs each chess piece in a networked, fog-of-war, real-time chess match: it moves, captures,
 * drops and promotes pieces, and decides which ones this client can see. Every live piece
 * registers in the static PieceList, and vision, move checks and captures all query that list.
 * Start reads the spawn data that SpawnPiece packs. A move goes through MoveToSquare, then a
 * MoveRPC or a DieRPC on every client, and then CheckPromote. Cooldowns gate moves: a move made
 * during a cooldown is stored in QueuedSquare, and QueueUpdate retries it each frame once the
 * cooldown ends.
 */
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.UI;

public class PieceBrain : Photon.MonoBehaviour
{
    /// <summary>
    /// The single piece with IsDroppingPiece set, which places new pawns near the king. Captures
    /// and king moves put cooldowns on it.
    /// </summary>
    public static PieceBrain TheDroppingPiece;
    /// <summary>
    /// Holds every piece spawned with instantiation data. Pieces are added in Start and removed in
    /// DieRPC. Vision and move checks read this list.
    /// </summary>
    public static List<PieceBrain> PieceList = new List<PieceBrain>();
    /// <summary>
    /// Holds only the pieces whose photonView this client owns. It is also cleared of each piece in
    /// DieRPC.
    /// </summary>
    public static List<PieceBrain> OwnedPieceList = new List<PieceBrain>();

    [Header("Stats")]
    public int Range = 7;
    public float Vision = 7f;
    public bool CaptureObjective;
    public bool KnightMovement;
    public bool BishopMovement;
    public bool RookMovement;
    public bool IsDroppingPiece;
    public bool PawnMovement;
    public bool CanPromote;
    public Color FriendlyMinimapColor = Color.green, EnemyMinimapColor = Color.red;

    [Header("Looks")]
    public string DefaultSprite;
    public string SpriteFolder;
    public GameObject PromoteParticle, DeathParticle;

    [Header("Cooldowns")]
    public float MoveCooldown;
    public float CaptureCooldown, DroppedCooldown;
    public GameObject StopwatchGameObject;

    [Header("Minimap")]
    public GameObject MinimapMarker;
    MinimapMarker spawnedMinimapMarker;

    [Header("Death Warning")]
    public GameObject Tombstone;

    // Private
    bool hasMovedBefore;
    bool firstUpdate = true;
    Vector3 originalPosition;
    Color visionColor;
    void Start()
    {
        if (IsDroppingPiece)
        {
            TheDroppingPiece = this;
        }

        originalPosition = transform.localPosition;
        SpriteRenderer = GetComponent<SpriteRenderer>();
        normalSortingOrder = SpriteRenderer.sortingOrder;
        UpdateSprite(DefaultSprite);

        // The default square (0,0) is only kept for pieces created without network spawn data.
        CurrentSquare = new Square(0, 0);
        if (GameManager.ST != null)
        {
            ChangeColor(GameManager.ST.MyColor);
        }

        SetCooldown(0);

        // The spawn data is laid out by SpawnPiece as x, y, skin sprite name, color as an int, and
        // startOnCooldown.
        if (photonView != null &&
            photonView.instantiationData != null &&
            photonView.instantiationData.Length > 3)
        {
            CurrentSquare = new Square((int)photonView.instantiationData[0], (int)photonView.instantiationData[1]);
            UpdateSprite((string)photonView.instantiationData[2]);
            ChangeColor((PieceRepresentation.ColorType)(int)photonView.instantiationData[3]);
            bool startOnCooldown = (bool)photonView.instantiationData[4];
            if (startOnCooldown) SetCooldown(DroppedCooldown);

            if (photonView.isMine) OwnedPieceList.Add(this);
            PieceList.Add(this);
            // A spectator joins with only buffered spawns, so it asks the owners to send this
            // piece's current square through RequestState.
            if (GameManager.ST.IsSpectator)
            {
                photonView.RPC("RequestState", PhotonTargets.Others);
            }
        }

        if (MinimapMarker != null)
        {
            spawnedMinimapMarker = Instantiate(MinimapMarker, transform.position, Quaternion.identity, transform).GetComponent<MinimapMarker>();
        }
    }

    public SpriteRenderer SpriteRenderer { get; private set; }
    public Square CurrentSquare { get; private set; }
    public PieceRepresentation.ColorType MyColor { get; private set; }

    public float CurrentCooldownStart { get; private set; }
    public float CurrentCooldownOver { get; private set; }

    /// <summary>
    /// Sets the start to now but only ever pushes the end time later. For example, if a cooldown
    /// ends at 10 and SetCooldown(1) is called at 8, the end stays at 10 and the start becomes 8,
    /// so StopwatchIcon shows a 2-second span.
    /// </summary>
    void SetCooldown(float time)
    {
        CurrentCooldownStart = Time.time;
        float last = Time.time + time;
        if (last > CurrentCooldownOver)
        {
            CurrentCooldownOver = last;
        }
        if (time > 0)
        {
            // The stopwatch icon is a child object, so StopwatchIcon can find this piece and read
            // its cooldown times.
            Instantiate(StopwatchGameObject, transform.position, Quaternion.identity, transform);
        }
    }

    /// <summary>
    /// Holds a move that was asked for during a cooldown. A newer request overwrites it, and
    /// QueueUpdate clears it before retrying.
    /// </summary>
    public Square QueuedSquare;

    int normalSortingOrder;

    void Update()
    {
        // Promotion is checked once, on the first frame after Start, without sound. A piece
        // spawned on the far row is therefore promoted quietly.
        if (firstUpdate)
        {
            CheckPromote(false);
            firstUpdate = false;
        }
        
        UpdatePosition();
        UpdateVision();
        QueueUpdate();
    }

    void QueueUpdate()
    {
        if (QueuedSquare == null) return;
        // MoveToSquare checks the move again when it runs, so the queued move can still fail if
        // the board changed during the wait.
        if (CurrentCooldownOver > Time.time) return;

        Square squareToMove = QueuedSquare;
        QueuedSquare = null;
        MoveToSquare(squareToMove);
    }

    void UpdateVision()
    {
        bool friendly = ThisPieceIsFriendly();
        bool inVision = ThisPieceInVision();
        // A piece out of vision is made fully transparent instead of being disabled, so its Update
        // logic keeps running.
        SpriteRenderer.color = inVision ? visionColor : new Color(0, 0, 0, 0);

        Color useColor = friendly ? FriendlyMinimapColor : EnemyMinimapColor;
        Color realColor = inVision ? useColor : new Color(0, 0, 0, 0);
        if (spawnedMinimapMarker != null)
        {
            spawnedMinimapMarker.SetupMarker(realColor, 1);
            // The minimap marker follows the logical square, not the eased sprite position.
            spawnedMinimapMarker.transform.position = CurrentSquare.ToVector3();
        }
    }

    public void UpdatePosition()
    {
        bool isDragged = DragHandler.ST.CurrentlyDragging != null && 
            DragHandler.ST.CurrentlyDragging == this;
        if (isDragged)
        {
            // A dragged piece follows the mouse minus the grab offset. It is drawn one sorting
            // order higher so it stays above the other pieces.
            transform.position = DragHandler.ST.GetMouseWorldPosition() - DragHandler.ST.DragOffset;
            SpriteRenderer.sortingOrder = normalSortingOrder + 1;
        }
        else
        {
            SpriteRenderer.sortingOrder = normalSortingOrder;
            if (IsDroppingPiece)
            {
                // The dropping piece has no board square. It eases back to the local position it
                // had at Start.
                transform.localPosition = Vector3.Lerp(
                    transform.localPosition, originalPosition, 10f * Time.deltaTime
                );
            }
            else
            {
                // Moves a fraction 10·deltaTime of the remaining distance each frame. At 60 fps
                // that is about a sixth of the gap, so the piece settles smoothly after each
                // MoveRPC.
                transform.position = Vector3.Lerp(
                    transform.position, CurrentSquare.ToVector3(), 10f * Time.deltaTime
                );
            }
        }
    }

    public bool ThisPieceIsFriendly()
    {
        return MyColor == GameManager.ST.MyColor;
    }

    /// <summary>
    /// Friendly pieces are always visible. Enemy pieces are checked at their drawn transform
    /// position, not at their square.
    /// </summary>
    public bool ThisPieceInVision()
    {
        if (GameManager.ST.IsSpectator) return true;
        bool friendly = ThisPieceIsFriendly();
        bool enemyInVision = InVision(transform.position);
        bool inVision = friendly || enemyInVision;
        return inVision;
    }

    /// <summary>
    /// Uses Chebyshev (king-move) distance between this piece's square and the position, with a 0.1
    /// tolerance. With Vision 7, a point 7 squares across and 3 up gives a distance of 7, which is
    /// below 7.1, so it is visible.
    /// </summary>
    public bool PositionInMyVision(Vector3 position)
    {
        if (GameManager.ST.IsSpectator) return true;
        Vector3 vectorToPosition = CurrentSquare.ToVector3() - position;
        float distance = Mathf.Max(Mathf.Abs(vectorToPosition.x), Mathf.Abs(vectorToPosition.y));
        bool inVision = distance < Vision + 0.1f;
        return inVision;
    }

    /// <summary>
    /// A position counts as visible when any friendly piece in PieceList can see it.
    /// </summary>
    public static bool InVision(Vector3 position)
    {
        if (GameManager.ST.IsSpectator) return true;
        return PieceList.Any(piece => piece.ThisPieceIsFriendly() && 
                                      piece.PositionInMyVision(position));
    }

    public bool IsSelectable()
    {
        if (GameManager.ST.IsSpectator) return false;
        return ThisPieceIsFriendly();
    }

    public void UpdateSprite(string newSprite)
    {
        SpriteRenderer.sprite = SkinContainer.GetSprite(
            SpriteFolder, newSprite, SpriteRenderer.sprite);
    }

    public void ChangeColor(PieceRepresentation.ColorType newColor)
    {
        MyColor = newColor;
        // The tint is black for White pieces and white for all other colors. UpdateVision applies
        // it whenever the piece is visible.
        visionColor = (newColor == PieceRepresentation.ColorType.White) ? Color.black : Color.white;
    }

    int GetPawnDirection()
    {
        // White pawns move toward decreasing y and every other color toward increasing y.
        // Promotion uses the same direction.
        return MyColor == PieceRepresentation.ColorType.White ? -1 : 1;
    }

    /// <summary>
    /// Adds the squares of each enabled movement flag into one list, so a piece with both bishop
    /// and rook flags moves like a queen. Duplicate squares are possible, but CanMoveHere only
    /// checks whether a square is in the list.
    /// </summary>
    public List<Square> GetValidSquares()
    {
        List<Square> squares = new List<Square>();

        if (IsDroppingPiece)
        {
            // Dropping costs one unit of currency, so with none the dropping piece has no targets.
            if (GameManager.ST.DroppingCurrency < 1) return squares;

            // Needs a same-colored piece with CaptureObjective in PieceList. Drops go into a box
            // of Range squares around it: Range 7 gives 15×15 = 225 candidates. Only board squares
            // with no piece on them are kept.
            PieceBrain myKing = PieceList.First(piece => piece.MyColor == MyColor && piece.CaptureObjective);
            List<Square> possibleSquares = new List<Square>();
            for (int x = myKing.CurrentSquare.x - Range; x <= myKing.CurrentSquare.x + Range; x++)
            {
                for (int y = myKing.CurrentSquare.y - Range; y <= myKing.CurrentSquare.y + Range; y++)
                {
                    possibleSquares.Add(new Square(x, y));
                }
            }
            foreach (Square sq in possibleSquares)
            {
                if (LevelGenerator.ST.SquareList.Any(square => sq == square)
                    && PieceList.All(piece => piece.CurrentSquare != sq))
                {
                    squares.Add(sq);
                }
            }
        }


        if (KnightMovement)
        {
            List<Square> possibleSquares = new List<Square>();
            possibleSquares.Add(new Square(CurrentSquare, 1, 2));
            possibleSquares.Add(new Square(CurrentSquare, 1, -2));
            possibleSquares.Add(new Square(CurrentSquare, -1, 2));
            possibleSquares.Add(new Square(CurrentSquare, -1, -2));
            possibleSquares.Add(new Square(CurrentSquare, 2, 1));
            possibleSquares.Add(new Square(CurrentSquare, 2, -1));
            possibleSquares.Add(new Square(CurrentSquare, -2, 1));
            possibleSquares.Add(new Square(CurrentSquare, -2, -1));

            squares.AddRange(possibleSquares.Where(SquareIsEmptyOrEnemy));
        }

        if (BishopMovement)
        {
            // xDir and yDir each take only -1 and 1, which gives the four diagonals.
            for (int xDir = -1; xDir < 2; xDir += 2)
            {
                for (int yDir = -1; yDir < 2; yDir += 2)
                {
                    for (int i = 1; i <= Range; i++)
                    {
                        Square square = new Square(CurrentSquare, xDir * i, yDir * i);
                        // A ray stops before a friendly piece or the board edge. It includes the
                        // first enemy square and then stops there.
                        if (!SquareIsEmptyOrEnemy(square)) break;
                        squares.Add(square);
                        if (SquareIsEnemy(square)) break;
                    }
                }
            }
        }
        if (RookMovement)
        {
            for (int xDir = -1; xDir < 2; xDir++)
            {
                for (int yDir = -1; yDir < 2; yDir++)
                {
                    // Skipping the diagonal and zero offsets leaves the four orthogonal rays.
                    if (xDir != 0 && yDir != 0) continue;
                    if (xDir == 0 && yDir == 0) continue;
                    for (int i = 1; i <= Range; i++)
                    {
                        Square square = new Square(CurrentSquare, xDir * i, yDir * i);
                        if (!SquareIsEmptyOrEnemy(square)) break;
                        squares.Add(square);
                        if (SquareIsEnemy(square)) break;
                    }
                }
            }
        }

        if (PawnMovement)
        {
            int yDir = GetPawnDirection();
            Square oneStepSquare = new Square(CurrentSquare, 0, yDir);
            if (SquareIsEmpty(oneStepSquare))
            {
                squares.Add(oneStepSquare);
                Square twoStepSquare = new Square(CurrentSquare, 0, yDir * 2);
                // The double step needs both squares to be empty and the pawn to be unmoved.
                // hasMovedBefore is set in MoveRPC.
                if (!hasMovedBefore && SquareIsEmpty(twoStepSquare))
                {
                    squares.Add(twoStepSquare);
                }
            }
            Square leftDiagonal = new Square(CurrentSquare, -1, yDir);
            Square rightDiagonal = new Square(CurrentSquare, 1, yDir);
            // Diagonal squares are added only when an enemy stands there.
            if (SquareIsEnemy(leftDiagonal)) squares.Add(leftDiagonal);
            if (SquareIsEnemy(rightDiagonal)) squares.Add(rightDiagonal);
        }

        return squares;
    }

    bool SquareIsEmptyOrEnemy(Square square)
    {
        return SquareIsEmpty(square) || SquareIsEnemy(square);
    }

    bool SquareExists(Square square)
    {
        return LevelGenerator.ST.SquareList.Any(sq => sq == square);
    }

    /// <summary>
    /// Both checks need the square to exist in LevelGenerator's list, so any off-board square is
    /// neither empty nor an enemy square.
    /// </summary>
    bool SquareIsEmpty(Square square)
    {
        return PieceList.All(piece => piece.CurrentSquare != square) && SquareExists(square);
    }

    bool SquareIsEnemy(Square square)
    {
        return PieceList.Any(piece => piece.CurrentSquare == square && piece.MyColor != MyColor) && SquareExists(square);
    }

    bool SquareIsFriendly(Square square)
    {
        return PieceList.Any(piece => piece.CurrentSquare == square || piece.MyColor == MyColor) && SquareExists(square);
    }

    public bool CanMoveHere(Square square)
    {
        return GetValidSquares().Any(sq => sq == square);
    }

    public bool MoveToSquare(Square sq)
    {
        // Returns false if the game is not in progress or this client does not own the piece.
        // Returns true both for a move made now and for a move queued during a cooldown.
        if (GameManager.ST.CurrentGameState != GameManager.GameState.GameInProgress) return false;
        if (photonView != null && !photonView.isMine) return false;

        if (CurrentCooldownOver > Time.time)
        {
            QueuedSquare = sq;
            return true;
        }

        // The target is checked only here, after any queueing. A queued square is checked when
        // QueueUpdate retries it.
        if (!CanMoveHere(sq)) return false;

        bool killed = false;
        List<PieceBrain> deadPieces = new List<PieceBrain>();
        foreach (var piece in PieceList)
        {
            if (piece.CurrentSquare == sq && piece.MyColor != MyColor)
            {
                deadPieces.Add(piece);
                killed = true;
            }
        }
        // Captures refill the drop currency by one per captured piece. If the currency was empty
        // before a capture, the dropping piece gets its DroppedCooldown first.
        if (GameManager.ST.DroppingCurrency < 1 && killed)
        {
            TheDroppingPiece.SetCooldown(TheDroppingPiece.DroppedCooldown);
        }
        GameManager.ST.DroppingCurrency += deadPieces.Count;
        foreach (var piece in deadPieces)
        {
            // AllBuffered also replays the death to clients that join later. The true argument
            // asks for a tombstone on the victim owner's screen.
            piece.photonView.RPC("DieRPC", PhotonTargets.AllBuffered, true);
        }

        if (IsDroppingPiece)
        {
            GameManager.ST.DroppingCurrency--;
            SoundEffectPlayer.PlaySoundHere("snare", sq.ToVector3());
            // A drop spends one currency and spawns a new pawn that starts on its cooldown. The
            // dropping piece itself also cools down.
            SpawnPiece(new PieceRepresentation(sq, PieceRepresentation.PieceType.Pawn, MyColor), true);
            SetCooldown(DroppedCooldown);
        }
        else if (photonView != null)
        {
            // Sent to All, so this client also updates CurrentSquare and the cooldown through
            // MoveRPC.
            photonView.RPC("MoveRPC", PhotonTargets.All, sq.x, sq.y, killed);
        }

        if (CaptureObjective)
        {
            // Moving the king puts the dropping piece on its MoveCooldown. SetCooldown can only
            // lengthen an existing cooldown.
            TheDroppingPiece.SetCooldown(TheDroppingPiece.MoveCooldown);
        }

        if (DragHandler.ST.CurrentlySelected == this)
        {
            DragHandler.ST.SelectPiece(this, false);
        }

        CheckPromote(true);

        return true;
    }

    [PunRPC]
    public void DieRPC(bool spawnTombstone)
    {
        if (CaptureObjective)
        {
            CameraScript.ST.GoToTarget(CurrentSquare.ToVector3(), false);
            // Losing a CaptureObjective piece reports the capture for that color to GameManager.
            // The camera first moves to where it fell.
            GameManager.ST.KingCaptured(MyColor);
        }

        PieceList.Remove(this);
        OwnedPieceList.Remove(this);

        if (DragHandler.ST.CurrentlySelected == this)
        {
            DragHandler.ST.Deselect();
        }

        // Only the victim's owner sees a tombstone, and only when the caller asks for one. Promote
        // passes false.
        if (ThisPieceIsFriendly() && spawnTombstone && !GameManager.ST.IsSpectator)
        {
            Instantiate(Tombstone, CurrentSquare.ToVector3(), Quaternion.identity);
        }

        Destroy(gameObject);
    }

    [PunRPC]
    void MoveRPC(int x, int y, bool killed)
    {
        // Every client sets the cooldown, square and moved flag, so cooldown icons and pawn
        // double-step rules agree everywhere.
        SetCooldown(killed ? CaptureCooldown : MoveCooldown);
        CurrentSquare = new Square(x, y);
        hasMovedBefore = true;


        // Sound and the capture particle play only if the piece or its new square can be seen by
        // this client.
        if (ThisPieceInVision() || InVision(CurrentSquare.ToVector3()))
        {
            SoundEffectPlayer.PlaySoundHere("move", transform);
            if (killed) Instantiate(DeathParticle, CurrentSquare.ToVector3(), Quaternion.identity);
        }
    }

    public static void SpawnPiece(PieceRepresentation piece, bool startOnCooldown = false)
    {
        // Any piece type outside the switch keeps the name "err" in the prefab path.
        string sprite = "err";
        switch (piece.Piece)
        {
            case PieceRepresentation.PieceType.Bishop:
                sprite = "Bishop";
                break;
            case PieceRepresentation.PieceType.King:
                sprite = "King";
                break;
            case PieceRepresentation.PieceType.Knight:
                sprite = "Knight";
                break;
            case PieceRepresentation.PieceType.Queen:
                sprite = "Queen";
                break;
            case PieceRepresentation.PieceType.Rook:
                sprite = "Rook";
                break;
            case PieceRepresentation.PieceType.Pawn:
                sprite = "Pawn";
                break;
        }
        string path = "Prefabs/Game/Pieces/" + sprite;

        Vector3 position = piece.Square.ToVector3();
        Quaternion rotation = Quaternion.identity;
        int group = 0;
        var data = new object[] { piece.Square.x, piece.Square.y, SkinManager.GetSelected(sprite), (int)piece.Color, startOnCooldown };
        // The view ID is allocated here and sent to everyone, so every client builds the piece
        // with the same view ID. The buffered RPC also spawns it for clients that join later.
        int viewID = PhotonNetwork.AllocateViewID();

        GameManager.ST.photonView.RPC("SpawnPiece", PhotonTargets.AllBuffered, path, position, rotation, group, data, viewID);
    }

    public void CheckPromote(bool playSound)
    {
        if (!CanPromote) return;
        // Only the owner checks, because Promote spawns a new piece and kills this one for
        // everyone.
        if (photonView == null || !photonView.isMine) return;

        int pawnDir = GetPawnDirection();
        Square nextSquare = new Square(CurrentSquare, 0, pawnDir);
        // Promotes when the square one step ahead in the pawn direction is not on the board,
        // meaning the piece stands on the last row.
        if (LevelGenerator.ST.SquareList.All(sq => sq != nextSquare))
        {
            Promote(playSound);
        }
    }

    public void Promote(bool playSound)
    {
        if (photonView == null) return;
        if (playSound)
        {
            SoundEffectPlayer.PlaySoundHere("orchestra", CurrentSquare.ToVector3());
            Instantiate(PromoteParticle, CurrentSquare.ToVector3(), Quaternion.identity);
        }

        // Spawns the replacement before removing this piece. The new piece starts on its
        // DroppedCooldown, and the old one dies without a tombstone.
        SpawnPiece(new PieceRepresentation(CurrentSquare, 
            LevelGenerator.ST.GetNextPromotionType(), MyColor), true);
        photonView.RPC("DieRPC", PhotonTargets.AllBuffered, false);
    }

    [PunRPC]
    public void RequestState(PhotonMessageInfo context)
    {
        // Only the owner answers, and it replies only to the client that asked.
        if (!photonView.isMine) return;
        photonView.RPC("StateUpdate", context.sender, 
            CurrentSquare.x, CurrentSquare.y);
    }

    [PunRPC]
    public void StateUpdate(int x, int y)
    {
        CurrentSquare = new Square(x, y);
        // Places the sprite straight on the square instead of easing toward it.
        transform.position = CurrentSquare.ToVector3();
    }
}
