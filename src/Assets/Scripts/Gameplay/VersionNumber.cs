/*
 * F7 toggles a faint overlay with the build version, the build date and the current level file
 * path. These are read from a Resources text file named version, whose first line is the version
 * and second line the date; Current also serves the version to other code.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.lordelix.TIAD
{
  public class VersionNumber : MonoBehaviour
  {
    private string dateString = string.Empty;
    private string fullString = string.Empty;

    private GUIStyle style;

    private static string currentVersion = string.Empty;

    [SerializeField]
    private Font font;

    private bool showing;

    void Start()
    {
      style = new GUIStyle();
      style.fontSize = 20;
      style.font = font;
      // White at 7.5% opacity keeps the overlay barely visible.
      style.normal.textColor = new Color(1, 1, 1, 0.075f);

      TextAsset versionFile = Resources.Load<TextAsset>("version");
      if(versionFile != null)
      {
        string[] lines = versionFile.text.Split('\n');
        dateString = lines[1];
        fullString = "Trapper's Delight Early Access Build " + Current + " - " + dateString + " - official-site.example";
      }
    }

    public static string Current
    {
      get
      {
        // Reloads on each call while no version text has been found, then caches it.
        if(string.IsNullOrEmpty(currentVersion))
        {
          TextAsset versionFile = Resources.Load<TextAsset>("version");
          if(versionFile != null)
          {
            string[] lines = versionFile.text.Split('\n');
            string versionString = lines[0];
            currentVersion = versionString;
          }
        }

        return currentVersion;
      }
    }

    void OnGUI()
    {
      if(showing)
      {
        // Bottom-left label; the level path is drawn at bottom right.
        GUI.Label(new Rect(10, Screen.height - 25, 200, 20), fullString, style);
        string levelFilePath = LevelGeneration.CurrentLevelFilePath;
        GUI.Label(new Rect(Screen.width - 100, Screen.height - 25, 100, 20), levelFilePath, style);
      }
    }

    void Update()
    {
      if(Input.GetKeyDown(KeyCode.F7))
      {
        showing = !showing;
      }
    }
  }
}
