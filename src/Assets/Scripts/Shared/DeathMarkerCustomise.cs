/*
 * Tints every sprite renderer in its serialized list with one given colour, as PlayerDeathMarker
 * does for its marker.
 */
using UnityEngine;

namespace com.lordelix.TIAD
{
    public class DeathMarkerCustomise : MonoBehaviour
    {
        [SerializeField]
        private SpriteRenderer[] sprites;

        public void CustomiseColour(Color color)
        {
            foreach (SpriteRenderer rend in sprites)
            {
                rend.color = color;
            }
        }
    }
}
