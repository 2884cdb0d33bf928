// The challenge results screen's Retry and Next choices.
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD {
public interface IChallengeModeGameEvents : IEventSystemHandler {
	void OnRetry();
	void OnNextLevel();
}
}
