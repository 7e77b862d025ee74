/*
 * Turns left-button clicks into piece selection, dragging and moves, and turns configured keys
 * into saved control groups. Each frame Update runs ClickUpdate and then ControlGroupUpdate. On a
 * press, ClickUpdate first lets SquareCheck try to move the selected piece, and otherwise
 * reselects from the raycast hits; on a release it tries the same square move to finish a drag.
 * SelectPiece and Deselect share CurrentlySelected, CurrentlyDragging and SpawnedSelectObjects,
 * and highlight objects are spawned under this transform and destroyed before each new selection.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DragHandler : MonoBehaviour
{
    public static DragHandler ST;

    public GameObject SelectObject;
    public GameObject SelectedObject;

    public KeyCode[] ControlgroupModifiers;
    public KeyCode[] AvailableControlgroups;

    public PieceBrain CurrentlyDragging { get; private set; }
    public PieceBrain CurrentlySelected { get; private set; }
    public Vector3 DragOffset { get; private set; }
    public readonly List<GameObject> SpawnedSelectObjects = new List<GameObject>();

    /// <summary>
    /// Every key from AvailableControlgroups is added in Start, so ControlGroupUpdate can index the
    /// dictionary directly; a repeated key code in that array makes Add throw.
    /// </summary>
    private readonly Dictionary<KeyCode, PieceBrain> ControlGroupDictionary = new Dictionary<KeyCode, PieceBrain>();
    
    void Start()
    {
        // The first instance becomes ST and fills the control groups; any later instance destroys
        // its own GameObject.
        if (ST == null)
        {
            ST = this;
            foreach (KeyCode keyCode in AvailableControlgroups)
            {
                ControlGroupDictionary.Add(keyCode, null);
            }
        }
        else if (ST != this)
        {
            Destroy(gameObject);
        }
    }

    void Update()
    {
        ClickUpdate();
        ControlGroupUpdate();
    }

    private void ClickUpdate()
    {
        bool mouseUp = Input.GetMouseButtonUp(0);
        bool mouseDown = Input.GetMouseButtonDown(0);
        // Only frames where the button went down or came up do any raycasting.
        if (!mouseDown && !mouseUp)
        {
            return;
        }
        Ray ray = GetMouseRay();
        // This is the distance from the camera to the z=0 plane, so with the camera at z -10 the
        // rays are 15 units long and pass through the board.
        float distance = GetCameraDistance(0) * 1.5f;
        RaycastHit2D[] hits = Physics2D.RaycastAll(ray.origin, ray.direction, distance);
        if (mouseDown)
        {
            // With a piece selected, clicking a square it can move to performs the move and ends
            // handling of this click.
            if (SquareCheck(hits))
            {
                return;
            }
            if (CurrentlySelected != null)
            {
                // Any other press cancels the selected piece's queued target before the selection
                // is cleared.
                CurrentlySelected.QueuedSquare = null;
            }
            Deselect();
            // Only the first hit tagged Piece or Tombstone is acted on; hits with other tags fall
            // through to continue, and a handled tag reaches the break after the switch.
            foreach (RaycastHit2D hit in hits)
            {
                switch (hit.transform.tag)
                {
                    case "Piece":
                        PieceBrain pieceBrain = hit.transform.GetComponent<PieceBrain>();
                        if (pieceBrain.IsSelectable())
                        {
                            SelectPiece(pieceBrain, true);
                        }
                        break;
                    case "Tombstone":
                        hit.transform.GetComponent<TombstoneBehaviour>().Clicked();
                        break;
                    default:
                        continue;
                }
                break;
            }
        }
        else
        {
            // Releasing over a valid square completes the drag as a move; otherwise the selection
            // stays and only the dragging ends.
            SquareCheck(hits);
            CurrentlyDragging = null;
        }
    }
    
    void ControlGroupUpdate()
    {
        // True when any modifier key is held this frame.
        bool controlGroupModifiersUsed = ControlgroupModifiers.Any(Input.GetKey);
        for (int index = 0; index < AvailableControlgroups.Length; index++)
        {
            KeyCode code = AvailableControlgroups[index];
            if (Input.GetKeyDown(code))
            {
                // A modifier plus a group key stores the current selection. The group key alone
                // recalls the stored piece, selects it without dragging and moves the camera to
                // it.
                if (CurrentlySelected != null && controlGroupModifiersUsed)
                {
                    ControlGroupDictionary[code] = CurrentlySelected;
                }
                else if (ControlGroupDictionary[code] != null)
                {
                    SelectPiece(ControlGroupDictionary[code], false);
                    CameraScript.ST.GoToTarget(CurrentlySelected.transform.position, false);
                }
            }
        }
    }

    public void SelectPiece(PieceBrain piece, bool drag = true)
    {
        if (drag)
        {
            // This is the offset from the cursor's point on the z=0 plane to the piece, so a
            // dragged piece keeps the spot where it was grabbed.
            DragOffset = (GetMouseWorldPosition() - piece.transform.position);
            CurrentlyDragging = piece;
        }
        CurrentlySelected = piece;
        // Old highlights are removed before new ones are made, so SpawnedSelectObjects only holds
        // markers for the current selection.
        ClearSelects();
        foreach (Square square in CurrentlySelected.GetValidSquares())
        {
            SpawnedSelectObjects.Add(Instantiate(SelectObject, square.ToVector3(), Quaternion.identity, transform));
        }

        // A piece on the board gets a marker on its own square. A dropping piece gets none; with
        // the drop setting at its default of 1, the camera instead moves to the piece's first
        // valid square, if it has one.
        if (!CurrentlySelected.IsDroppingPiece)
        {
            SpawnedSelectObjects.Add(Instantiate(SelectedObject, CurrentlySelected.CurrentSquare.ToVector3(), Quaternion.identity, transform));
        }
        else if(PlayerPrefs.GetInt("settings_drop",1) == 1)
        {
            List<Square> validSquares = piece.GetValidSquares();
            if(validSquares.Count > 0)
            {
                Square square = piece.GetValidSquares().First();
                CameraScript.ST.GoToTarget(square.ToVector3(), false);
            }
            
        }
    }

    public void Deselect()
    {
        CurrentlySelected = null;
        CurrentlyDragging = null;
        ClearSelects();
    }

    private void ClearSelects()
    {
        foreach (GameObject obj in SpawnedSelectObjects)
        {
            Destroy(obj);
        }
        SpawnedSelectObjects.Clear();
    }

    private bool SquareCheck(RaycastHit2D[] raycastHits)
    {
        if (CurrentlySelected == null)
        {
            return false;
        }
        foreach (RaycastHit2D raycastHit in raycastHits)
        {
            if (raycastHit.transform.tag != "Square")
            {
                continue;
            }
            Square squareHit = Square.FromVector3(raycastHit.transform.position);
            // The piece's own square is skipped, and MoveToSquare's result decides whether the
            // move happened and the selection is cleared.
            if (squareHit != CurrentlySelected.CurrentSquare && CurrentlySelected.MoveToSquare(squareHit))
            {
                Deselect();
                return true;
            }
        }
        return false;
    }

    public Ray GetMouseRay()
    {
        return Camera.main.ScreenPointToRay(Input.mousePosition);
    }

    public float GetCameraDistance(float point)
    {
        return point - Camera.main.transform.position.z;
    }

    public Vector3 GetMouseWorldPosition()
    {
        Ray mouseRay = GetMouseRay();
        float cameraDistance = GetCameraDistance(0);
        // This is the ray distance that reaches z=0. For example, a camera at z -10 with a ray
        // direction z of 0.5 gives 10 / 0.5 = 20 along the ray.
        float distanceAway = (cameraDistance / mouseRay.direction.z);
        Vector3 intersection = mouseRay.GetPoint(distanceAway);
        return intersection;
    }
}
