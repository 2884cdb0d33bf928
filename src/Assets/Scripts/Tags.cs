// The game's tag names (the host tags objects with these) and the tag tests the scripts make.
using UnityEngine;

namespace com.lordelix.TIAD {
    public static class Tags {
        public const string Player = "Player";
        public const string NPC = "NPC";
        public const string Trap = "Trap";
        public const string TrapInstantiators = "TrapInstantiator";
        public const string Goal = "Goal";
        public const string Projectile = "Projectile";
        public const string Foliage = "Foliage";
        public const string BuildObject = "BuildObject";
        public const string Limb = "Limb";
        public const string Hat = "Hat";

        public static bool IsPlayerCharacter(GameObject gameObject) {
            return gameObject.CompareTag(Player);
        }

        public static bool IsNPC(GameObject gameObject) {
            return gameObject.CompareTag(NPC);
        }

        public static bool IsCharacter(GameObject gameObject) {
            return IsPlayerCharacter(gameObject) || IsNPC(gameObject);
        }

        public static bool IsLimb(GameObject gameObject) {
            return gameObject.CompareTag(Limb);
        }

        public static bool IsHat(GameObject gameObject) {
            return gameObject.CompareTag(Hat);
        }
    }
}
