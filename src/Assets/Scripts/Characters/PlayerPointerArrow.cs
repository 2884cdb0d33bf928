/*
 * Shows an arrow over the player on respawn by scaling it up, and hides it by shrinking it on kill
 * or on the first directional move request. Both steps run only on a peer that passes
 * HasGameAuthority. The hiding flag stops a second hide from restarting the shrink tween, and
 * respawn clears it. Respawn skips replay playback and the end-game state, and in local
 * multiplayer it tints the arrow with the player's accessory colour.
 */
using UnityEngine;
using com.lordelix.TIAD;
using DG.Tweening;

namespace com.lordelix.TIAD {
    public class PlayerPointerArrow : Photon.PunBehaviour, ICharacterStateHandler, ICharacterMoveHandler {

        [SerializeField]
        private GameObject pointer;
        [SerializeField]
        private MeshRenderer meshRenderer;

        private bool hiding;

        private CharacterCustomise characterCustomise;
        /// <summary>
        /// Looks up CharacterCustomise on first use and caches it, so OnRespawn only pays for the
        /// GetComponent call once.
        /// </summary>
        private CharacterCustomise CharacterCustomise {
            get {
                if (characterCustomise == null) {
                    characterCustomise = GetComponent<CharacterCustomise>();
                }

                return characterCustomise;
            }
        }

        public void OnGameEnd() {
        }

        public void OnGameStart() {
        }

        public void OnKill() {
            HideArrow();
        }

        public void OnProjectileHit() {
        }

        public void OnReachedGoal(GoalTrigger goal) {
        }

        public void OnRespawn() {
            if (this.HasGameAuthority() && ReplaySystem.Instance.CurrentState != ReplaySystem.State.Replaying && GameController.Instance.GetActiveState() != GameController.GameState.EndGameState) {
                // Cleared so the next move request after this respawn can hide the arrow again.
                hiding = false;
                pointer.gameObject.SetActive(true);
                // Grows from the current scale, which is 0 after a hide, to 0.375 over one second.
                pointer.transform.DOScale(0.375f, 1f);

                if (GameController.IsLocalMultiplayer) {
                    // Both the base colour and the emission colour get the same accessory colour,
                    // derived from the body colour, so each local player's arrow matches its
                    // character.
                    meshRenderer.material.color = CustomisationOptions.Values.GetAccessoryColour(CharacterCustomise.BodyColor);
                    meshRenderer.material.SetColor("_EmissionColor", CustomisationOptions.Values.GetAccessoryColour(CharacterCustomise.BodyColor));
                }
            }
        }

        public void OnSetInvincible(bool invincible) {
        }

        public void OnLocalPlayerProjectileHit(bool blockable) {
        }

        public void OnLocalPlayerFall() {
        }

        public void OnRemotePlayerFall() {
        }

        public void RequestMove() {
        }

        public void RequestMove(CharacterMoveDirection direction) {
            // Any direction counts, so the arrow disappears on the player's first move after
            // respawn.
            HideArrow();
        }

        private void HideArrow() {
            if (this.HasGameAuthority() && !hiding) {
                hiding = true;

                // The object is deactivated only when the one-second shrink finishes, so the arrow
                // visibly shrinks before vanishing.
                pointer.transform.DOScale(0f, 1f).OnComplete(() => {
                    pointer.SetActive(false);
                });
            }
        }
    }
}
