// Marks the hint object on a trap's placement ghost: disabled on hidden ghosts, removed when the trap is placed.
using UnityEngine;

namespace com.lordelix.TIAD
{
    public class TutorialMarker : MonoBehaviour
    {
    }
}
