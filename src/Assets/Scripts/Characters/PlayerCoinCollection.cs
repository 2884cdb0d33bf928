/*
 * Keeps a per-player coin count that the authoritative side changes and then pushes to every
 * client with the RpcSyncCoinCount RPC. A coin pickup adds one, while game start and respawn reset
 * the count to zero on the master client; all three are skipped in replay state. Subscribers are
 * told through OnCoinCountChanged only when the stored value really changes. A separate RPC adds
 * one to the shared coin statistic on whichever peer passes HasGameAuthority while stats recording
 * is on.
 */
using UnityEngine;
using com.lordelix.TIAD;
using System;

namespace com.lordelix.TIAD {
    public class PlayerCoinCollection : Photon.PunBehaviour, ICharacterStateHandler, IPickupCollectionHandler {

        private int coinsCollected;

        public Action<int> OnCoinCountChanged;

        public int CoinsCollected {
            get {
                return coinsCollected;
            }
            // The equality check stops echoes from raising the event twice: the sender goes from 3
            // to 4 and fires once, and when RpcSyncCoinCount(4) comes back to that same client
            // nothing changes.
            private set {
                if (coinsCollected != value) {
                    coinsCollected = value;

                    if (OnCoinCountChanged != null) {
                        OnCoinCountChanged(coinsCollected);
                    }
                }
            }
        }

        [PunRPC]
        void RpcSyncCoinCount(int coinCount) {
            CoinsCollected = coinCount;
        }

        public void OnPickedupCoin(GameObject coin) {
            if (this.isServer()) {
                if (!GameController.Instance.IsReplayState()) {
                    // This goes through the setter, so local listeners hear about the new count
                    // before either RPC is sent.
                    CoinsCollected++;

                    photonView.RPC("RpcRecordCoinCollection", PhotonTargets.All);

                    // Broadcasts the value after the increment, so every client ends on the
                    // sender's count rather than adding one on its own.
                    photonView.RPC("RpcSyncCoinCount", PhotonTargets.All, coinsCollected);
                }
            }
        }

        [PunRPC]
        void RpcRecordCoinCollection() {
            if (this.HasGameAuthority() && GameController.StatsRecordingEnabled) {
                com.lordelix.TIAD.statistics.Statistics.GameStats.Misc.CoinsCollected++;
            }
        }

        public void OnGameEnd() {
        }

        public void OnGameStart() {
            if (PhotonNetwork.isMasterClient && GameController.Instance != null && !GameController.Instance.IsReplayState()) {
                // Resets through the setter, so the master's own listeners hear the zero before
                // the sync RPC goes out.
                CoinsCollected = 0;

                photonView.RPC("RpcSyncCoinCount", PhotonTargets.All, coinsCollected);
            }
        }

        public void OnKill() {
        }

        public void OnLocalPlayerFall() {
        }

        public void OnLocalPlayerProjectileHit(bool blockable) {
        }

        public void OnProjectileHit() {
        }

        public void OnReachedGoal(GoalTrigger goal) {
        }

        public void OnRemotePlayerFall() {
        }

        public void OnRespawn() {
            if (PhotonNetwork.isMasterClient && GameController.Instance != null && !GameController.Instance.IsReplayState()) {
                CoinsCollected = 0;

                if (PhotonNetwork.isMasterClient) {
                    photonView.RPC("RpcSyncCoinCount", PhotonTargets.All, coinsCollected);
                }
            }
        }

        public void OnSetInvincible(bool invincible) {
        }
    }
}
