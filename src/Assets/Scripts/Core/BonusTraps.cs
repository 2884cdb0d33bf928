/*
 * Counts bonus traps awarded since the last Reset, exposing the tally through Count.
 */
using UnityEngine;

namespace com.lordelix.TIAD
{
    public class BonusTraps : MonoBehaviour, IBonusTrapEventsHandler
    {
        int bonusTraps = 0;
        public int Count { get { return bonusTraps; } }

        public void AwardBonusTrap()
        {
            bonusTraps++;
        }

        public void Reset()
        {
            bonusTraps = 0;
        }
    }
}
