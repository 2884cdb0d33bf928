// What traps do to a character: forces, grabs, squash, dismemberment, and the status effects' visuals.
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD {
public interface ICharacterPhysicsHandler : IEventSystemHandler {
	void ApplyForce(Vector3 force, Vector3 position);
	void RequestApplyForce(Vector3 force, Vector3 position);
}

public interface ICharacterGrabHandler : IEventSystemHandler {
	void SetGrabbed(int viewId);
	void GrabRelease(Vector3 releasePosition);
}

public interface ICharacterSquashHandler : IEventSystemHandler {
	void SquashCharacter();
}

public interface ICharacterDismemberHandler : IEventSystemHandler {
	void DismemberCharacter();
	void ApplyDismemberment();
}

public interface ICharacterFreezeHandler : IEventSystemHandler {
	void CharacterFreezeAnimation();
	void CharacterUnfreezeAnimation();
}

public interface ICharacterSlowHandler : IEventSystemHandler {
	void SetSlowFX(bool enabled, bool playSounds);
}

public interface ICharacterFastHandler : IEventSystemHandler {
	void SetFastFX(bool enabled, bool playSounds);
}

public interface ICharacterShieldedHandler : IEventSystemHandler {
	void SetShielded(bool shielded, bool playSounds);
	void FlashShield();
}
}
