/*
 * Makes an NPC stand idle until a player enters its VisionArea. It then charges straight along its
 * facing for up to seven tiles, spear lowered and killzone active, stopping early at anything but
 * floor or a wall trap. The state goes Idle, Charging, Done and returns to Idle only when the
 * component is re-enabled.
 */
using UnityEngine;
using DG.Tweening;

namespace com.lordelix.TIAD
{
    public class LineChargerNPCInput : BaseNPCInput
    {
        public enum State
        {
            Idle,
            Charging,
            Done,
        }

        [SerializeField]
        VisionArea visionArea;

        [SerializeField]
        Transform spearTransform;

        [SerializeField]
        ParticleSystem exclamationParticle;

        [SerializeField]
        AudioSourceController chargeSounds;

        [SerializeField]
        GameObject killzone;

        [SerializeField]
        Vector3 spearRaisedAngle = new Vector3(0, 0, 125);

        /// <summary>
        /// Done is terminal: ProcessInput then returns null and the base loop keeps polling without
        /// moving.
        /// </summary>
        State currentState;
        
        int chargeDistance;
        int currentChargeCount;
        
        void Start()
        {
            // Subscribed in Start, which runs once, so re-enabling adds no duplicate handler.
            visionArea.OnPlayerEnteredVision += OnPlayerEnteredVision;
            killzone.SetActive(false);
        }

        protected override void OnEnable()
        {
            currentState = State.Idle;
            
            // Cancels a spear tween still running from an earlier charge so it cannot overwrite
            // the reset rotation below.
            DOTween.Kill(spearTransform);
            
            killzone.SetActive(false);
            spearTransform.localRotation = Quaternion.Euler(spearRaisedAngle);
            
            base.OnEnable();
        }

        void OnPlayerEnteredVision(GameObject player)
        {
            switch (currentState)
            {
                case State.Idle:
                    currentState = State.Charging;
                    
                    chargeDistance = 7;
                    currentChargeCount = 0;
                    
                    exclamationParticle.Play();
                    chargeSounds.Play();
                    killzone.SetActive(true);
                    
                    // Restarts the base wait so the first charge step comes delayTime after the
                    // sighting.
                    StartProcessingRoutine();
                    
                    spearTransform.DOLocalRotate(Vector3.zero, 0.3f).SetEase(Ease.InBounce);
                    
                    break;
            }
        }

        float GetOrthDistance(Transform playerTransform)
        {
            float xDist = Mathf.Abs(transform.position.x - playerTransform.position.x);
            float yDist = Mathf.Abs(transform.position.z - playerTransform.position.z);

            // Largest axis gap on the ground plane, e.g. gaps of 3 on x and 5 on z give 5.
            return Mathf.Max(xDist, yDist);
        }

        protected override CharacterMoveDirection? ProcessInput()
        {
            if (currentState == State.Charging)
            {
                TileStatus tileAhead = GetTileAhead();

                // With chargeDistance 7, calls one to seven each step forward, and the eighth call
                // ends the charge.
                if (currentChargeCount < chargeDistance)
                {
                    if (tileAhead == TileStatus.Floor || tileAhead == TileStatus.WallTrap)
                    {
                        currentChargeCount++;

                        return GetDirectionFromRotation();
                    }
                }
                
                currentState = State.Done;
                killzone.SetActive(false);
                spearTransform.DOLocalRotate(spearRaisedAngle, 0.3f).SetEase(Ease.OutBounce);
            }

            return null;
        }
    }
}
