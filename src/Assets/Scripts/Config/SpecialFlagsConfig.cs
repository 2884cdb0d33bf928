/*
 * Two flags recording whether the crown and trophy awards have been seen.
 */
using UnityEngine;

namespace com.lordelix.TIAD {
	[System.Serializable]
	public class SpecialFlagsConfig
	{
		public bool hasSeenCrownAward;
		public bool hasSeenTrophyAward;
	}
}
