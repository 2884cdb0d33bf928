/*
 * Defines named cheat types with static methods to query, enable and disable them; as written, no
 * cheat can become active.
 */
using UnityEngine;

namespace com.lordelix.TIAD
{
    public class Cheats : MonoBehaviour
    {
        public enum Type
        {
            Invulnerable,
            SkipBuildPhase,
            KillPlayer,
            GiveAllTraps,
            RemoveAllTraps,
            InfiniteTraps,
            UnlockAllLevels,
            CompleteAllLevels,
            CompleteAllStars,
        }

        [SerializeField] private UnityEngine.GameObject[] toggleObjects;

        public static bool IsCheatEnabled(Type type)
        {
            // Returns false for every type, so any branch gated on a cheat is never taken.
            return false;
        }

        public static void EnableCheat(Type type)
        {
            // No-op
            return;
        }

        public static void DisableCheat(Type type)
        {
            // No-op
            return;
        }
    }
}
