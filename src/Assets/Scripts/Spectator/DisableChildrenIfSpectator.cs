/*
 * Hides every descendant object while the local player is a spectator and shows them otherwise,
 * checking again each frame.
 */
using System.Linq;
using UnityEngine;

public class DisableChildrenIfSpectator : MonoBehaviour
{
    private GameObject[] children;

    void Start()
    {
        // Descendants are cached once at Start, so objects added later are never toggled.
        children = GetComponentsInChildren<Transform>().Select(trans => trans.gameObject).Where(gameobj => gameobj != gameObject).ToArray(); //This starts at itself so have to remove
    }

    void Update () {
        foreach (GameObject child in children)
        {
            child.SetActive(!GameManager.ST.IsSpectator);
        }
	}
}
