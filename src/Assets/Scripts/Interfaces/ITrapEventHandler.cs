/*
 * Event-system messages that drive a trap from game start through reset and disable to hide and
 * removal.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD {
public interface ITrapEventHandler : IEventSystemHandler {

		void OnTrapGameStart ();
		void OnResetTrap ();
		/// <summary>
		/// Default values apply only when called through this interface type; a call made through
		/// the implementing class uses that class's own defaults.
		/// </summary>
		void RemoveTrap (bool replaceFloor = false, bool animate = true);
		void HideTrapForRemoval(bool animate = true);
		void OnDisableTrap ();
		void DisableBomb ();
		
}


}
