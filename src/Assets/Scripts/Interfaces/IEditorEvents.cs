// Level editor events sent to the GameController object.
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD {
public interface IEditorEvents : IEventSystemHandler {
	void OnChangedLevelType(LevelXML.LevelType levelType);
	void OnSetActiveTileType(LevelGeneration.Tile tileType);
	void OnPlaceEditorTrap(TrapDefines.TrapType type, Vector3 position, Quaternion rotation);
}

public interface IEditorLoadLevelEvents : IEventSystemHandler {
	void LoadLevel(string levelName, bool fromResources);
}
}
