/*
 * Launches every character standing in the trigger area toward a fixed target point when the floor
 * trap fires, and plays the launch animation. It records this trap as each character's last trap
 * owner. When the trap is visible, pathfinding sees its tile as leading only to the target point.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD
{

public class FlipperTrap : BaseFloorTrap
{
    [SerializeField] private Transform flipperTransform;
    [SerializeField] private Transform flipTarget;
    [SerializeField] private TriggerArea triggerArea;
    [SerializeField] private float jumpHeight;
    [SerializeField] private Animator animator;
    [SerializeField] private float jumpTime = 0.25f;

    protected override void FloorTrapTriggered()
    {
        base.FloorTrapTriggered();

        // This runs on each client through the base RPC, so every client requests the jump for the
        // characters it sees in the area.
        foreach(CharacterMovement target in triggerArea.ContainedCharacters) {
            target.RequestJumpToPos(flipTarget.position, jumpHeight, jumpTime);
            // ExecuteEvents calls SetLastTrapOwner on the components of the target object that
            // implement the interface. Nothing is called when none does.
            ExecuteEvents.Execute<ICharacterSetLastTrapOwner>(target.gameObject, null, (x, y) => x.SetLastTrapOwner(this));
        }

        animator.SetTrigger("Launch");
    }

    public override List<Vector3> GetPathfindingNeighbourPositions() {
        // A hidden flipper keeps the base neighbours, so pathfinding does not treat it as a
        // launcher.
        if (trapData.Hidden) {
            return base.GetPathfindingNeighbourPositions();
        } 
        else {
            List<Vector3> positions = new List<Vector3>();
            positions.Add(flipTarget.position);
            return positions;
        }
    }
}

}
