using UnityEngine;

namespace com.lordelix.TIAD
{
	/// <summary>
	/// When starting the in game scene, this script checks to see if you are in
	/// challenge mode - if you're not - it deletes this object.
	/// </summary>
	public class ChallengeModeUI : MonoBehaviour
	{
		protected void Start()
		{
			if (!GameController.Instance.IsChallengeMode)
			{
				Destroy(gameObject);
				return;
			}
		}
	}
}
