/*
 * Builds and drives a horizontal strip of trap buttons for one player, sorted with the coin first,
 * normal traps next and super traps last. SetTraps rebuilds the strip with click tracking,
 * restores or randomly picks a selected button, decides whether the strip needs scrolling and can
 * announce newly added traps. SetTrapsLite builds a display-only strip that is not tracked in the
 * button list. While active, Update moves the selection with next/previous actions or number keys
 * and keeps the scroll view following it. SetVisible, EnableTrapButtons and the info methods let
 * other code show, hide, lock or explain the strip.
 */
using System.Collections;
using System.Collections.Generic;
using com.lordelix.TIAD;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace com.lordelix.TIAD.UI
{
    public class TrapSelection : MonoBehaviour
    {
        [SerializeField]
        private RectTransform parent;
        [SerializeField]
        private TrapButton buttonTemplate;
        [SerializeField]
        private LayoutElement emptyTemplate;
        [SerializeField]
        private Color[] buttonColours;
        [SerializeField]
        private Color[] superTrapColours;
        [SerializeField]
        private Color[] friendlyTrapColours;
        [SerializeField]
        private Color coinColour;
        [SerializeField]
        private ScrollRect scrollView;
        [SerializeField]
        private GameObject controlHints;
        [SerializeField]
        private Text playerName;
        [SerializeField]
        private bool autoHide;
        /// <summary>
        /// Also sets the slide direction: true moves hidden strips and the new-trap text downwards,
        /// false moves them upwards.
        /// </summary>
        [SerializeField]
        public bool isBottom;
        [SerializeField]
        private Outline nameOutline;
        [SerializeField]
        private Text helpText;
        [SerializeField]
        private Outline helpOutline;
        [SerializeField]
        private Image colourBar;
        [SerializeField]
        private Text newTrapText;
        [SerializeField] private TrapTutorialPanel tutorialPanel;

        /// <summary>
        /// Spacer objects added at both ends of the strip, kept so they can be destroyed on the
        /// next rebuild.
        /// </summary>
        private List<GameObject> emptyEntries = new List<GameObject>();
        /// <summary>
        /// Only SetTraps fills this list; buttons made by SetTrapsLite are never added.
        /// </summary>
        private List<TrapButton> buttons = new List<TrapButton>();
        private RectTransform localTransform;
        private Vector2 startingPos;
        private GameObject attachedPlayer;
        /// <summary>
        /// Gates the keyboard and pad selection handled in Update.
        /// </summary>
        private bool active;
        private LocalPlayerInputs.InputMap inputMap;
        /// <summary>
        /// Index into buttons of the selected trap, or -1 when nothing could be selected.
        /// </summary>
        private int activeClickedIndex;
        /// <summary>
        /// Multiplies the small offset that UpdateScrollView adds to the normalised scroll
        /// position.
        /// </summary>
        private float scrollAmountScalar = 1.75f;

        /// <summary>
        /// Lazily caches this object's RectTransform on first use.
        /// </summary>
        private RectTransform LocalTransform
        {
            get
            {
                if (localTransform == null)
                {
                    localTransform = GetComponent<RectTransform>();
                }

                return localTransform;
            }
        }

        /// <summary>
        /// Resolves the attached player's device map once, on first use after a player is attached,
        /// and hands it to every UIButtonPrompt under this object so they read the same player's
        /// input. Returns null until both the player and a map exist.
        /// </summary>
        private PlayerInputActions CurrentInputActions
        {
            get
            {
                if (inputMap == null && attachedPlayer != null)
                {
                    inputMap = LocalPlayerInputs.GetDeviceMapForPlayer(attachedPlayer);

                    if (inputMap != null)
                    {
                        UIButtonPrompt[] prompts = GetComponentsInChildren<UIButtonPrompt>();

                        foreach (UIButtonPrompt prompt in prompts)
                        {
                            prompt.AttachedPlayerInputMap = inputMap;
                        }
                    }
                }

                return inputMap != null ? inputMap.InputActions : null;
            }
        }

        /// <summary>
        /// The templates stay inactive, so the sweeps that destroy active children of parent leave
        /// them in place.
        /// </summary>
        private void Start()
        {
            buttonTemplate.gameObject.SetActive(false);

            if (emptyTemplate != null)
            {
                emptyTemplate.gameObject.SetActive(false);
            }

            // Subscribes for later device switches, then applies the current device immediately.
            GameInput.OnInputDeviceChanged += ShowControllerButton;
            ShowControllerButton(GameInput.UsingPad);
        }

        private void OnDestroy()
        {
            // Removes the handler so the input event no longer holds this component once it is
            // destroyed.
            GameInput.OnInputDeviceChanged -= ShowControllerButton;
        }

        private void ShowControllerButton(bool usingController)
        {
            controlHints.SetActive(usingController);
        }

        /// <summary>
        /// Sort comparer: equal types return 0, the coin comes first, non-super traps come before
        /// super traps, and ties are ordered by GetOrderedTrapName ignoring case. For example, a
        /// super trap compared with a normal trap returns 1, so the super trap sorts later.
        /// </summary>
        public int CompareTraps(TrapDefines.TrapType left, TrapDefines.TrapType right)
        {
            if (left == right) { return 0; };

            TrapData leftData = TrapDefines.GetTrapData(left);
            TrapData rightData = TrapDefines.GetTrapData(right);

            if (left == TrapDefines.TrapType.Coin)
            {
                return -1;
            }

            if (right == TrapDefines.TrapType.Coin)
            {
                return 1;
            }

            if (leftData.SuperTrap && !rightData.SuperTrap)
            {
                return 1;
            }

            if (rightData.SuperTrap && !leftData.SuperTrap)
            {
                return -1;
            }

            return string.Compare(leftData.GetOrderedTrapName(), rightData.GetOrderedTrapName(), System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Sorts the caller's list in place, then rebuilds a display-only strip whose buttons get
        /// no click handler and are not stored in buttons.
        /// </summary>
        public void SetTrapsLite(List<TrapDefines.TrapType> traps, NetTrapPlacement attachedPlayerTraps)
        {
            traps.Sort(CompareTraps);

            ClearEmptyEntries();

            // Tracked buttons are only hidden here, and because they are inactive the sweep below
            // does not destroy them.
            foreach (TrapButton button in buttons)
            {
                button.gameObject.SetActive(false);
            }

            // ensure that any trap instance that was created via button is destroyed
            foreach (Transform child in parent)
            {
                if (child.gameObject.activeSelf)
                {
                    Destroy(child.gameObject);
                }
            }

            int idx = 0;
            int colourIdx = 0;

            // Spacers go before and after the buttons, so the first and last traps can scroll
            // towards the centre.
            AddEmptyTemplates();

            foreach (TrapDefines.TrapType trap in traps)
            {
                TrapButton newButton = this.InstantiateTemplate(buttonTemplate);
                TrapData data = TrapDefines.GetTrapData(trap);
                Color buttonColour = Color.white;

                // Super traps use their own palette except in challenge mode, where they fall
                // through to the coin, friendly or normal colours.
                if (data.SuperTrap && !GameController.Instance.IsChallengeMode)
                {
                    buttonColour = superTrapColours[colourIdx];
                }
                else if (data.type == TrapDefines.TrapType.Coin)
                {
                    buttonColour = coinColour;
                }
                else if (data.Friendly)
                {
                    buttonColour = friendlyTrapColours[colourIdx];
                }
                else
                {
                    buttonColour = buttonColours[colourIdx];
                }

                // The number passed is one-based, so it matches the 1 to 9 number keys read in
                // Update.
                newButton.SetTrap(data, buttonColour, idx + 1, attachedPlayerTraps);

                colourIdx++;
                idx++;
                // colourIdx wraps at the length of buttonColours, so superTrapColours and
                // friendlyTrapColours need at least that many entries.
                colourIdx %= buttonColours.Length;
            }

            AddEmptyTemplates();
        }

        /// <summary>
        /// Adds two spacers from emptyTemplate and records them, or does nothing when no template
        /// is assigned.
        /// </summary>
        private void AddEmptyTemplates()
        {
            if (emptyTemplate != null)
            {
                for (int i = 0; i < 2; i++)
                {
                    LayoutElement newEmpty = this.InstantiateTemplate(emptyTemplate);
                    emptyEntries.Add(newEmpty.gameObject);
                }
            }
        }

        private void ClearEmptyEntries()
        {
            foreach (GameObject emptyEntry in emptyEntries)
            {
                if (emptyEntry != null)
                {
                    Destroy(emptyEntry);
                }
            }

            emptyEntries.Clear();
        }

        /// <summary>
        /// Full rebuild for the given player: it sorts the caller's list in place, styles the name
        /// label, recreates tracked buttons, restores a selection, sizes the scroll view and may
        /// show the new-trap message. forceActive turns on input handling but never turns it off.
        /// </summary>
        public void SetTraps(List<TrapDefines.TrapType> traps, NetTrapPlacement attachedPlayerTraps, bool forceActive = true)
        {
            attachedPlayer = attachedPlayerTraps.gameObject;
            traps.Sort(CompareTraps);

            if (playerName != null)
            {
                playerName.gameObject.SetActive(GameController.IsLocalMultiplayer);
                playerName.text = attachedPlayer.gameObject.name;

                // In local multiplayer the name, help text and bar take the player's body colour,
                // and the outlines take the hat colour.
                if (GameController.IsLocalMultiplayer)
                {
                    CharacterCustomise attachedPlayerCustomise = attachedPlayerTraps.gameObject.GetComponent<CharacterCustomise>();

                    playerName.color = helpText.color = CustomisationOptions.Values.GetAccessoryColour(attachedPlayerCustomise.BodyColor);
                    nameOutline.effectColor = helpOutline.effectColor = CustomisationOptions.Values.GetAccessoryColour(attachedPlayerCustomise.HatColor);
                    colourBar.color = CustomisationOptions.Values.GetAccessoryColour(attachedPlayerCustomise.BodyColor);
                }
            }

            if (forceActive)
            {
                active = true;
            }

            // Pulls a stale selection back to the last valid index. For example, with 5 traps an
            // index of 7 becomes 4; with no traps it is left unchanged.
            while (activeClickedIndex >= traps.Count && traps.Count > 0)
            {
                activeClickedIndex--;
            }

            // Remembered so a loss of exactly one button can be detected and a trap gain can
            // trigger the message.
            int oldButtonCount = buttons.Count;

            foreach (TrapButton button in buttons)
            {
                Destroy(button.gameObject);
            }

            ClearEmptyEntries();

            // ensure that any trap instance that was created via button is destroyed auto
            foreach (Transform child in parent)
            {
                if (child.gameObject.activeSelf)
                {
                    Destroy(child.gameObject);
                }
            }

            int idx = 0;
            int colourIdx = 0;

            buttons.Clear();
            AddEmptyTemplates();

            foreach (TrapDefines.TrapType trap in traps)
            {
                TrapButton newButton = this.InstantiateTemplate(buttonTemplate);
                // Click tracking keeps activeClickedIndex in step with mouse or pointer selection.
                newButton.OnClickedAction += TrapButtonClicked;
                TrapData data = TrapDefines.GetTrapData(trap);
                Color buttonColour = Color.white;

                if (data.SuperTrap && !GameController.Instance.IsChallengeMode)
                {
                    buttonColour = superTrapColours[colourIdx];
                }
                else if (data.type == TrapDefines.TrapType.Coin)
                {
                    buttonColour = coinColour;
                }
                else if (data.Friendly)
                {
                    buttonColour = friendlyTrapColours[colourIdx];
                }
                else
                {
                    buttonColour = buttonColours[colourIdx];
                }

                newButton.SetTrap(data, buttonColour, idx + 1, attachedPlayerTraps);

                colourIdx++;
                idx++;
                colourIdx %= buttonColours.Length;

                buttons.Add(newButton);
            }

            AddEmptyTemplates();

            // When exactly one trap was removed, the selection stays near the old spot. For
            // example, going from 6 to 5 buttons with index 2 selects index 1, while an index of
            // 4, now the last, stays at 4.
            if (oldButtonCount - buttons.Count == 1 && buttons.Count > 0 && activeClickedIndex < buttons.Count && activeClickedIndex >= 0 && active)
            {
                int buttonToSelect = activeClickedIndex == buttons.Count - 1 ? activeClickedIndex : activeClickedIndex - 1;
                buttonToSelect = Mathf.Max(0, buttonToSelect);
                buttons[buttonToSelect].OnClicked();
                activeClickedIndex = buttonToSelect;
            }
            else
            {
                // Otherwise a random trap is selected; with no traps Random.Range returns 0, which
                // fails the next check, so the index becomes -1.
                activeClickedIndex = Random.Range(0, traps.Count);

                if (buttons.Count > activeClickedIndex)
                {
                    buttons[activeClickedIndex].OnClicked();

                    // the focus code my get called before the layout panels have been rebuilt...so force them here 
                    // see issue #3244
                    Canvas.ForceUpdateCanvases();
                }
                else
                {
                    activeClickedIndex = -1;
                }
            }

            // Sums the button widths to decide whether the strip fits inside this panel without
            // scrolling.
            float wid = 0.0f;

            foreach (TrapButton button in buttons)
            {
                wid += button.GetComponent<RectTransform>().rect.width;
            }

            if (wid < LocalTransform.rect.width)
            {
                // A strip that fits is locked, its scrollbar hidden and it is centred.
                scrollView.enabled = false;
                scrollView.horizontalScrollbar.gameObject.SetActive(false);
                scrollView.horizontalNormalizedPosition = 0.5f;
            }
            else
            {
                scrollView.enabled = true;
                scrollView.horizontalScrollbar.gameObject.SetActive(true);
            }

            // Forces layout so that UpdateScrollView reads the current content width.
            Canvas.ForceUpdateCanvases();

            UpdateScrollView();
            SetVisible(traps.Count > 0);
            controlHints.SetActive(GameInput.UsingPad && traps.Count > 0);

            // Coroutines can only start on an active object, so both delayed steps are skipped
            // while the panel is hidden.
            if (gameObject.activeInHierarchy)
            {
                // Repeats the scroll update at the end of the frame, after layout has settled.
                StartCoroutine(DelayedUpdated());
            }

            // The message is only considered when the rebuild produced more buttons than before.
            if (oldButtonCount < traps.Count && newTrapText != null && gameObject.activeInHierarchy)
            {
                StartCoroutine(ShowNewTrapsMessage(attachedPlayerTraps, traps.Count));
            }
        }

        /// <summary>
        /// Waits briefly, then shows the added-trap count with a punch-scale effect, and slides the
        /// text away two seconds later.
        /// </summary>
        private IEnumerator ShowNewTrapsMessage(NetTrapPlacement attachedPlayerTraps, int totalTrapCount)
        {
            yield return new WaitForSeconds(0.5f);

            if (attachedPlayerTraps.AddedTrapCount > 0)
            {
                string localisedAddedTrapString = LocalisationManager.GetLocalisedString("trap_selection_traps_added");

                // Swaps the localised string's <number> token for the count as white rich text,
                // for example " +2 ".
                localisedAddedTrapString = localisedAddedTrapString.Replace("<number>", "<color=#ffffff> +" + attachedPlayerTraps.AddedTrapCount + " </color>");

                newTrapText.text = localisedAddedTrapString;

                // An extra smaller line is added when the total count has reached the configured
                // maximum.
                if (totalTrapCount >= Config.Game.BuildState.MaxTrapCount)
                {
                    newTrapText.text += "\n<size=40>" + LocalisationManager.GetLocalisedString("trap_selection_reached_trap_limit") + " </size>";
                }

                // Resets position and scale first, so a message hidden by an earlier slide or
                // punch starts from a known state.
                newTrapText.rectTransform.anchoredPosition = Vector2.zero;
                newTrapText.transform.localScale = new Vector3(1, 1, 1);
                newTrapText.transform.DOPunchScale(new Vector3(2, 2, 2), 0.25f, 10, 1);

                // Clearing the count keeps the same additions from being announced on the next
                // rebuild.
                attachedPlayerTraps.AddedTrapCount = 0;
                yield return new WaitForSeconds(2.0f);

                // Slides the text 400 units off, downwards for a bottom panel and upwards
                // otherwise.
                newTrapText.rectTransform.DOAnchorPos(new Vector2(0.0f, isBottom ? -400.0f : 400.0f), 0.5f);
            }
        }

        private IEnumerator DelayedUpdated()
        {
            yield return new WaitForEndOfFrame();
            UpdateScrollView();
        }

        /// <summary>
        /// Has no effect unless autoHide is set. Showing slides the panel to its anchor; hiding
        /// slides it away by its own height, down when isBottom is true, otherwise up.
        /// </summary>
        private void SetVisible(bool show)
        {
            if (!autoHide)
            {
                return;
            }

            // controlHints serves as the tween id, so any running slide is killed before a new one
            // starts and the two cannot fight.
            DOTween.Kill(controlHints);

            if (show)
            {
                LocalTransform.DOAnchorPos(Vector2.zero, 0.25f).SetId(controlHints);
            }
            else
            {
                LocalTransform.DOAnchorPos(new Vector2(0.0f, LocalTransform.rect.height * (isBottom ? -1.0f : 1.0f)), 0.25f).SetId(controlHints);
            }
        }

        /// <summary>
        /// Sets the input gate, the interactable state of active buttons under parent and the pad
        /// hints; in local multiplayer it also slides the panel in or out.
        /// </summary>
        public void EnableTrapButtons(bool enabled)
        {
            active = enabled;

            UnityEngine.UI.Button[] trapButtons = parent.GetComponentsInChildren<Button>(false);

            foreach (UnityEngine.UI.Button button in trapButtons)
            {
                button.interactable = enabled;
            }

            if (GameController.IsLocalMultiplayer)
            {
                SetVisible(enabled);
            }

            controlHints.SetActive(GameInput.UsingPad && enabled);

            // On a pad, enabling also re-clicks the remembered trap so focus returns to it.
            if (enabled && GameInput.UsingPad && buttons.Count > 0)
            {
                buttons[activeClickedIndex].OnClicked();
            }
        }

        /// <summary>
        /// Changes only whether the buttons can be clicked, and leaves the input gate, visibility
        /// and hints as they are.
        /// </summary>
        public void EnableTrapButtonsLite(bool enabled)
        {
            UnityEngine.UI.Button[] trapButtons = parent.GetComponentsInChildren<Button>(false);

            foreach (UnityEngine.UI.Button button in trapButtons)
            {
                button.interactable = enabled;
            }
        }

        public void DeselectTrap()
        {
            foreach (TrapButton button in buttons)
            {
                button.OnDeselect();
            }
        }

        /// <summary>
        /// IndexOf gives -1 for a button that is not tracked, such as one made by SetTrapsLite.
        /// </summary>
        private void TrapButtonClicked(TrapButton button)
        {
            activeClickedIndex = buttons.IndexOf(button);
        }

        private void Update()
        {
            if (active)
            {
                if (buttons.Count > 0)
                {
                    bool wantsToSelect = false;
                    if (GameController.IsLocalMultiplayer)
                    {
                        // In local multiplayer only this player's own device actions move the
                        // selection; shared input and number keys are ignored.
                        if (CurrentInputActions != null)
                        {
                            if (GameInput.GetInControlActionDown(GameInput.ButtonAction.NextTrap, CurrentInputActions))
                            {
                                activeClickedIndex++;

                                wantsToSelect = true;
                            }

                            if (GameInput.GetInControlActionDown(GameInput.ButtonAction.PreviousTrap, CurrentInputActions))
                            {
                                activeClickedIndex--;

                                wantsToSelect = true;
                            }
                        }
                    }
                    else
                    {
                        if (GameInput.GetButtonActionDown(GameInput.ButtonAction.NextTrap))
                        {
                            activeClickedIndex++;

                            wantsToSelect = true;
                        }

                        if (GameInput.GetButtonActionDown(GameInput.ButtonAction.PreviousTrap))
                        {
                            activeClickedIndex--;

                            wantsToSelect = true;
                        }

                        if (GameInput.ControlsActive)
                        {
                            // Number keys 1 to 9 choose the first nine traps directly, for example
                            // key 3 selects index 2.
                            for (int i = 0; i < 9 && i < buttons.Count; i++)
                            {
                                KeyCode key = (KeyCode)((int)KeyCode.Alpha1 + i);

                                if (Input.GetKeyDown(key))
                                {
                                    activeClickedIndex = i;

                                    wantsToSelect = true;
                                }
                            }
                        }
                    }


                    if (wantsToSelect)
                    {
                        // Wraps the index. With 5 buttons, 4 + 1 = 5 becomes 0. Because C# keeps
                        // the sign of the left operand, 0 - 1 = -1 stays -1 and is mapped to 4
                        // below.
                        activeClickedIndex = activeClickedIndex %= buttons.Count;

                        if (activeClickedIndex < 0)
                        {
                            activeClickedIndex = buttons.Count - 1;
                        }

                        UpdateScrollView();
                        buttons[activeClickedIndex].OnClicked();
                    }
                }
            }
        }

        /// <summary>
        /// Up to five buttons are centred. Beyond that, the scroll position is the selected index
        /// divided by the last index, plus a small offset, clamped to 0..1.
        /// </summary>
        private void UpdateScrollView()
        {
            if (buttons.Count <= 5)
            {
                scrollView.horizontalNormalizedPosition = 0.5f;
            }
            else
            {
                // This equals buttons.Count - 1, the last index, so it is always positive here.
                int maximumClicks = buttons.Count - 5 + 4;

                float buttonNormalizedSize = 8.0f / scrollView.content.rect.width;

                if (maximumClicks > 0)
                {
                    // With 11 buttons and index 5, the value is 5 / 10 = 0.5; with a content width
                    // of 1400 the offset adds 8 / 1400 * 1.75 = 0.01, giving 0.51. An index of -1
                    // is clamped to 0.
                    float normalizedClicked = (float)activeClickedIndex / maximumClicks;

                    normalizedClicked = Mathf.Clamp01(normalizedClicked);
                    normalizedClicked += buttonNormalizedSize * scrollAmountScalar;
                    normalizedClicked = Mathf.Clamp01(normalizedClicked);

                    scrollView.horizontalNormalizedPosition = normalizedClicked;
                }
            }
        }

        public void OnTrapMoved()
        {
        }

        /// <summary>
        /// Returns null when the index is -1 or past the end, so callers must handle having no
        /// selection.
        /// </summary>
        public TrapButton GetActiveButton()
        {
            if (buttons == null || buttons.Count <= activeClickedIndex || activeClickedIndex < 0)
            {
                return null;
            }

            return buttons[activeClickedIndex];
        }

        public void HideInfo()
        {
            if (tutorialPanel != null)
            {
                tutorialPanel.Hide();
            }
        }

        /// <summary>
        /// Shows trap help only when a panel is assigned and the user's trap-help setting is on.
        /// </summary>
        public void ShowInfo(TrapData trapData)
        {
            if (tutorialPanel != null && Config.User.Misc.TrapHelpEnabled)
            {
                tutorialPanel.Show(trapData);
            }
        }
    }
}
