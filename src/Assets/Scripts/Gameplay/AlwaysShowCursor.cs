/*
 * Shows the mouse cursor again every frame whenever anything hides it.
 */
using UnityEngine;

namespace com.lordelix.TIAD
{
  public class AlwaysShowCursor : MonoBehaviour
  {
    private void Update()
    {
      if(!Cursor.visible)
      {
        Cursor.visible = true;
      }
    }
  }
}
