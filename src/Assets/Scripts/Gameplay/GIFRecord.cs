// Stand-in for the game's GIF capture (a recorder kept the last seconds of play to save as a GIF): no frames are
// captured here, so restarting the recording has nothing to clear.
namespace com.lordelix.TIAD
{
  public static class GIFRecord
  {
    public static void RestartRecording()
    {
    }
  }
}
