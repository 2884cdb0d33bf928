// The loaded level's settings besides its tiles and traps (type, challenge time and traps), read and saved by the editor.
using System.Collections.Generic;

namespace com.lordelix.TIAD
{
    public static class EditorMetaData
    {
        public static bool LevelCompleted;
        public static LevelXML.LevelType CurrentLevelType;
        public static float ChallengeTimer;
        public static List<TrapDefines.TrapType> PlayerTrapTypes = new List<TrapDefines.TrapType>();
    }
}
