/*
 * Tracks which trap owner last affected the character, so a death can be attributed to a killer.
 * Traps report through SetLastTrapOwner, either directly when this instance has authority or by
 * RPC to the view owner, and through UnsetLastTrapOwner. After a finished movement, a 0.75 s timer
 * clears the attribution unless the character died or a trap disabled resetting; a jump or a new
 * trap cancels that timer. On kill, after 0.2 s the last owner becomes the killer and the death is
 * reported. State is replicated through serialization and is cleared on game start and respawn by
 * a server RPC to all clients.
 */
using DG.Tweening;
using UnityEngine;
using com.lordelix.TIAD;
using System.Collections.Generic;

namespace com.lordelix.TIAD {
    public class PlayerKillTracker : Photon.PunBehaviour, ICharacterStateHandler, ICharacterSetLastTrapOwner, ICharacterMoveListenerHandler, IPunObservable {

        /// <summary>
        /// Candidate killer; it is cleared by the reset timer, by UnsetLastTrapOwner or by
        /// RpcResetKillTracking.
        /// </summary>
        private PhotonView previousOwnerTrigger;
        /// <summary>
        /// Fixed from previousOwnerTrigger once OnKilledDelay runs.
        /// </summary>
        private PhotonView savedKiller;
        private TrapDefines.TrapType trapType;

        private GameObject previousTrap;
        private Coroutine DelayCoroutine;

        private bool dead;
        /// <summary>
        /// While any trap is listed here, DelayReset keeps the attribution.
        /// </summary>
        private List<BaseTrap> disableResetTraps = new List<BaseTrap>();

        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {
            if (stream.isWriting) {
                // View IDs are sent instead of references, with -1 meaning none; the reader must
                // consume the owner, killer, trap type and dead flag in this same order.
                int ownerTriggerId = previousOwnerTrigger != null ? previousOwnerTrigger.viewID : -1;
                int killerId = savedKiller != null ? savedKiller.viewID : -1;

                stream.SendNext(ownerTriggerId);
                stream.SendNext(killerId);
                stream.SendNext(trapType);
                stream.SendNext(dead);
            } else {
                int ownerTriggerId = (int)stream.ReceiveNext();
                if (ownerTriggerId != -1) {
                    previousOwnerTrigger = PhotonView.Find(ownerTriggerId);
                } else {
                    previousOwnerTrigger = null;
                }

                int killerId = (int)stream.ReceiveNext();
                if (killerId != -1) {
                    savedKiller = PhotonView.Find(killerId);
                } else {
                    savedKiller = null;
                }

                trapType = (TrapDefines.TrapType)stream.ReceiveNext();
                dead = (bool)stream.ReceiveNext();
            }
        }

        public TrapDefines.TrapType KillerTrapType {
            get {
                return trapType;
            }
        }

        public GameObject Killer {
            get {
                if (savedKiller != null) {
                    return savedKiller.gameObject;
                }
                return null;
            }
        }

        public void IdleTick() {
        }

        public void JumpingStarted() {
            RefreshResetDelay();
        }

        public void MovementFinished() {
            if (this.HasGameAuthority()) {
                // Starts the timer only when no killer is recorded and none is running, so
                // repeated movements do not stack coroutines.
                if (savedKiller == null && DelayCoroutine == null && GameController.Instance != null && GameController.Instance.IsInValidKillTrackingState()) {
                    DelayCoroutine = StartCoroutine(DelayReset());
                }
            }
        }

        public void MovementRequestFailed() {
        }

        public void MovementStarted() {
        }

        private void RefreshResetDelay() {
            if (DelayCoroutine != null && GameController.Instance != null && GameController.Instance.IsInValidKillTrackingState()) {
                StopCoroutine(DelayCoroutine);
                DelayCoroutine = null;
            }
        }

        public bool Died { get { return dead; } }

        System.Collections.IEnumerator DelayReset() {
            yield return new WaitForSeconds(0.75f);

            // For example, the character finishes a move after leaving a trap, and 0.75 s later
            // the owner is dropped unless it died or a trap still holds resetting.
            if (!dead && disableResetTraps.Count == 0) {
                previousOwnerTrigger = null;
            }

            DelayCoroutine = null;
        }

        public void OnGameEnd() {
        }

        public void OnGameStart() {
            if (this.isServer() && GameController.Instance.IsInValidKillTrackingState()) {
                photonView.RPC("RpcResetKillTracking", PhotonTargets.All);
            }
        }

        public void OnKill() {
            // The guard stops a second kill from clearing traps or rerunning the attribution.
            if (!dead) {
                dead = true;
                disableResetTraps.Clear();
                StartCoroutine(OnKilledDelay());
            }
        }

        System.Collections.IEnumerator OnKilledDelay() {
            yield return new WaitForSeconds(0.2f);

            if (GameController.Instance != null && GameController.Instance.IsInValidKillTrackingState()) {
                savedKiller = previousOwnerTrigger;

                if (this.HasGameAuthority()) {
                    // Reports "Unknown" when there is no killer; the second argument is true when
                    // the killer's object is this character itself.
                    string trapType = savedKiller != null ? this.trapType.ToString() : "Unknown";

                    GameAnalytics.ReportDeath(trapType, savedKiller != null && savedKiller.gameObject == gameObject);
                }
            }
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
            if (this.isServer() && GameController.Instance.IsInValidKillTrackingState()) {
                photonView.RPC("RpcResetKillTracking", PhotonTargets.All);
            }
        }

        /// <summary>
        /// Runs on every client and clears the attribution, held traps and the dead flag.
        /// </summary>
        [PunRPC]
        protected void RpcResetKillTracking() {
            if (previousOwnerTrigger != null) {
                previousOwnerTrigger = null;
            }

            if (savedKiller != null) {
                savedKiller = null;
            }
            disableResetTraps.Clear();
            dead = false;
        }

        public void OnSetInvincible(bool invincible) {
        }

        public void SetLastTrapOwner(BaseTrap trap) {
            if (GameController.Instance != null && GameController.Instance.IsInValidKillTrackingState() && !Died) {
                // Traps without an owner are ignored, so any earlier attribution stays in place.
                if (trap.Owner == null) {
                    return;
                }

                if (this.HasGameAuthority()) {
                    RefreshResetDelay();
                    previousOwnerTrigger = trap.Owner;
                    trapType = trap.TrapType;
                    previousTrap = trap.gameObject;
                } else {
                    // Forwards view IDs to the view owner, which applies them in
                    // CmdSetLastTrapOwner; the trap must carry a PhotonView.
                    photonView.RPC("CmdSetLastTrapOwner", photonView.owner, trap.Owner.viewID, trap.gameObject.GetComponent<PhotonView>().viewID);
                }
            }
        }

        public void UnsetLastTrapOwner(BaseTrap trap) {
            if (previousTrap != null && !Died) {
                // Clears only when this is the same trap that set the attribution, so leaving an
                // older trap keeps a newer owner.
                if (trap.gameObject == previousTrap) {
                    previousTrap = null;
                    previousOwnerTrigger = null;
                }
            }
        }

        [PunRPC]
        void CmdSetLastTrapOwner(int ownerID, int trapID) {
            RefreshResetDelay();
            previousOwnerTrigger = PhotonView.Find(ownerID);
            trapType = PhotonView.Find(trapID).GetComponent<BaseTrap>().TrapType;
            previousTrap = PhotonView.Find(trapID).gameObject;
        }

        public void DisableReset(BaseTrap trap) {
            // Duplicates are allowed and Remove drops one entry, so each DisableReset needs a
            // matching EnableReset.
            disableResetTraps.Add(trap);
        }

        public void EnableReset(BaseTrap trap) {
            disableResetTraps.Remove(trap);
        }
    }
}
