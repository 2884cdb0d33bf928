/*
 * Sinks a floor tile and then shrinks it away when the floor trap fires, turning off its collider
 * and playing a sound once the drop ends. The steps wait for the base class's triggerDelay, then
 * dropTime, then moveTime. TrapReset cancels any running sequence and puts the tile back.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace com.lordelix.TIAD
{
    public class PitTrap : BaseFloorTrap
    {
        [SerializeField] protected float dropDownAmount = 0.035f;
        [SerializeField] protected float dropTime = 0.1f;
        [SerializeField] protected float moveTime = 0.3f;
        [SerializeField] protected Transform floorTransform;
        [SerializeField] protected AudioSource disappearSound;
        [SerializeField] protected Collider trapCollider;

        protected override void FloorTrapTriggered()
        {
            base.FloorTrapTriggered();

            StartCoroutine(TriggerCoroutine());
        }

        private IEnumerator TriggerCoroutine()
        {
            yield return new WaitForSeconds(triggerDelay);

            // Tweens to an absolute local Y of -dropDownAmount, not to an offset from the current
            // Y.
            floorTransform.DOLocalMoveY(-dropDownAmount, dropTime);
            
            yield return new WaitForSeconds(dropTime);
            
            OnFloorTrapOpened();
            
            floorTransform.DOScale(Vector3.zero, moveTime);

            yield return new WaitForSeconds(moveTime);
        }

        public virtual void OnFloorTrapOpened()
        {
            if(trapCollider != null)
            {
                trapCollider.enabled = false;   
            }

            if(disappearSound != null)
            {
                disappearSound.Play();
            }
        }

        protected override void TrapReset()
        {
            base.TrapReset();

            // Coroutines and tweens are stopped first so a pending sequence cannot turn off the
            // collider or move the tile after it has been restored.
            StopAllCoroutines();
            floorTransform.DOKill();

            floorTransform.localPosition = new Vector3(0, -0.4f, 0);
            floorTransform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

            if(trapCollider != null)
            {
                trapCollider.enabled = true;
            }
        }
    }
}
