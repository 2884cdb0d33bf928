using System;
using UnityEngine;

namespace com.lordelix.TIAD {
    public static class PlayerHelper {
        private static GameObject[] cachedPlayers;

        public static void ClearCache() {
            cachedPlayers = null;
        }

        public static GameObject[] GetPlayers() {
            bool nullObjects = false;

            if (cachedPlayers != null) {
                // Check if any objects are null, in which case we should refresh the array.
                // This is to handle buggy behaviour where the tags magically disappear due to Photon issues.
                for (int i = 0; i < cachedPlayers.Length; i++) {
                    // Unity's == treats destroyed objects as null, so a destroyed player forces a
                    // refresh even when the count matches.
                    if (cachedPlayers[i] == null) {
                        nullObjects = true;
                    }
                }
            }

            GameObject[] players = GameObject.FindGameObjectsWithTag(Tags.Player);

            // Sorting by name keeps the player order stable for every caller. The cached array
            // itself is returned and shared.
            if (cachedPlayers == null || cachedPlayers.Length != players.Length || nullObjects) {
                cachedPlayers = players;
                Array.Sort(cachedPlayers, (player1, player2) => { return player1.name.CompareTo(player2.name); });
            }

            return cachedPlayers;
        }
    }
}
