// A level's Workshop settings, kept as XML in <level>.cfg beside the .lvl file.
namespace com.lordelix.TIAD
{
    public class WorkshopLevelConfig
    {
        public LevelSettings Level = new LevelSettings();

        public class LevelSettings
        {
            public int Visibility;
            public string Name;
            public string Description;
            public ulong WorkshopID;
        }
    }
}
