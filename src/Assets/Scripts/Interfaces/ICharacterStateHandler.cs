// A character's life events, sent to every component of the character that handles them.
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD {
public interface ICharacterStateHandler : IEventSystemHandler {
	void OnGameStart();
	void OnGameEnd();
	void OnKill();
	void OnRespawn();
	void OnReachedGoal(GoalTrigger goal);
	void OnProjectileHit();
	void OnLocalPlayerProjectileHit(bool isGrabbed);
	void OnLocalPlayerFall();
	void OnRemotePlayerFall();
	void OnSetInvincible(bool invincible);
}
}
