/*
 * Scales a trap's rating by how many water and lava tiles the level has. The factor rises linearly
 * up to max, is kept between minScalar and 1, and becomes 0 when no such tiles exist.
 */
using System.Collections.Generic;
using UnityEngine;

namespace com.lordelix.TIAD
{

public class OnRequiresLavaModifier : TrapChanceModifier
{
    [SerializeField] private int max = 15;
    [SerializeField] private float minScalar = 0.1f;

    public override void ApplyModifier(GameObject player, TrapDefines.TrapType type, List<TrapDefines.TrapType> addedTraps, ref int value)
    {
        int floors = TileCountModel.GetTileCount(LevelGeneration.Tile.Water) + TileCountModel.GetTileCount(LevelGeneration.Tile.Lava);
        float scalar = 1f;
        if (floors < max) {
            // With max 15 and 3 tiles the scalar is 0.2, so a value of 50 becomes 10. At 15 tiles
            // or more it stays 1.
            scalar = ((float)floors / (float)max);
        }

        scalar = Mathf.Clamp(scalar, minScalar, 1);
        // This comes after the clamp, so an empty level truly removes the rating instead of
        // keeping minScalar.
        if (floors <= 0) {
            scalar = 0;
        }

        value = (int)(scalar * value);
    }
}

}
