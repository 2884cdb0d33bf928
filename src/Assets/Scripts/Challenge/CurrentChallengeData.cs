using System.Collections.Generic;
using com.lordelix.TIAD;

namespace com.lordelix.TIAD
{
	/// <summary>
	/// A static class for the challenge mode game to reference game data from.
	/// This class is initialised at the start of a challenge game.
	/// </summary>
	public static class CurrentChallengeData
	{
		/// <summary>
		/// If we're currently in challenge mode.
		/// </summary>
		public static bool IsChallengeMode { get; private set; }
		
		/// <summary>
		/// What challenge level is being played. Read from ChallengeLevels.xml.
		/// </summary>
		public static ChallengeLevelsXML.Level CurrentLevel { get; private set; }

		/// <summary>
		/// A list of the available traps in challenge mode. Read from the level xml file.
		/// </summary>
		public static List<TrapDefines.TrapType> LevelTraps { get; private set; }
		
		/// <summary>
		/// An optional timelimit for the challenge level. For the time challenge for a level.
		/// </summary>
		public static float Timelimit { get; private set; }
		
		/// <summary>
		/// Resets the data currently in the class so that it will appear like it has not been loaded.
		/// Clears the level and traps and leaves challenge mode.
		/// </summary>
		public static void Reset()
		{
			CurrentLevel = null;
			LevelTraps = null;
			IsChallengeMode = false;
		}
		
		/// <summary>
		/// Sets the current challenge level. This is the class representation of ChallengeLevels.xml.
		/// </summary>
		public static void SetChallengeLevel(ChallengeLevelsXML.Level level)
		{
			CurrentLevel = level;
			IsChallengeMode = true;
		}
		
		/// <summary>
		/// Sets the traps of the challenge level. This is the class representation of a child XML document, stored per-level,
		/// which defines the traps and level layout. Note all traps should be included in the list passed through, as it is
		/// used through out a camera bounds calculation on startup.
		/// </summary>
		/// <param name="traps">A list of traps used on the level. This is also used to calculate the initial zoom out of the camera.</param>
		public static void SetTraps(List<TrapDefines.TrapType> traps)
		{
			LevelTraps = traps;
		}

		/// <summary>
		/// Sets the time limit on the challenge level. Used for the time challenge of the level.
		/// </summary>
		/// <param name="timelimit">The time limit the player is given.</param>
		public static void SetTimelimit(float timelimit)
		{
			Timelimit = timelimit;
		}
	}
}
