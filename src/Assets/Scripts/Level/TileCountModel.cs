/*
 * Keeps one global count per tile type. Tiles raise it when they register and lower it when they
 * unregister, and other code can read how many of a type are registered. ForceReset clears every
 * count at once.
 */
using System.Collections.Generic;
using UnityEngine;

namespace com.lordelix.TIAD {
    public static class TileCountModel {
        private static Dictionary<LevelGeneration.Tile, int> tileCount = new Dictionary<LevelGeneration.Tile, int>();

        public static void ForceReset() {
            tileCount.Clear();
        }

        public static void RegisterTile(LevelGeneration.Tile type) {
            if (!tileCount.ContainsKey(type)) {
                tileCount.Add(type, 1);
            }
            else {
                tileCount[type] = tileCount[type]+1;
            }
        }

        public static void UnregisterTile(LevelGeneration.Tile type) {
            if (tileCount.ContainsKey(type)) {
                tileCount[type] = tileCount[type] - 1;
                // Clamps at zero, so an extra unregister leaves the count at 0, not -1.
                tileCount[type] = Mathf.Max(tileCount[type], 0);
            }
        }

        /// <summary>
        /// A type that was never registered, or was cleared by ForceReset, reports 0.
        /// </summary>
        public static int GetTileCount(LevelGeneration.Tile type) {
            if (tileCount.ContainsKey(type)) {
                return tileCount[type];
            }
            return 0;
        }
    }
}
