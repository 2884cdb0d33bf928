/*
 * Button that cycles through the Unity quality levels, saves the choice to user settings and shows
 * the level name under QUALITY.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.lordelix.TIAD
{
  public class QualityController : MonoBehaviour
  {
    [SerializeField]
    private Text buttonText;

    private void Start()
    {
      buttonText.text = "QUALITY\n" + QualitySettings.names[QualitySettings.GetQualityLevel()];
    }

    public void SetNextQuality()
    {
      int currentQuality = QualitySettings.GetQualityLevel();
      currentQuality ++;
      // Wraps to level 0: with six levels, level 5 goes to 0.
      currentQuality %= QualitySettings.names.Length;

      QualitySettings.SetQualityLevel(currentQuality, true);
      Config.User.Graphics.Quality = currentQuality;
      ConfigLoader.SaveUserSettings();

      buttonText.text = "QUALITY\n" + QualitySettings.names[currentQuality];
    }
  }
}
