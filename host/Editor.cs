// The level editor scene: the editor's GameController with every state for test-play, the editing state's tile and
// trap palettes, its toolbar (undo, redo, save, rename, resize, tileset, upload, play, edit, level type, challenge
// settings), the upload window and the challenge settings panel.
using System.IO;
using com.lordelix.TIAD;
using com.lordelix.TIAD.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host {
    public static class Editor {
        public static void Scene(Game game) {
            Canvas canvas = Scenes.Common();
            Transform ui = canvas.transform;
            GameObject gc = Scenes.Controller<EditorGameController>();
            Scenes.GameStates(gc);
            EditorGameController editor = gc.GetComponent<EditorGameController>();
            string level = game.Option("level", null);
            if (level != null) editor.LevelToEdit = Path.GetFullPath(level);
            Level.AddToScene(game, gc);
            Player.AddToScene(game, gc);
            GameUI.AddToScene(gc, canvas);
            Extras.AddToScene(gc, canvas);

            Transform bar = GameUI.Panel("Toolbar", ui).transform;
            Text title = Build.Text(bar, "LevelTitle");
            LevelGeneration.Instance.OnLevelLoadedCallback = data => title.text = Path.GetFileNameWithoutExtension(data.LevelFilePath);
            InputField name = Build.Field(bar, "NewName"), rows = Build.Field(bar, "Rows"), cols = Build.Field(bar, "Cols");
            Build.Button(bar, "Save", () => LevelGeneration.Instance.SaveLevelToDisk(), "Save");
            Build.Button(bar, "Rename", () => LevelGeneration.Instance.RenameLevel(name.text), "Rename");
            Build.Button(bar, "Resize", () => { int r, c; if (int.TryParse(rows.text, out r) && int.TryParse(cols.text, out c)) LevelGeneration.Instance.ResizeLevel(r, c); }, "Resize");
            Build.Button(bar, "Tileset", () => LevelGeneration.Instance.SetTileSet(LevelGeneration.Instance.CurrentTileset == LevelGeneration.TileSet.Normal
                ? LevelGeneration.TileSet.Snow : LevelGeneration.TileSet.Normal), "Tileset");
            GameObject upload = UploadWindow(ui);
            Build.Button(bar, "Upload", () => upload.SetActive(true), "Upload");
            ChallengeConfigPanel challenge = ChallengePanel(ui);
            Build.Button(bar, "Challenge", challenge.Show, "Challenge");
            Build.Button(bar, "CloseChallenge", challenge.Hide, "CloseChallenge");
            Build.Button(bar, "LevelType", () => {
                EditorMetaData.CurrentLevelType = EditorMetaData.CurrentLevelType == LevelXML.LevelType.Multiplayer
                    ? LevelXML.LevelType.Challenge : LevelXML.LevelType.Multiplayer;
                ExecuteEvents.Execute<IEditorEvents>(gc, null, (x, y) => x.OnChangedLevelType(EditorMetaData.CurrentLevelType));
            }, "LevelType");
            Build.Button(bar, "Play", editor.MoveToNextState, "Play");
            Build.Button(bar, "Edit", () => editor.EnterState(GameController.GameState.LevelEditState), "Edit");

            // One button per tile, numbered for the number keys; the trap palette is the build state's own hand.
            GameObject palette = GameUI.Panel("TilePalette", ui);
            Build.Add<HidingPanel>(palette);
            GameObject tile = GameUI.Panel("TileButton", palette.transform);
            Build.Add<TileButton>(tile, "background", tile.AddComponent<Image>(), "icon", Build.Image(tile.transform, "TileIcon"),
                "text", Build.Text(tile.transform, "TileName"), "numberText", Build.Text(tile.transform, "TileNumber"));
            PlayerTrapPlacing placing = (PlayerTrapPlacing)Build.Get(gc.GetComponent<BuildGameState>(), "onlineTrapPlacing");
            GameObject area = Build.Object("DragSelectArea");
            area.SetActive(false);
            Button toggle = Build.Button(bar, "ToggleMode", label: "ToggleMode"), toggle2 = Build.Button(ui, "ToggleMode2", label: "ToggleMode2");
            LevelEditState edit = Build.Add<LevelEditState>(gc,
                "tileSelectionPanel", palette.GetComponent<HidingPanel>(), "tileSelection", Build.Add<TileSelection>(palette,
                    "parent", palette.GetComponent<RectTransform>(), "buttonTemplate", tile.GetComponent<TileButton>(),
                    "buttonColours", new[] { Color.grey, new Color(0.6f, 0.4f, 0.2f), Color.green }, "buttonSprites", new Sprite[11]),
                "areaMesh", area.AddComponent<DragSelectAreaMesh>(),
                "undoButton", Build.Button(bar, "Undo", label: "Undo"), "redoButton", Build.Button(bar, "Redo", label: "Redo"),
                "toggleModeButton", toggle, "toggleModeText", toggle.GetComponentInChildren<Text>(),
                "toggleModeButton2", toggle2, "toggleModeText2", toggle2.GetComponentInChildren<Text>(),
                "deleteHelp", Help(ui, "DeleteHelp", "Delete: remove the trap under the pointer"),
                "dragTilesHelp", Help(ui, "DragTilesHelp", "Left drag: fill an area with the tile"),
                "singleTileHelp", Help(ui, "SingleTileHelp", "Right button: paint tiles, 1-0: choose the tile"),
                "trapSelectionPanel", Build.Get(placing, "trapPanelUI"), "trapSelection", Build.Get(placing, "trapSelectionUI"),
                "trapPlacing", placing);
            toggle2.onClick.AddListener(edit.ToggleMode);
            toggle2.gameObject.SetActive(false);
        }

        // Built inactive: the Upload button opens it, which saves the level and reads its .cfg.
        static GameObject UploadWindow(Transform ui) {
            GameObject window = GameUI.Panel("WorkshopUpload", ui);
            Transform w = window.transform;
            Image error = Build.Image(w, "UploadMessage");
            GameObject loading = GameUI.Panel("Uploading", w);
            Build.Text(loading.transform, "UploadingText", "Uploading...");
            Build.Add<WorkshopUploadWindow>(window, "uploadButton", Build.Button(w, "UploadLevel", label: "UploadLevel"),
                "tosButton", Build.Button(w, "WorkshopTerms", label: "WorkshopTerms"),
                "visibilityDropdown", Build.Object("Visibility", w).AddComponent<Dropdown>(),
                "previewImage", Build.Object("Preview", w).AddComponent<RawImage>(), "levelNameLavel", Build.Text(w, "UploadLevelName"),
                "levelDescription", Build.Field(w, "Description"), "targetRenderTexture", new RenderTexture(480, 270, 24), "loadingOverlay", loading,
                "errorBackground", error, "errorStartColour", Color.red, "errorEndColour", Color.white,
                "errorText", Build.Text(error.transform, "UploadMessageText"));
            Build.Button(w, "CloseUpload", () => window.SetActive(false), "CloseUpload");
            window.SetActive(false);
            return window;
        }

        // Built inactive: Show runs its OnEnable (time field and chosen traps from the loaded level), then Start makes the
        // add buttons; each template sits alone in its own row, as the panel clears its row of chosen traps.
        static ChallengeConfigPanel ChallengePanel(Transform ui) {
            GameObject panel = GameUI.Panel("ChallengeConfig", ui);
            Transform p = panel.transform;
            ChallengeConfigPanel config = Build.Add<ChallengeConfigPanel>(panel, "timeInputField", Build.Field(p, "ChallengeTime"),
                "addButtonTemplate", TrapButton(GameUI.Panel("AddTraps", p).transform, "AddTrap"),
                "deleteButtonTemplate", TrapButton(GameUI.Panel("ChosenTraps", p).transform, "RemoveTrap"));
            panel.SetActive(false);
            return config;
        }

        static ChallengeEditorTrapButton TrapButton(Transform parent, string name) {
            Button button = Build.Button(parent, name);
            button.gameObject.SetActive(false);
            return Build.Add<ChallengeEditorTrapButton>(button.gameObject, "trapIcon", Build.Image(button.transform, name + "Icon"),
                "trapText", Build.Text(button.transform, name + "Text"), "button", button);
        }

        static GameObject Help(Transform parent, string name, string text) {
            GameObject help = Build.Text(parent, name, text).gameObject;
            help.SetActive(false);
            return help;
        }
    }
}
