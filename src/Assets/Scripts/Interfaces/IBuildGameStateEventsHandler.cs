// Build-phase events: trap choice and placement, level boundaries, bonus traps, placement area checks.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD {
public interface IBuildGameStateEventsHandler : IEventSystemHandler {
	void OnSelectTrap(TrapData trap, NetTrapPlacement player);
	void OnRotateTrap(bool clockwise, NetTrapPlacement player);
	void OnPlaceTrap(NetTrapPlacement player, Vector3 position, Quaternion rotation);
	void OnReadyButtonPressed(NetTrapPlacement player);
	void OnPlayerDoneUpdateUI(GameObject player, bool done);
	void UpdateTrapList(List<TrapDefines.TrapType> traps, NetTrapPlacement player);
	void ResetTrapsChallengeMode();
}

public interface IBoundariesEventsHandler : IEventSystemHandler {
	void SetLevelBoundaries(ref LevelGeneration.LevelBoundaries levelBoundaries);
}

public interface IBonusTrapEventsHandler : IEventSystemHandler {
	void AwardBonusTrap();
}

public interface IAreaCheckEventHandler : IEventSystemHandler {
}
}
