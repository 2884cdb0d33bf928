/*
 * At Start, scatters random grass and occasional flower prefabs over this object under a new
 * kinematic Foliage child. The work is skipped when the game controller is in editor mode or the
 * quality level is 0 or 1.
 */
using UnityEngine;

namespace com.lordelix.TIAD
{
  public class Foliage : MonoBehaviour
  {
    [SerializeField]
    private GameObject[] grassPrefabs;

    [SerializeField]
    private GameObject[] flowerPrefabs;

    [SerializeField]
    private int minCount = 8, maxCount = 20;

    private void Start()
    {
      if(GameController.Instance != null && GameController.Instance.IsEditor)
      {
        return;
      }

      if(QualitySettings.GetQualityLevel() > 1)
      {
        GenerateFoliage();
      }
    }

    private void GenerateFoliage()
    {
      GameObject foliageBase = new GameObject("Foliage");
      foliageBase.tag = Tags.Foliage;
      Rigidbody foliageRB = foliageBase.AddComponent<Rigidbody>();
      foliageRB.isKinematic = true;
      foliageRB.useGravity = false;

      foliageBase.transform.SetParent(transform);
      foliageBase.transform.localPosition = Vector3.zero;

      // Integer Random.Range excludes the maximum, so the defaults 8 and 20 yield 8 to 19 plants.
      int startingCount = UnityEngine.Random.Range(minCount, maxCount);

      for(int i = 0; i < startingCount; i++)
      {
        float floralVariance = UnityEngine.Random.Range(0f, 1f);
        GameObject newObject = null;
        
        // A draw above 0.9 picks a flower, roughly one plant in ten, unless no flower prefabs are
        // set.
        if (floralVariance > 0.9f && flowerPrefabs.Length > 0)
        {
          newObject = flowerPrefabs[UnityEngine.Random.Range(0, flowerPrefabs.Length)];
        }
        else
        {
          newObject = grassPrefabs[UnityEngine.Random.Range(0, grassPrefabs.Length)];
        }

        // Offsets stay within ±0.45 horizontally and 0.45–0.5 upward from this object's world
        // position.
        Vector3 pos = transform.position;
        pos.x += UnityEngine.Random.Range(-0.45f, 0.45f);
        pos.y += UnityEngine.Random.Range(0.45f, 0.5f);
        pos.z += UnityEngine.Random.Range(-0.45f, 0.45f);

        Quaternion rot = Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0);

        GameObject instance = GameObject.Instantiate(newObject, pos, rot);
        // Parented after spawning, so the world position and yaw chosen above are kept.
        instance.transform.SetParent(foliageBase.transform);

        float scalar = UnityEngine.Random.Range(7f, 12f);

        instance.transform.localScale = new Vector3(scalar, scalar, scalar);
      }
    }
  }
}
