/*
 * Base asset type for rules that adjust a trap's appearance rating in place.
 */
using UnityEngine;
using System.Collections.Generic;

namespace com.lordelix.TIAD
{

public abstract class TrapChanceModifier : ScriptableObject
{
    /// <summary>
    /// Implementations change value through the reference. Setting it to -1 tells
    /// TrapData.GetCurrentRating to stop applying further modifiers.
    /// </summary>
    public abstract void ApplyModifier(GameObject player, TrapDefines.TrapType type, List<TrapDefines.TrapType> addedTraps, ref int value);
}

}
