/*
 * Tracks one player's round score, bonus points, awards and kill, death and trap-placement
 * history, and keeps the shared numbers in step across the Photon room. Score, the
 * scored-last-round flag, bonus points and awards change through local setters that also send an
 * RPC. The seven counters travel in the periodic view stream instead. Kills, deaths and placed
 * traps are only appended locally and never sent by this class, so the end-of-game summaries built
 * from them reflect what this client recorded.
 */
using com.lordelix.TIAD.Traps;
using Photon;
using System.Collections.Generic;
using UnityEngine;

namespace com.lordelix.TIAD
{
    public class PlayerScore : PunBehaviour, IScoreHandler, IPunObservable
    {
        /// <summary>
        /// Awards are kept as their int values in the private list so the whole list can travel as
        /// an int array in an RPC.
        /// </summary>
        public enum TrapAwards
        {
            None, MostCoins, FirstToFinish, ClosestToFinish, DoubleKill, TripleKill
        };

        public struct KillInteraction
        {
            public string playerName;
            public TrapDefines.TrapType type;
        };

        private List<int> awards = new List<int>();
        public List<KillInteraction> kills = new List<KillInteraction>();
        public List<KillInteraction> deaths = new List<KillInteraction>();
        public Dictionary<TrapDefines.TrapType, int> placedTraps = new Dictionary<TrapDefines.TrapType, int>();
        private int score;
        private int bonusPoints;
        private bool scoredLastRound;

        public int eliminationCount;
        public int coinsCount;
        public int awardsCount;
        public int survivedCount;

        /// <summary>
        /// Maps each award other than None to a fixed identifier string; None or any other value
        /// gives "-".
        /// </summary>
        public static string GetAwardNameString(TrapAwards award)
        {
            switch (award)
            {
                case TrapAwards.MostCoins:
                    return "award_name_most_coins";
                case TrapAwards.FirstToFinish:
                    return "award_name_first_finish";
                case TrapAwards.ClosestToFinish:
                    return "award_name_closest_finish";
                case TrapAwards.DoubleKill:
                    return "award_name_double_kill";
                case TrapAwards.TripleKill:
                    return "award_name_triple_kill";
                default:
                    return "-";
            }
        }

        public int Score { get { return score; } }
        public int BonusPoints { get { return bonusPoints; } }
        public bool ScoreLastRound { get { return scoredLastRound; } }
        /// <summary>
        /// Builds a fresh list on every read by casting each stored int back to the enum, so
        /// changing the returned list leaves the stored awards untouched.
        /// </summary>
        public List<TrapAwards> Awards
        {
            get
            {
                List<TrapAwards> awardList = new List<TrapAwards>();
                for (int i = 0; i < awards.Count; i++)
                {
                    awardList.Add((TrapAwards)awards[i]);
                }
                return awardList;
            }
        }

        public void IncrementScore()
        {
            score++;
            scoredLastRound = true;
            // Sent to All, including this client, so the RPC handler also runs locally with the
            // values just set.
            photonView.RPC("RpcSyncScore", PhotonTargets.All, score, scoredLastRound);
        }
        [PunRPC]
        private void RpcSyncScore(int score, bool scoredLastRound)
        {
            this.score = score;
            this.scoredLastRound = scoredLastRound;
        }

        public void GiveAward(TrapAwards award)
        {
            awards.Add((int)award);
            // Sent only to Others because the local list has already been changed; each receiver
            // replaces its list with the whole array rather than appending, so a missed message is
            // corrected by the next one.
            photonView.RPC("RpcSyncAwardList", PhotonTargets.Others, awards.ToArray());
        }
        public void ResetAwards()
        {
            awards.Clear();
            photonView.RPC("RpcSyncAwardList", PhotonTargets.Others, awards.ToArray());
        }
        [PunRPC]
        private void RpcSyncAwardList(int[] netAwards)
        {
            awards = new List<int>(netAwards);
        }

        /// <summary>
        /// Clears only the flag and keeps the score, then pushes both values through the same RPC
        /// that IncrementScore uses.
        /// </summary>
        public void DontScore()
        {
            scoredLastRound = false;
            photonView.RPC("RpcSyncScore", PhotonTargets.All, score, scoredLastRound);
        }

        public void SetBonusPointsCount(int count)
        {
            bonusPoints = count;
            photonView.RPC("RpcSyncBonusPoints", PhotonTargets.All, bonusPoints);
        }
        [PunRPC]
        public void RpcSyncBonusPoints(int count)
        {
            bonusPoints = count;
        }

        /// <summary>
        /// The read branch must take values in exactly the order the write branch sends them,
        /// because the stream has no field names. Adding a field means adding it at the same
        /// position on both sides. Awards and the kill, death and trap history are not in this
        /// stream.
        /// </summary>
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.isWriting)
            {
                stream.SendNext(score);
                stream.SendNext(bonusPoints);
                stream.SendNext(scoredLastRound);
                stream.SendNext(eliminationCount);
                stream.SendNext(coinsCount);
                stream.SendNext(awardsCount);
                stream.SendNext(survivedCount);
            }
            else
            {
                score = (int)stream.ReceiveNext();
                bonusPoints = (int)stream.ReceiveNext();
                scoredLastRound = (bool)stream.ReceiveNext();
                eliminationCount = (int)stream.ReceiveNext();
                coinsCount = (int)stream.ReceiveNext();
                awardsCount = (int)stream.ReceiveNext();
                survivedCount = (int)stream.ReceiveNext();
            }
        }

        public void AddPlayerKill(GameObject victim, TrapDefines.TrapType trapType)
        {
            // A null victim is dropped silently, so the kill is not counted in any of the
            // summaries.
            if (victim == null) { return; }
            kills.Add(new KillInteraction { playerName = victim.name, type = trapType });
        }

        public void AddPlayerDeath(GameObject killer, TrapDefines.TrapType trapType)
        {
            // Deaths with no killer or credited to the GameController's object are not recorded,
            // so they never affect the nemesis or worst-trap results.
            if (killer == null || killer == GameController.Instance.gameObject)
            {
                return;
            }

            deaths.Add(new KillInteraction { playerName = killer.name, type = trapType });
        }

        public int GetEliminationCount()
        {
            int count = 0;
            for (int i = 0; i < kills.Count; i++)
            {
                // Kills whose victim has this object's own name are skipped, so self-kills do not
                // count as eliminations.
                if (kills[i].playerName.Equals(gameObject.name)) { continue; }
                count++;
            }
            return count;
        }

        /// <summary>
        /// Tallies kills per victim name, counting self-kills too, and returns the most frequent
        /// one. For example, kills on A, B, A give A:2 and B:1, so the result is "A". Because the
        /// comparison is strict, a tie keeps whichever name the dictionary enumerates first. With
        /// no kills the result is "-".
        /// </summary>
        public string GetVictimName()
        {
            Dictionary<string, int> scores = new Dictionary<string, int>();
            for (int i = 0; i < kills.Count; i++)
            {
                if (scores.ContainsKey(kills[i].playerName))
                {
                    scores[kills[i].playerName] = scores[kills[i].playerName] + 1;
                }
                else
                {
                    scores.Add(kills[i].playerName, 1);
                }
            }

            int favouriteScore = -1;
            string favouriteVictim = "-";
            foreach (KeyValuePair<string, int> score in scores)
            {
                if (score.Value > favouriteScore)
                {
                    favouriteScore = score.Value;
                    favouriteVictim = score.Key;
                }
            }
            return favouriteVictim;
        }

        /// <summary>
        /// Same tally as GetVictimName, but taken over the recorded deaths by killer name; it
        /// returns "-" when no deaths are recorded.
        /// </summary>
        public string GetNemesisName()
        {
            Dictionary<string, int> scores = new Dictionary<string, int>();
            for (int i = 0; i < deaths.Count; i++)
            {
                if (scores.ContainsKey(deaths[i].playerName))
                {
                    scores[deaths[i].playerName] = scores[deaths[i].playerName] + 1;
                }
                else
                {
                    scores.Add(deaths[i].playerName, 1);
                }
            }

            int favouriteScore = -1;
            string favouriteKiller = "-";
            foreach (KeyValuePair<string, int> score in scores)
            {
                if (score.Value > favouriteScore)
                {
                    favouriteScore = score.Value;
                    favouriteKiller = score.Key;
                }
            }
            return favouriteKiller;
        }

        /// <summary>
        /// Counts recorded deaths per trap type and returns the most frequent one, or null when
        /// there are no deaths; ties keep the type enumerated first.
        /// </summary>
        public TrapDefines.TrapType? GetWorstTrap()
        {
            Dictionary<TrapDefines.TrapType, int> scores = new Dictionary<TrapDefines.TrapType, int>();
            for (int i = 0; i < deaths.Count; i++)
            {
                if (scores.ContainsKey(deaths[i].type))
                {
                    scores[deaths[i].type] = scores[deaths[i].type] + 1;
                }
                else
                {
                    scores.Add(deaths[i].type, 1);
                }
            }

            int worstScore = -1;
            TrapDefines.TrapType? worstTrapType = null;
            foreach (KeyValuePair<TrapDefines.TrapType, int> score in scores)
            {
                if (score.Value > worstScore)
                {
                    worstScore = score.Value;
                    worstTrapType = score.Key;
                }
            }
            return worstTrapType;
        }



        /// <summary>
        /// Counts each placement per trap type; these counts feed GetFavouriteTrap at half weight.
        /// </summary>
        public void AddPlacedTrap(TrapDefines.TrapType trapType)
        {
            if (placedTraps.ContainsKey(trapType))
            {
                placedTraps[trapType]++;
            }
            else
            {
                placedTraps.Add(trapType, 1);
            }
        }

        private int GetTrapScore(TrapDefines.TrapType type)
        {
            if (placedTraps.ContainsKey(type))
            {
                return placedTraps[type];
            }

            return 0;
        }


        /// <summary>
        /// Weights each trap type by its kills plus half its placements. For example, one kill with
        /// X and four placements of Y give X 1.0 and Y 2.0, so Y wins. Types are tried in the order
        /// Enum.GetValues returns them, so ties go to the earlier type. Because the running best
        /// starts at zero, the result is null when there are no kills or placements.
        /// </summary>
        public TrapDefines.TrapType? GetFavouriteTrap()
        {
            Dictionary<TrapDefines.TrapType, int> scores = new Dictionary<TrapDefines.TrapType, int>();
            for (int i = 0; i < kills.Count; i++)
            {
                if (scores.ContainsKey(kills[i].type))
                {
                    scores[kills[i].type] = scores[kills[i].type] + 1;
                }
                else
                {
                    scores.Add(kills[i].type, 1);
                }
            }

            float favouriteScore = 0.0f;
            TrapDefines.TrapType? favouriteTrap = null;
            foreach (TrapDefines.TrapType type in System.Enum.GetValues(typeof(TrapDefines.TrapType)))
            {
                float fav = 0.0f;
                if (scores.ContainsKey(type))
                {
                    fav += scores[type];
                }

                if (placedTraps.ContainsKey(type))
                {
                    fav += (placedTraps[type] * 0.5f);
                }

                if (fav > favouriteScore)
                {
                    favouriteScore = fav;
                    favouriteTrap = type;
                }
            }

            return favouriteTrap;
        }
    }
}
