/*
 * Event-system messages reporting that a player was killed or finished at a GoalTrigger.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD {
public interface IPlayerStateChangeHandler : IEventSystemHandler {

	void OnPlayerKilled (GameObject player);
	void OnPlayerFinished (GameObject player, GoalTrigger goal);
}
}
