using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace com.lordelix.TIAD
{
	/// <summary>
	/// Tutorial tips: a text shown for a few seconds when the user has tutorials on.
	/// </summary>
	public class TutorialSystem : MonoBehaviour
	{
		public enum TutorialEnum
		{
			Lobby,
			LobbyMulti,
			BuildGameState,
			GainedSuperTrap,
			SuperTrapDescription,
			LocalMultiplayerHiddenTrapPlacement,
			CharacterGameState,
			GameScoring
		}

		private static TutorialSystem instance;

		public static TutorialSystem Instance
		{
			get { return instance; }
		}

		[SerializeField]
		private Text tutorialText;

		[SerializeField]
		private float showTime = 6f;

		private void Awake()
		{
			instance = this;
			tutorialText.gameObject.SetActive(false);
		}

		public void ShowTutorial(TutorialEnum tutorial)
		{
			if (!Config.User.Misc.TutorialsEnabled)
			{
				return;
			}
			// Keys are snake case: GainedSuperTrap gives tutorial_gained_super_trap.
			tutorialText.text = LocalisationManager.GetLocalisedString(
				"tutorial_" + LocalisationManager.ToKey(tutorial));
			StopAllCoroutines();
			StartCoroutine(Show());
		}

		private IEnumerator Show()
		{
			tutorialText.gameObject.SetActive(true);
			yield return new WaitForSeconds(showTime);
			tutorialText.gameObject.SetActive(false);
		}
	}
}
