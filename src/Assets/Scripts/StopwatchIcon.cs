/*
 * Draws a piece's cooldown as a shrinking stopwatch. The icon is a child that SetCooldown creates.
 * Each frame it finds its parent PieceBrain, sorts itself just behind that piece's sprite, and
 * shrinks its y scale from the original size to zero as the cooldown runs out. When the cooldown
 * is over, the icon destroys itself. It sits half a unit below the piece, or above it and turned
 * 180° when the parent sprite is flipped.
 */
using System.Linq;
using UnityEngine;

public class StopwatchIcon : MonoBehaviour
{
    PieceBrain parentBrain;
    SpriteRenderer spriteRenderer;
    Vector3 originalScale;

    void Start()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        originalScale = transform.localScale;
        UpdateFlip();
    }

	void Update ()
	{
	    if (parentBrain == null)
	    {
	        parentBrain = GetComponentInParent<PieceBrain>();
	    }

	    if (parentBrain != null)
	    {
            spriteRenderer.sortingOrder = parentBrain.SpriteRenderer.sortingOrder - 1;
            spriteRenderer.sortingLayerID = parentBrain.SpriteRenderer.sortingLayerID;
            spriteRenderer.sortingLayerName = parentBrain.SpriteRenderer.sortingLayerName;

            // The icon is hidden with full transparency when its piece is outside this client's
            // vision.
            if (!PieceBrain.InVision(parentBrain.transform.position))
            {
                spriteRenderer.color = new Color(0,0,0,0);
            }

            UpdateFlip();

            Vector3 endingScale = new Vector3(originalScale.x, 0, originalScale.z);

            // The progress fraction runs from the start to the end of the cooldown. For example,
            // with a start of 10, an end of 13 and a current time of 11.5, progress is 0.5 and the
            // icon is drawn at half height. Because SetCooldown can push the end time later,
            // progress can step back.
            float current = Time.time - parentBrain.CurrentCooldownStart;
            float max = parentBrain.CurrentCooldownOver - parentBrain.CurrentCooldownStart;
            float lerp = current/max;
            if (lerp >= 1)
            {
                // Destroy is deferred, so the scale is still applied this frame. Lerp clamps the
                // fraction at 1.
                Destroy(gameObject);
            }
            Vector3 newScale = Vector3.Lerp(originalScale, endingScale, lerp);
            transform.localScale = newScale;
        }
	}

    void UpdateFlip()
    {
        // The parent's renderer is found by skipping the icon's own renderer.
        SpriteRenderer[] parentRenderers = GetComponentsInParent<SpriteRenderer>();
        SpriteRenderer firstParent = parentRenderers.FirstOrDefault(comp => comp.gameObject != gameObject);
        bool flip = firstParent != null && firstParent.flipY;

        transform.localPosition = new Vector3(0, flip ? 0.5f : -0.5f, 0);
        transform.localRotation = Quaternion.Euler(0, 0, (flip ? 180 : 0));
    }
}
