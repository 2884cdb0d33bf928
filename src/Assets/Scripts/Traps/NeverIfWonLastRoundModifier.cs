/*
 * Removes a trap from a player's offer whenever that player scored in the last round.
 */
using UnityEngine;
using System.Collections.Generic;

namespace com.lordelix.TIAD
{

public class NeverIfWonLastRoundModifier : TrapChanceModifier
{
    public override void ApplyModifier(GameObject player, TrapDefines.TrapType type, List<TrapDefines.TrapType> addedTraps, ref int value)
    {
        if (player.GetComponent<PlayerScore>().ScoreLastRound)
        {
            // -1 is the value GetCurrentRating stops on and later clamps to 0.
            value = -1;
        }
    }
}

}
