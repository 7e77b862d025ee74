using UnityEngine;

/// <summary>
/// Controls the scaling of a draggable object.
/// This is attached to the child object of a draggable piece.
/// This is what begins to show that the user is dragging a piece.
/// </summary>
public class DragScale : MonoBehaviour {

	public Vector3 DraggingScale = Vector3.one;
	public float LerpTime = 15f;

	Vector3 originalScale;

	// Use this for initialization
	void Start () {
		originalScale = transform.localScale;
	}
	
	// Update is called once per frame
	void Update () {
		bool isBeingDragged = DragHandler.ST.CurrentlyDragging != null && 
			DragHandler.ST.CurrentlyDragging.gameObject == this.gameObject;
		// Dividing by the parent's scale cancels it, so the world scale ends at DraggingScale. For
		// example, with a parent scale of 2 and a DraggingScale of 1.5, the local scale is 0.75.
		Vector3 parentScale = transform.parent.localScale;
		Vector3 targetScale = new Vector3 (
			DraggingScale.x / parentScale.x,
			DraggingScale.y / parentScale.y,
			DraggingScale.z / parentScale.z
		);
		transform.localScale = Vector3.Lerp (transform.localScale, 
			isBeingDragged ? targetScale : originalScale, 
			LerpTime * Time.deltaTime);
	}
}
