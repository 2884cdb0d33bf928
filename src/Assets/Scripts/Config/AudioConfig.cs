/*
 * Holds the saved sound and music volume levels, defaulting to 0.4 and 0.1.
 */
using UnityEngine;

namespace com.lordelix.TIAD {
    [System.Serializable]
    public class AudioConfig
    {
        public float SoundVolume = 0.4f;
        public float MusicVolume = 0.1f;
    }
}
