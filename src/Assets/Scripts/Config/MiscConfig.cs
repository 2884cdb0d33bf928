/*
 * Boolean toggles for GIF capture, hold-to-move input, tutorials and trap help; only GIFCapture
 * starts off.
 */
using UnityEngine;
using System;

namespace com.lordelix.TIAD {
    [System.Serializable]
    public class MiscConfig
    {
        public bool GIFCapture = false;
        public bool AutoGIF = true;
        public bool HoldToMove = true;
        public bool TutorialsEnabled = true;
        public bool TrapHelpEnabled = true;
    }
}
