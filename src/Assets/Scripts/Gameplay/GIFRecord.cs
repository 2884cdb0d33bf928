// GIF capture of the last seconds of play: no frames are captured, so restarting the recording has nothing to clear.
namespace com.lordelix.TIAD
{
  public static class GIFRecord
  {
    public static void RestartRecording()
    {
    }
  }
}
