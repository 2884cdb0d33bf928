// Takes a late joiner's avatar out of play (its "Collision" child off) until DisableForcedSpectatorMode;
// in a replay (true) the avatar stays in play. Implemented by CharacterMovement through these bodies.
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD {
    public interface ICharacterForceSpectatorMode : IEventSystemHandler {
        void ForceSpectatorMode(bool replay) {
            if (!replay) {
                ((Component)this).transform.Find("Collision").gameObject.SetActive(false);
            }
        }

        void DisableForcedSpectatorMode() {
            ((Component)this).transform.Find("Collision").gameObject.SetActive(true);
        }
    }
}
