/*
 * Event-system messages that change a score: increment it, give or reset trap awards, or
 * DontScore.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD {
public interface IScoreHandler : IEventSystemHandler {
	
	void IncrementScore ();
	void GiveAward (PlayerScore.TrapAwards award);
	void ResetAwards ();
	void DontScore ();

}
}
