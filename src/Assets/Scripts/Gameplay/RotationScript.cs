/*
 * Spins this object by rotation degrees per second, with speed scaled by 1 minus sin(time) times
 * variety; variety 0.5 varies it between 0.5 and 1.5 times.
 */
using UnityEngine;

namespace com.lordelix.TIAD
{
  public class RotationScript : MonoBehaviour
  {
    [SerializeField]
    private Vector3 rotation;

    [SerializeField]
    private float variety;

    private Transform localTransform;

    private void Start()
    {
      localTransform = transform;
    }

    void Update()
    {
      localTransform.Rotate(rotation * Time.deltaTime * ( 1 - Mathf.Sin(Time.time) * variety ));
    }
  }
}
