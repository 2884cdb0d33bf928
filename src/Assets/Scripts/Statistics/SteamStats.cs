// The game's Steam achievements, kept through Steamworks' user stats while Steam is running.
using Steamworks;

namespace com.lordelix.TIAD.statistics {
    public class SteamStats {
        public enum AchievementType {
            GET_1_STAR,
            GET_25_PERCENT_STARS,
            GET_50_PERCENT_STARS,
            GET_ALL_STARS,
            FINISH_ALL_CHALLENGE_LEVELS,
            GET_10_WORKSHOP_LEVEL_STARS,
            UPLOAD_TO_WORKSHOP,
            PLAY_WITH_FRIENDS,
            PLAY_WITH_4_LOCAL_MULTIPLAYER,
            DESTROY_TRAPS_WITH_BOMB
        }

        private static SteamStats instance;

        public static SteamStats Instance {
            get {
                if (instance == null) {
                    instance = new SteamStats();
                    if (SteamManager.Initialized) {
                        SteamUserStats.RequestCurrentStats();
                    }
                }
                return instance;
            }
        }

        public void UnlockAchievement(AchievementType achievement) {
            if (SteamManager.Initialized && !HasUnlockedAchievement(achievement)) {
                SteamUserStats.SetAchievement(achievement.ToString());
                SteamUserStats.StoreStats();
            }
        }

        public bool HasUnlockedAchievement(AchievementType achievement) {
            bool achieved = false;
            if (SteamManager.Initialized) {
                SteamUserStats.GetAchievement(achievement.ToString(), out achieved);
            }
            return achieved;
        }
    }
}
