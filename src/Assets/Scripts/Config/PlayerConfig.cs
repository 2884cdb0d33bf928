/*
 * Stores a player's name and index-based appearance choices, plus a list of such entries for local
 * players.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Xml.Serialization;

namespace com.lordelix.TIAD {
    [System.Serializable]
    public class PlayerConfig
    {
        public string PlayerName = "Player";
		/// <summary>
		/// Every appearance index starts at 0.
		/// </summary>
		public int HatTypeIndex = 0;
		public int HatColourIndex = 0;
		public int HatDetailColourIndex = 0;
		public int BodyColourIndex = 0;
		public int LegColourIndex = 0;
		public int SkinColourIndex = 0;
	}

	[System.Serializable]
	public class LocalPlayersConfig
	{
		/// <summary>
		/// Serialised as a Players element that wraps one PlayerConfig element per entry.
		/// </summary>
		[XmlArray("Players")]
		public List<PlayerConfig> Players = new List<PlayerConfig>();
	}
}
