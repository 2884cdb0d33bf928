/*
 * Deactivates its object at start in exhibit mode or, when inverted, only outside exhibit mode.
 */
using UnityEngine;

namespace com.lordelix.TIAD
{
    public class HideOnExhibitMode : MonoBehaviour
    {
		[SerializeField] private bool inverted;

        void Start()
        {
			var hide = ExhibitMode.Enabled;
			if (inverted)
			{
				hide = !hide;
			}
			if (hide)
			{
            	gameObject.SetActive(false);
			}
        }
    }
}
