// The game's settings: filled by ConfigLoader.Awake (User only after the trap presets are read).
namespace com.lordelix.TIAD
{
    public static class Config
    {
        public static GameConfig Game;
        public static TrapPresetsConfig TrapPresets;
        public static ChallengeLevelsXML ChallengeLevels;
        public static UserConfig User;
    }
}
