/*
 * Shared static record of recently placed traps by their x–z position, used to reject placing
 * another trap on the same spot until the first reports it is initialised or removed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;
namespace com.lordelix.TIAD
{
    public static class TrapPlacementModel
    {
        private static Dictionary<BaseTrap, Vector2> recentTraps = new Dictionary<BaseTrap, Vector2>();
 
        public static void ForceReset()
        {
            recentTraps.Clear();
        }
        public static void RegisterLocation(BaseTrap trap)
        {
            // Dictionary.Add throws if the same trap is registered twice.
            recentTraps.Add(trap, GetFlatLocation(trap.transform.position));    
        }
 
        public static void TrapSuccesfullyIntiailised(BaseTrap trap)
        {
            recentTraps.Remove(trap);
        }
 
        public static void TrapRemoved(BaseTrap trap)
        {
            if (recentTraps.ContainsKey(trap))
            {
                recentTraps.Remove(trap);
            }
        }
 
        public static bool IsLocationValid(Vector3 location)
        {
            Vector2 flatLocation = GetFlatLocation(location);
 
            foreach (var item in recentTraps)
            {
                // Height is ignored: a trap at (2,5,3) blocks (2.05,0,3), as the flat distance of
                // 0.05 is under 0.1.
                if(Vector2.Distance(flatLocation, item.Value) < 0.1f)
                {
                    return false;
                }
            }
            return true;
        }
 
        private static Vector2 GetFlatLocation(Vector3 location)
        {
            return new Vector2(location.x, location.z);
        }
    }
}
