/*
 * Links a tile object's type to TileCountModel. The tile is counted once from Start and uncounted
 * on destroy, and a type change moves its count to the new type.
 */
using UnityEngine;

namespace com.lordelix.TIAD {
    public class TileIdentifier : MonoBehaviour {
        [SerializeField]
        LevelGeneration.Tile tileType;

        /// <summary>
        /// Ensures a tile registers once and unregisters only after it has registered, so a tile
        /// destroyed before Start never changes the counts.
        /// </summary>
        bool added = false;

        public void Start() {
            if (!added) {
                TileCountModel.RegisterTile(tileType);
                added = true;
            }
        }

        public void OnDestroy() {
            if (added) {
                TileCountModel.UnregisterTile(tileType);
                added = false;
            }
        }

        /// <summary>
        /// Before Start this changes only the field, and Start then registers the new type.
        /// </summary>
        public void ChangeTileType(LevelGeneration.Tile tile) {
            if (added) {
                TileCountModel.UnregisterTile(tileType);
            }
            tileType = tile;
            if (added) {
                TileCountModel.RegisterTile(tileType);
            }
        }

        public LevelGeneration.Tile TileType { get { return tileType; } }
    }
}
