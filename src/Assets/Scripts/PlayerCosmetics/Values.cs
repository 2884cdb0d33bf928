// The colour palettes that the customisation indices (PlayerConfig *ColourIndex) pick from.
using UnityEngine;

namespace com.lordelix.TIAD.CustomisationOptions {
    public static class Values {
        private static readonly Color[] accessoryColours = {
            new Color(0.85f, 0.2f, 0.2f), new Color(0.2f, 0.45f, 0.9f), new Color(0.25f, 0.75f, 0.3f),
            new Color(0.95f, 0.8f, 0.2f), new Color(0.6f, 0.3f, 0.8f), new Color(0.95f, 0.5f, 0.15f),
            new Color(0.2f, 0.8f, 0.8f), new Color(0.95f, 0.45f, 0.7f), new Color(0.95f, 0.95f, 0.95f),
            new Color(0.2f, 0.2f, 0.2f)
        };
        private static readonly Color[] skinColours = {
            new Color(1f, 0.86f, 0.72f), new Color(0.93f, 0.75f, 0.6f), new Color(0.76f, 0.57f, 0.42f),
            new Color(0.55f, 0.38f, 0.26f), new Color(0.36f, 0.24f, 0.16f)
        };

        public static Color GetAccessoryColour(int index) {
            return accessoryColours[index];
        }

        public static Color GetSkinColour(int index) {
            return skinColours[index];
        }

        public static int GetAccessoryColourCount() {
            return accessoryColours.Length;
        }

        public static int GetSkinColourCount() {
            return skinColours.Length;
        }
    }
}
