/*
 * In Awake, applies each qualityConfig entry whose index equals the current quality level. An
 * entry enables or disables the listed behaviours; when the entry is off and
 * destroyInsteadOfDisable is set, it destroys them instead, and the whole object too if
 * disableGameObject is set.
 */
using System;
using UnityEngine;

namespace com.lordelix.TIAD
{
  public class QualityDisable : MonoBehaviour
  {
    [SerializeField]
    private Behaviour[] components;

    [SerializeField]
    private bool disableGameObject;

    [SerializeField]
    private bool destroyInsteadOfDisable = false;

    [SerializeField]
    private QualityConfig[] qualityConfig;

    [Serializable]
    public struct QualityConfig
    {
      public int qualityIndex;
      public bool enabled;
    }

    public void Awake()
    {
      int currentQuality = QualitySettings.GetQualityLevel();

      foreach(QualityConfig config in qualityConfig)
      {
        // Several matching entries are applied in order, so the last one wins.
        if(config.qualityIndex == currentQuality)
        {
          SetToConfig(config);  
        }
      }
    }

    private void SetToConfig(QualityConfig config)
    {
      if(disableGameObject && !config.enabled)
      {
        if(destroyInsteadOfDisable)
        {
          Destroy(gameObject);
        }
        else
        {
          gameObject.SetActive(false);
        }
      }

      foreach(Behaviour component in components)
      {
        // Destroy is deferred to the end of the frame, so this loop still runs after the whole
        // object was destroyed above.
        if(destroyInsteadOfDisable && !config.enabled)
        {
          Destroy(component);
        }
        else
        {
          component.enabled = config.enabled;
        }
      }
    }
  }
}
