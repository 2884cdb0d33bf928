/*
 * Colours one score image with the filled or unfilled colour set in the inspector, according to
 * the flag passed in.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.lordelix.TIAD.UI
{
	public class InfoPanelScore : MonoBehaviour
	{
		[SerializeField]
		private Image image;

		[SerializeField]
		private Color filledColour;

		[SerializeField]
		private Color unfilledColour;

		public void SetFilled(bool filled)
		{
			image.color = ((!filled) ? unfilledColour : filledColour);
		}
	}
}
