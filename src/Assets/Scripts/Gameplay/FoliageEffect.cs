/*
 * Tilts this plant randomly when a character's collider enters its trigger, then eases it back to
 * its starting rotation.
 */
using UnityEngine;
using DG.Tweening;

namespace com.lordelix.TIAD
{
  public class FoliageEffect : MonoBehaviour
  {
    private Transform localTransform;
    private Vector3 startingRotation;

    private void Start()
    {
      localTransform = GetComponent<Transform>();
      startingRotation = localTransform.localRotation.eulerAngles;
    }

    private void OnTriggerEnter(Collider other)
    {
      if(other.attachedRigidbody != null && Tags.IsCharacter(other.attachedRigidbody.gameObject))
      {
        localTransform.DOKill(false);
        // Tilts start from the rotation saved at Start, so repeated hits never add up: up to 25
        // degrees on x and z over 0.45 s, then a 4 s return.
        Vector3 rot = startingRotation;
        rot += new Vector3(UnityEngine.Random.Range(-25f, 25f), 0, UnityEngine.Random.Range(-25f, 25f));
        localTransform.DOLocalRotate(rot, 0.45f, RotateMode.Fast).SetEase(Ease.OutElastic).OnComplete(DoReturnTween);
      }
    }

    private void DoReturnTween()
    {
      localTransform.DOLocalRotate(startingRotation, 4f, RotateMode.Fast).SetEase(Ease.InOutSine);
    }
  }
}
