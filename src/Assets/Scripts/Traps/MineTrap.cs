/*
 * Runs a mine with a short random fuse. The host picks the fuse and syncs it to clients through
 * Photon serialization. Trigger applies the trigger locally and sends an RPC to the other clients,
 * so each client runs ApplyTrigger once: this plays the sound, pops in the bomb model and restarts
 * the timer. Update advances the timer, and only the host, outside replay, calls Detonate once the
 * fuse runs out.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace com.lordelix.TIAD
{
    public class MineTrap : BaseBombTrap
    {
        [SerializeField] private AudioSource triggerSound;

        /// <summary>
        /// Keeps the default of one second on a client until the host's value arrives.
        /// </summary>
        private float fuseTime = 1.0f;

        private float timer;

        public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            base.OnPhotonSerializeView(stream, info);
            
            if(stream.isWriting)
            {
                // Runs after the base class data, and the read below must follow the same order.
                stream.SendNext(fuseTime);
            }
            else
            {
                fuseTime = (float) stream.ReceiveNext();
            }
        }

        protected override void Start()
        {
            base.Start();
            
            //For host
            //Shared data, randomise between rpcs, the value is then synced with all clients
            if(this.isServer())
            {
                fuseTime = UnityEngine.Random.Range(0.5f, 0.7f);
            }
        }

        public override void Trigger()
        {
            ApplyTrigger();
            
            photonView.RPC("RPCTriggerMine", PhotonTargets.Others);
        }

        [PunRPC]
        private void RPCTriggerMine()
        {
            ApplyTrigger();
        }

        private void ApplyTrigger()
        {
            base.Trigger();

            timer = 0.0f;

            triggerSound.Play();

            TriggerAnimation();
        }

        private void TriggerAnimation()
        {
            bombModel.gameObject.SetActive(true);
            bombModel.localScale = Vector3.zero;
            // Grows the bomb from nothing to a scale of 0.05 over a quarter second with a bounce.
            bombModel.DOScale(0.05f, 0.25f).SetEase(Ease.OutBounce);
        }

        public override void OnResetTrap()
        {
            base.OnResetTrap();

            bombModel.gameObject.SetActive(false);

            timer = 0.0f;
        }

        protected void Update()
        {
            if(triggered)
            {
                float prevTimer = timer;
                int countdown = Mathf.CeilToInt(fuseTime - timer);

                timer += Time.deltaTime;

                if(this.isServer() && !GameController.Instance.IsReplayState())
                {
                    // Fires only on the frame the timer crosses the fuse: with a fuse of 0.6,
                    // going from 0.58 to 0.61 detonates, while later frames fail the prevTimer
                    // check.
                    if(timer > fuseTime && prevTimer <= fuseTime && !detonated && !explosionQueued)
                    {
                        Detonate();
                    }
                }
            }
        }
    }
}
