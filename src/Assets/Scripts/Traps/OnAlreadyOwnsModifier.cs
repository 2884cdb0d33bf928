/*
 * Scales a trap's rating by how many of that trap type the player already holds. The count
 * includes placed traps and ones added during the current selection, and an optional cap removes
 * the trap entirely.
 */
using UnityEngine;
using System.Collections.Generic;

namespace com.lordelix.TIAD
{

public class OnAlreadyOwnsModifier : TrapChanceModifier
{
    [SerializeField]
    private float scalar = 1;
    [SerializeField]
    private int maxCount = -1;

    public override void ApplyModifier(GameObject player, TrapDefines.TrapType type, List<TrapDefines.TrapType> addedTraps, ref int value)
    {
        int trapCount = TrapCount(player, addedTraps, type);

        // A maxCount of 0 or less, such as the default -1, disables the cap.
        if (maxCount > 0 && trapCount >= maxCount) {
            value = -1;
        }
        else {
            // The offset grows with the count. With a value of 20, a scalar of 0.5 and a count of
            // 2, the offset is 20 and the value becomes 40. A negative scalar lowers the value
            // instead. Nothing changes when the count is 0.
            int offset = (int)(value * scalar * trapCount);
            value += offset;
        }
    }

    private int TrapCount(GameObject player, List<TrapDefines.TrapType> addedTraps, TrapDefines.TrapType type) {
        NetTrapPlacement placement = player.GetComponent<NetTrapPlacement>();
        List<TrapDefines.TrapType> boundTraps = placement.GetTraps();

        int count = 0;
        foreach (TrapDefines.TrapType bound in boundTraps) {
            if (type == bound) {
                count++;
            }
        }

        foreach (TrapDefines.TrapType added in addedTraps) {
            if (type == added) {
                count++;
            }
        }
        return count;
    }
}

}
