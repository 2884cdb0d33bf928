using UnityEngine;
using UnityEngine.UI;

namespace com.lordelix.TIAD
{
	public class ChallengeInGameUI : MonoBehaviour
	{
		[SerializeField]
		private Text timeText;

		[SerializeField]
		private Image completedStar;

		[SerializeField]
		private Image coinStar;

		[SerializeField]
		private Image timeStar;

		[SerializeField]
		private Color completedColour;

		[SerializeField]
		private Color uncompletedColour;

		[SerializeField]
		private CharacterGameState gameState;

		[SerializeField]
		private Text bestTimeText;

		/// <summary>
		/// If true, the challenge UI will reset to the initial representation as though another challenge
		/// is loaded. This is needed for when a user reaches the final level of the challenge, and charges
		/// ahead to the editor.
		/// </summary>
		[SerializeField]
		private bool alwaysInitialise;
		
		private float targetTime;
		
		private bool timerEnabled;

		/// <summary>
		/// If the level editor is updating the UI as seen in the level editor, this is set to true. When it exists,
		/// it goes back to its previous internal states, rather than fully deleting the object.
		/// </summary>
		private bool editorMode;

		protected void Start()
		{
			if (GameController.Instance.IsEditor)
			{
				editorMode = true;
				// setup callbacks
				GameController.Instance.OnStateChanged += OnStateChanged;
				return;
			}
			else if (!GameController.Instance.IsChallengeMode)
			{
				Destroy(gameObject);
				return;
			}

			// setup callbacks
			GameController.Instance.OnStateChanged += OnStateChanged;
		}

		private void OnStateChanged(GameController.GameState newState)
		{
			if (alwaysInitialise)
			{
				Initialise();
			}
			
			// if we have transitioned into the build state from editing levels
			if (newState == GameController.GameState.Build)
			{
				// if we're editing the level over again, then we hide the challenge UI and set the timer to false
				if (editorMode)
				{
					gameObject.SetActive(false);
				}
				timerEnabled = false;
				Initialise();
			}
			// if we have transitioned into the game when the level editor created this object
			else if (newState == GameController.GameState.CharacterGame)
			{
				// if the level is of challenge type, and we're testing it using the character, we enable all of the UI
				if (editorMode && EditorMetaData.CurrentLevelType == LevelXML.LevelType.Challenge)
				{
					gameObject.SetActive(true);
				}
				timerEnabled = true;
			}
			// default behaviour
			else
			{
				// if editor mode is active, we hide the object
				if (editorMode)
				{
					gameObject.SetActive(false);
				}
				timerEnabled = false;
			}
		}


		/// <summary>
		/// For if the class is supposed to reinitialise itself as though the level
		/// has been reloaded in challenge mode.
		/// </summary>
		private void Initialise()
		{
			// update actual time values
			if (editorMode)
			{
				targetTime = EditorMetaData.ChallengeTimer;
			}
			else
			{
				targetTime = CurrentChallengeData.Timelimit;
			}
			
			// update challenge mode stars (only if they're bound)
			if (completedStar != null && coinStar != null && timeStar != null)
			{
				ChallengeLevelStatusXML.LevelCompletionData scoreData = Config.User.ChallengeLevels.GetLevelCompletionData(CurrentChallengeData.CurrentLevel.Name);
				if (scoreData != null)
				{
					completedStar.color = scoreData.Completed ? completedColour : uncompletedColour;
					coinStar.color = scoreData.CoinsChallenge ? completedColour : uncompletedColour;
					timeStar.color = scoreData.TimeChallenge ? completedColour : uncompletedColour;

					if (bestTimeText != null)
					{
						bestTimeText.text = LocalisationManager.GetLocalisedString("level_details_challenge_best_time") + "<color=#555555>:</color> <color=#ffffff>" + scoreData.BestTime.ToString("0.00") + "</color>";
					}

				}
				else
				{
					completedStar.color = uncompletedColour;
					coinStar.color = uncompletedColour;
					timeStar.color = uncompletedColour;

					if (bestTimeText != null)
					{
						bestTimeText.text = LocalisationManager.GetLocalisedString("level_details_challenge_best_time") + "<color=#555555>:</color> <color=#ffffff>--.--</color>";
					}
				}
			}
			
			// update time values regardless of mode baviour
			UpdateText(-1, targetTime);
		}

		/// <summary>
		/// Updates the text of the UI based on a given time
		/// </summary>
		/// <param name="time">The current time of the character in game to display on the UI</param>
		/// <param name="targetTime">The time required to be completed before the character in order for the challenge mode to be completed</param>
		private void UpdateText(float time, float targetTime)
		{
			if (timeText != null)
			{
				timeText.text = (time < 0 ? "--.--" : time.ToString("0.00")) + "<color=#555555> / </color><color=#ffffff>" + targetTime.ToString("0.00") + "</color>";
			}
		}

		protected void Update()
		{
			// timer enabled is turned on and off when switching game modes (and when the editor exits)
			if (timerEnabled)
			{
				// as the timer in the gamestate updates, then we update the UI
				UpdateText(gameState.GetTime(), targetTime);
			}
		}
	}
}
