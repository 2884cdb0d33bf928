/*
 * In exhibit mode, polls every input device each frame. After delayTime seconds without input
 * during the build or character phase, it marks the player AFK: it can return the game to the
 * lobby, raises the AFK event and removes every player from the lobby customise panels. Any later
 * input clears the state and raises the return event.
 */
using UnityEngine;
using UnityEngine.Events;
using InControl;

namespace com.lordelix.TIAD
{

	public class ExhibitAFKDetection : MonoBehaviour
	{
		
		private float lastPressed;
		private bool isAFK;

		[SerializeField] private UnityEvent onAFKAction;
		[SerializeField] private UnityEvent onReturnedAction;
		[SerializeField] private bool autoReturnToLobby = true;
		[SerializeField] private float delayTime = 15;

		void Start()
		{
			if (!ExhibitMode.Enabled)
			{
				// Destroy takes effect at the end of the frame, so the timer line below still
				// runs.
				Destroy (gameObject);
			}
			lastPressed = Time.time;

		}

		void Update()
		{
			var anyPressed = false;

			foreach (var device in InputManager.Devices)
			{
				// Checks 11 consecutive control types starting at DPadUp; the break leaves only
				// this inner loop.
				for (int i = 0; i < 11; i++)
				{
					InputControlType type = (InputControlType)((int)InputControlType.DPadUp + i);

					if (device.GetControl(type).HasChanged)
					{
						anyPressed = true;
						break;
					}
				}

				if (device.LeftStick.HasChanged || device.RightStick.HasChanged)
				{
					anyPressed = true;
				}

				if (device.LeftBumper.HasChanged ||
					device.RightBumper.HasChanged ||
					device.LeftTrigger.HasChanged ||
					device.RightTrigger.HasChanged ||
					device.Action1.HasChanged ||
					device.Action2.HasChanged ||
					device.Action3.HasChanged ||
					device.Action4.HasChanged ||
					device.DPad.HasChanged)
				{
					anyPressed = true;
				}
			}


			if (isAFK)
			{
				//Test if pressed after Afk
				if (anyPressed)
				{
					isAFK = false;
					lastPressed = Time.time;
					Debug.Log("Returned AFK");
					onReturnedAction.Invoke();
				}
			}
			else
			{   

				// The timer keeps resetting outside the Build and CharacterGame states, so idle
				// time builds up only during those two phases.
				if (anyPressed || (GameController.Instance.GetActiveState() != GameController.GameState.Build && GameController.Instance.GetActiveState() != GameController.GameState.CharacterGame))
				{
					lastPressed = Time.time;
				}
				else if (Time.time - lastPressed > delayTime)
				{
					// With the default delay of 15, more than 15 idle seconds in Build or
					// CharacterGame reaches this point, and because isAFK is now set, it runs only
					// once until input returns.
					isAFK = true;
					if (autoReturnToLobby)
					{
						Debug.Log("AFK Timeout - Returning to lobby");
						StartCoroutine(GameController.Instance.ReturnToLobby());
					}
					Debug.Log("Gone AFK");
					onAFKAction.Invoke();

					//Remove all players in lobby
					foreach(var customise in FindObjectsOfType<UI.LocalMultiplayerCustomiseUI>())
					{
						customise.RemovePlayer();
					}
				}
			}
		}
	}
}
