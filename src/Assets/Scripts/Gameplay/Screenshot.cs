/*
 * The screenshot input saves a PNG into a Screenshots folder beside the project's data folder,
 * creating the folder when missing.
 */
using UnityEngine;
using System;

namespace com.lordelix.TIAD
{
  public class Screenshot : MonoBehaviour
  {
    private void Update()
    {
      if(GameInput.GetButtonActionDown(GameInput.ButtonAction.Screenshot))
      {
        string directoryPath = Application.dataPath + "/../Screenshots";
        if(!System.IO.Directory.Exists(directoryPath))
        {
          System.IO.Directory.CreateDirectory(directoryPath);
        }

        // Holding left Shift doubles the capture resolution.
        int resolution = Input.GetKey(KeyCode.LeftShift) ? 2 : 1;

        ScreenCapture.CaptureScreenshot(directoryPath + "/" + GenerateFileName() + ".png", resolution);
      }
    }

    private string GenerateFileName()
    {
      // Seconds are the finest unit, so captures within one second share a name.
      string dateString = DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss");
      return "TD_" + dateString;
    }
  }
}
