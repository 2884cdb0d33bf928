// Coin pickup events: to the pickup when collected, to the character that collected it.
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD {
public interface IPickupHandler : IEventSystemHandler {
	void OnCollected(GameObject collector);
}

public interface IPickupCollectionHandler : IEventSystemHandler {
	void OnPickedupCoin(GameObject coin);
}
}
