/*
 * Plain contract, outside the event system, for UI objects that can PunchBonusPoint.
 */
using UnityEngine;

namespace com.lordelix.TIAD.UI {
public interface IBonusPointPuncher {
	void PunchBonusPoint();
}
}
