/*
 * Event-system message telling a pooled object to reset itself.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD {
public interface IPooledObjectEvents : IEventSystemHandler {
	void ResetObject();
}
}
