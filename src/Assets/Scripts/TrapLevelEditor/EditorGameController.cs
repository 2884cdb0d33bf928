// The level editor scene's GameController: editor mode without statistics; once in LevelGeneration it loads the
// level chosen to edit, and LevelGenGameState then hands over to LevelEditState.
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD
{
    public class EditorGameController : GameController
    {
        // Path of the .lvl file to edit.
        public string LevelToEdit;

        public override bool IsEditor => true;
        public override bool RecordStats => false;

        protected override void Update()
        {
            base.Update();
            if (currentState == GameState.LevelGeneration && !string.IsNullOrEmpty(LevelToEdit))
            {
                string path = LevelToEdit;
                LevelToEdit = null;
                ExecuteEvents.Execute<IEditorLoadLevelEvents>(gameObject, null, (x, y) => x.LoadLevel(path, false));
            }
        }
    }
}
