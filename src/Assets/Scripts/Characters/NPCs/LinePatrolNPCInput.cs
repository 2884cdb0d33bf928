/*
 * Moves the NPC back and forth along a line: it keeps its facing while the tile ahead is floor,
 * turns around when only the tile behind is floor, and stands still otherwise.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD
{
    public class LinePatrolNPCInput : BaseNPCInput
    {
        protected override CharacterMoveDirection? ProcessInput()
        {
            TileStatus tileAhead = GetTileAhead();
            TileStatus tileBehind = GetTileBehind();
                    
            if (tileAhead == TileStatus.Floor)
            {
                return GetDirectionFromRotation();
            }
            else if (tileBehind == TileStatus.Floor)
            {
                return FlipDirection(GetDirectionFromRotation());
            }

            return null;
        }
    }
}
