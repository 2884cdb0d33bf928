/*
 * Builds the level editor's challenge settings panel, which holds a time limit and a list of trap
 * types the player may use; both are stored in EditorMetaData. Start creates one add button per
 * assignable trap type. Clicking an add button appends that type to EditorMetaData.PlayerTrapTypes
 * and creates a matching remove button. Removing a type, or enabling the panel, rebuilds every
 * remove button from that shared list, so the panel shows the stored data each time it appears.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Xml.Serialization;

namespace com.lordelix.TIAD.UI
{
    public class ChallengeConfigPanel : MonoBehaviour
    {
        [SerializeField]
        private InputField timeInputField;
        [SerializeField]
        private ChallengeEditorTrapButton addButtonTemplate;
        [SerializeField]
        private ChallengeEditorTrapButton deleteButtonTemplate;


        private void Start()
        {
            timeInputField.onValueChanged.AddListener(TimeValueChanged);


            // Create an add button for each trap type
            List<TrapDefines.TrapType> excludedTrapTypes = new List<TrapDefines.TrapType>() {    TrapDefines.TrapType.Bomb, TrapDefines.TrapType.Mine, 
                                                                                                TrapDefines.TrapType.Coin, TrapDefines.TrapType.AxeGuardSpawner, 
                                                                                                TrapDefines.TrapType.SwordGuardSpawner, TrapDefines.TrapType.SpearGuardSpawner,
                                                                                                TrapDefines.TrapType.ClearFloor };              // These types are not for the user to assign


            // Every enum value not in the exclusion list gets a button, so a new trap type shows
            // up here unless it is added to that list.
            foreach (TrapDefines.TrapType thisTrapType in System.Enum.GetValues(typeof(TrapDefines.TrapType)))
            {
                // Skip excluded types
                if (excludedTrapTypes.Contains(thisTrapType))
                    continue;

                ChallengeEditorTrapButton newTrapButton = this.InstantiateTemplate(addButtonTemplate);

                newTrapButton.SetTrap(thisTrapType, OnAddTrapClicked);
            }

        }

        private void OnAddTrapClicked(TrapDefines.TrapType type)
        {
            // The list is capped at nine entries, and clicks past that are ignored. Duplicates are
            // not checked, so the same type can be added several times, each with its own remove
            // button.
            if (EditorMetaData.PlayerTrapTypes.Count >= 9)
                return;

            EditorMetaData.PlayerTrapTypes.Add(type);


            // Create a remove button for the added trap
            ChallengeEditorTrapButton newChallengeTrapButton = this.InstantiateTemplate(deleteButtonTemplate);

            newChallengeTrapButton.SetTrap(type, OnRemoveTrapClicked);

        }

        private void OnRemoveTrapClicked(TrapDefines.TrapType type)
        {
            // List.Remove drops only the first matching entry, so one copy of a duplicate stays.
            // All buttons are then rebuilt instead of one being removed.
            EditorMetaData.PlayerTrapTypes.Remove(type);

            RefreshCurrentTrapList();
        }

        private void RefreshCurrentTrapList()
        {
            // Clean up the available traps already added
            foreach (Transform currentTrapButton in deleteButtonTemplate.transform.parent)
            {
                // Only active children are destroyed, so an inactive template under the same
                // parent survives. Destroy takes effect at frame end, so the loop can keep walking
                // the children.
                if (currentTrapButton.gameObject.activeSelf)
                    Destroy(currentTrapButton.gameObject);
            }

            // Create the new list of added traps
            foreach (TrapDefines.TrapType currentTrap in EditorMetaData.PlayerTrapTypes)
            {

                // Create a remove button for the added trap
                ChallengeEditorTrapButton newChallengeTrapButton = this.InstantiateTemplate(deleteButtonTemplate);

                newChallengeTrapButton.SetTrap(currentTrap, OnRemoveTrapClicked);
            }
        }


        private void TimeValueChanged(string newTime)
        {
            float newTimeValue = 0;
            // Text that does not parse, such as an empty field or a lone minus sign, leaves the
            // stored timer unchanged; "12.5" stores 12.5.
            if (float.TryParse(newTime, out newTimeValue))
            {
                EditorMetaData.ChallengeTimer = newTimeValue;
            }
        }

        protected void OnEnable()
        {
            // Shown with one decimal, so a timer of 30 appears as "30.0". On the first enable this
            // runs before Start, so the value listener is not attached yet.
            timeInputField.text = EditorMetaData.ChallengeTimer.ToString("0.0");

            RefreshCurrentTrapList();
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }



    }
}
