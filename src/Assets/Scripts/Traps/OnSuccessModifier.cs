/*
 * Raises a trap's rating by a fixed fraction, but only while the game's fail count is zero.
 */
using System.Collections.Generic;
using UnityEngine;

namespace com.lordelix.TIAD
{

public class OnSuccessModifier : TrapChanceModifier
{
    [SerializeField]
    private float scalar = 1;

    public override void ApplyModifier(GameObject player, TrapDefines.TrapType type, List<TrapDefines.TrapType> addedTraps, ref int value)
    {
        int count = GameController.Instance.FailCount;
        if (count == 0) {
            // With a value of 10 and a scalar of 1 the value doubles to 20. A cast truncates any
            // fraction.
            int offset = (int)(value * scalar);
            value += offset;
        }
    }
}

}
