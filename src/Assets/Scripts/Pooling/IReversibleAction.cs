/*
 * Plain contract, outside the event system, for an action that can be performed and reversed.
 */
using UnityEngine;

namespace com.lordelix.TIAD {
public interface IReversibleAction {

	void OnAction();
	void OnReverseAction();

}
}
