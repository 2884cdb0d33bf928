/*
 * Drops the coin in from one rect height below its anchor, bouncing back into place over 0.3
 * seconds.
 */
using DG.Tweening;
using UnityEngine;

namespace com.lordelix.TIAD.UI
{
	public class InfoPanelCoin : MonoBehaviour
	{
		[SerializeField]
		private RectTransform coinTransform;

		public void PlayShowAnimation()
		{
			coinTransform.anchoredPosition = new Vector2(0f, 0f - coinTransform.rect.height);
			coinTransform.DOAnchorPos(Vector2.zero, 0.3f).SetEase(Ease.OutBounce);
		}
	}
}
