/*
 * Flips a sprite on both axes, which looks like a 180° turn, when this client plays White, is not
 * a spectator and has the "settings_flip" preference on (it is on by default). With RequireParent
 * set, the component removes itself unless an ancestor also has a SpriteFlip.
 */
using UnityEngine;

public class SpriteFlip : MonoBehaviour
{

    SpriteRenderer spriteRenderer;
    public bool RequireParent;
    bool invalid = true;

	// Use this for initialization
	void Start ()
	{
	    spriteRenderer = GetComponent<SpriteRenderer>();
	    // transform.parent.GetComponentInParent checks the parent and all its ancestors. The
	    // object's own SpriteFlip is not counted.
	    invalid = RequireParent && (transform.parent == null || transform.parent.GetComponentInParent<SpriteFlip>() == null);
	    if (invalid)
	    {
	        Destroy(this);   
	    }
	    FlipUpdate();
	}
	
	// Update is called once per frame
	void Update ()
	{
	    FlipUpdate();
	}

    void FlipUpdate()
    {
        // Destroy is deferred, so this guard stops the FlipUpdate call in Start from running on an
        // invalid component.
        if (invalid) return;

        bool rotate = !GameManager.ST.IsSpectator &&
                      GameManager.ST.MyColor == PieceRepresentation.ColorType.White &&
                      PlayerPrefs.GetInt("settings_flip", 1) == 1;
        spriteRenderer.flipY = rotate;
        spriteRenderer.flipX = rotate;
    }
}
