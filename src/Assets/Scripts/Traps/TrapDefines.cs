/*
 * Lists every trap type and loads a single definitions asset from Resources. It maps each type to
 * its TrapData by array position. Static helpers load that asset on first use and cache it, so
 * callers can look up any trap's data by type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using com.lordelix.TIAD;

[CreateAssetMenu(fileName = "TrapDefine", menuName = "New Trap Definition File", order = 2001)]
public class TrapDefines : ScriptableObject {

    /// <summary>
    /// The integer value of each entry is used as an array index, here and in the game's trap
    /// settings. Inserting or reordering entries would point every later type at the wrong data.
    /// </summary>
    public enum TrapType {
        Saw,
        Arrow,
        Pit,
        Flipper,
        SawPillar,
        Lava,
        Floor,
        Jump,
        Bomb,
        MagicBridge,
        TimedPlatform,
        SawLauncher,
        Grabber,
        WallSpikes,
        Coin,
        Acid,
        HiddenJump,
        Fireball,
        TriShot,
        HammerTower,
        Freeze,
        SwordGuardSpawner,
        SpearGuardSpawner,
        AxeGuardSpawner,
        VisibleFlipper,
        Slow,
        Mine,
        Speed,
        ClearFloor,
        Puncher,
        Shield // New traps must go underneath any existing traps, or bad things will happen
    }

    [Serializable]
    public class TrapDefinition {
        public TrapType type;
        public TrapData trap;
    }

    private static string TrapDefinePath = "Traps/TrapDefines";
    private static TrapDefines cachedTrapDefines;

    public TrapDefinition[] traps;

    /// <summary>
    /// These guard spawners are reported as non-user traps by TrapData.IsNonUserTrap.
    /// </summary>
    public static List<TrapType> NonUserTraps = new List<TrapType> {
        TrapType.SwordGuardSpawner,
        TrapType.SpearGuardSpawner,
        TrapType.AxeGuardSpawner
    };

    public Sprite[] TrapPlacementSprites;

    public Sprite[] TrapTriggerSprites;

    public static TrapDefines GetDefines() {
        // If loading fails, the cache stays null and the load is tried again on the next call.
        if (cachedTrapDefines == null) {
            cachedTrapDefines = Resources.Load<TrapDefines>(TrapDefinePath);
        }
        return cachedTrapDefines;
    }

    public TrapData GetTrapDataInternal(TrapType type) {
        // Throws if the array has fewer entries than the enum value being asked for.
        return traps[(int)type].trap;
    }

    public static TrapData GetTrapData(TrapType type) {
        return GetDefines().GetTrapDataInternal(type);
    }
}
