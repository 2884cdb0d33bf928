/*
 * Stops the device screen from dimming or sleeping while the game runs.
 */
using UnityEngine;

namespace com.lordelix.TIAD
{
  public class GameInit : MonoBehaviour
  {
    private void Start()
    {
      Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }
  }
}
