/*
 * On Awake, puts a copy of the prefab in this object's place, with its pose and parent, then
 * destroys this object.
 */
using UnityEngine;

namespace com.lordelix.TIAD
{
  public class ReplaceWithPrefab : MonoBehaviour
  {
    [SerializeField]
    private GameObject prefab;

    private void Awake()
    {
      GameObject instance = GameObject.Instantiate(prefab, transform.position, transform.rotation);
      instance.transform.SetParent(transform.parent);
      Destroy(gameObject);
    }
  }
}
