// Character movement: move requests from input, movement notices to listeners, input, stance and respawn.
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD {
public enum CharacterMoveDirection {
	Forward,
	Backward,
	Left,
	Right
}

public interface ICharacterMoveHandler : IEventSystemHandler {
	void RequestMove(CharacterMoveDirection direction);
}

public interface ICharacterMoveListenerHandler : IEventSystemHandler {
	void IdleTick();
	void MovementRequestFailed();
	void MovementStarted();
	void JumpingStarted();
	void MovementFinished();
}

public interface ICharacterEnableInputHandler : IEventSystemHandler {
	void EnableInput(bool enabled);
}

public interface ICharacterStanceHandler : IEventSystemHandler {
}

public interface ICharacterRespawnHandler : IEventSystemHandler {
	void Respawn(Vector3 position, Quaternion rotation);
}
}
