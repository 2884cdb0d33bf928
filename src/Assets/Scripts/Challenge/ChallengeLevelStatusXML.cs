using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

namespace com.lordelix.TIAD
{
	[XmlRootAttribute("ChallengeLevelStatusXML")]
	public class ChallengeLevelStatusXML
	{
		public class LevelCompletionData
		{
			public string Name;

			public bool Completed;

			public bool CoinsChallenge;

			public bool TimeChallenge;

			public float BestTime;
		}
		
		[XmlArray("Levels")]
		[XmlArrayItem(Type = typeof(LevelCompletionData), ElementName = "Level")]
		public List<LevelCompletionData> Levels = new List<LevelCompletionData>();

		public void SaveProgress(string levelName, bool completed, bool coinsChallengeCompleted, bool timeChallengeCompleted, float time)
		{
			bool alreadyContainsEntry = false;
			
			// check if the level name is already registered, if so, modify it
			foreach (LevelCompletionData levelStats in Levels)
			{
				if (levelStats.Name.Equals(levelName))
				{
					alreadyContainsEntry = true;
					
					// perform an "OR" relation between completed stats, so that only an increase can occur when re-attempting a level
					levelStats.BestTime = Mathf.Min(levelStats.BestTime, time);
					levelStats.Completed = levelStats.Completed ? levelStats.Completed : completed;
					levelStats.CoinsChallenge = levelStats.CoinsChallenge ? levelStats.CoinsChallenge : coinsChallengeCompleted;
					levelStats.TimeChallenge = levelStats.TimeChallenge ? levelStats.TimeChallenge : timeChallengeCompleted;
					break;
				}
			}
			
			// if it doesn't contain, create an entry
			if (!alreadyContainsEntry)
			{
				LevelCompletionData levelStats = new LevelCompletionData();
				levelStats.Name = levelName;
				levelStats.Completed = completed;
				levelStats.CoinsChallenge = coinsChallengeCompleted;
				levelStats.TimeChallenge = timeChallengeCompleted;
				levelStats.BestTime = time;
				Levels.Add(levelStats);
			}
			
			// re-save the user file
			ConfigLoader.SaveUserSettings();
		}

		// Gets the status of a single level by its name if it exists
		public LevelCompletionData GetLevelCompletionData(string levelName)
		{
			foreach (LevelCompletionData levelStats in Levels)
			{
				if (levelStats.Name.Equals(levelName))
				{
					return levelStats;
				}
			}
			return null;
		}


		public int GetTotalCollectedStarCount()
		{
			int sum = 0;
			foreach (ChallengeLevelsXML.Group group in Config.ChallengeLevels.Groups)
			{
				foreach(ChallengeLevelsXML.Level level in group.Levels)
				{
					ChallengeLevelStatusXML.LevelCompletionData scoreData = Config.User.ChallengeLevels.GetLevelCompletionData(level.Name);
					if (scoreData != null)
					{
						if (scoreData.Completed)
						{
							sum++;
						}
						if(scoreData.CoinsChallenge)
						{
							sum++;
						}
						if(scoreData.TimeChallenge)
						{
							sum++;
						}
					}
				}
			}
			return sum;
		}

		private string[] GetCustomLevelFiles()
		{
			string[] files = new string[0];	// just in case no directory exists
			try
			{
				files = Directory.GetFiles(Application.streamingAssetsPath + Path.DirectorySeparatorChar + "Levels" + Path.DirectorySeparatorChar + "Custom", "*.lvl");
			}
			catch (System.Exception e)
			{
				Debug.LogWarning("No custom levels found. " + e.ToString());
			}
			return files;
		}
		
		public int GetTotalWorkshopStarCount()
		{
			List<string> files = SteamWorkshopUCG.Instance.GetInstalledMaps();
			files.AddRange(GetCustomLevelFiles());
			List<string> completedLevels = new List<string>();	// keep track of completed levels so that duplicates can not be counted multiple times
			int sum = 0;
			foreach(var file in files) 
			{
				try
				{
					LevelXML savedLevel = null;
					XmlSerializer xml = new XmlSerializer(typeof(LevelXML));
					XmlReaderSettings readerSettings = new XmlReaderSettings();
					readerSettings.XmlResolver = null;
					using (StreamReader streamReader = new StreamReader(file)) 
					{
						savedLevel = (LevelXML)xml.Deserialize(XmlReader.Create(streamReader, readerSettings));
						if(savedLevel.Playable && savedLevel.Type == LevelXML.LevelType.Challenge)
						{
							if (!completedLevels.Contains(savedLevel.LevelName))
							{
								completedLevels.Add(savedLevel.LevelName);
								ChallengeLevelStatusXML.LevelCompletionData scoreData = Config.User.ChallengeLevels.GetLevelCompletionData(savedLevel.LevelName);
								if (scoreData != null)
								{
									if (scoreData.Completed)
									{
										sum++;
									}
									if (scoreData.CoinsChallenge)
									{
										sum++;
									}
									if (scoreData.TimeChallenge)
									{
										sum++;
									}
								}
							}
						}
					}
				}
				catch
				{
					Debug.LogError("Error loading level " + file);
				}
			}
			return sum;
		}
	}
}
