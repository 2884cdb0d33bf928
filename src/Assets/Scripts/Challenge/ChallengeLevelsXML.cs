using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

namespace com.lordelix.TIAD
{
	[XmlRootAttribute("ChallengeLevelsXML")]
	public class ChallengeLevelsXML
	{
		public class Level
		{
			public string File;
			public string Name;
			public bool WorkshopLevel;

			/// <summary>
			/// How many stars are required to play this level. -1 is immediately playable.
			/// </summary>
			public int StarRequirement = -1;
		}

		public class Group
		{
			[XmlAttribute("Name")]
			public string Name;

			[XmlAttribute("Label")]
			public string Label;

			[XmlArray("Levels")]
			[XmlArrayItem(Type = typeof(Level), ElementName = "Level")]
			public List<Level> Levels = new List<Level>();
		}

		[XmlArray("Groups")]
		[XmlArrayItem(Type = typeof(Group), ElementName = "Group")]
		public List<Group> Groups = new List<Group>();

		/// <summary>
		/// Determines if it is possible to enter the next level. The next level exists in the level
		/// structure, and if the user has enough stars to progress.
		/// </summary>
		/// <param name="currentLevel">The current level the user is viewing. Used to get the NEXT level of this.</param>
		/// <returns>True if you can enter the next level, false if it doesn't exist or the user doesn't have enough stars yet</returns>
		public bool HasNextLevel(Level currentLevel)
		{
			Level next = GetNextLevel(currentLevel);
			if (next != null)
			{
				// if the number of collected star required is not met yet, we can not enter the next level
				return next.StarRequirement <= Config.User.ChallengeLevels.GetTotalCollectedStarCount() || Cheats.IsCheatEnabled(Cheats.Type.UnlockAllLevels);
			}
			
			// can't get next level, false
			return false;
		}

		/// <summary>
		/// Gets the next level based on a given level. This method iterates over all levels in sequence and
		/// returns the next level of the level passed in.
		/// </summary>
		/// <param name="currentLevel">The level used to know what to get the NEXT level to</param>
		/// <returns>The next level possible. This may be null if there is no next level.</returns>
		public Level GetNextLevel(Level currentLevel)
		{
			// iterate through all levels in sequence
			for (int i = 0; i < Groups.Count; ++i)
			{
				Group group = Groups[i];
				// if the group contains the current level
				if(group.Levels.Contains(currentLevel))
				{
					// iterate through all levels in this group
					int index = group.Levels.IndexOf(currentLevel);
					if(index < group.Levels.Count - 1)
					{
						// return the next level in this group
						return group.Levels[index + 1];
					}
					else 
					{
						// if the group contains no next level, check if there's a new group to get the next level in the sequence
						if (i + 1 < Groups.Count)
						{
							return Groups[i + 1].Levels[0];
						}
						else
						{
							// no next level available, return NULL

							return null;
						}
					}
				}
			}
			// no next level available, return NULL
			return null;
		}

		/// <summary>
		/// Gets the amount of stars available to get over all of the challenge levels.
		/// </summary>
		/// <returns>Returns the amount of stars the user can collect over all challenge mode levels.</returns>
		public int GetTotalStarCount()
		{
			int sum = 0;
			foreach (Group group in Groups)
			{
				foreach(Level level in group.Levels)
				{
					// coin challenge star
					++sum;
					
					// time challenge star
					++sum;
					
					// overall level star
					++sum;
				}
			}
			return sum;
		}
	}
}
