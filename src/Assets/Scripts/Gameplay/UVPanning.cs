/*
 * Scrolls a texture offset on one of this renderer's materials each LateUpdate, either steadily at
 * uvAnimationRate or swinging back and forth when useSine is set.
 */
using UnityEngine;

namespace com.lordelix.TIAD
{
  public class UVPanning : MonoBehaviour
  {
    public Vector2 uvAnimationRate = new Vector2(1.0f, 0.0f);
    public string textureName = "_MainTex";
    public int materialIndex;

    private Renderer localRenderer;
    private Vector2 uvOffset = Vector2.zero;

    [SerializeField]
    private bool useSine;

    [SerializeField]
    private float sineScale = 1f;

    // Use this for initialization
    void Start()
    {
      localRenderer = GetComponent<Renderer>();

      // A random start offset of 0–2 per axis keeps copies out of step.
      uvOffset += new Vector2(UnityEngine.Random.Range(0f, 2f), UnityEngine.Random.Range(0f, 2f));
    }

    void LateUpdate()
    {
      if(useSine)
      {
        uvOffset += (uvAnimationRate * Time.deltaTime) * Mathf.Sin(Time.time * sineScale);
      }
      else
      {
        uvOffset += (uvAnimationRate * Time.deltaTime);
      }

      // The offset keeps advancing while the renderer is off; only the write is skipped.
      if(localRenderer.enabled)
      {
        localRenderer.materials[materialIndex].SetTextureOffset(textureName, uvOffset);
      }
    }
  }
}
