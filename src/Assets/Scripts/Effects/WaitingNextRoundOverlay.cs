/*
 * Static switch for a panel on a scene object that is found lazily with FindObjectOfType.
 * SetShowing does nothing when no active copy exists, and only the panel is toggled, so the
 * finder, which sees active objects only, keeps working.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.lordelix.TIAD
{
  public class WaitingNextRoundOverlay : MonoBehaviour
  {
    private static WaitingNextRoundOverlay instance;

    [SerializeField]
    private GameObject panel;

    private static WaitingNextRoundOverlay Instance
    {
      get
      {
        if(instance == null)
        {
          instance = FindObjectOfType<WaitingNextRoundOverlay>();
        }
        return instance;
      }
    }

    private void SetShowingInternal(bool showing)
    {
      panel.SetActive(showing);
    }

    public static void SetShowing(bool showing)
    {
      if(Instance != null)
      {
        Instance.SetShowingInternal(showing);
      }
    }
  }
}
