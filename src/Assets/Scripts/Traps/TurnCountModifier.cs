/*
 * Removes a trap from selection for the first rounds on a level.
 */
using System.Collections.Generic;
using UnityEngine;

namespace com.lordelix.TIAD
{

public class TurnCountModifier : TrapChanceModifier
{
    [SerializeField]
    private float scalar = 1;

    [SerializeField]
    private int beforeTurn = -1;

    public override void ApplyModifier(GameObject player, TrapDefines.TrapType type, List<TrapDefines.TrapType> addedTraps, ref int value)
    {
        // With beforeTurn 2, round counts 0, 1 and 2 eliminate the trap, and from 3 on the value
        // is untouched. The default of -1 only eliminates at a count of -1 or lower.
        if (GameController.Instance.RoundsOnLevel <= beforeTurn) {
            value = -1;
        }
    }
}

}
