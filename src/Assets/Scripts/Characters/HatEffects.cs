/*
 * Makes a hat float once when it lands in liquid. Physics is paused while a tween lifts the hat to
 * the liquid's top surface and then slowly lowers it, Update adds a sine bob for the same
 * duration, and physics resumes when the tween completes. ResetHat cancels the tweens and rearms
 * the effect.
 */
using UnityEngine;
using DG.Tweening;

namespace com.lordelix.TIAD
{
    public class HatEffects : MonoBehaviour, IHatEventsHandler
    {

        [SerializeField]
        private Rigidbody hatRigidbody;

        private bool floating = false;
        private bool hasFloated = false;
        [SerializeField]
        private Vector3 floatingMovement;
        [SerializeField]
        private float floatSpeed;
        [SerializeField]
        private float floatMaxTime;
        private float floatingTimer;

        private Sequence hatSequence;

        public void ResetHat()
        {
            hasFloated = floating = false;
            transform.DOKill();
            if (hatSequence != null)
            {
                hatSequence.Kill();
            }
        }

        /// <summary>
        /// hasFloated limits this to one float per reset. The surface height is the liquid's y plus
        /// half its box height times its y scale: y 0, size.y 2 and scale.y 0.5 give 0.5.
        /// </summary>
        public void OnHitLiquid(GameObject liquid)
        {
            if (hasFloated)
            {
                return;
            }
            floatingTimer = 0f;
            // Kinematic so gravity does not pull against the tween; the OnComplete callback turns
            // physics back on.
            hatRigidbody.isKinematic = true;

            BoxCollider liquidBox = liquid.GetComponent<BoxCollider>();
            Vector3 hatPos = liquid.transform.position;
            hatPos.y += (0.5f * liquidBox.size.y) * liquid.transform.localScale.y;

            hatSequence = DOTween.Sequence();
            hatSequence.Append(transform.DOMoveY(hatPos.y, 0.65f).SetEase(Ease.OutBack));
            // Sinks 0.01 units relative to the surface over floatMaxTime, the same span Update
            // keeps bobbing.
            hatSequence.Append(transform.DOMoveY(-0.01f, floatMaxTime).SetEase(Ease.InBack).SetRelative(true));
            hatSequence.OnComplete(() =>
            {
                hatRigidbody.isKinematic = false;
            });
            hasFloated = floating = true;
        }

        private void OnDestroy()
        {
            transform.DOKill();
        }

        private void Update()
        {
            if (floating)
            {
                floatingTimer += Time.deltaTime;
                transform.Translate(floatingMovement * Mathf.Sin(Time.time * floatSpeed) * Time.deltaTime);

                if (floatingTimer > floatMaxTime)
                {
                    floating = false;
                }
            }
        }
    }
}
