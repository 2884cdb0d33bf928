/*
 * Gives each tree a random facing, then uses DOTween to tilt it endlessly back and forth by up to
 * 3 degrees on X and Z, over 5 to 7 seconds per swing.
 */
using UnityEngine;
using DG.Tweening;

namespace com.lordelix.TIAD {
    public class TreeEffect : MonoBehaviour {
        Transform localTransform;

        void Start() {
            localTransform = GetComponent<Transform>();
            localTransform.Rotate(0, Random.Range(0f, 360f), 0);

            // SetRelative adds the tilt to the random facing instead of rotating toward an
            // absolute target.
            localTransform.DORotate(new Vector3(Random.Range(-3f, 3f), 0, Random.Range(-3f, 3f)), Random.Range(5f, 7f), RotateMode.Fast).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo).SetRelative();
        }
    }
}
