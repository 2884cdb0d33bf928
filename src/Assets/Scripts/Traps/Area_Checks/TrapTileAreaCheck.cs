/*
 * Decides placement from two permission lists, hidden from the inspector and indexed by the
 * integer value of the trap or tile enum. A downward ray that misses returns canBePlacedOnVoid. A
 * hit starts as valid; a BaseTrap on the collider must then be allowed by traps, and if the result
 * is still valid, a TileIdentifier must be allowed by tiles.
 */
using System.Collections.Generic;
using UnityEngine;

namespace com.lordelix.TIAD
{
	public class TrapTileAreaCheck : BaseAreaCheck
	{
		[SerializeField]
		[HideInInspector]
		public List<bool> traps;

		[SerializeField]
		[HideInInspector]
		public List<bool> tiles;

		[SerializeField]
		private bool canBePlacedOnVoid;

		public override bool InternalPerformCheck()
		{
			bool valid = canBePlacedOnVoid;

			float checkDistance = 20.0f;

			Vector3 pos = transform.position;
			pos.y += checkDistance - 1;

			Ray ray = new Ray(pos, Vector3.down);
			RaycastHit hit;

			LayerMask mask = Layers.GetLayerMask(Layers.Floor) | Layers.GetLayerMask(Layers.Wall) | Layers.GetLayerMask(Layers.WallTrap) | Layers.GetLayerMask(Layers.Trap);
			if (Physics.Raycast(ray, out hit, checkDistance, mask, QueryTriggerInteraction.Collide))
			{
				valid = true;

				BaseTrap baseTrap = hit.collider.GetComponent<BaseTrap>();
				if (baseTrap != null)
				{
					valid = CanBuildOnTrap(baseTrap.TrapType);
				}

				if (valid)
				{
						TileIdentifier tileIdentifier = hit.collider.GetComponent<TileIdentifier>();
						if (tileIdentifier != null)
						{
							valid = CanBuildOnTile(tileIdentifier.TileType);
						}
				}
			}
			return valid;
		}
		private bool CanBuildOnTile(LevelGeneration.Tile tileType)
		{
			int i = (int)tileType;
			// A type whose index is past the end of the list is refused; for example, a tile of
			// value 5 with only 4 entries fails.
			if (tiles.Count > i)
			{
				return tiles[i];
			}
			return false;
		}

		private bool CanBuildOnTrap(TrapDefines.TrapType trapType)
		{
			int i = (int)trapType;
			if (traps.Count > i)
			{
				return traps[i];
			}
			return false;
		}

	}
}
