// The level editor scene: the editor's GameController with every state for test-play, the editing state's tile and
// trap palettes, its toolbar (undo, redo, save, rename, resize, tileset, upload, play, edit, level type, challenge
// settings), the upload window and the challenge settings panel.
using System.IO;
using com.lordelix.TIAD;
using com.lordelix.TIAD.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host {
    public static class Editor {
        public static void Build(Game game) {
            Canvas canvas = Scenes.Common(game);
            Transform ui = canvas.transform;
            GameObject gc = Scenes.Controller<EditorGameController>(game);
            EditorGameController editor = gc.GetComponent<EditorGameController>();
            string level = game.Option("level", null);
            if (level != null) editor.LevelToEdit = Path.GetFullPath(level);
            Level.AddToScene(game, gc);
            Player.AddToScene(game, gc);
            GameUI.AddToScene(game, gc, canvas);
            Extras.AddToScene(game, gc, canvas);

            Transform bar = GameUI.Panel("Toolbar", ui).transform;
            Text title = Host.Build.Text(bar, "LevelTitle");
            LevelGeneration.Instance.OnLevelLoadedCallback = data => title.text = Path.GetFileNameWithoutExtension(data.LevelFilePath);
            InputField name = Field(bar, "NewName"), rows = Field(bar, "Rows"), cols = Field(bar, "Cols");
            Button(bar, "Save", () => LevelGeneration.Instance.SaveLevelToDisk());
            Button(bar, "Rename", () => LevelGeneration.Instance.RenameLevel(name.text));
            Button(bar, "Resize", () => LevelGeneration.Instance.ResizeLevel(int.Parse(rows.text), int.Parse(cols.text)));
            Button(bar, "Tileset", () => LevelGeneration.Instance.SetTileSet(LevelGeneration.Instance.CurrentTileset == LevelGeneration.TileSet.Normal
                ? LevelGeneration.TileSet.Snow : LevelGeneration.TileSet.Normal));
            GameObject upload = UploadWindow(ui);
            Button(bar, "Upload", () => upload.SetActive(true));
            ChallengeConfigPanel challenge = ChallengePanel(ui);
            Button(bar, "Challenge", challenge.Show);
            Button(bar, "CloseChallenge", challenge.Hide);
            Button(bar, "LevelType", () => {
                EditorMetaData.CurrentLevelType = EditorMetaData.CurrentLevelType == LevelXML.LevelType.Multiplayer
                    ? LevelXML.LevelType.Challenge : LevelXML.LevelType.Multiplayer;
                ExecuteEvents.Execute<IEditorEvents>(gc, null, (x, y) => x.OnChangedLevelType(EditorMetaData.CurrentLevelType));
            });
            Button(bar, "Play", editor.MoveToNextState);
            Button(bar, "Edit", () => editor.EnterState(GameController.GameState.LevelEditState));

            // One button per tile, numbered for the number keys; the trap palette is the build state's own hand.
            GameObject palette = GameUI.Panel("TilePalette", ui);
            Host.Build.Add<HidingPanel>(palette);
            GameObject tile = GameUI.Panel("TileButton", palette.transform);
            Host.Build.Add<TileButton>(tile, "background", tile.AddComponent<Image>(), "icon", Host.Build.Image(tile.transform, "TileIcon"),
                "text", Host.Build.Text(tile.transform, "TileName"), "numberText", Host.Build.Text(tile.transform, "TileNumber"));
            PlayerTrapPlacing placing = (PlayerTrapPlacing)Host.Build.Get(gc.GetComponent<BuildGameState>(), "onlineTrapPlacing");
            GameObject area = Host.Build.Object("DragSelectArea");
            area.SetActive(false);
            Button toggle = Button(bar, "ToggleMode"), toggle2 = Button(ui, "ToggleMode2");
            LevelEditState edit = Host.Build.Add<LevelEditState>(gc,
                "tileSelectionPanel", palette.GetComponent<HidingPanel>(), "tileSelection", Host.Build.Add<TileSelection>(palette,
                    "parent", palette.GetComponent<RectTransform>(), "buttonTemplate", tile.GetComponent<TileButton>(),
                    "buttonColours", new[] { Color.grey, new Color(0.6f, 0.4f, 0.2f), Color.green }, "buttonSprites", new Sprite[11]),
                "areaMesh", area.AddComponent<DragSelectAreaMesh>(), "undoButton", Button(bar, "Undo"), "redoButton", Button(bar, "Redo"),
                "toggleModeButton", toggle, "toggleModeText", toggle.GetComponentInChildren<Text>(),
                "toggleModeButton2", toggle2, "toggleModeText2", toggle2.GetComponentInChildren<Text>(),
                "deleteHelp", Help(ui, "DeleteHelp", "Delete: remove the trap under the pointer"),
                "dragTilesHelp", Help(ui, "DragTilesHelp", "Left drag: fill an area with the tile"),
                "singleTileHelp", Help(ui, "SingleTileHelp", "Right button: paint tiles, 1-0: choose the tile"),
                "trapSelectionPanel", Host.Build.Get(placing, "trapPanelUI"), "trapSelection", Host.Build.Get(placing, "trapSelectionUI"),
                "trapPlacing", placing);
            toggle2.onClick.AddListener(edit.ToggleMode);
            toggle2.gameObject.SetActive(false);
        }

        // Built inactive: the Upload button opens it, which saves the level and reads its .cfg.
        static GameObject UploadWindow(Transform ui) {
            GameObject window = GameUI.Panel("WorkshopUpload", ui);
            Transform w = window.transform;
            Image error = Host.Build.Image(w, "UploadMessage");
            GameObject loading = GameUI.Panel("Uploading", w);
            Host.Build.Text(loading.transform, "UploadingText", "Uploading...");
            Host.Build.Add<WorkshopUploadWindow>(window, "uploadButton", Button(w, "UploadLevel"), "tosButton", Button(w, "WorkshopTerms"),
                "visibilityDropdown", Host.Build.Object("Visibility", w).AddComponent<Dropdown>(),
                "previewImage", Host.Build.Object("Preview", w).AddComponent<RawImage>(), "levelNameLavel", Host.Build.Text(w, "UploadLevelName"),
                "levelDescription", Field(w, "Description"), "targetRenderTexture", new RenderTexture(480, 270, 24), "loadingOverlay", loading,
                "errorBackground", error, "errorStartColour", Color.red, "errorEndColour", Color.white,
                "errorText", Host.Build.Text(error.transform, "UploadMessageText"));
            Button(w, "CloseUpload", () => window.SetActive(false));
            window.SetActive(false);
            return window;
        }

        // Built inactive: Show runs its OnEnable (time field and chosen traps from the loaded level), then Start makes the
        // add buttons; each template sits alone in its own row, as the panel clears its row of chosen traps.
        static ChallengeConfigPanel ChallengePanel(Transform ui) {
            GameObject panel = GameUI.Panel("ChallengeConfig", ui);
            Transform p = panel.transform;
            ChallengeConfigPanel config = Host.Build.Add<ChallengeConfigPanel>(panel, "timeInputField", Field(p, "ChallengeTime"),
                "addButtonTemplate", TrapButton(GameUI.Panel("AddTraps", p).transform, "AddTrap"),
                "deleteButtonTemplate", TrapButton(GameUI.Panel("ChosenTraps", p).transform, "RemoveTrap"));
            panel.SetActive(false);
            return config;
        }

        static ChallengeEditorTrapButton TrapButton(Transform parent, string name) {
            Button button = Host.Build.Button(parent, name);
            button.gameObject.SetActive(false);
            return Host.Build.Add<ChallengeEditorTrapButton>(button.gameObject, "trapIcon", Host.Build.Image(button.transform, name + "Icon"),
                "trapText", Host.Build.Text(button.transform, name + "Text"), "button", button);
        }

        static Button Button(Transform parent, string name, UnityAction onClick = null) {
            Button button = Host.Build.Button(parent, name, onClick);
            Host.Build.Text(button.transform, name + "Label", name);
            return button;
        }

        static GameObject Help(Transform parent, string name, string text) {
            GameObject help = Host.Build.Text(parent, name, text).gameObject;
            help.SetActive(false);
            return help;
        }

        static InputField Field(Transform parent, string name) {
            return Host.Build.Object(name, parent).AddComponent<InputField>();
        }
    }
}
