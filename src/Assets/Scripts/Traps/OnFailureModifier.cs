/*
 * Raises a trap's rating in proportion to the game's fail count.
 */
using System.Collections.Generic;
using UnityEngine;

namespace com.lordelix.TIAD
{

public class OnFailureModifier : TrapChanceModifier
{
    [SerializeField]
    private float scalar = 1;

    public override void ApplyModifier(GameObject player, TrapDefines.TrapType type, List<TrapDefines.TrapType> addedTraps, ref int value)
    {
        int count = GameController.Instance.FailCount;
        // With a value of 10, a scalar of 0.5 and 3 fails, the offset is (int)15 and the value
        // becomes 25. With 0 fails the value is unchanged.
        int offset = (int)(value * scalar * count);

        value += offset;
    }
}

}
