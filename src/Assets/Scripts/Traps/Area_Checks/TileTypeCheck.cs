/*
 * Passes when a ray cast down from 19 units above this object hits a collider on the floor, wall,
 * wall-trap or other-tile layers whose TileIdentifier type appears in validTiles. A miss, or a
 * collider without TileIdentifier, fails.
 */
using UnityEngine;

namespace com.lordelix.TIAD
{
	public class TileTypeCheck : BaseAreaCheck
	{
		[SerializeField]
		private LevelGeneration.Tile[] validTiles;

		public override bool InternalPerformCheck()
		{
			bool valid = false; //false = not floor

			float checkDistance = 20.0f;

			Vector3 pos = transform.position;
			pos.y += checkDistance - 1;

			Ray ray = new Ray(pos, Vector3.down);
			RaycastHit hit;

			LayerMask mask = Layers.GetLayerMask(Layers.Floor) | Layers.GetLayerMask(Layers.Wall) | Layers.GetLayerMask(Layers.WallTrap) | Layers.GetLayerMask(Layers.OtherTiles);
			if (Physics.Raycast(ray, out hit, checkDistance, mask, QueryTriggerInteraction.Collide))
			{
				TileIdentifier tileIdentifier = hit.collider.GetComponent<TileIdentifier>();
				if (tileIdentifier != null)
				{
					if (IsValidTileType(tileIdentifier.TileType))
					{
						valid = true;
					}
				}
			}
			return valid;
		}

		/// <summary>
		/// Linear scan; an empty validTiles array makes every tile fail.
		/// </summary>
		private bool IsValidTileType(LevelGeneration.Tile type)
		{
			foreach (LevelGeneration.Tile t in validTiles)
			{
				if (type == t)
					return true;
			}

			return false;
		}
	}
}
