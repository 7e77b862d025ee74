using UnityEngine;

/// <summary>
/// Controls how the minimap is shown.
/// This is part of an ortographic camera
/// that is placed in the middle of the level.
/// </summary>
public class MinimapCameraBehaviour : MonoBehaviour {

	public static MinimapCameraBehaviour ST;
	new Camera camera;

	/// <summary>
	/// In order to get some extra space, we super
	/// up the distance from the edges of the level grid
	/// with this
	/// </summary>
	public float PaddingFactor = 1.15f;

	// Use this for initialization
	void Start () {
		if(ST == null) {
			ST = this;
			camera = GetComponent<Camera> ();
		}
		else {
			// Unlike CameraScript, a duplicate removes its whole GameObject.
			Destroy (this.gameObject);
		}
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	public void UpdateCameraSize()
	{
		float minX = float.MaxValue;
		float minY = float.MaxValue;
		float maxX = float.MinValue;
		float maxY = float.MinValue;
		
		//find the displacement and set the camera
		foreach(Square sq in LevelGenerator.ST.SquareList) {
			if(minX > sq.x) minX = sq.x;
			if(minY > sq.y) minY = sq.y;
			if(maxX < sq.x) maxX = sq.x;
			if(maxY < sq.y) maxY = sq.y;
		}
		float distX = (maxX - minX) / 2f;
		float distY = (maxY - minY) / 2f;
		float centerX = minX + distX;
		float centerY = minY + distY;
		//reposition the camera
		transform.position = new Vector3(centerX, centerY, transform.position.z);
		//add a closer padding
		camera.orthographicSize = Mathf.Max(distX, distY) * PaddingFactor;
	}
}
