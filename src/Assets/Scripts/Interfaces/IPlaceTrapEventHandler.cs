/*
 * Event-system message asking a receiver to place a trap of a given type at a position and
 * rotation.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD {
public interface IPlaceTrapEventHandler : IEventSystemHandler {

	void PlaceTrap (TrapDefines.TrapType type, Vector3 position, Quaternion rotation);

}
}
