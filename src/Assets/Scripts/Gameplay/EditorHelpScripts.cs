/*
 * Empty component with no behaviour of its own.
 */
using UnityEngine;

namespace com.lordelix.TIAD
{
  public class EditorHelpScripts : MonoBehaviour
  {
  }
}
