/*
 * Asset data for one hat: its mesh, whether it uses a detail texture, and whether it is tied to an
 * achievement, plus which one.
 */
using UnityEngine;
using com.lordelix.TIAD.statistics;

namespace com.lordelix.TIAD
{
    [CreateAssetMenu(fileName = "NewHat", menuName = "HatData", order = 2001)]
    public class HatData : ScriptableObject
    {
        public Mesh hatMesh;
        public bool hasDetailTexture = false;
        public bool requiresAchievement = false;
        public SteamStats.AchievementType achievement;
    }
}
