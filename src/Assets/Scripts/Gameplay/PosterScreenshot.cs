/*
 * F2 saves a screenshot at four times screen resolution into Screenshots/Poster beside the
 * project's data folder, creating the folder when missing.
 */
using UnityEngine;
using System;

namespace com.lordelix.TIAD
{
  public class PosterScreenshot : MonoBehaviour
  {
    private void Update()
    {
      if(Input.GetKeyDown(KeyCode.F2))
      {
        string directoryPath = Application.dataPath + "/../Screenshots/Poster";
        if(!System.IO.Directory.Exists(directoryPath))
        {
          System.IO.Directory.CreateDirectory(directoryPath);
        }

        int resolution = 4;
        ScreenCapture.CaptureScreenshot(directoryPath + "/" + GenerateFileName() + ".png", resolution);
      }
    }

    private string GenerateFileName()
    {
      // Names carry the time only to the second, so two captures in one second share a name.
      string dateString = DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss");
      return "TD_" + dateString;
    }
  }
}
