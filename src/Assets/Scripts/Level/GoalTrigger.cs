/*
 * Detects a player character entering this trigger and sends that character an OnReachedGoal event
 * that carries this trigger. PlayGoalEffect plays the particle and sound, each only if one is
 * assigned.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD {
    public class GoalTrigger : MonoBehaviour {
        [SerializeField]
        ParticleSystem particle;
        [SerializeField]
        AudioSource audioSource;

        protected void OnTriggerEnter(Collider collider) {
            
            // The rigidbody's object, not the collider's own object, is tested and receives the
            // event, so a collider on a child of the character still counts.
            if (Tags.IsPlayerCharacter(collider.attachedRigidbody.gameObject)) {
                ExecuteEvents.Execute<ICharacterStateHandler>(collider.attachedRigidbody.gameObject, null, (x, y) => x.OnReachedGoal(this));
            }
        }

        public void PlayGoalEffect() {
            if (particle != null) {
                particle.Play();
            }

            if (audioSource != null) {
                audioSource.Play();
            }
        }
    }
}
