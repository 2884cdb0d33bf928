// The game's mobile touch controls (used only when Application.isMobilePlatform; the stand-in has no touches).
namespace com.lordelix.TIAD {
    public static class TouchDirectionalInput {
        public static bool Enabled { get; private set; }

        public static void SetEnabled(bool enabled) { Enabled = enabled; }

        // Forgets a held touch direction; with no touches there is none to forget.
        public static void ResetTouch() { }
    }

    public static class MobileControlsPanel {
        public static bool Showing { get; private set; }

        public static void Show() { Showing = true; }

        public static void Hide() { Showing = false; }
    }
}
