/*
 * Declares a Unity component with no members, so attaching it changes nothing.
 */
using UnityEngine;
using com.lordelix.TIAD;

namespace com.lordelix.TIAD.UI
{
    public class LobbyTutorialScript : MonoBehaviour
    {
    }
}
