using UnityEngine;
using com.lordelix.TIAD.statistics;

namespace com.lordelix.TIAD
{
	public class ChallengeScore
	{
		private float requiredTime = 10f;

		private int coinCount;

		private int collectedCoins;

		private float userTime;

		private bool alreadyDoneObjective;
		
		private bool alreadyDoneCoins;
		
		private bool alreadyDoneTime;

		private bool doneCoins;

		private bool doneTime;

		/// <summary>
		/// To be called whenever a challenge level is started to establish the appropriate
		/// initial values
		/// </summary>
		public void Initialise ()
		{
			// count all coins - this will set the amount of coins needed to
			// collect to beat the coin challenge
			var traps = Object.FindObjectsOfType<TrapInstantiator> ();
			coinCount = 0;
			foreach (var trap in traps)
			{
				if (trap.type == TrapDefines.TrapType.Coin)
				{
					++coinCount;
				}
			}

			// set the amount of time needed before the player finishes to beat the time challenge
			requiredTime = CurrentChallengeData.Timelimit;
		}

		/// <summary>
		/// To be fired when a round has ended successfully and we can get some stats about it - fired by LevelCompleteEffect
		/// </summary>
		/// <param name="playerObject">The game object of the winning player, from which we can fetch some callbacks from</param>
		/// <param name="time">How fast the player finished, used for leaderboards and challenges.</param>
		public void OnRoundEndedSuccesfully (GameObject playerObject, float time)
		{
			PlayerCoinCollection playerCoinCollection = playerObject.GetComponent<PlayerCoinCollection> ();

			// record if the round has already been completed (if it were the first time, our XML file wouldn't be able to find the level at all)
			ChallengeLevelStatusXML.LevelCompletionData levelStats = Config.User.ChallengeLevels.GetLevelCompletionData (CurrentChallengeData.CurrentLevel.Name);
			if (levelStats != null)
			{
				alreadyDoneObjective = levelStats.Completed;
				alreadyDoneCoins = levelStats.CoinsChallenge;
				alreadyDoneTime = levelStats.TimeChallenge;
			}
			else
			{
				alreadyDoneObjective = false;
				alreadyDoneCoins = false;
				alreadyDoneTime = false;
			}

			// Setup class member values based on results of player runs
			collectedCoins = playerCoinCollection.CoinsCollected;
			userTime = time;
			
			// Compare how well the player did in the challenge mode
			doneCoins = playerCoinCollection.CoinsCollected >= coinCount;
			doneTime = time <= requiredTime;

			// Save the data if the challenge level has been complete, keep track offline in XML what we're keeping track of
			SaveData (true, doneCoins, doneTime, time);

			// Steam Achievements for completed challenge mode levels
			CheckForChallengeAchievements ();
			
			// Send analytics
			string levelName = CurrentChallengeData.CurrentLevel.Name;
			if (!alreadyDoneObjective)
			{
				GameAnalytics.CompletedChallenge (levelName);
			}
			if (!alreadyDoneCoins && doneCoins)
			{
				GameAnalytics.CompletedCoinChallenge (levelName);
			}
			if (!alreadyDoneTime && doneTime)
			{
				GameAnalytics.CompletedTimeChallenge (levelName);
			}
		}
		
		/// <summary>
		/// Saves the challenge mode codes offline in sequence. This is what the player sees when they
		/// browse the game, the UI SHOULD take this XML into account, and these stats are relative to the player, only.
		/// </summary>
		/// <param name="completed">If the level was completed or not</param>
		/// <param name="coins">If the user collected all of the coins</param>
		/// <param name="timeChallenge">If the player beat the time in time for the challenge</param>
		/// <param name="time">The time the player took to finish the level (in seconds)</param>
		private void SaveData (bool completed, bool coins, bool timeChallenge, float time)
		{
			string levelName = CurrentChallengeData.CurrentLevel.Name;

			Config.User.ChallengeLevels.SaveProgress (levelName, completed, coins, timeChallenge, time);
		}

		/// <summary>
		/// This is to be called after the trap blaster is complete in order to fetch the final results
		/// </summary>
		/// <returns>A data class representing the end results of the user's attempt at the challenge level</returns>
		public ChallengeScorePanel.ChallengeResultsData GetChallengeResults ()
		{
			var results = new ChallengeScorePanel.ChallengeResultsData () {
				// Level and player stats
				levelName = CurrentChallengeData.CurrentLevel.Name,
				alreadyCompleted = alreadyDoneObjective,
				alreadyDoneCoins = alreadyDoneCoins,
				alreadyDoneTime = alreadyDoneTime,
				coinCount = collectedCoins,
				requiredCoins = coinCount,
				userTime = userTime,
				timeLimit = requiredTime,
				doneTime = doneTime,
				doneCoins = doneCoins,
				completed = true,
			};

			return results;
		}

		private void CheckForChallengeAchievements()
		{
			// check if achievements are completed from challenge mode starts

			// workshop level stars
			if (CurrentChallengeData.CurrentLevel.WorkshopLevel)
			{
				int totalWorkshopStars = Config.User.ChallengeLevels.GetTotalWorkshopStarCount();
				if (totalWorkshopStars >= 10)
				{
					UnlockAchievement (SteamStats.AchievementType.GET_10_WORKSHOP_LEVEL_STARS);
				}
			}
			else
			{
				// all official challenge levels
				bool allCompleted = true;
				int totalStarRating = Config.User.ChallengeLevels.GetTotalCollectedStarCount();
				int max = Config.ChallengeLevels.GetTotalStarCount();
				foreach(ChallengeLevelsXML.Group group in Config.ChallengeLevels.Groups)
				{
					foreach(ChallengeLevelsXML.Level level in group.Levels)
					{
						ChallengeLevelStatusXML.LevelCompletionData scoreData = Config.User.ChallengeLevels.GetLevelCompletionData(level.Name);
						if (scoreData != null)
						{
							if (!scoreData.Completed)
							{
								// the level is not completed, and the achievement can't be granted
								allCompleted = false;
							}
						}
						else
						{
							// the level is not completed, and the achievement can't be granted
							allCompleted = false;
						}
					}
				}
				
				// complete achievement if the user has completed every level
				if (allCompleted)
				{
					UnlockAchievement(SteamStats.AchievementType.FINISH_ALL_CHALLENGE_LEVELS);
				}
				
				// have obtained all stars
				if (totalStarRating == max)
				{
					UnlockAchievement(SteamStats.AchievementType.GET_ALL_STARS);
				}
				
				// check if 50% of stars are completed
				if (totalStarRating >= max * 0.5f)
				{
					UnlockAchievement(SteamStats.AchievementType.GET_50_PERCENT_STARS);
				}
				
				// check if 25% of stars are completed
				if (totalStarRating >= max * 0.25f)
				{
					UnlockAchievement(SteamStats.AchievementType.GET_25_PERCENT_STARS);
				}
				
				// check if at least 1 star is completed
				if (totalStarRating >= 1)
				{
					UnlockAchievement(SteamStats.AchievementType.GET_1_STAR);
				}
			}
		}

		private void UnlockAchievement(SteamStats.AchievementType achievement)
		{
			SteamStats.Instance.UnlockAchievement(achievement);
		}
	}
}
