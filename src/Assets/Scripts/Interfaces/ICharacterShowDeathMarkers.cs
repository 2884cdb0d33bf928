// A character's cosmetics and markers: death markers, customising view, hat and effect events.
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD {
public interface ICharacterShowDeathMarkers : IEventSystemHandler {
	void ShowDeathMarkers(bool enabled);
	void ResetDeathMarkers();
}

public interface ICharacterCustomise : IEventSystemHandler {
	void SetCustomising(bool enabled);
}

public interface IHatEventsHandler : IEventSystemHandler {
	void ResetHat();
	void OnHitLiquid(GameObject liquid);
}

public interface IEffectEventHandler : IEventSystemHandler {
	void PlayEffect();
}
}
