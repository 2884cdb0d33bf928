/*
 * Draws an elbowed line from the top of a player's UI panel to that player's screen position, with
 * a square highlight box at the player's end. UpdateLine creates the line and box lazily and fully
 * transparent, then redraws them each call. EnableLine fades both in over 1 s, and DisableLine
 * fades them out over 2.5 s and then hides them. A static counter staggers each new line's
 * vertical rise through 50, 57.5, 65 and 72.5, then wraps back to 50.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Vectrosity;

namespace com.lordelix.TIAD.UI
{
	public class PlayerIdentifierLine : MonoBehaviour
	{
		private static float nextYOffset = 50f;

		private VectorLine lineRendering;

		private Image highlightImage;

		private float yOffset;

		private Vector3 targetWorldPosition;

		private void CreateLine(Color lineRenderingColor)
		{
			List<Vector2> vectorLine = new List<Vector2>
			{
				Vector2.zero,
				Vector2.zero,
				Vector2.zero,
				Vector2.zero
			};
			// The four points are the panel top, an elbow above it, an elbow level with that above
			// the player, and the edge of the box; UpdateLine fills them in.
			lineRendering = new VectorLine("Player Identifer Line", vectorLine, null, 4.25f, LineType.Continuous, Joins.Fill);
			lineRendering.color = lineRenderingColor;
			// A sorting order of -100 draws the line canvas behind canvases that use a higher
			// order.
			VectorLine.canvas.sortingOrder = -100;
			yOffset = nextYOffset;
			nextYOffset += 7.5f;
			if (nextYOffset >= 75f)
			{
				nextYOffset = 50f;
			}
			// The box is created without a parent; UpdateLine moves it under the line's parent on
			// its first draw.
			GameObject gameObject = new GameObject("Player Selection Box");
			RectTransform rectTransform = gameObject.AddComponent<RectTransform>();
			rectTransform.sizeDelta = new Vector2(42.5f, 42.5f);
			highlightImage = gameObject.AddComponent<Image>();
			highlightImage.sprite = Resources.Load<Sprite>("Images/TrapSelect");
			highlightImage.color = lineRenderingColor;
		}

		private void OnDestroy()
		{
			if (lineRendering != null && lineRendering.rectTransform != null && lineRendering.rectTransform.gameObject != null)
			{
				// The line's GameObject is separate from this component, so it is destroyed
				// explicitly.
				UnityEngine.Object.Destroy(lineRendering.rectTransform.gameObject);
			}
			if (highlightImage != null)
			{
				UnityEngine.Object.Destroy(highlightImage.gameObject);
			}
		}

		public void UpdateLine(Transform attachedPlayerTransform, PlayerInfoPanel playerPanel, Color lineRenderingColor)
		{
			if (lineRendering == null)
			{
				// The line and box start invisible, so nothing shows until EnableLine fades them
				// in.
				Color color = lineRenderingColor;
				color.a = 0f;
				CreateLine(color);
			}
			// The target is only updated while the player is active, so a hidden player keeps the
			// line pointing at the last known position.
			if (attachedPlayerTransform != null && attachedPlayerTransform.gameObject.activeSelf)
			{
				targetWorldPosition = attachedPlayerTransform.transform.position;
			}
			if (attachedPlayerTransform != null)
			{
				Vector2 playerScreenPosition = RectTransformUtility.WorldToScreenPoint(Camera.main, targetWorldPosition);
				Vector2 panelTopPosition = playerPanel.transform.position;
				// Half the panel's scaled height is added to its pivot position, which reaches the
				// top edge when the pivot is centred. For example, a height of 100 at scale 0.5
				// adds 25.
				panelTopPosition.y += (playerPanel.transform as RectTransform).rect.height * 0.5f * playerPanel.transform.lossyScale.y;
				UpdateLine(panelTopPosition, playerScreenPosition);
			}
		}

		public void EnableLine()
		{
			float fadeTime = 1f;
			if (lineRendering != null)
			{
				Color color = lineRendering.color;
				color.a = 1f;
				// This kills the fade-out tween that DisableLine tagged with SetId(lineRendering),
				// so its OnComplete cannot hide the line during the fade-in.
				DOTween.Kill(lineRendering);
				lineRendering.rectTransform.gameObject.SetActive(true);
				DOTween.To(() => lineRendering.color, delegate(Color x)
				{
					lineRendering.color = x;
				}, color, fadeTime);
			}
			if (highlightImage != null)
			{
				// DOKill stops a pending fade-out on the box, so its OnComplete cannot deactivate
				// the box after it is re-enabled.
				highlightImage.DOKill();
				highlightImage.gameObject.SetActive(true);
				highlightImage.DOFade(1f, fadeTime);
			}
		}

		public void DisableLine()
		{
			float time = 2.5f;
			if (lineRendering != null)
			{
				Color color = lineRendering.color;
				color.a = 0f;
				DOTween.To(() => lineRendering.color, delegate(Color x)
				{
					lineRendering.color = x;
				}, color, time).SetId(lineRendering).OnComplete(delegate
				{
					lineRendering.rectTransform.gameObject.SetActive(false);
				});
			}
			if (highlightImage != null)
			{
				highlightImage.DOFade(0f, time).OnComplete(delegate
				{
					if (highlightImage != null && highlightImage.gameObject != null)
					{
						highlightImage.gameObject.SetActive(false);
					}
				});
			}
		}

		private void UpdateLine(Vector3 uiPosition, Vector3 endPosition)
		{
			Vector2 start = uiPosition;
			Vector2 end = endPosition;
			Vector2 startElbow = start;
			startElbow.y = start.y + yOffset;
			Vector2 endElbow = end;
			endElbow.y = startElbow.y;
			Vector2 boxEdge = end;
			// The last point is pulled 0.475 of the box height toward the elbow, so the line stops
			// at the box's near edge. A 42.5 high box moves the point about 20.2 units up when the
			// player is below the elbow, and down otherwise.
			if (end.y < startElbow.y)
			{
				boxEdge.y += highlightImage.rectTransform.rect.height * 0.475f;
			}
			else
			{
				boxEdge.y -= highlightImage.rectTransform.rect.height * 0.475f;
			}
			if (lineRendering != null)
			{
				lineRendering.points2[0] = start;
				lineRendering.points2[1] = startElbow;
				lineRendering.points2[2] = endElbow;
				lineRendering.points2[3] = boxEdge;
				lineRendering.Draw();
			}
			if (highlightImage != null)
			{
				if (highlightImage.transform.parent == null)
				{
					// On the first draw, the box is moved under the line's parent so it renders
					// beside the line.
					highlightImage.transform.SetParent(lineRendering.rectTransform.parent);
				}
				highlightImage.rectTransform.transform.position = endPosition;
			}
		}
	}
}
