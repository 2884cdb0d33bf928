/*
 * Bobs this object up and down forever with a DOTween yoyo loop between its starting local
 * position and a point amplitude above it.
 */
using UnityEngine;
using DG.Tweening;

namespace com.lordelix.TIAD
{
  public class BounceScript : MonoBehaviour
  {
    [SerializeField]
    private float amplitude;

    [SerializeField]
    private float frequency;

    private Vector3 startingPos;

    private void OnEnable()
    {
      if(startingPos == Vector3.zero)
      {
        startingPos = transform.localPosition;
      }

      transform.DOKill(false);

      transform.localPosition = startingPos;

      // Each leg lasts 1/frequency seconds: frequency 2 gives 0.5 s up and 0.5 s down.
      transform.DOLocalMoveY(startingPos.y + amplitude, 1f/frequency).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
    }
  }
}
