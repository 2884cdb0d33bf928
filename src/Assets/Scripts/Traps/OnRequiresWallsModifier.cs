/*
 * Scales a trap's rating by the space left for wall traps. That space is three per crate or wall
 * tile, minus the wall traps already counted. The factor is clamped between minScalar and 1, and
 * it is zero when no space remains.
 */
using UnityEngine;
using System.Collections.Generic;

namespace com.lordelix.TIAD
{

public class OnRequiresWallsModifier : TrapChanceModifier
{
    [SerializeField] private int countMax = 15;
    [SerializeField] private float minScalar = 0.2f;

    public override void ApplyModifier(GameObject player, TrapDefines.TrapType type, List<TrapDefines.TrapType> addedTraps, ref int value)
    {
        int collidables = TileCountModel.GetTileCount(LevelGeneration.Tile.Crate) + TileCountModel.GetTileCount(LevelGeneration.Tile.Wall);
        // With 4 crates and 1 wall there are 15 slots. With 5 wall traps placed, 10 remain, the
        // scalar is 10/15 ≈ 0.67, and a value of 30 becomes 20.
        collidables *= 3;
        
        collidables -= TrapCountModel.GetWallTrapCount();

        float scalar = 1f;
        if (collidables < countMax) {
            scalar = ((float)collidables / (float)countMax);
        }

        scalar = Mathf.Clamp(scalar, minScalar, 1);

        // More wall traps than slots gives a negative count, which lands here and zeroes the
        // rating.
        if (collidables <= 0) {
            scalar = 0;
        }

        value = (int)(scalar * value);
    }
}

}
