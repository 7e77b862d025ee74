using UnityEngine;

/// <summary>
/// The hovering piece that can be placed.
/// Note: Originally this piece was going to move around on the grid,
/// however I thought it was confusing to have the player pick up a piece
/// to "move" it, even though they never picked it up at all. Thus the 
/// current behaviour of "placing" a new piece as the player clicks/taps
/// a square that is empty. 
/// </summary>
public class DroppingPieceBehaviour : MonoBehaviour {

	PieceBrain brain;

	// Use this for initialization
	void Start () {
		brain = GetComponent<PieceBrain> ();
	}
	
	// Update is called once per frame
	void Update () {	
		// The colour is only refreshed during Pregame or GameInProgress. In other states the last
		// colour stays.
		if (GameManager.ST.CurrentGameState == GameManager.GameState.GameInProgress ||
		    GameManager.ST.CurrentGameState == GameManager.GameState.Pregame) {
			brain.ChangeColor (GameManager.ST.MyColor);
		}
	}
}
