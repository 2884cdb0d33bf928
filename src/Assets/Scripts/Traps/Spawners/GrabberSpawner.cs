// Grabber trap: a launcher whose grabbers drop a caught character at CharacterDropPosition and return to GrabberReturnPosition.
using UnityEngine;

namespace com.lordelix.TIAD
{
    public class GrabberSpawner : RepeatedProjectileSpawner
    {
        public Transform GrabberReturnPosition;
        public Transform CharacterDropPosition;
    }
}
