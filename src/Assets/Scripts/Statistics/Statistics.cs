// The player's statistics: this game's counters (GameStats), added to the totals kept in the user folder.
using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using UnityEngine;

namespace com.lordelix.TIAD.statistics {
    public class StatsData {
        public TotalGamesStats TotalGames = new TotalGamesStats();
        public RoundsStats Rounds = new RoundsStats();
        public MiscStats Misc = new MiscStats();
        public TrapsStats Traps = new TrapsStats();
        public AwardsStats Awards = new AwardsStats();
    }

    public class TotalGamesStats {
        public int GamesPlayed;
        public int GamesWon;
    }

    public class RoundsStats {
        public int RoundsPlayed;
        public int RoundsWon;
    }

    public class MiscStats {
        public int StepsTaken;
        public int TotalDeaths;
        public int CoinsCollected;
        public int TotalLevelsFailed;
    }

    // Indexed by TrapDefines.TrapType.
    public class TrapsStats {
        public int[] TrapsPlaced = new int[Enum.GetValues(typeof(TrapDefines.TrapType)).Length];
        public int[] TrapKills = new int[Enum.GetValues(typeof(TrapDefines.TrapType)).Length];
        public int[] TrapDeaths = new int[Enum.GetValues(typeof(TrapDefines.TrapType)).Length];
    }

    // Indexed by PlayerScore.TrapAwards.
    public class AwardsStats {
        public int[] AwardsReceived = new int[Enum.GetValues(typeof(PlayerScore.TrapAwards)).Length];
    }

    public static class Statistics {
        // This game's counters; null until a game that records stats starts.
        public static StatsData GameStats;

        // The totals saved before this game started.
        private static StatsData savedStats;

        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(StatsData));

        private static string FilePath {
            get { return Application.persistentDataPath + "/Statistics.xml"; }
        }

        public static void ResetGameStats() {
            savedStats = new StatsData();
            if (File.Exists(FilePath)) {
                using (StreamReader reader = new StreamReader(FilePath)) {
                    savedStats = (StatsData)serializer.Deserialize(reader);
                }
            }
            GameStats = new StatsData();
        }

        // Writes the saved totals plus this game's counters, so saving again during the game counts nothing twice.
        public static void SaveStatsData() {
            if (GameStats == null) {
                return;
            }
            StatsData total = new StatsData();
            Add(total, savedStats);
            Add(total, GameStats);
            using (StreamWriter writer = new StreamWriter(FilePath)) {
                serializer.Serialize(writer, total);
            }
            Debug.Log("Statistics saved to " + FilePath);
        }

        private static void Add(object total, object counts) {
            foreach (FieldInfo field in total.GetType().GetFields()) {
                object value = field.GetValue(total);
                if (value is int) {
                    field.SetValue(total, (int)value + (int)field.GetValue(counts));
                } else if (value is int[]) {
                    int[] sums = (int[])value;
                    int[] more = (int[])field.GetValue(counts);
                    for (int i = 0; i < more.Length; i++) {
                        sums[i] += more[i];
                    }
                } else {
                    Add(value, field.GetValue(counts));
                }
            }
        }
    }
}
