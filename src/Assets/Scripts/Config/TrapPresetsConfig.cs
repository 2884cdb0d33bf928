/*
 * Maps a list of named, labelled trap presets from XML. Each preset gives one TrapSetting per
 * trap, in the order CustomGameSettings indexes them.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;
using System;
using System.Xml.Serialization;

namespace com.lordelix.TIAD
{
	[XmlRoot("TrapPresetsConfig")]
	public class TrapPresetsConfig
	{
		[XmlArray("Presets"), XmlArrayItem("TrapsConfiguration")]
		public List<TrapsConfiguration> Presets;

		[System.Serializable]
		public class TrapsConfiguration
		{
			[XmlAttribute("Name")]
			public string Name;
			[XmlAttribute("Label")]
			public string Label;
			/// <summary>
			/// Entries in this array line up with the TrapType enum by position.
			/// </summary>
			[XmlArray("Traps"), XmlArrayItem("TrapSetting")]
            public CustomGameSettings.TrapSetting[] Traps;
		}
	}
}
