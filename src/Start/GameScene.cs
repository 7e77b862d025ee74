// The host's part, in place of Unity's Game scene and its prefabs: the assets registered in Resources
// (blank placeholder sprites and sound clips) and the scene's objects, built with Unity's API.
using System;
using UnityEngine;

/// <summary>
/// Registers placeholder assets through Player.Asset and builds the Game scene's objects. Build is
/// the only public method; the private helpers Sprite, Square and Piece just share its setup steps.
/// </summary>
public static class GameScene
{
    /// <summary>
    /// Every piece sprite is registered under this Resources folder and every PieceBrain is given
    /// it, so SkinContainer.GetSprite(SpriteFolder, "Knight", fallback) finds the path
    /// Sprites/Pieces/Knight.
    /// </summary>
    public const string SpriteFolder = "Sprites/Pieces";
    /// <summary>
    /// The main camera's mask leaves this layer out (~(1 &lt;&lt; 8)) and the minimap camera's mask
    /// keeps only it (1 &lt;&lt; 8 = 256), so markers show on the minimap alone.
    /// </summary>
    public const int MinimapLayer = 8;

    public static void Build()
    {
        foreach (string sound in new[] { "move", "snare", "orchestra" })
        {
            // Each clip is registered under its bare name, the same path
            // SoundEffectPlayer.PlaySoundHere hands to Resources.Load, so PlaySoundHere("move", …)
            // finds it.
            Player.Asset(new AudioClip { name = sound }, sound);
        }
        GameObject minimapMarker = Player.Asset(Sprite("MinimapMarker", "Marker", 0, Color.white));
        minimapMarker.layer = MinimapLayer;
        minimapMarker.AddComponent<MinimapMarker>();

        GameObject stopwatch = Player.Asset(Sprite("Stopwatch", "Stopwatch", 0, Color.white));
        stopwatch.AddComponent<StopwatchIcon>();
        // Sorting order 5 draws tombstones above pieces (2) and squares (0). The tag and the box
        // collider let Physics2D.RaycastAll report a tombstone under the cursor.
        GameObject tombstone = Player.Asset(Sprite("Tombstone", "Tombstone", 5, Color.white));
        tombstone.tag = "Tombstone";
        tombstone.AddComponent<BoxCollider2D>();
        tombstone.AddComponent<TombstoneBehaviour>();
        GameObject promoteParticle = Player.Asset(new GameObject("PromoteParticle"));
        GameObject deathParticle = Player.Asset(new GameObject("DeathParticle"));

        // Settings shared by every piece type and by the dropping piece: the same particles,
        // icons, cooldowns and vision for all. Each type's own flags are applied after these.
        Action<PieceBrain> looks = brain =>
        {
            brain.SpriteFolder = SpriteFolder;
            brain.PromoteParticle = promoteParticle;
            brain.DeathParticle = deathParticle;
            brain.StopwatchGameObject = stopwatch;
            brain.Tombstone = tombstone;
            brain.MoveCooldown = 2;
            brain.CaptureCooldown = 3;
            brain.DroppedCooldown = 3;
            brain.Vision = 3;
        };
        // The queen is the bishop's and rook's flags together. The king has both as well, with
        // Range set to 1, and is the capture objective.
        Piece("Pawn", looks, minimapMarker, brain => { brain.PawnMovement = true; brain.CanPromote = true; });
        Piece("Knight", looks, minimapMarker, brain => brain.KnightMovement = true);
        Piece("Bishop", looks, minimapMarker, brain => brain.BishopMovement = true);
        Piece("Rook", looks, minimapMarker, brain => brain.RookMovement = true);
        Piece("Queen", looks, minimapMarker, brain => brain.BishopMovement = brain.RookMovement = true);
        Piece("King", looks, minimapMarker, brain =>
        {
            brain.BishopMovement = brain.RookMovement = brain.CaptureObjective = true;
            brain.Range = 1;
        });

        GameObject gameManager = new GameObject("GameManager");
        // Fixed view IDs give every client the same address for these scene views in RPCs. Setting
        // viewID also registers the view, so incoming RPCs reach it. They cannot clash with
        // AllocateViewID, which gives player 1 IDs from 1001. With ownerId left at 0, isMine holds
        // only on the master client.
        gameManager.AddComponent<PhotonView>().viewID = 1;
        gameManager.AddComponent<GameManager>();

        GameObject levelGenerator = new GameObject("LevelGenerator");
        levelGenerator.AddComponent<PhotonView>().viewID = 2;
        LevelGenerator generator = levelGenerator.AddComponent<LevelGenerator>();
        // Both square prefabs share one minimap marker and differ only in sprite name and tint
        // (0.4 grey against white).
        generator.PrefabBlackSquare = Square("BlackSquare", "::", new Color(0.4f, 0.4f, 0.4f), minimapMarker);
        generator.PrefabWhiteSquare = Square("WhiteSquare", "..", Color.white, minimapMarker);

        DragHandler dragHandler = new GameObject("DragHandler").AddComponent<DragHandler>();
        dragHandler.SelectObject = Player.Asset(Sprite("Select", "<>", 3, Color.white));
        dragHandler.SelectedObject = Player.Asset(Sprite("Selected", "[]", 1, Color.white));
        dragHandler.ControlgroupModifiers = new[] { KeyCode.LeftControl, KeyCode.RightControl };
        dragHandler.AvailableControlgroups = new[] { KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3, KeyCode.Alpha4, KeyCode.Alpha5 };

        // At z -10, looking along +z, the camera sees the board at z 0. An orthographic size of 6
        // shows 6 units above and below its centre.
        GameObject mainCamera = new GameObject("Main Camera") { tag = "MainCamera" };
        mainCamera.transform.position = new Vector3(0, 0, -10);
        Camera camera = mainCamera.AddComponent<Camera>();
        camera.orthographicSize = 6;
        camera.cullingMask = ~(1 << MinimapLayer);
        mainCamera.AddComponent<CameraScript>().UseClickMoving = true;
        mainCamera.AddComponent<DisableChildrenIfSpectator>();

        // This object has no sprite and no PhotonView, so it stays local to this client. As a
        // child of the camera at local (-9, -5, 10), it sits at world z 0 and near the lower-left
        // edge of the view: size 6 at a 16:9 aspect shows x within ±10.67 and y within ±6. Order
        // 10 draws it above everything else built here.
        GameObject droppingPiece = Sprite("DroppingPiece", null, 10, Color.white);
        droppingPiece.tag = "Piece";
        droppingPiece.transform.parent = mainCamera.transform;
        droppingPiece.transform.localPosition = new Vector3(-9, -5, 10);
        droppingPiece.AddComponent<BoxCollider2D>();
        PieceBrain dropping = droppingPiece.AddComponent<PieceBrain>();
        // looks runs first, so the dropping piece's own values below override the shared ones.
        looks(dropping);
        dropping.IsDroppingPiece = true;
        dropping.DefaultSprite = "Pawn";
        dropping.Range = 3;
        droppingPiece.AddComponent<DroppingPieceBehaviour>();
        droppingPiece.AddComponent<DragScale>();

        // This camera keeps the default orthographic size, which is 5 both in this stub and in
        // Unity.
        GameObject minimapCamera = new GameObject("Minimap Camera");
        minimapCamera.transform.position = new Vector3(0, 0, -10);
        minimapCamera.AddComponent<Camera>().cullingMask = 1 << MinimapLayer;
        minimapCamera.AddComponent<MinimapCameraBehaviour>();

        GameObject jukebox = new GameObject("Jukebox");
        jukebox.AddComponent<AudioSource>();
        // The tracks are blank clips known only by name. The Jukebox becomes ST when its Start
        // runs.
        jukebox.AddComponent<Jukebox>().Tracks = new[] { new AudioClip { name = "Theme A" }, new AudioClip { name = "Theme B" } };
    }

    /// <summary>
    /// A null sprite name leaves the renderer empty. Any other name creates a new blank Sprite with
    /// that name, which is not registered in Resources.
    /// </summary>
    static GameObject Sprite(string name, string sprite, int order, Color color)
    {
        GameObject go = new GameObject(name);
        SpriteRenderer renderer = go.AddComponent<SpriteRenderer>();
        renderer.sprite = sprite == null ? null : new Sprite { name = sprite };
        renderer.sortingOrder = order;
        renderer.color = color;
        return go;
    }

    /// <summary>
    /// Square prefabs are registered as assets and tagged "Square". Each gets a box collider so
    /// raycasts can find it, and a SquareBehaviour holding the shared marker.
    /// </summary>
    static GameObject Square(string name, string sprite, Color color, GameObject minimapMarker)
    {
        GameObject square = Player.Asset(Sprite(name, sprite, 0, color));
        square.tag = "Square";
        square.AddComponent<BoxCollider2D>();
        square.AddComponent<SquareBehaviour>().MinimapMarker = minimapMarker;
        return square;
    }

    /// <summary>
    /// Registers the piece's default sprite at Sprites/Pieces/&lt;type&gt;, where SkinManager's
    /// default skin name (the piece's own) leads. It then registers the prefab at
    /// Prefabs/Game/Pieces/&lt;type&gt;. The prefab's PhotonView gets no viewID here.
    /// </summary>
    static void Piece(string type, Action<PieceBrain> looks, GameObject minimapMarker, Action<PieceBrain> stats)
    {
        Player.Asset(new Sprite { name = type }, SpriteFolder + "/" + type);
        GameObject piece = Player.Asset(Sprite(type, null, 2, Color.white), "Prefabs/Game/Pieces/" + type);
        piece.tag = "Piece";
        piece.AddComponent<BoxCollider2D>();
        piece.AddComponent<PhotonView>();
        PieceBrain brain = piece.AddComponent<PieceBrain>();
        // The order matters: looks, then the type's stats, then DefaultSprite and the marker. A
        // stats action that set a shared field would therefore win over looks.
        looks(brain);
        stats(brain);
        brain.DefaultSprite = type;
        brain.MinimapMarker = minimapMarker;
        piece.AddComponent<SpriteFlip>();
    }
}
