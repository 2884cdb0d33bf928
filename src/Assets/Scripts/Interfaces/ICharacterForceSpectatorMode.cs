// Takes a late joiner's avatar out of play (its "Collision" child off) until DisableForcedSpectatorMode;
// in a replay (true) the avatar stays in play.
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD {
public interface ICharacterForceSpectatorMode : IEventSystemHandler {
	void ForceSpectatorMode(bool replay);
	void DisableForcedSpectatorMode();
}
}
