// The game-state machine's events: state change requests to the GameController and state changes to the states.
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD {
public interface IGameStateChangeRequestHandler : IEventSystemHandler {
	void MoveToNextState();
	void EnterState(GameController.GameState newState);
}

public interface IGameStateChangedHandler : IEventSystemHandler {
	void OnStateEntered(GameController.GameState newState);
	void OnStateLeft(GameController.GameState leftState);
	void OnSyncTimer(float timer, GameController.GameState state);
}
}
