// The game's own time scale for gameplay (0 while building, 1 while running), apart from Unity's Time.timeScale.
namespace com.lordelix.TIAD
{
  public class TimeSystem
  {
    public static readonly TimeSystem Instance = new TimeSystem();

    public float TimeScalar = 1f;
  }
}
