/*
 * Builds one selectable button per tile type under a parent container and highlights the chosen
 * tile. Start hides the template and then builds the buttons, and Select later marks the button
 * whose tile matches.
 */
namespace com.lordelix.TIAD.UI
{
    using System.Collections.Generic;
    using TIAD;
    using UnityEngine;
    using UnityEngine.UI;

    public class TileSelection : MonoBehaviour
    {
        #pragma warning disable 0649
        [SerializeField]
        private RectTransform parent;

        [SerializeField]
        private TileButton buttonTemplate;

        [SerializeField]
        private Color[] buttonColours;

        [SerializeField]
        private Sprite[] buttonSprites;
        #pragma warning restore 0649

        private List<TileButton> tileButtons = new List<TileButton>();

        private void Start() 
        {
            // Hiding the template first keeps it out of the cleanup in SetTiles, which destroys
            // only the active children of the parent.
            this.buttonTemplate.gameObject.SetActive(false);

            this.SetTiles();
        }

        public void Select(LevelGeneration.Tile tileType) 
        {
            foreach (var button in this.tileButtons) 
            {
                // Every button is updated, so a button selected earlier is cleared.
                button.SetSelected(button.tile == tileType);
            }
        }

        private void SetTiles() 
        {
            foreach (Transform child in this.parent) 
            {
                if (child.gameObject.activeSelf) 
                {
                    Object.Destroy(child.gameObject);   
                }
            }

            this.tileButtons.Clear();

            int tileIndex = 0;
            int i = 0;
            // Buttons follow the enum's value order, so buttonSprites needs an entry for each
            // tile, while the colours wrap around.
            foreach (LevelGeneration.Tile tile in System.Enum.GetValues(typeof(LevelGeneration.Tile))) 
            {
                var tileButton = this.InstantiateTemplate(this.buttonTemplate);
                this.tileButtons.Add(tileButton);

                // Labels are one-based, so the fourth tile shows 4.
                tileButton.SetTile(
                    tile, 
                    this.buttonColours[i],
                    tileIndex + 1,
                    this.buttonSprites[tileIndex]);

                tileIndex++;
                i++;
                // With three colours, i goes 0, 1, 2, 0, so the fourth tile reuses the first
                // colour.
                i %= this.buttonColours.Length;
            }
        }
    }
}
