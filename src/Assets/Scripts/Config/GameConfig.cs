/*
 * Maps a GameConfig XML document onto nested objects: the level name, bonus points per trap,
 * build-phase limits and the post-game time, each under its own element. XmlSerializer fills the
 * settable properties by name. None of the section properties has a default, so an element missing
 * from the XML leaves its property null, and a missing value leaves zero.
 */
using UnityEngine;
using System.Xml;
using System.Xml.Serialization;

namespace com.lordelix.TIAD
{
    [XmlRoot("GameConfig")]
    public class GameConfig
    {
        [XmlElement(typeof(LevelConfig), ElementName = "Level")]
        public LevelConfig Level { get; set; }

        [XmlElement(typeof(ScoreLimitsConfig), ElementName = "ScoreLimits")]
        public ScoreLimitsConfig ScoreLimits { get; set; }

        [XmlElement(typeof(BuildStateConfig), ElementName = "BuildState")]
        public BuildStateConfig BuildState { get; set; }

        [XmlElement(typeof(CharacterStateConfig), ElementName = "CharacterState")]
        public CharacterStateConfig CharacterState { get; set; }

        [XmlElement(typeof(PostGameStateConfig), ElementName = "PostGameState")]
        public PostGameStateConfig PostGameState { get; set; }
    }

    [System.Serializable]
    public class LevelConfig
    {
        public string LevelName { get; set; }
    }

    [System.Serializable]
    public class ScoreLimitsConfig
    {
        public int BonusPointsForTrap { get; set; }
    }

    [System.Serializable]
    public class BuildStateConfig
    {
        public int ExtraFirstRoundTraps { get; set; }
        public int MaxTrapCount { get; set; }
        public int MaxCoins { get; set; }
        public float DistanceToMoveTrapPlacement { get; set; }
    }

    [System.Serializable]
    public class CharacterStateConfig
    {
       
    }

    [System.Serializable]
    public class PostGameStateConfig
    {
        public int Time { get; set; }
    }
}
