/*
 * Pauses and resumes play through a fading canvas group, and lets local multiplayer players
 * reassign input devices by pressing a face button on the device they want. Update toggles the
 * menu on the menu input, or on Action2 while it is showing, unless reassigning, exiting or help
 * is active. Device attach and detach events force the menu open in reassign mode when there is
 * more than one player, or a single non-keyboard player. In reassign mode each press claims a
 * panel for that device; once no valid panel is left unassigned, the mappings are applied and the
 * main menu returns after 0.1 real seconds. Once set, exiting blocks all further toggling.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using InControl;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace com.lordelix.TIAD
{
	public class PausePanel : MonoBehaviour
	{
		[SerializeField]
		private CanvasGroup canvasGroup;

		[SerializeField]
		private CharacterCustomisationPanel customisePanel;

		[SerializeField]
		private Button resumeButton;

		[SerializeField]
		private Button reassignButton;

		[SerializeField]
		private Button helpButton;

		[SerializeField]
		private Button exitButton;

		[SerializeField]
		private Button lobbyButton;

		[SerializeField]
		private GameObject mainContainer;

		[SerializeField]
		private GameObject reassignContainer;

		[SerializeField]
		private ReassignControllerUIPanel[] reassignControllerPanels;

		[SerializeField]
		private GameObject reassignText;

		[SerializeField]
		private HelpPage helpPage;

		[SerializeField]
		private PlayerAdmin playerAdmin;

		/// <summary>
		/// True while the reassign container is up; it blocks menu toggling in Update and sends
		/// face-button presses to device assignment.
		/// </summary>
		private bool reassigning;

		/// <summary>
		/// OnDestroy uses this to restore the time scale and input if the panel is destroyed while
		/// open.
		/// </summary>
		private bool showing;

		/// <summary>
		/// Set by lobby or exit and never cleared here, so it stops Update and ToggleMenu for the
		/// rest of this object's life.
		/// </summary>
		private bool exiting;

		/// <summary>
		/// Devices claimed in the current reassign pass, so one device cannot fill two panels;
		/// cleared when reassigning starts.
		/// </summary>
		private List<InputDevice> assignedDevices = new List<InputDevice>();

		private void Start()
		{
			// Reassign, help and lobby buttons are optional and null-checked; resume and exit are
			// required.
			if (reassignButton != null)
			{
				reassignButton.onClick.AddListener(OnReassignClicked);
			}
			resumeButton.onClick.AddListener(OnResumeClicked);
			exitButton.onClick.AddListener(OnExitClicked);
			if (helpButton != null)
			{
				helpButton.onClick.AddListener(OnHelpClicked);
			}
			if (lobbyButton != null)
			{
				lobbyButton.onClick.AddListener(OnLobbyClicked);
			}
			InputManager.OnDeviceAttached += DevicesChanged;
			InputManager.OnDeviceDetached += DevicesChanged;
		}

		public void OnReshow()
		{
			StartCoroutine(StartHighlight());
		}

		private IEnumerator StartHighlight()
		{
			yield return new WaitForEndOfFrame();
			EventSystem.current.SetSelectedGameObject(resumeButton.gameObject);
		}

		/// <summary>
		/// Opens the menu first if it is closed, so the reassign view appears inside a visible
		/// panel. The prompt must be shown after OnReassignClicked, because that method hides it.
		/// </summary>
		private void DevicesChanged(InputDevice device)
		{
			if (GameController.IsLocalMultiplayer && ShouldShowReassignMenu())
			{
				if (!showing)
				{
					ToggleMenu();
				}
				OnReassignClicked();
				reassignText.SetActive(true);
			}
		}

		/// <summary>
		/// Two players give true, one keyboard player gives false, one gamepad player gives true,
		/// and no players give false.
		/// </summary>
		private bool ShouldShowReassignMenu()
		{
			if (PlayerHelper.GetPlayers().Length > 1)
			{
				return true;
			}
			if (PlayerHelper.GetPlayers().Length == 1)
			{
				return !LocalPlayerInputs.GetDeviceMapForPlayer(PlayerHelper.GetPlayers()[0]).IsKeyboard;
			}
			return false;
		}

		private void OnDestroy()
		{
			if (showing)
			{
				// Without this, the game would stay frozen at time scale 0 with input disabled.
				Time.timeScale = 1f;
				GameInput.EnableInput();
			}
			InputManager.OnDeviceAttached -= DevicesChanged;
			InputManager.OnDeviceDetached -= DevicesChanged;
		}

		private void Update()
		{
			if (exiting)
			{
				return;
			}
			if (helpPage != null && helpPage.IsShowing)
			{
				return;
			}
			// Action2 only closes the menu, acting as back, while the menu input toggles either
			// way. Both are ignored while reassigning, because Action2 there claims panel 1.
			if ((GameInput.MenuWasPressed() || (InputManager.ActiveDevice != null && InputManager.ActiveDevice.Action2.WasPressed && showing)) && !reassigning)
			{
				ToggleMenu();
			}
			if (reassigning)
			{
				UpdateControlsReassigning();
			}
		}

		private void UpdateControlsReassigning()
		{
			// Action1 to Action4 map to panels 0 to 3, so reassignControllerPanels needs at least
			// four entries.
			foreach (InputDevice device in InputManager.Devices)
			{
				if (device.Action1.WasPressed)
				{
					AttemptToAssign(device, 0);
				}
				if (device.Action2.WasPressed)
				{
					AttemptToAssign(device, 1);
				}
				if (device.Action3.WasPressed)
				{
					AttemptToAssign(device, 2);
				}
				if (device.Action4.WasPressed)
				{
					AttemptToAssign(device, 3);
				}
			}
		}

		private void AttemptToAssign(InputDevice device, int index)
		{
			// A press on a panel that is taken or invalid assigns nothing but still runs the
			// completion check below.
			if (assignedDevices.Contains(device))
			{
				return;
			}
			if (!reassignControllerPanels[index].HasBeenAssigned && reassignControllerPanels[index].IsValid)
			{
				assignedDevices.Add(device);
				reassignControllerPanels[index].SetAssigned(device);
			}
			// With three valid panels, for example, this stays false until the third distinct
			// device has pressed a free panel's button.
			bool allAssigned = true;
			foreach (ReassignControllerUIPanel reassignControllerUIPanel in reassignControllerPanels)
			{
				if (!reassignControllerUIPanel.HasBeenAssigned && reassignControllerUIPanel.IsValid)
				{
					allAssigned = false;
				}
			}
			if (allAssigned)
			{
				Dictionary<GameObject, InputDevice> newMappings = new Dictionary<GameObject, InputDevice>();
				foreach (ReassignControllerUIPanel reassignControllerUIPanel in reassignControllerPanels)
				{
					// Keyboard panels are left out, so only valid non-keyboard panels produce new
					// mappings.
					if (!reassignControllerUIPanel.Keyboard && reassignControllerUIPanel.IsValid)
					{
						newMappings.Add(reassignControllerUIPanel.GetTargetPlayer, reassignControllerUIPanel.GetTargetInputDevice);
					}
				}
				LocalPlayerInputs.ApplyNewMappings(newMappings);
				StartCoroutine(Delayed());
			}
		}

		/// <summary>
		/// Counts real time rather than scaled time, so it still finishes while Time.timeScale is 0
		/// during a local-multiplayer pause.
		/// </summary>
		public IEnumerator WaitForRealSeconds(float time)
		{
			float start = Time.realtimeSinceStartup;
			while (Time.realtimeSinceStartup < start + time)
			{
				yield return null;
			}
		}

		private IEnumerator Delayed()
		{
			yield return WaitForRealSeconds(0.1f);
			reassigning = false;
			mainContainer.SetActive(true);
			reassignContainer.SetActive(false);
			EventSystem.current.SetSelectedGameObject(resumeButton.gameObject);
		}

		private void ToggleMenu()
		{
			if (exiting || (customisePanel != null && customisePanel.IsShowing))
			{
				return;
			}
			// Kills any running fade, so a hide fade's OnComplete cannot deactivate the group just
			// after it has been reshown.
			canvasGroup.DOKill();
			if (lobbyButton != null)
			{
				lobbyButton.enabled = (PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode);
			}
			if (reassignButton != null)
			{
				if (!GameController.IsLocalMultiplayer)
				{
					UnityEngine.Object.Destroy(reassignButton.gameObject);
				}
				else
				{
					reassignButton.gameObject.SetActive(ShouldShowReassignMenu());
				}
			}
			showing = !showing;
			if (showing)
			{
				if (GameController.IsLocalMultiplayer)
				{
					// Only local multiplayer freezes time; otherwise the game keeps running and
					// only input is disabled.
					Time.timeScale = 0f;
				}
				GameInput.DisableInput();
				if (lobbyButton != null)
				{
					ShowLobbyButton(PhotonNetwork.isMasterClient && !GameController.Instance.IsChallengeMode && !(GameController.Instance is LobbyGameController));
				}
				canvasGroup.gameObject.SetActive(true);
				// SetUpdate(true) runs the fade on unscaled time, which is needed because the time
				// scale may already be 0.
				canvasGroup.DOFade(1f, 0.5f).SetUpdate(true);
				canvasGroup.interactable = true;
				canvasGroup.blocksRaycasts = true;
				EventSystem.current.firstSelectedGameObject = resumeButton.gameObject;
				EventSystem.current.SetSelectedGameObject(resumeButton.gameObject);
				EventSystem.current.sendNavigationEvents = true;
				if (playerAdmin != null)
				{
					playerAdmin.Show(PhotonNetwork.isMasterClient && !GameController.Instance.IsChallengeMode);
				}
			}
			else
			{
				if (GameController.IsLocalMultiplayer)
				{
					Time.timeScale = 1f;
				}
				GameInput.EnableInput();
				// The object is deactivated only when the fade-out finishes, so a reopen that
				// kills this tween leaves it active.
				canvasGroup.DOFade(0f, 0.5f).SetUpdate(true).OnComplete(delegate
				{
					canvasGroup.gameObject.SetActive(false);
				});
				canvasGroup.interactable = false;
				canvasGroup.blocksRaycasts = false;
				EventSystem.current.sendNavigationEvents = false;
				EventSystem.current.firstSelectedGameObject = null;
				if (playerAdmin != null)
				{
					playerAdmin.Show(false);
				}
			}
		}

		private void ShowLobbyButton(bool show)
		{
			// Skips when the button is already in the wanted state, so the neighbours' navigation
			// is not spliced twice.
			if (show != lobbyButton.gameObject.activeSelf)
			{
				EnableButton(show, lobbyButton);
			}
		}

		/// <summary>
		/// Splices the button in or out of the vertical navigation chain. Navigation is a struct,
		/// so the neighbours' copies are edited and written back. For Resume, Lobby and Exit in a
		/// column, hiding Lobby links Resume down to Exit and Exit up to Resume. Both selectOnUp
		/// and selectOnDown must be set.
		/// </summary>
		private void EnableButton(bool show, Button targetButton)
		{
			Navigation aboveNavigation = targetButton.navigation.selectOnUp.navigation;
			Navigation belowNavigation = targetButton.navigation.selectOnDown.navigation;
			if (!show)
			{
				aboveNavigation.selectOnDown = targetButton.navigation.selectOnDown;
				belowNavigation.selectOnUp = targetButton.navigation.selectOnUp;
			}
			else
			{
				aboveNavigation.selectOnDown = targetButton;
				belowNavigation.selectOnUp = targetButton;
			}
			targetButton.navigation.selectOnUp.navigation = aboveNavigation;
			targetButton.navigation.selectOnDown.navigation = belowNavigation;
			targetButton.gameObject.SetActive(show);
		}

		private void OnReassignClicked()
		{
			reassignText.SetActive(false);
			mainContainer.SetActive(false);
			reassignContainer.SetActive(true);
			reassigning = true;
			assignedDevices.Clear();
			Dictionary<GameObject, LocalPlayerInputs.InputMap> playerMap = LocalPlayerInputs.GetPlayerMap();
			// Panels are filled in player-map order, one per player, and the rest are cleared with
			// a null player, so the map must not hold more entries than there are panels.
			int panelIndex = 0;
			foreach (KeyValuePair<GameObject, LocalPlayerInputs.InputMap> item in playerMap)
			{
				reassignControllerPanels[panelIndex].SetPlayer(item.Key);
				if (item.Value.IsKeyboard)
				{
					reassignControllerPanels[panelIndex].SetKeyboard();
				}
				panelIndex++;
			}
			while (panelIndex < reassignControllerPanels.Length)
			{
				reassignControllerPanels[panelIndex].SetPlayer(null);
				panelIndex++;
			}
		}

		private void OnResumeClicked()
		{
			ToggleMenu();
		}

		private void OnHelpClicked()
		{
			helpPage.SetShowingHelp(true);
		}

		private void OnExitClicked()
		{
			StartCoroutine(ExitCoroutine());
		}

		private void OnLobbyClicked()
		{
			// The menu must close before exiting is set, because ToggleMenu returns early once
			// exiting is true.
			ToggleMenu();
			exiting = true;
			StartCoroutine(GameController.Instance.ReturnToLobby());
		}

		private IEnumerator ExitCoroutine()
		{
			ToggleMenu();
			exiting = true;
			bool isChallengeMode = false;
			if (GameController.Instance != null && GameController.Instance.IsChallengeMode)
			{
				isChallengeMode = true;
			}
			StartCoroutine(ScreenWipe.Instance.HideScreen((!isChallengeMode) ? ScreenWipe.WipeMessageType.RETURNING_TO_MENU : ScreenWipe.WipeMessageType.LEAVING_CHALLENGE));
			// Scaled wait; the ToggleMenu call above has already restored the time scale when the
			// menu was open.
			yield return new WaitForSeconds(2f);
			TIADPhotonManager.Instance.DisconnectFromRoom();
		}
	}
}
