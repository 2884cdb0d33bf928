/*
 * Keeps a fixed pool of eight portraits, made once at startup as children of this object and
 * spaced 10 units apart along x. An inactive portrait counts as free. An active portrait is found
 * again by the player object it was customised for.
 */
using System.Collections.Generic;
using UnityEngine;

namespace com.lordelix.TIAD
{
	public class CharacterPortraitManager : MonoBehaviour
	{
		private static CharacterPortraitManager instance;

		[SerializeField]
		private CharacterPortrait characterPortraitPrefab;

		private List<CharacterPortrait> portraits = new List<CharacterPortrait>();

		public static CharacterPortraitManager Instance
		{
			get
			{
				// The manager is found lazily on first access, and the result stays null if the
				// scene has none.
				if (instance == null)
				{
					instance = UnityEngine.Object.FindObjectOfType<CharacterPortraitManager>();
				}
				return instance;
			}
		}

		private void Start()
		{
			Vector3 position = base.transform.position;
			Quaternion rotation = Quaternion.identity;
			for (int i = 0; i < 8; i++)
			{
				CharacterPortrait portrait = UnityEngine.Object.Instantiate(characterPortraitPrefab, position, rotation, base.transform);
				portraits.Add(portrait);
				position.x += 10f;
			}
		}

		public CharacterPortrait GetAvailablePortrait()
		{
			foreach (CharacterPortrait portrait in portraits)
			{
				// An inactive portrait has either never been started or was stopped with
				// StopRendering. The method returns null when all eight are in use.
				if (!portrait.gameObject.activeSelf)
				{
					return portrait;
				}
			}
			return null;
		}

		public CharacterPortrait GetAvailablePortraitForCharacter(GameObject player)
		{
			foreach (CharacterPortrait portrait in portraits)
			{
				// The activeSelf check skips a portrait that has been customised but not yet
				// started, even though its AttachedPlayer is already set.
				if (portrait.gameObject.activeSelf && portrait.AttachedPlayer == player)
				{
					return portrait;
				}
			}
			return null;
		}
	}
}
