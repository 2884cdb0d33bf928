namespace com.lordelix.TIAD
{
    /// <summary>
    /// The game's mobile touch controls (used only when Application.isMobilePlatform; no touches are read).
    /// </summary>
    public static class TouchDirectionalInput
    {
        public static void SetEnabled(bool enabled) { }

        /// <summary>
        /// Forgets a held touch direction; with no touches there is none to forget.
        /// </summary>
        public static void ResetTouch() { }
    }

    public static class MobileControlsPanel
    {
        public static void Show() { }

        public static void Hide() { }
    }
}
