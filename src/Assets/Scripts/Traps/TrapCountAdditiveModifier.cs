/*
 * Adds the scene's count of Trap-tagged objects times scalar, truncated, to value; 7 traps at 1.5
 * gives +10.
 */
using UnityEngine;
using System.Collections.Generic;

namespace com.lordelix.TIAD
{

public class TrapCountAdditiveModifier : TrapChanceModifier
{
    [SerializeField]
    private float scalar = 1;

    public override void ApplyModifier(GameObject player, TrapDefines.TrapType type, List<TrapDefines.TrapType> addedTraps, ref int value)
    {
        int trapCount = GameObject.FindGameObjectsWithTag(Tags.Trap).Length;
        value += (int)(trapCount * scalar);
    }
}

}
