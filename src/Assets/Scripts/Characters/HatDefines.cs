/*
 * Holds the serialized list of hat assets and hands them out by index, loading one shared instance
 * from Resources on first request and caching it in a static field.
 */
using UnityEngine;
using com.lordelix.TIAD;
using com.lordelix.TIAD.statistics;

[CreateAssetMenu(fileName = "HatDefine", menuName = "New Hat Definition File", order = 2002)]
public class HatDefines : ScriptableObject
{
    [SerializeField]
    HatData[] hats;

    private static HatDefines cachedHatDefine;
    private static string HatDefinePath = "Hats/HatDefines";

    /// <summary>
    /// Out-of-range indices fall back to the first hat, so -1 or GetHatCount() both return hats[0].
    /// </summary>
    public HatData GetHat(int index)
    {
        if (index < 0 || index >= GetHatCount())
        {
            index = 0;
        }
        return hats[index];
    }

    public int GetHatCount()
    {
        return hats.Length;
    }

    /// <summary>
    /// Starts from the full count and drops one for each of the two listed achievements not yet
    /// unlocked; with 10 hats and neither unlocked this returns 8.
    /// </summary>
    public int GetHatCountWithAchievementHats()
    {
        int count = hats.Length;

        if (!SteamStats.Instance.HasUnlockedAchievement(SteamStats.AchievementType.GET_ALL_STARS))
        {
            count -= 1;
        }

        if (!SteamStats.Instance.HasUnlockedAchievement(SteamStats.AchievementType.FINISH_ALL_CHALLENGE_LEVELS))
        {            
            count -= 1;
        }


        return count;
    }


    /// <summary>
    /// If the load yields null the cache stays null and the next call tries again.
    /// </summary>
    public static HatDefines GetDefines()
    {
        if (cachedHatDefine == null)
        {
            cachedHatDefine = Resources.Load<HatDefines>(HatDefinePath);
        }
        return cachedHatDefine;
    }
}
