/*
 * Declares an event-system message that Unity's ExecuteEvents can send to reset a pickup.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD {
public interface IPickupResetHandler : IEventSystemHandler {
	void OnResetPickup();
}
}
