// Help for the selected trap: name, picture, help text, where it is placed and how it fires; not shown for traps the player has placed.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace com.lordelix.TIAD.UI
{
    public class TrapTutorialPanel : MonoBehaviour
    {
        [SerializeField] private Text trapName;
        [SerializeField] private Image helpImage;
        [SerializeField] private Text helpText;
        [SerializeField] private Image placementIcon;
        [SerializeField] private Text placementText;
        [SerializeField] private Image triggerIcon;
        [SerializeField] private Text triggerText;

        private HashSet<TrapDefines.TrapType> placedTraps = new HashSet<TrapDefines.TrapType>();

        public void RecordPlacedTrap(TrapDefines.TrapType type)
        {
            placedTraps.Add(type);
        }

        public void Show(TrapData trap)
        {
            TrapDefines defines = TrapDefines.GetDefines();
            trapName.text = LocalisationManager.GetLocalisedString(trap.TrapName);
            helpImage.sprite = trap.HelpImage;
            helpText.text = trap.GetHelpString();
            placementIcon.sprite = defines.TrapPlacementSprites[(int)trap.TrapPlacement];
            placementText.text = trap.GetPlacementTypeString();
            triggerIcon.sprite = defines.TrapTriggerSprites[(int)trap.TrapTrigger];
            triggerText.text = trap.GetTriggerTypeString();
            gameObject.SetActive(!placedTraps.Contains(trap.type));
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
