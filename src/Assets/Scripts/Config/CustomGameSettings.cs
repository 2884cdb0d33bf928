/*
 * Holds the settings for a custom match: an Off, Normal or Super setting for each trap, plus
 * limits, timers and the chosen levels. Construction copies the trap settings from the first trap
 * preset, including when XmlSerializer creates an instance.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace com.lordelix.TIAD {
    [System.Serializable]
    public class CustomGameSettings
    {
        [System.Serializable]
        public enum TrapSetting
        {
            Off,
            Normal,
            Super
        }

        public CustomGameSettings()
        {
            ResetToDefault();
        }

        public void ResetToDefault()
        {
			// Allocates one slot per trap type, so the array length follows the TrapType enum.
			TrapsConfiguration = new TrapSetting[System.Enum.GetNames(typeof(TrapDefines.TrapType)).Length];
            for (int i = 0; i < TrapsConfiguration.Length; i++)
            {
                // Preset 0 must list at least as many traps as there are trap types, or this
                // indexing throws.
                TrapsConfiguration[i] = Config.TrapPresets.Presets[0].Traps[i];
            }
        }

        [System.Xml.Serialization.XmlArray("TrapsConfiguration")]
        public TrapSetting[] TrapsConfiguration;

		public int ScoreLimit = 5;
		public int RoundLimit = 15;
		public int FailureLimit = 3;
        public int BaseTrapCount = 2;
        public int CoinsPerTurn = 1;
        public int BuildTime = 40;
        public int CharacterTime = 45;

        [System.Xml.Serialization.XmlArray("Levels")]
        public List<string> ActiveLevels = new List<string>();
    }
}
