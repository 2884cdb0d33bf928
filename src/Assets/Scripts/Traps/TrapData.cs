/*
 * Holds one trap's configuration: prefab, build prefab, names, icons, placement and trigger kind,
 * help text and appearance rating. It derives values from these fields. GetCurrentRating runs the
 * rating modifiers in array order. The help and type-name methods build localised, rich-text
 * strings for display.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.lordelix.TIAD
{
// ScriptableObjects allow us to create data containers of custom types
// We can then pass this data to different trap classes to change their behaviour without recoding them
[CreateAssetMenu(fileName = "NewTrap", menuName = "TrapData", order = 2000)]
public class TrapData : ScriptableObject
{
    public enum PlacementType
    {
        Floor,
        Water,
        Walls
    }

    public enum TriggerType
    {
        Static,
        Triggered,
        Timed,
        Hidden
    }

    public TrapDefines.TrapType type;

    public GameObject Prefab;

    public BuildPlacementObject BuildPrefab;

    public string TrapName;

    /// <summary>
    /// When set, this name is used for ordering instead of TrapName.
    /// </summary>
    public string TrapNameOrderOverride;

    public Sprite Icon;

    public bool Hidden;

    public AudioClip PlacementSound;

    public bool Enabled;
    
    public bool Friendly;
    
    public PlacementType TrapPlacement;

    public TriggerType TrapTrigger;

    public Sprite HelpImage;

    [Multiline]
    public string TrapHelp;

    [Header("Trap Appearance Chance Configuration")]
    [Range(0, 100), Tooltip("Lower is better - Less likely to appear")]
    public int TrapRating;

    /// <summary>
    /// Order matters: a scaling modifier applied after an additive one acts on the already raised
    /// value.
    /// </summary>
    public TrapChanceModifier[] RatingModifiers;

    public float YPos = 0.5f;

    public string GetOrderedTrapName() {
        return string.IsNullOrEmpty(TrapNameOrderOverride) ? TrapName : TrapNameOrderOverride;
    }

    public int GetCurrentRating(GameObject player, List<TrapDefines.TrapType> addedTraps) {
        // For example, a rating of 40 goes to 60 through an OnSuccessModifier with scalar 0.5 and
        // no fails. An OnRequiresLavaModifier with 3 of 15 tiles then makes it 12.
        int value = TrapRating;

        foreach (TrapChanceModifier mod in RatingModifiers) {
            mod.ApplyModifier(player, type, addedTraps, ref value);

            // Once a modifier has eliminated this trap, stop further rating
            if (value == -1) {
                break;
            }
        }

        // Any negative result, including the -1 elimination value, is reported as 0.
        value = Mathf.Max(value, 0);
        return value;
    }

    public bool SuperTrap {
        get {
            // Indexes the game's trap settings by the enum's integer value, so it relies on
            // TrapType's declared order.
            return GameController.Instance.TrapsConfiguration[(int)type] == CustomGameSettings.TrapSetting.Super;
        }
    }

    public string GetHelpString() {
        string help = LocalisationManager.GetLocalisedString(TrapHelp);
        string placementText = string.Empty;
        if (TrapPlacement == PlacementType.Walls) {
            placementText = LocalisationManager.GetLocalisedString("trap_placed_help_on_walls");
        }
        else if (TrapPlacement == PlacementType.Water) {
            placementText = LocalisationManager.GetLocalisedString("trap_placed_help_on_water");
        }
        else if (TrapPlacement == PlacementType.Floor) {
            placementText = LocalisationManager.GetLocalisedString("trap_placed_help_on_floor");
        }
        // Custom <tg> tags in the localised text become white Unity rich-text color tags.
        placementText = placementText.Replace("<tg>", "<color='#FFFFFF'>").Replace("</tg>", "</color>");
        // The placement line is shown bold at size 22 above the help text. If no placement case
        // matched, an empty bold line still comes first.
        placementText = "<b><size=22>" + placementText + "</size></b>\n";
        return placementText + help;
    }

    public string GetPlacementTypeString() {
        switch (TrapPlacement) {
            case PlacementType.Water:
                return LocalisationManager.GetLocalisedString("trap_placement_type_name_water");
            case PlacementType.Walls:
                return LocalisationManager.GetLocalisedString("trap_placement_type_name_walls");
            case PlacementType.Floor:
                return LocalisationManager.GetLocalisedString("trap_placement_type_name_floor");
            default:
                // Values outside the named cases fall back to the enum's name.
                return TrapPlacement.ToString();
        }
    }

    public string GetTriggerTypeString() {
        switch (TrapTrigger) {
            case TriggerType.Hidden:
                return LocalisationManager.GetLocalisedString("trap_trigger_type_name_hidden");
            case TriggerType.Static:
                return LocalisationManager.GetLocalisedString("trap_trigger_type_name_static");
            case TriggerType.Timed:
                return LocalisationManager.GetLocalisedString("trap_trigger_type_name_timed");
            case TriggerType.Triggered:
                return LocalisationManager.GetLocalisedString("trap_trigger_type_name_triggered");
            default:
                // Values outside the named cases fall back to the enum's name.
                return TrapTrigger.ToString();
        }
    }

    public bool IsNonUserTrap() {
        return TrapDefines.NonUserTraps.Contains(type);
    }
}

}
