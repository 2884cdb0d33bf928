/*
 * On mobile only, resizes this UI rect once at Start: its anchors around the scaleFromAnchor point
 * and its sizeDelta by rectScalar, and the min and preferred sizes of every LayoutElement on it
 * and its children by layoutElementScalar.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.lordelix.TIAD
{
  public class UIPlatformScaling : MonoBehaviour
  {
    [SerializeField]
    private Vector2 rectScalar = Vector2.one;

    [SerializeField]
    private Vector2 layoutElementScalar = Vector2.one;

    [SerializeField]
    private Vector2 scaleFromAnchor = new Vector2(0.5f, 0.5f);

    private void Start()
    {
      if(!Application.isMobilePlatform)
      {
        return;
      }

      RectTransform r = GetComponent<RectTransform>();
      ScaleAnchors(r);
      Vector2 s = r.sizeDelta;
      s.x *= rectScalar.x;
      s.y *= rectScalar.y;
      r.sizeDelta = s;

      LayoutElement[] elements = GetComponentsInChildren<LayoutElement>();
      foreach(LayoutElement e in elements)
      {
        e.minWidth *= layoutElementScalar.x;
        e.minHeight *= layoutElementScalar.y;
        e.preferredWidth *= layoutElementScalar.x;
        e.preferredHeight *= layoutElementScalar.y;
      }
    }

    /// <summary>
    /// Scales the anchor box about scaleFromAnchor: with anchors (0,0)-(1,1), scaleFromAnchor
    /// (0.5,0.5) and rectScalar (0.8,0.8), each corner's offset of 0.5 becomes 0.4, giving anchors
    /// (0.1,0.1)-(0.9,0.9).
    /// </summary>
    private void ScaleAnchors(RectTransform rectTransform)
    {
      Vector2 topCorner = rectTransform.anchorMax - scaleFromAnchor;
      Vector2 botCorner = rectTransform.anchorMin - scaleFromAnchor;
      topCorner.x *= rectScalar.x;
      topCorner.y *= rectScalar.y;
      botCorner.x *= rectScalar.x;
      botCorner.y *= rectScalar.y;

      rectTransform.anchorMax = scaleFromAnchor + topCorner;
      rectTransform.anchorMin = scaleFromAnchor + botCorner;
    }
  }
}
