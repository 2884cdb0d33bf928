// Count of the wall traps (BaseTrap.isWallTrap) in the level; the walls chance modifier takes them off the free walls.
using UnityEngine;

namespace com.lordelix.TIAD
{
    public static class TrapCountModel
    {
        private static int wallTrapCount;

        public static void ForceReset()
        {
            wallTrapCount = 0;
        }

        public static void RegisterWallTrap()
        {
            wallTrapCount++;
        }

        // Traps destroyed after a ForceReset still deregister, so stay at 0.
        public static void DeregisterWallTrap()
        {
            wallTrapCount = Mathf.Max(wallTrapCount - 1, 0);
        }

        public static int GetWallTrapCount()
        {
            return wallTrapCount;
        }
    }
}
