/*
 * A palette button in the level editor that shows a tile type's localized name, colour, icon and
 * hotkey digit. Clicking it, or pressing its digit key while controls are active, sends
 * OnSetActiveTileType for its tile to the GameController object through IEditorEvents. SetSelected
 * switches between a looping highlight animation and the default look, and a selected flag makes
 * repeated calls with the same state do nothing.
 */
namespace com.lordelix.TIAD.UI
{
    using DG.Tweening;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    public class TileButton : MonoBehaviour
    {
        #pragma warning disable 0649
        [SerializeField]
        private Image icon;

        [SerializeField]
        private Image background;

        [SerializeField]
        private Text text;

        [SerializeField]
        private Text numberText;

        public LevelGeneration.Tile tile;

        private Color defaultColour;
        private int number;
        private bool selected;
        #pragma warning restore 0649

        /// <summary>
        /// Stores the tile and shows its name and colour. Number 10 is shown as 0 so the tenth
        /// button uses the 0 key; for example, 3 gives "3" and Alpha3, 10 gives "0" and Alpha0, and
        /// 11 gives a blank label with no hotkey.
        /// </summary>
        public void SetTile(LevelGeneration.Tile tile, Color colour, int number, Sprite imageSprite) 
        {
            this.tile = tile;
            this.text.text = this.GetTileName(tile);
            // The colour is kept as defaultColour so OnDeselect can restore it after the white
            // highlight.
            this.defaultColour = this.background.color = colour;

            // A null sprite leaves the icon that is already assigned.
            if (imageSprite != null) 
            {
                this.icon.sprite = imageSprite;
            }

            if (number == 10) 
            {
                number = 0;
            }

            this.number = number;

            if (number <= 9) 
            {
                this.numberText.text = number.ToString();
            }
            else 
            {
                this.numberText.text = string.Empty;
            }
        }

        private string GetTileName(LevelGeneration.Tile tile) 
        {
            switch (tile) 
            {
                case LevelGeneration.Tile.Crate:
                    return LocalisationManager.GetLocalisedString("tile_name_crate");
                case LevelGeneration.Tile.Floor:
                    return LocalisationManager.GetLocalisedString("tile_name_floor");
                case LevelGeneration.Tile.Goal:
                    return LocalisationManager.GetLocalisedString("tile_name_goal");
                case LevelGeneration.Tile.Grass:
                    return LocalisationManager.GetLocalisedString("tile_name_grass");
                case LevelGeneration.Tile.Lava:
                    return LocalisationManager.GetLocalisedString("tile_name_lava");
                case LevelGeneration.Tile.None:
                    return LocalisationManager.GetLocalisedString("tile_name_none");
                case LevelGeneration.Tile.SafeZone:
                    return LocalisationManager.GetLocalisedString("tile_name_safe_zone");
                case LevelGeneration.Tile.SpawnPoint:
                    return LocalisationManager.GetLocalisedString("tile_name_spawn_point");
                case LevelGeneration.Tile.Tree:
                    return LocalisationManager.GetLocalisedString("tile_name_tree");
                case LevelGeneration.Tile.Wall:
                    return LocalisationManager.GetLocalisedString("tile_name_wall");
                case LevelGeneration.Tile.Water:
                    return LocalisationManager.GetLocalisedString("tile_name_water");
                // Any tile value not listed above is labelled "error".
                default:
                    return "error";
            }
        }

        public void Update() 
        {
            if (this.number >= 0 && this.number <= 9) {
                // KeyCode.Alpha0 to Alpha9 are consecutive values, so adding the number gives the
                // matching top-row digit key.
                var numberKey = KeyCode.Alpha0 + this.number;
                if (Input.GetKeyDown(numberKey) && GameInput.ControlsActive) { 
                    this.OnClicked();
                }
            }
        }

        public void OnClicked() 
        {
            // Sends the event with null event data to the components on the GameController object
            // that implement IEditorEvents.
            ExecuteEvents.Execute<IEditorEvents>(
                GameController.Instance.gameObject,
                null,
                (x,y) => x.OnSetActiveTileType(this.tile));
        }

        public void SetSelected(bool selected) 
        {
            if (selected) 
            {
                this.Selected();
            }
            else 
            {
                this.OnDeselect();
            }
        }

        public void Selected() 
        {
            // The guard keeps the sound and animation from restarting when an already selected
            // button is selected again.
            if (!this.selected) 
            {
                UISoundsManager.Instance.PlaySound(UISoundsManager.SoundType.SelectTrap);

                this.selected = true;
                // Existing tweens on the icon and its transform are stopped before the scale is
                // reset, so an earlier pulse cannot fight the new one.
                DOTween.Kill(this.icon, false);
                DOTween.Kill(this.icon.transform, false);
                this.icon.transform.localScale = Vector3.one;
                this.icon.color = Color.black;
                // Pulses the icon between scale 1 and 1.125 every 0.5 seconds with no end. Only
                // the DOTween.Kill calls in OnDeselect or here stop it.
                this.icon.transform.DOScale(1.125f, 0.5f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
                this.background.color = Color.white;

                DOTween.Kill(this.numberText, false);
                DOTween.Kill(this.text, false);
                this.text.color = this.numberText.color = Color.white;
                this.text.DOColor(Color.white, 0.5f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
                this.numberText.DOColor(Color.white, 0.5f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
            }
        }

        public void OnDeselect() 
        {
            if (this.selected) 
            {
                this.selected = false;
                DOTween.Kill(this.icon, false);
                DOTween.Kill(this.icon.transform, false);
                DOTween.Kill(this.text, false);
                DOTween.Kill(this.numberText, false);
                // Restores the colour saved in SetTile, and the icon scale is reset because the
                // killed pulse may have stopped partway through.
                this.background.color = this.defaultColour;
                this.text.color = this.icon.color = this.numberText.color = Color.white;
                this.icon.transform.localScale = Vector3.one;
            }
        }
    }
}
