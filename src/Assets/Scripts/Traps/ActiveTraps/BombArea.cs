using System.Collections.Generic;
using UnityEngine;

namespace com.lordelix.TIAD
{
	public class BombArea : MonoBehaviour
	{
		/// <summary>
		/// Radius in world units; the test is a strict less-than, so something exactly 1.7 units
		/// away is left out.
		/// </summary>
		[SerializeField]
		private float bombDistance = 1.7f;

		public List<BaseTrap> NearTraps
		{
			get
			{
				List<BaseTrap> retTraps = new List<BaseTrap>();
				BaseTrap[] traps = FindObjectsOfType<BaseTrap>();
				foreach (BaseTrap b in traps)
				{
					var distance = Vector3.Distance(b.transform.position, transform.position);
					if (b != null && b.gameObject != null && distance < bombDistance)
					{
						retTraps.Add(b);
					}

				}

				return retTraps;
			}
		}

		public List<CharacterMovement> ContainedCharacters
		{
			get
			{
				List<CharacterMovement> retChars = new List<CharacterMovement>();
				var players = PlayerHelper.GetPlayers();
				foreach (GameObject p in players)
				{
					var distance = Vector3.Distance(p.transform.position, transform.position);
					if (p != null && distance < bombDistance)
					{
						retChars.Add(p.GetComponent<CharacterMovement>());
					}
				}
				return retChars;
			}
		}
	}
}
