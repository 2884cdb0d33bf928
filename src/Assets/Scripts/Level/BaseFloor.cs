/*
 * Holds inspector flags for whether a floor can be built on and is visible; entering it does
 * nothing.
 */
using UnityEngine;
using Vectrosity;
using UnityEngine.EventSystems;

public class BaseFloor : MonoBehaviour {
    [SerializeField]
    public bool CanBuildOn = false;
    [SerializeField]
    public bool IsVisible = true;

    public void OnFloorEnter(GameObject character) { }
}
