/*
 * Root of the saved user settings, gathering audio, keys, players, server, graphics, miscellaneous
 * options, custom game settings, challenge progress and special flags into one XML document. Every
 * section starts with a default instance, so a section missing from the file keeps its defaults
 * after deserialisation.
 */
using UnityEngine;
using System.Xml;
using System;
using System.Xml.Serialization;

namespace com.lordelix.TIAD
{
    [XmlRoot("UserConfig")]
    public class UserConfig
    {
		[XmlElement("ConfigVersion")]
		public int Version = -1;

		[XmlElement("Language")]
		public string Language = string.Empty;

        [XmlElement(typeof(AudioConfig), ElementName = "Audio")]
        public AudioConfig Audio = new AudioConfig();

        [XmlElement(typeof(KeyConfig), ElementName = "Keys")]
        public KeyConfig Keys = new KeyConfig();

        [XmlElement(typeof(PlayerConfig), ElementName = "Player")]
        public PlayerConfig Player = new PlayerConfig();

		[XmlElement(typeof(LocalPlayersConfig), ElementName = "LocalPlayers")]
		public LocalPlayersConfig LocalPlayers = new LocalPlayersConfig();

        [XmlElement(typeof(ServerConfig), ElementName = "Server")]
        public ServerConfig Server = new ServerConfig();

        [XmlElement(typeof(GraphicsConfig), ElementName = "Graphics")]
        public GraphicsConfig Graphics = new GraphicsConfig();

        [XmlElement(typeof(MiscConfig), ElementName = "Misc")]
        public MiscConfig Misc = new MiscConfig();

        /// <summary>
        /// Building this default runs the CustomGameSettings constructor, which reads the trap
        /// presets, so the presets must be loaded before any UserConfig is created.
        /// </summary>
        [XmlElement(typeof(CustomGameSettings), ElementName = "CustomGameSettings")]
        public CustomGameSettings Game = new CustomGameSettings();

        [XmlElement(typeof(ChallengeLevelStatusXML), ElementName = "ChallengeModeProgress")]
        public ChallengeLevelStatusXML ChallengeLevels = new ChallengeLevelStatusXML();

        [XmlElement(typeof(SpecialFlagsConfig), ElementName = "SpecialFlags")]
        public SpecialFlagsConfig SpecialFlags = new SpecialFlagsConfig();
    }
}
