using UnityEngine;

namespace com.lordelix.TIAD
{
	public class UserPlacedTrap : MonoBehaviour
	{
		/// <summary>
		/// The type of trap that this trap is. It is used to determine if a coin is being placed or not,
		/// and so the level editor can restrict a level to a single coin.
		/// </summary>
		public TrapDefines.TrapType Type { get; private set; }
		
		protected void Start()
		{
			// set our type from the trap component
			Type = GetComponent<BaseTrap>().TrapType;
		}
	}
}
