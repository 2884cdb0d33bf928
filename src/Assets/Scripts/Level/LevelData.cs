/*
 * Pairs a level's file path, its tile grid and a settable tileset; the grid is an array, so copies
 * of this struct share one grid and see each other's cell edits.
 */
using UnityEngine;

namespace com.lordelix.TIAD {
    public struct LevelData {
        string levelFilePath;
        byte[,] levelBytes;
        public LevelData(string levelFilePath, byte[,] levelBytes, LevelGeneration.TileSet tileset) {
            this.levelFilePath = levelFilePath;
            this.levelBytes = levelBytes;
            TileSet = tileset;
        }

        public string LevelFilePath {
            get {
                return levelFilePath;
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
