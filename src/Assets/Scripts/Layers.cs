// The game's layer names (LayerMask.NameToLayer gives their numbers) and the mask of one layer.
using UnityEngine;

namespace com.lordelix.TIAD {
    public static class Layers {
        public const string Floor = "Floor";
        public const string Wall = "Wall";
        public const string WallTrap = "WallTrap";
        public const string Trap = "Trap";
        public const string OtherTiles = "OtherTiles";
        public const string UIBuild = "UIBuild";
        public const string Projectile = "Projectile";
        public const string ProjectileNoCollide = "ProjectileNoCollide";
        public const string Player = "Player";
        public const string PlayerNoProjectiles = "PlayerNoProjectiles";
        public const string Effects = "Effects";

        public static int GetLayerMask(string layerName) {
            return 1 << LayerMask.NameToLayer(layerName);
        }
    }
}
