// The character customisation panel; the pause menu stays shut while it shows.
using UnityEngine;

namespace com.lordelix.TIAD {
    public class CharacterCustomisationPanel : MonoBehaviour {
        public bool IsShowing { get { return gameObject.activeSelf; } }
    }
}
