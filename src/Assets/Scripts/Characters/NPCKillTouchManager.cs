/*
 * Switches an NPC's kill-touch object off when the character is killed and back on when it
 * respawns; every other character state callback is ignored.
 */
using UnityEngine;

namespace com.lordelix.TIAD{
    public class NPCKillTouchManager : MonoBehaviour, ICharacterStateHandler
    {
        [SerializeField]
        KillTouch killTouch;

        public void OnSetInvincible(bool invincible) { }

        public void OnRespawn() {

            killTouch.gameObject.SetActive(true);
        }

        public void OnGameStart() { }

        public void OnGameEnd() {   }

        public void OnLocalPlayerProjectileHit(bool blockable) { }

        public void OnProjectileHit() { }

        public void OnLocalPlayerFall() { }

        public void OnRemotePlayerFall() { }

        public void OnKill() {
            killTouch.gameObject.SetActive(false);
        }

        public void OnReachedGoal(GoalTrigger trigger) { }
    }
}
