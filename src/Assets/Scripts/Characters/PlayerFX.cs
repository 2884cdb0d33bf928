/*
 * Plays a character's visual and audio effects in response to state callbacks. The torch turns off
 * on kill and back on at respawn. Blood and hit sounds are throttled by a random delay. An ice
 * block grows and shrinks for freeze and unfreeze, particles toggle for slow and fast, and a
 * shield fades with a flash sequence. Dismemberment relies on a hidden container of physics copies
 * of the limbs: Start builds it, ApplyDismemberment detaches and shows it, and OnRespawn puts it
 * back. Tweens on the ice block and shield material are killed before new ones start, so competing
 * animations do not overwrite each other.
 */
using DG.Tweening;
using UnityEngine;
using System.Collections.Generic;
using com.lordelix.TIAD;

namespace com.lordelix.TIAD {
    public class PlayerFX : MonoBehaviour, ICharacterStateHandler, ICharacterMoveListenerHandler, ICharacterFreezeHandler, ICharacterSlowHandler, ICharacterFastHandler, ICharacterDismemberHandler, ICharacterShieldedHandler {

        /// <summary>
        /// Base local scale of the shield; SetShielded restores it, and FlashShield pulses to 1.25
        /// times it and back.
        /// </summary>
        private Vector3 shieldScale = new Vector3(4f, 6.138f, 4f);

        [SerializeField]
        private ParticleSystem bloodParticle;
        [SerializeField]
        private AudioSourceController footstep;
        [SerializeField]
        private AudioSourceController hitImpacts;
        [SerializeField]
        private AudioSourceController freezeSounds;
        [SerializeField]
        private Light torchLight;
        [SerializeField]
        private Transform torchTransform;
        /// <summary>
        /// Captured in Start so SetTorchEnable can tween back to it after scaling to zero; it stays
        /// zero if torchTransform is unassigned.
        /// </summary>
        private Vector3 torchStartSize;
        [SerializeField]
        private ParticleSystem torchParticle;
        [SerializeField]
        private Transform iceBlock;
        [SerializeField]
        private ParticleSystem frozenParticles;
        [SerializeField]
        private ParticleSystem slowParticles;
        [SerializeField]
        private AudioSourceController slowSounds;
        [SerializeField]
        private AudioSourceController slowEndSounds;
        [SerializeField]
        private ParticleSystem speedParticles;
        [SerializeField]
        private MeshRenderer shieldRenderer;
        [SerializeField]
        private AudioSourceController shieldSounds;
        [SerializeField]
        private AudioSourceController shieldEndSounds;
        [SerializeField]
        private AudioSourceController shieldHitSounds;

        /// <summary>
        /// BleedFX only plays when more than nextBleedDelay seconds have passed since this time;
        /// the first gap is 0.75 s, and later gaps are rerolled between 0.3 and 1 s.
        /// </summary>
        private float lastBleedTime;
        private float nextBleedDelay = 0.75f;

        /// <summary>
        /// Kept so a new flash can kill the one still running before rebuilding it.
        /// </summary>
        private Sequence shieldTweenSequence;

        void Start() {
            if (torchTransform != null) {
                torchStartSize = torchTransform.localScale;
            }

            // The ice block starts flat on Z so the freeze tween can grow it to a depth of 1;
            // OnRespawn restores this same state.
            iceBlock.localScale = new Vector3(1f, 1f, 0f);

            // Builds the limb copies up front so ApplyDismemberment only has to detach and show
            // them.
            ConfigureDismemberment();
        }

        public void IdleTick() {
        }

        public void MovementFinished() {
        }

        public void MovementStarted() {
            if (footstep) {
                footstep.Play();
            }
        }

        public void JumpingStarted() {
        }

        public void OnGameStart() {
        }

        public void OnGameEnd() {
        }

        public void OnKill() {
            SetTorchEnable(false);
        }

        void SetTorchEnable(bool enabled) {
            if (torchLight != null) {
                torchLight.enabled = enabled;
            }
            if (torchParticle != null) {
                // The emission module writes through to the particle system, so setting enabled on
                // this local value changes the torch effect.
                ParticleSystem.EmissionModule emmissions = torchParticle.emission;
                emmissions.enabled = enabled;
            }
            if (torchTransform != null) {
                // Scales to zero over 0.2 s to hide the torch, or grows back to the size captured
                // in Start.
                torchTransform.DOScale(enabled ? torchStartSize : Vector3.zero, 0.2f);
            }
        }

        public void OnProjectileHit() {
            // No bleed action is sent while a replay is running.
            if (!GameController.Instance.IsReplayState()) {
                Actions.SendAction(new CharacterFXBleedAction(this));
            }
        }

        public void BleedFX() {
            // With lastBleedTime 10.0 and a delay of 0.75, a hit at 10.5 is ignored and a hit at
            // 10.8 plays, then a new delay is rolled.
            if (Time.time - lastBleedTime > nextBleedDelay) {
                if (bloodParticle != null) {
                    bloodParticle.Play();
                }
                if (hitImpacts) {
                    hitImpacts.Play();
                }

                lastBleedTime = Time.time;
                nextBleedDelay = Random.Range(0.3f, 1f);
            }
        }

        public void OnReachedGoal(GoalTrigger goal) {
        }

        public void OnRespawn() {
            ResetDismemberment();
            // Stop followed by Clear removes blood particles that are still alive, not just new
            // emission.
            bloodParticle.Stop();
            bloodParticle.Clear();
            SetTorchEnable(true);

            // Kills a running freeze or unfreeze tween so its scale or OnComplete cannot override
            // this reset.
            DOTween.Kill(iceBlock);
            iceBlock.localScale = new Vector3(1f, 1f, 0f);
            iceBlock.gameObject.SetActive(false);

            frozenParticles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        }

        public void OnSetInvincible(bool invincible) {
        }

        public void OnLocalPlayerProjectileHit(bool blockable) {
        }

        public void OnLocalPlayerFall() {
        }

        public void OnRemotePlayerFall() {
        }

        public void MovementRequestFailed() {
        }

        public void FreezeCharacter(float duration, Vector3 freezePosition) {

        }

        public void CharacterFreezeAnimation() {
            // Killing first stops an unfinished unfreeze, whose OnComplete would otherwise
            // deactivate the block in the middle of a freeze.
            DOTween.Kill(iceBlock);
            iceBlock.gameObject.SetActive(true);
            // OutBack overshoots slightly past a depth of 1 before settling.
            iceBlock.DOScaleZ(1f, 0.4f).SetEase(Ease.OutBack);

            frozenParticles.gameObject.SetActive(true);
            ParticleSystem.EmissionModule emmissions = frozenParticles.emission;
            emmissions.enabled = true;

            frozenParticles.Play();

            if (freezeSounds != null) {
                freezeSounds.Play();
            }
        }

        public void CharacterUnfreezeAnimation() {
            DOTween.Kill(iceBlock);
            // The block is deactivated only when the shrink finishes; if a new freeze kills this
            // tween first, the callback never runs and the block stays active.
            iceBlock.DOScaleZ(0f, 0.3f).SetEase(Ease.InBack).OnComplete(() => {
                iceBlock.gameObject.SetActive(false);
            });

            ParticleSystem.EmissionModule emmissions = frozenParticles.emission;
            emmissions.enabled = false;

            // StopEmitting lets existing ice particles finish, unlike respawn, which clears them
            // immediately.
            frozenParticles.Stop(true, ParticleSystemStopBehavior.StopEmitting);

            if (freezeSounds != null) {
                freezeSounds.FadeOut(0.25f);
            }
        }


        public void SetSlowFX(bool enabled, bool playSounds) {
            // The object is activated in both cases and only emission is toggled, so turning the
            // effect off lets live particles die out naturally.
            slowParticles.gameObject.SetActive(true);
            ParticleSystem.EmissionModule emmissions = slowParticles.emission;
            emmissions.enabled = enabled;

            if (enabled) {
                if (slowSounds != null && playSounds) {
                    slowSounds.Play();
                }
            } else {
                if (slowEndSounds != null && playSounds) {
                    slowEndSounds.Play();
                }
            }
        }

        /// <summary>
        /// Follows the SetSlowFX pattern on speedParticles, with the start and end sound sources in
        /// reversed roles.
        /// </summary>
        public void SetFastFX(bool enabled, bool playSounds) {
            speedParticles.gameObject.SetActive(true);
            ParticleSystem.EmissionModule emmissions = speedParticles.emission;
            emmissions.enabled = enabled;

            if (enabled) {
                if (slowEndSounds != null && playSounds) {
                    slowEndSounds.Play();
                }
            } else {
                if (slowSounds != null && playSounds) {
                    slowSounds.Play();
                }
            }
        }

        void OnDestroy() {
            BasicProjectile[] projectiles = GetComponentsInChildren<BasicProjectile>();

            foreach (BasicProjectile currentProjectile in projectiles) {
                currentProjectile.Detach();
            }

            // The container may have been unparented by ApplyDismemberment and so would outlive
            // the character; it is destroyed explicitly here.
            if (dismemberContainer != null) {
                Object.Destroy(dismemberContainer);
            }
        }

        void OnDisable() {
            // Hides a container that may be detached from this hierarchy and so is not disabled
            // along with it.
            if (dismemberContainer != null) {
                dismemberContainer.gameObject.SetActive(false);
            }
        }

        public void SetShielded(bool shielded, bool playSounds) {
            // Kills the running fade without completing it, so the new fade starts from the
            // current _FadeValue.
            DOTween.Kill(shieldRenderer.material, false);

            if (shielded) {
                shieldRenderer.transform.localScale = shieldScale;
                shieldRenderer.gameObject.SetActive(true);
                // Showing tweens _FadeValue to 0 over 0.6 s; hiding tweens it to 1 over 0.2 s and
                // then deactivates the object.
                shieldRenderer.material.DOFloat(0f, "_FadeValue", 0.6f);
                if (playSounds) {
                    shieldSounds.Play();
                }
            } else {
                // If the shield is re-enabled during this fade, the kill above drops the tween,
                // and this callback does not deactivate the new shield.
                shieldRenderer.material.DOFloat(1f, "_FadeValue", 0.2f).OnComplete(() => {
                    shieldRenderer.gameObject.SetActive(false);
                });
                if (playSounds) {
                    shieldEndSounds.Play();
                }
            }
        }

        public void FlashShield() {
            if (shieldTweenSequence != null) {
                shieldTweenSequence.Kill();
            }

            if (shieldHitSounds != null) {
                shieldHitSounds.Play();
            }

            // Scaling runs from t=0 to 0.16 s, up to 1.25 times in 0.06 s and back in 0.1 s.
            // Append then places the _FlashLerp tweens after that, from 0 to 1 by 0.22 s and back
            // by 0.32 s.
            shieldTweenSequence = DOTween.Sequence();
            shieldTweenSequence.Insert(0f, shieldRenderer.transform.DOScale(shieldScale * 1.25f, 0.06f).SetEase(Ease.OutBounce));
            shieldTweenSequence.Insert(0.06f, shieldRenderer.transform.DOScale(shieldScale, 0.1f));
            shieldTweenSequence.Append(shieldRenderer.material.DOFloat(1f, "_FlashLerp", 0.06f));
            shieldTweenSequence.Append(shieldRenderer.material.DOFloat(0f, "_FlashLerp", 0.1f));
        }

        public void ResetLimbs() {
            if (dismemberContainer != null) {
                // Destroy is deferred to the end of the frame, but the field is reassigned at once
                // by ConfigureDismemberment, which also rebuilds limbBodies.
                Destroy(dismemberContainer);
                ConfigureDismemberment();
            }
        }

        [SerializeField]
        Transform[] detachableLimbs;
        GameObject dismemberContainer;
        List<Rigidbody> limbBodies = new List<Rigidbody>();

        void ConfigureDismemberment() {
            // Starts inactive under the character with an identity local transform, so the copies
            // line up with the real limbs.
            dismemberContainer = new GameObject("Dismember");
            dismemberContainer.transform.SetParent(gameObject.transform);
            dismemberContainer.SetActive(false);

            dismemberContainer.transform.localScale = Vector3.one;
            dismemberContainer.transform.localPosition = Vector3.zero;
            dismemberContainer.transform.localRotation = Quaternion.identity;
            limbBodies.Clear();

            foreach (Transform limb in detachableLimbs) {
                // Each copy takes the limb's current world pose and gets the Limb tag, the effects
                // layer, a BoxCollider and a Rigidbody of mass 100.
                GameObject limbDuplicate = Instantiate(limb.gameObject, dismemberContainer.transform);
                limbDuplicate.transform.position = limb.position;
                limbDuplicate.transform.rotation = limb.rotation;

                limbDuplicate.tag = Tags.Limb;
                limbDuplicate.layer = LayerMask.NameToLayer(Layers.Effects);

                limbDuplicate.AddComponent<BoxCollider>();

                Rigidbody limbBody = limbDuplicate.AddComponent<Rigidbody>();
                limbBody.mass = 100f;

                limbBodies.Add(limbBody);
            }
        }

        public void ApplyDismemberment() {
            // Unparenting leaves the copies in world space, so they stay where the character was
            // instead of following it.
            dismemberContainer.transform.SetParent(null);
            dismemberContainer.SetActive(true);

            // The real limbs are hidden so only the physics copies are visible.
            foreach (Transform limb in detachableLimbs) {
                limb.gameObject.SetActive(false);
            }
        }

        void ResetDismemberment() {
            if (dismemberContainer == null) {
                return;
            }
            dismemberContainer.transform.SetParent(gameObject.transform);
            dismemberContainer.SetActive(false);

            // Each body is moved back onto its matching limb with velocities zeroed, so the next
            // dismemberment starts at rest.
            for (int i = 0; i < detachableLimbs.Length; i++) {
                limbBodies[i].transform.position = detachableLimbs[i].position;
                limbBodies[i].transform.rotation = detachableLimbs[i].rotation;
                limbBodies[i].velocity = Vector3.zero;
                limbBodies[i].angularVelocity = Vector3.zero;
                detachableLimbs[i].gameObject.SetActive(true);
            }
        }

        public void DismemberCharacter() {

        }
    }
}
