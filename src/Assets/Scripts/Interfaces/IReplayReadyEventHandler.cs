/*
 * Event-system messages for replay readiness: one player skips, or one readies up.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD {
public interface IReplayReadyEventHandler : IEventSystemHandler {
	
	void OnPlayerSkip(NetPlayer player);
	void Readyup(GameObject player);

}

}
