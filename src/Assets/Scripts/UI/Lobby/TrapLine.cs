/*
 * Draws a four-point screen-space Vectrosity line from a trap button to a build object's on-screen
 * position, with a square highlight image at its end. The public UpdateLine creates the line and
 * highlight on first use, follows the object's world position (raised by 0.25) while it is active,
 * and projects that position through Camera.main. It then moves the start point to the button's
 * top or bottom edge. The private overload lays out the elbow path and places the highlight.
 * EnableLine and DisableLine toggle both objects, and a null build object hides them.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Vectrosity;

namespace com.lordelix.TIAD.UI
{
    public class TrapLine : MonoBehaviour
    {
        private VectorLine lineRendering;
        private UnityEngine.UI.Image highlightImage;
        /// <summary>
        /// Keeps the last position seen while the object was active, so an inactive object leaves
        /// the line pointing at that spot.
        /// </summary>
        private Vector3 targetWorldPosition;
        /// <summary>
        /// Screen-space distance from the button edge to the horizontal segment.
        /// </summary>
        public float offset = 75.0f;
        private void CreateLine(Color lineRenderingColor)
        {
            List<Vector2> linePoints = new List<Vector2>() { Vector2.zero, Vector2.zero, Vector2.zero, Vector2.zero };
            lineRendering = new VectorLine("Trap Line", linePoints, null, 3.25f, LineType.Continuous, Joins.Fill);
            lineRendering.color = lineRenderingColor;
            // The sorting order is set on the VectorLine type's canvas, not on this line alone.
            VectorLine.canvas.sortingOrder = -100;

            // The highlight is created without a parent and is parented on its first layout in the
            // private UpdateLine.
            GameObject highlightObject = new GameObject("Trap Selection Box");
            RectTransform highlightRect = highlightObject.AddComponent<RectTransform>();
            highlightRect.sizeDelta = new Vector2(42.5f, 42.5f);
            highlightImage = highlightObject.AddComponent<UnityEngine.UI.Image>();
            highlightImage.sprite = Resources.Load<Sprite>("Images/TrapSelect");
            highlightImage.color = lineRenderingColor;
        }

        public void UpdateLine(BuildPlacementObject buildObject, TrapButton currentlyActiveButton, Color lineRenderingColor, bool isBottom)
        {
            if(lineRendering == null) {
                CreateLine(lineRenderingColor);
            }

            if(buildObject != null && buildObject.gameObject.activeSelf) {
                targetWorldPosition = buildObject.transform.position;
                targetWorldPosition.y += 0.25f;
            }

            if (buildObject != null) {
                var buildScreenPos = RectTransformUtility.WorldToScreenPoint(Camera.main, targetWorldPosition);
                var buttonscreenPos = (Vector2)currentlyActiveButton.transform.position;
                // Half the button's height in screen units, e.g. a rect height of 80 at a lossy
                // scale of 1.5 gives 60.
                var buttonHalfHeight = (currentlyActiveButton.transform as RectTransform).rect.height * 0.5f * currentlyActiveButton.transform.lossyScale.y;
                // With isBottom the start moves up to the button's top edge; otherwise it moves
                // down to the bottom edge.
                if(isBottom) {
                    buttonscreenPos.y += buttonHalfHeight;
                } else {
                    buttonscreenPos.y -= buttonHalfHeight;
                }

                UpdateLine(buttonscreenPos, buildScreenPos, isBottom);
                EnableLine();
            } else {
                DisableLine();
            }
        }

        public void EnableLine()
        {
            if(lineRendering != null) {
                lineRendering.rectTransform.gameObject.SetActive(true);
            }
            if(highlightImage != null) {
                highlightImage.gameObject.SetActive(true);
            }
        }

        public void DisableLine()
        {
            if(lineRendering != null) {
                lineRendering.rectTransform.gameObject.SetActive(false);
            }
            if(highlightImage != null) {
                highlightImage.gameObject.SetActive(false);
            }
        }

        private void UpdateLine(Vector3 uiPosition, Vector3 endPosition, bool isBottom = false)
        {
            Vector2 startPos = uiPosition;
            Vector2 endPos = endPosition;

            // The path runs vertically by offset, across to the target's x, then vertically to the
            // box edge. For example, with start (100, 200), isBottom, offset 75, end (400, 500)
            // and a box height of 42.5, the points are (100, 275), (400, 275) and (400, 479.8).
            Vector2 lineVertFirst = startPos;
            if(isBottom) {
                lineVertFirst.y = startPos.y + offset;
            } else {
                lineVertFirst.y = startPos.y - offset;

            }
            Vector2 lineVertSecond = endPos;
            lineVertSecond.y = lineVertFirst.y;
            Vector2 lineVertThird = endPos;
            // The last point stops 0.475 of the box height short on whichever side the line
            // arrives from, so it ends at the box edge.
            if(endPos.y < lineVertFirst.y) {
                lineVertThird.y += highlightImage.rectTransform.rect.height * 0.475f;
            } else {
                lineVertThird.y -= highlightImage.rectTransform.rect.height * 0.475f;
            }


            if(lineRendering != null) {
                // CreateLine builds the line with four points, so indices 0 to 3 exist.
                lineRendering.points2[0] = startPos;
                lineRendering.points2[1] = lineVertFirst;
                lineRendering.points2[2] = lineVertSecond;
                lineRendering.points2[3] = lineVertThird;

                lineRendering.Draw();
            }
            if(highlightImage != null) {
                if(highlightImage.transform.parent == null) {
                    // Shares the line's parent so the box is drawn on the same canvas, in the same
                    // screen coordinates.
                    highlightImage.transform.SetParent(lineRendering.rectTransform.parent);
                }
                highlightImage.rectTransform.position = endPosition;
            }
        }
    }
}
