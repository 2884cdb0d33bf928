/*
 * Lets the character's hat fly off as a free physics object when the character is killed. It snaps
 * the hat back onto hatParent on respawn, or whenever this component is disabled. Kill and respawn
 * toggle the same three things in opposite directions: the hat's parent, whether its collider is
 * enabled, and whether its rigidbody is kinematic.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD {
    public class PlayerHat : MonoBehaviour, ICharacterStateHandler {
        [SerializeField]
        string helpName;

        [SerializeField]
        Transform hatPosition;
        [SerializeField]
        Collider hat;
        [SerializeField]
        Transform hatParent;
        [SerializeField]
        Rigidbody hatPhysics;

        public void OnGameEnd() {
        }

        public void OnGameStart() {
        }

        public void OnKill() {
            // Passing true keeps the hat's world pose, so it starts falling from where it sat on
            // the head.
            hat.transform.SetParent(null, true);
            hat.enabled = true;
            hatPhysics.isKinematic = false;
        }

        public void OnProjectileHit() {
        }

        public void OnReachedGoal(GoalTrigger goal) {
        }

        public void OnRespawn() {
            // Only the collider is null-checked here; hatPhysics is still used below without a
            // check.
            if (hat == null) {
                return;
            }

            // Calls ResetHat on each IHatEventsHandler component on the hat's own GameObject
            // before it is reattached; the event data is null because the callback ignores it.
            ExecuteEvents.Execute<IHatEventsHandler>(hat.gameObject, null, (x, y) => { x.ResetHat(); });

            hat.enabled = false;
            hatPhysics.isKinematic = true;
            hat.transform.SetParent(hatParent, true);
            // The local transform is overwritten right after parenting, so the hat ends at
            // hatParent's origin, unrotated and at unit scale, wherever it had landed.
            hat.transform.localPosition = Vector3.zero;
            hat.transform.localRotation = Quaternion.identity;
            hat.transform.localScale = Vector3.one;
        }

        void OnDisable() {
            // Reattaches the hat whenever the component is disabled, so it isn't left loose in the
            // scene.
            OnRespawn();
        }

        public void OnSetInvincible(bool invincible) {
        }

        public void OnLocalPlayerProjectileHit(bool blockable) {
        }

        public void OnLocalPlayerFall() {
        }

        public void OnRemotePlayerFall() {
        }
    }
}
