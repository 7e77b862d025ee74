/*
 * Marks where a friendly piece died for Lifetime seconds, then destroys itself. Each frame it
 * places itself at the death position, or pins itself near the screen edge in that direction when
 * the death position is off screen. Clicking it moves the camera to the real death position.
 */
using UnityEngine;

public class TombstoneBehaviour : MonoBehaviour
{
    public float Lifetime = 6f;
    Vector3 deathPosition;
    public float ExcessRatioFactor = 0.8f;

	// Use this for initialization
	void Start () {
	    Destroy(gameObject, Lifetime);
	    deathPosition = transform.position;
	}
	
	// Update is called once per frame
	void Update () {
	    UpdatePosition();
	}

    void UpdatePosition()
    {
        float aspect = Camera.main.aspect;
        float orthoSize = Camera.main.orthographicSize;

        Vector3 cameraPosition = Camera.main.transform.position;

        // These are the camera's half-extents in world units.
        float cameraSizeX = orthoSize * aspect;
        float cameraSizeY = orthoSize;

        Vector3 vectorToObject = deathPosition - cameraPosition;
        float excessX = Mathf.Abs(vectorToObject.x) - cameraSizeX;
        // Scaling the offset by this ratio puts the marker at ExcessRatioFactor of the
        // half-extent. For example, with orthoSize 5 and aspect 2, the half-width is 10. A death
        // offset of (30, 0) gives a ratio of 10/30 × 0.8 ≈ 0.27, so the marker lands at (8, 0)
        // from the camera.
        float vectorRatioX = (cameraSizeX / Mathf.Abs(vectorToObject.x)) * ExcessRatioFactor;
        float excessY = Mathf.Abs(vectorToObject.y) - cameraSizeY;
        float vectorRatioY = (cameraSizeY / Mathf.Abs(vectorToObject.y)) * ExcessRatioFactor;
        float vectorRatio = 1f;

        if (excessX > 0 || excessY > 0)
        {
            // The axis that sticks out farther past the view decides the scale, so the marker
            // stays within the screen.
            vectorRatio = excessX > excessY ? vectorRatioX : vectorRatioY;
        }

        transform.position = cameraPosition + vectorToObject * vectorRatio;
    }

    public void Clicked()
    {
        CameraScript.ST.GoToTarget(deathPosition, true);
    }
}
