/*
 * Routes knockback forces to the character's rigidbody through the Actions system and a Photon
 * RPC. RequestApplyForce drops forces during replay or while shielded. ApplyForce runs only on a
 * peer that passes HasGameAuthority and is not invincible; it sends a CharacterPhysicsAction
 * locally and broadcasts RpcApplyForce. InternalApplyForce is the only step that touches the
 * rigidbody.
 */
using UnityEngine;
using com.lordelix.TIAD;
using DG.Tweening;

namespace com.lordelix.TIAD {
    public class PlayerHitPhysics : Photon.PunBehaviour, ICharacterPhysicsHandler, ICharacterStateHandler, ICharacterShieldedHandler {

        private Rigidbody localRigidbody;
        private bool invincible;
        private bool shielded;

        void Start() {
            // The rigidbody is only looked up here, so InternalApplyForce called before Start
            // would hit a null reference.
            localRigidbody = GetComponent<Rigidbody>();
        }

        public void RequestApplyForce(Vector3 force, Vector3 position) {
            if (!GameController.Instance.IsReplayState() && !shielded) {
                ApplyForce(force, position);
            }
        }

        public void ApplyForce(Vector3 force, Vector3 position) {
            if (this.HasGameAuthority() && !invincible) {
                Actions.SendAction(new CharacterPhysicsAction(this, force, position));
                // PhotonTargets.All includes the sender, so the authority check in RpcApplyForce
                // is what stops that peer from sending the same action twice.
                photonView.RPC("RpcApplyForce", PhotonTargets.All, force, position);
            }
        }

        [PunRPC]
        public void RpcApplyForce(Vector3 force, Vector3 position) {
            if (!this.HasGameAuthority()) {
                Actions.SendAction(new CharacterPhysicsAction(this, force, position));
            }
        }

        public void InternalApplyForce(Vector3 force, Vector3 position) {
            if (!invincible) {
                // Stops any DOTween animation on the body or transform so it can't overwrite the
                // pushed motion; false leaves the objects where they are instead of jumping to the
                // tween's end.
                DOTween.Kill(localRigidbody, false);
                DOTween.Kill(transform, false);

                // A kinematic body ignores AddForceAtPosition, so physics and gravity are switched
                // on first.
                localRigidbody.isKinematic = false;
                localRigidbody.useGravity = true;
                localRigidbody.AddForceAtPosition(force, position);
            }
        }

        public void OnSetInvincible(bool invincible) {
            this.invincible = invincible;
        }

        public void OnRespawn() {
        }

        public void OnGameStart() {
        }

        public void OnGameEnd() {
        }

        public void OnLocalPlayerProjectileHit(bool blockable) {
        }

        public void OnProjectileHit() {
        }

        public void OnLocalPlayerFall() {
        }

        public void OnRemotePlayerFall() {
        }

        public void OnKill() {
        }

        public void OnReachedGoal(GoalTrigger goal) {
        }

        public void SetShielded(bool shielded, bool playSounds) {
            // Only RequestApplyForce reads this flag, so calling ApplyForce directly bypasses the
            // shield; playSounds is ignored.
            this.shielded = shielded;
        }

        public void FlashShield() {

        }
    }
}
