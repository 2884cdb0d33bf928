// Which trap last touched a character, for kill credit.
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD {
public interface ICharacterSetLastTrapOwner : IEventSystemHandler {
	void SetLastTrapOwner(BaseTrap trap);
	void UnsetLastTrapOwner(BaseTrap trap);
	void DisableReset(BaseTrap trap);
	void EnableReset(BaseTrap trap);
}
}
