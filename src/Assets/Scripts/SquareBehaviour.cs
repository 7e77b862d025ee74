/*
 * Shades each board tile every frame. A tile keeps its original color, and a bright minimap
 * marker, when any friendly piece can see it or when it lies on either side's spawn squares.
 * Otherwise the tile is dimmed and its minimap marker turns gray.
 */
using System.Linq;
using UnityEngine;

public class SquareBehaviour : MonoBehaviour
{
    SpriteRenderer spriteRenderer;
    Color originalColor;
    [Header("Minimap")]
    public GameObject MinimapMarker;
    MinimapMarker spawnedMinimapMarker;

    [Header("Tile Info")]
    public Color OutOfVisionFactor = new Color(0.9f, 0.9f, 0.9f, 1.0f);
    public Color VisionColor = Color.white, OutOfVisionColor = Color.gray;

    // Use this for initialization
    void Start()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        originalColor = spriteRenderer.color;
        spawnedMinimapMarker = Instantiate(MinimapMarker, 
            transform.position, Quaternion.identity, transform).GetComponent<MinimapMarker>();
    }

    // Update is called once per frame
    void Update ()
    {
        bool inVision = PieceBrain.InVision(transform.position);

        // A squared distance under 0.5 means within about 0.71 units, so it matches only the spawn
        // square at this tile's own position.
        bool near = LevelGenerator.ST.BlackSpawn.Any(sq => (sq.ToVector3() - transform.position).sqrMagnitude < 0.5f) ||
                    LevelGenerator.ST.WhiteSpawn.Any(sq => (sq.ToVector3() - transform.position).sqrMagnitude < 0.5f);
        inVision = inVision || near;

        // Multiplying by OutOfVisionFactor scales each channel, so the default of 0.9 darkens an
        // unseen tile by 10% while keeping its alpha.
        spriteRenderer.color = inVision ? originalColor : originalColor*OutOfVisionFactor;

        spawnedMinimapMarker.SetupMarker(inVision ? VisionColor : OutOfVisionColor, 0);
    }
}
