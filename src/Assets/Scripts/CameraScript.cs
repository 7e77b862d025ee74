using System.Linq;
using UnityEngine;

/// <summary>
/// This is a camera specifically made for the sake of
/// zooming and dragging.
/// This script is placed on a camera GameObject.
/// </summary>
public class CameraScript : MonoBehaviour
{

	#region Camera Lerping
	/// <summary>
	/// Zoom left over from the last input. It is taken from orthographicSize every frame and eased
	/// toward zero in ScrollUpdate.
	/// </summary>
	float scrollVelocity;

	/// <summary>
	/// Controls the speed of the lerp when the
	/// camera zoom is altered
	/// </summary>
	public float LerpTime = 5f;

	/// <summary>
	/// Controls the zoom motion of the scroll wheel.
	/// </summary>
	public float ZoomFactor = 1f;

	/// <summary>
	/// The amount of easing for the zooming.
	/// Set to zero to make zoom linear.
	/// </summary>
	public float ZoomDrag = 3f;

	/// <summary>
	/// The smallest the camera view can go,
	/// think of this as the maximum zoom level.
	/// Decreasing this will allow the camera
	/// to zoom in closer.
	/// </summary>
	public float MinSize = 1f;

	/// <summary>
	/// Same as MinSize, except this is the
	/// maximum zoom out level.
	/// </summary>
	public float MaxSize = 10f;

	/// <summary>
	/// The very edges on the screen.
	/// Allow for movement here.
	/// This accounts for laptop touchpad usage.
	/// </summary>
	public float MouseMargin = 5f;

	/// <summary>
	/// The speed when the user drags using
	/// the mouse.
	/// </summary>
	public float MouseSpeed = 2f;

	/// <summary>
	/// Controls the smoothness when using
	/// the mouse.
	/// </summary>
	public float MouseMoveVelocityDrag = 3f;

	/// <summary>
	/// Controls the amount of movement left
	/// on the cursor. This is lerped over
	/// time so the user has smooth edge
	/// scrolling.
	/// </summary>
	Vector3 mouseMoveVelocity = Vector3.zero;

	/// <summary>
	/// The amount of easing for the arrow or
	/// WASD keys.
	/// </summary>
	public float KeyboardZoomFactor = 0.2f;
	#endregion

	#region Click Moving

	/// <summary>
	/// Instead of setting the Target property,
	/// the user can rather use click-and-drag
	/// to alter the camera's position.
	/// </summary>
	public bool UseClickMoving;

	/// <summary>
	/// This is used for click-and-drag. 
	/// This is the position of the mouse relative
	/// to the camera at the time of the click.
	/// This is exclusively used when UseClickMoving is set to true.
	/// </summary>
	Vector3 clickMovingOriginalMouse;

	/// <summary>
	/// This is used for click-and-drag. 
	/// This is the position of the camera at the
	/// time of the click.
	/// This is exclusively used when UseClickMoving is set to true.
	/// </summary>
	Vector3 clickMovingOriginal;

	/// <summary>
	/// This is used for click-and-drag. True if the
	/// user is in the process of dragging.
	/// This is exclusively used when UseClickMoving is set to true.
	/// </summary>
	bool clickMoving = false;

	/// <summary>
	/// The http://docs.unity3d.com/ScriptReference/Input.GetMouseButton.html
	/// to use for click-and-drag.
	/// </summary>
	public int ClickMoveButton = 1;
	#endregion

	#region ZoomFix
	/// <summary>
	/// The camera's original scale.
	/// </summary>
	Vector3 cameraOriginalScale;

	/// <summary>
	/// http://docs.unity3d.com/ScriptReference/Camera-orthographicSize.html
	/// </summary>
	float cameraOriginalSize;
	#endregion

	/// <summary>
	/// Only the first instance is kept. Any later instance removes just this component and leaves
	/// its GameObject in place.
	/// </summary>
	public static CameraScript ST;

	Camera cameraComponent;
	bool moving = false;
	Vector3 target;

	public Vector3 Target {
		get {
			return target;
		}
		set {
			moving = true;
			// The camera keeps its own z, so the lerp and the distance check in MoveUpdate work
			// only in x and y.
			target = new Vector3 (value.x, value.y, transform.position.z);
		}
	}

	void Start ()
	{
		if (ST == null) {
			ST = this;
			cameraComponent = GetComponent<Camera> ();
			cameraOriginalSize = cameraComponent.orthographicSize;
			cameraOriginalScale = transform.localScale;
		}
		else if (ST != this) {
			Destroy (this);
		}
	}

	// Update is called once per frame
	void Update ()
	{
		// Order matters: ClampPosition runs last, so every move made this frame, including a
		// click-drag, ends up inside the level bounds.
		MoveUpdate ();
		ScrollUpdate ();
		MouseMoveUpdate ();
		ClickMoveUpdate ();
		ClampPosition ();
	}

	void ClampPosition ()
	{
		//vectors
		Vector3 minPosition = new Vector3 (-999, -999, 0);
		Vector3 maxPosition = new Vector3 (999, 999, 0);
		// Min and Max throw on an empty list. With no squares the clamp falls back to ±999. Only x
		// and y are clamped.
		if (LevelGenerator.ST.SquareList.Count > 0) {
			minPosition = new Vector3 (
				LevelGenerator.ST.SquareList.Min (sq => sq.x),
				LevelGenerator.ST.SquareList.Min (sq => sq.y)
			);
			maxPosition = new Vector3 (
				LevelGenerator.ST.SquareList.Max (sq => sq.x),
				LevelGenerator.ST.SquareList.Max (sq => sq.y)
			);
		}
		transform.position = new Vector3 (
			Mathf.Clamp (transform.position.x, minPosition.x, maxPosition.x),
			Mathf.Clamp (transform.position.y, minPosition.y, maxPosition.y),
			transform.position.z
		);		
	}

	void MouseMoveUpdate ()
	{
		if (clickMoving) {
			return;
		}
		//by using the mouse
		Vector3 movement = Vector3.zero;
		Vector3 mousePos = Input.mousePosition;
		// Panning happens when the cursor is within MouseMargin pixels of a screen edge, or when a
		// key is held. Opposite directions cancel each other. Directions follow the camera's
		// rotation.
		if (mousePos.x < MouseMargin || Input.GetKey (KeyCode.A) || Input.GetKey (KeyCode.LeftArrow)) {
			//pan left
			movement += transform.TransformDirection (Vector3.left) * MouseSpeed; 
		}
		if (mousePos.x > Screen.width - MouseMargin || Input.GetKey (KeyCode.D) || Input.GetKey (KeyCode.RightArrow)) {
			//pan right
			movement += transform.TransformDirection (Vector3.right) * MouseSpeed; 
		}
		if (mousePos.y > Screen.height - MouseMargin || Input.GetKey (KeyCode.W) || Input.GetKey (KeyCode.UpArrow)) {
			//pan up
			movement += transform.TransformDirection (Vector3.up) * MouseSpeed; 
		}
		if (mousePos.y < MouseMargin || Input.GetKey (KeyCode.S) || Input.GetKey (KeyCode.DownArrow)) {
			//pan down
			movement += transform.TransformDirection (Vector3.down) * MouseSpeed; 
		}
		// When there is no input, the old velocity is kept, so the camera keeps gliding after the
		// cursor leaves the edge.
		if (movement.sqrMagnitude > 0.005f) {
			//update the velocity if necessary
			mouseMoveVelocity = movement;
		}
		//move the camera
		transform.position += mouseMoveVelocity * Time.deltaTime;	
		//ease movement
		mouseMoveVelocity = Vector3.Lerp (mouseMoveVelocity, Vector3.zero, MouseMoveVelocityDrag * Time.deltaTime);
	}

	void ScrollUpdate ()
	{
		//how much we want to move by this frame
		float scrollMove = Input.GetAxis ("Mouse ScrollWheel") * ZoomFactor;
		//keyboard controls
		if (Input.GetKey (KeyCode.Minus) || Input.GetKey (KeyCode.Q)) {
			// Held keys override the wheel. Plus and E are checked last, so they win when both
			// keys are held.
			scrollMove = KeyboardZoomFactor;
		}
		if (Input.GetKey (KeyCode.Plus) || Input.GetKey (KeyCode.E)) {
			scrollMove = -KeyboardZoomFactor;
		}
		if (Mathf.Abs (scrollMove) > 0.005f) {
			//update the velocity if necessary
			scrollVelocity = scrollMove;
		}
		//clamp the zoom		
		cameraComponent.orthographicSize -= scrollVelocity;
		// Velocity is applied per frame without deltaTime, so the zoom speed depends on the frame
		// rate.
		cameraComponent.orthographicSize = Mathf.Clamp (cameraComponent.orthographicSize, MinSize, MaxSize);
		//adjust the scale of the object that contains the sprites
		float newScaleRatio = cameraComponent.orthographicSize / cameraOriginalSize; //where is the camera compared to start
		// With an original size of 5 and a current size of 10, the ratio is 2. Children of this
		// transform double and keep the same size on screen.
		transform.localScale = cameraOriginalScale * newScaleRatio;
		//ease the scroll so it is not so snappy
		scrollVelocity = Mathf.Lerp (scrollVelocity, 0, ZoomDrag * Time.deltaTime);
	}

	void MoveUpdate ()
	{
		if (!moving) {
			return;
		}
		//smoothly move camera to new location		
		transform.position = Vector3.Lerp (transform.position, target, LerpTime * Time.deltaTime);
		// Lerp never lands exactly on the target. Movement stops within 0.5 units of it.
		if (Vector3.Distance (transform.position, target) < 0.5f) {
			//stop moving if we are close enough
			moving = false; 
		}
	}

	void ClickMoveUpdate ()
	{
		if (!UseClickMoving) {
			return;
		}
		//if the user has not started clicking yet
		//mouse button down
		if (!clickMoving) {
			//if we just pressed down the button, record the positions
			if (Input.GetMouseButtonDown (ClickMoveButton)) {
				clickMoving = true;
				clickMovingOriginal = transform.position;
				clickMovingOriginalMouse = NewCameraPosFromMouse ();
			}
		}
		//if the user has already started clicking
		else { //mouse button continue
			// The camera is reset first so the mouse ray comes from the same pose as at the press.
			// Without this, each frame's offset would feed into the next.
			transform.position = clickMovingOriginal;
			Vector3 diff = clickMovingOriginalMouse - NewCameraPosFromMouse ();
			transform.position = clickMovingOriginal + diff;

			// The release is checked after the move, so the last drag frame still applies.
			if (Input.GetMouseButtonUp (ClickMoveButton)) {
				clickMoving = false;
			}
		}
	}

	/// <summary>
	/// Hack, blame Unity, they don't have correct z-coordinates when
	/// using Camera.ScreenToWorldPoint.
	/// From http://forum.unity3d.com/threads/screentoworldpoint-works-different-in-unity-5-1f3.318335/
	/// </summary>
	Vector3 NewCameraPosFromMouse ()
	{
		// Before Start runs, and on a removed duplicate, there is no camera to cast from.
		if (cameraComponent == null) {
			return Vector3.zero;
		}
		Vector3 mouse = Input.mousePosition;
		Ray ray = cameraComponent.ScreenPointToRay (mouse);
		// This is the distance along the ray to the plane z = 0, measured from the camera's z.
		float z = -transform.position.z / ray.direction.z;
		Vector3 pos = ray.GetPoint (z);

		return new Vector3 (pos.x, pos.y, transform.position.z);
	}

	/// <summary>
	/// Without snap, MoveUpdate eases the camera to the target over several frames.
	/// </summary>
	public void GoToTarget (Vector3 v3, bool snap = true)
	{
		Target = v3;
		if (snap) {
			transform.position = Target; //right away at the new position
		}
	}
}
