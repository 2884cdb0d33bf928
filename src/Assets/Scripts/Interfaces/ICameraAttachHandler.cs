// Events sent to the main camera.
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD {
public interface ICameraAttachHandler : IEventSystemHandler {
	void AttachToTarget(GameObject target, bool snap);
	void CheckForDeathDetach(GameObject checkTarget);
	void SetLookFromTransform(Transform lookFrom);
	void SetFreeMode(bool enabled);
	void PauseCameraMovement(bool pause);
	void SetCameraBoundaries(ref LevelGeneration.LevelBoundaries levelBoundaries);
	void ShowNewLevelCam();
	void LateGameCameraSetup();
}

public interface ICameraEffectsHandler : IEventSystemHandler {
	void CameraShake();
}
}
