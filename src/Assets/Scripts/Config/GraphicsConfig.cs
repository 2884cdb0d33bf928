/*
 * Display settings saved with the user config; width and height default to -1 and quality to 2.
 */
using UnityEngine;

namespace com.lordelix.TIAD {
    [System.Serializable]
    public class GraphicsConfig
    {
        public int ScreenWidth = -1;
        public int ScreenHeight = -1;
        public bool Fullscreen = true;
        public int Quality = 2;
    }
}
