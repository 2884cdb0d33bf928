using UnityEngine;

namespace com.lordelix.TIAD {
    public struct LevelData {
        string levelName;
        byte[,] levelBytes;
        public LevelData(string levelName, byte[,] levelBytes, LevelGeneration.TileSet tileset) {
            this.levelName = levelName;
            this.levelBytes = levelBytes;
            TileSet = tileset;
        }

        public string LevelFilePath {
            get {
                return levelName;
            }
        }

        public byte[,] LevelBytes {
            get {
                return levelBytes;
            }
        }

        public LevelGeneration.TileSet TileSet { get; set; }
    }
}
