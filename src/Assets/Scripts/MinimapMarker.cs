using UnityEngine;

/// <summary>
/// The dot that stands for a piece or square on the minimap.
/// </summary>
public class MinimapMarker : MonoBehaviour
{
    public void SetupMarker(Color color, int order)
    {
        SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
        spriteRenderer.color = color;
        spriteRenderer.sortingOrder = order;
    }
}
