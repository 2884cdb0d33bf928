/*
 * Implements the character-state and movement listener interfaces with empty bodies, so every
 * callback it receives does nothing. It only takes up those interface slots on the character, and
 * adding behaviour means filling in one of these empty methods.
 */
using UnityEngine;

namespace com.lordelix.TIAD {
    public class PlayerGIFMoments : MonoBehaviour, ICharacterStateHandler, ICharacterMoveListenerHandler {

        public void IdleTick() {
        }

        public void JumpingStarted() {
        }

        public void MovementFinished() {
        }

        public void MovementRequestFailed() {
        }

        public void MovementStarted() {
        }

        public void OnGameEnd() {
        }

        public void OnGameStart() {
        }

        public void OnKill() {
        }

        public void OnLocalPlayerFall() {
        }

        public void OnLocalPlayerProjectileHit(bool blockable) {
        }

        public void OnProjectileHit() {
        }

        public void OnReachedGoal(GoalTrigger trigger) {
        }

        public void OnRemotePlayerFall() {
        }

        public void OnRespawn() {
        }

        public void OnSetInvincible(bool invincible) {

        }
    }
}
