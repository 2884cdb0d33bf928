// Stand-in for the game's analytics service: each event is printed instead of being sent.
using UnityEngine;

namespace com.lordelix.TIAD {
    public static class GameAnalytics {
        public static void ReportDeath(string trapType, bool selfKill) {
            Report("Death", trapType + (selfKill ? " (self)" : ""));
        }

        public static void ReportTrapPlacement(string trapType) {
            Report("TrapPlaced", trapType);
        }

        public static void RoundPlayed(string levelFilePath, int playersWhoScored) {
            Report("RoundPlayed", levelFilePath + ", " + playersWhoScored + " scored");
        }

        public static void CompletedChallenge(string levelName) {
            Report("CompletedChallenge", levelName);
        }

        public static void CompletedCoinChallenge(string levelName) {
            Report("CompletedCoinChallenge", levelName);
        }

        public static void CompletedTimeChallenge(string levelName) {
            Report("CompletedTimeChallenge", levelName);
        }

        private static void Report(string eventName, string details) {
            Debug.Log("Analytics: " + eventName + ": " + details);
        }
    }
}
