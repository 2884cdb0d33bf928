/*
 * Runs a floor tile that stays flat, scaled to nothing in x and z, until it is stepped on. It then
 * grows to full size. UnTrigger sends an RPC to all clients that shrinks it again after one
 * second. While it is open, InternalCanTrigger blocks any new trigger. A hidden trap placed by an
 * owner with game authority in online play stays visible for a second before it hides; in every
 * other case it starts hidden.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace com.lordelix.TIAD
{
    public class SecretPlatformTrap : BaseFloorTrap
    {
        [SerializeField] protected float moveTime = 0.3f;

        [SerializeField] protected Transform floorTransform;
        [SerializeField] protected Collider trapCollider;

        [SerializeField] private AudioSource appearSound;
        [SerializeField] private AudioSource disappearSound;

        /// <summary>
        /// Both scales keep y at 0.2, so hiding shrinks only the footprint of the floor.
        /// </summary>
        private Vector3 fullScale = new Vector3(1.0f, 0.20f, 1.0f);
        private Vector3 hiddenScale = new Vector3(0.0f, 0.20f, 0.0f);

        private bool open = false;

        protected override void FloorTrapTriggered()
        {
            base.FloorTrapTriggered();

            OnFloorTrapOpened();
        }

        protected override bool InternalCanTrigger()
        {
            return !open;
        }

        public override void UnTrigger()
        {
            photonView.RPC("RpcHideFloor", PhotonTargets.All);
        }
        
        public void OnFloorTrapOpened()
        {
            ShowFloor();
        }

        protected override void TrapReset()
        {
            base.TrapReset();

            floorTransform.localScale = hiddenScale;
        }

        [PunRPC]
        private void RpcHideFloor()
        {
            StopAllCoroutines();
            
            StartCoroutine(HideFloor());
        }

        private void ShowFloor()
        {
            // Cancels a pending HideFloor, so a late hide cannot shrink the floor that is now
            // appearing.
            StopAllCoroutines();

            open = true;

            // Kills any unfinished scale tween so it does not fight the new one.
            DOTween.Kill(floorTransform);

            floorTransform.DOScale(fullScale, moveTime);

            if(appearSound)
            {
                appearSound.Play();
            }
        }

        private IEnumerator HideFloor()
        {
            // Until this delay ends, open stays true and the trap cannot be triggered again.
            yield return new WaitForSeconds(1.0f);
            
            open = false;
            
            DOTween.Kill(floorTransform);

            floorTransform.DOScale(hiddenScale, moveTime);

            if(disappearSound)
            {
                disappearSound.Play();
            }
        }

        protected override void OnTrapPlaced()
        {
            base.OnTrapPlaced();

            if(trapData.Hidden)
            {
                if(Owner != null && Owner.HasGameAuthority() && !GameController.IsLocalMultiplayer)
                {
                    StartCoroutine(HideFloor());
                }
                else
                {
                    floorTransform.localScale = hiddenScale;
                }
            }
        }

        public override void RemoveTrap(bool replaceFloor = false, bool animate = true)
        {
            // Always passes false for replaceFloor, whatever the caller asked for.
            base.RemoveTrap(false, animate);
        }
    }
}
