/*
 * Defines the XML shape of a saved level: format version, playability, level type, name, author,
 * tile data as one string, tileset, placed traps with position and rotation, and challenge
 * settings. XmlSerializer fills the fields from matching elements, and any field whose element is
 * missing keeps its default.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

namespace com.lordelix.TIAD {
    [XmlRootAttribute("LevelXML")]
    public class LevelXML {
        /// <summary>
        /// New levels are written as format 2, and a file without this element also reads back as
        /// 2.
        /// </summary>
        [XmlElement(ElementName = "FormatVersion")]
        public int FormatVersion = 2;

        // Playability, goal#? etc
        [XmlElement(ElementName = "Playable")]
        public bool Playable = true;

        [XmlElement(ElementName = "LevelType")]
        public LevelType Type;

        [XmlElement(ElementName = "LevelName")]
        public string LevelName = string.Empty;

        // Author name
        [XmlElement(ElementName = "LevelAuthor")]
        public string LevelAuthor = string.Empty;

        // Tiledata in string format
        [XmlElement(ElementName = "TileData")]
        public string TileData;

        // Which tileset is being used
        [XmlElement(ElementName = "TileSet")]
        public LevelGeneration.TileSet TileSet;

        [XmlArray("Traps")]
        [XmlArrayItem(Type = typeof(Trap), ElementName = "Trap")]
        public List<Trap> Traps = new List<Trap>();

        /// <summary>
        /// Each allowed trap type is written by its enum name in its own Trap element inside
        /// ChallengeTraps.
        /// </summary>
        [XmlArray("ChallengeTraps")]
        [XmlArrayItem(Type = typeof(TrapDefines.TrapType), ElementName = "Trap")]
        public List<TrapDefines.TrapType> ChallengeTraps = new List<TrapDefines.TrapType>();

        /// <summary>
        /// A missing element leaves the limit at 10.
        /// </summary>
        [XmlElement("ChallengeTimelimit")]
        public float ChallengeTimelimit = 10f;

        [Serializable]
        public struct Trap {
            /// <summary>
            /// Stored as world values for placing one trap when the level is rebuilt.
            /// </summary>
            public Vector3 Position;
            public Vector3 EulerRotation;
            public TrapDefines.TrapType TrapType;
        }

        public enum LevelType {
            Multiplayer,
            Challenge,
        }
    }
}
