// The replay scoreboard: one row per player, revealed step by step from the score before the round to the score after.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace com.lordelix.TIAD.UI {
    public class PlayerScorePacket {
        public GameObject Player;
        public int CurrentScore;
        public bool IncreaseScore;
        public bool Survived;
        public int TargetScore;
        public List<PlayerScore.TrapAwards> Awards;
        public GameObject Killer;
        public TrapDefines.TrapType KillerTrap;
        public int CoinsCollected;
        public int BonusPoints;
        public int StartingBonusPoints;
    }

    public class ShowScorePacket {
        public readonly PlayerScorePacket[] Scores;
        public readonly int FailCount;
        public readonly int MaximumFails;

        public ShowScorePacket(PlayerScorePacket[] scores, int failCount, int maximumFails) {
            Scores = scores;
            FailCount = failCount;
            MaximumFails = maximumFails;
        }
    }

    public class ScorePanel : MonoBehaviour {
        private const int Steps = 4;

        [SerializeField] private GameObject board;
        [SerializeField] private Text rowTemplate;
        [SerializeField] private Text failText;
        [SerializeField] private GameObject buttonPrompt;
        [SerializeField] private float stepTime = 0.6f;

        private readonly List<Text> rows = new List<Text>();
        private bool showingReplay;

        public event Action OnAnimationComplete;

        public bool ShowingReplay { get { return showingReplay; } }

        public void Show() {
            gameObject.SetActive(true);
            showingReplay = false;
            board.SetActive(true);
            buttonPrompt.SetActive(false);
        }

        public void Hide() {
            StopAllCoroutines();
            gameObject.SetActive(false);
        }

        public void ShowButtonPrompt() {
            buttonPrompt.SetActive(true);
        }

        public void ToggleShowingReplay() {
            showingReplay = !showingReplay;
            board.SetActive(!showingReplay);
        }

        public void SendScorePacket(ShowScorePacket packet) {
            foreach (Text row in rows) {
                Destroy(row.gameObject);
            }
            rows.Clear();
            foreach (PlayerScorePacket score in packet.Scores) {
                Text row = this.InstantiateTemplate(rowTemplate);
                rows.Add(row);
            }
            failText.text = "Failed rounds: " + packet.FailCount + "/" + packet.MaximumFails;
            StopAllCoroutines();
            StartCoroutine(Animate(packet.Scores));
        }

        private IEnumerator Animate(PlayerScorePacket[] scores) {
            for (int step = 0; step <= Steps; step++) {
                for (int i = 0; i < scores.Length; i++) {
                    rows[i].text = RowText(scores[i], step);
                }
                yield return new WaitForSeconds(stepTime);
            }
            if (OnAnimationComplete != null) {
                OnAnimationComplete();
            }
        }

        // Step 1 adds survival, 2 the awards, 3 coins and bonus progress, 4 the score after the round.
        private static string RowText(PlayerScorePacket score, int step) {
            int points = score.CurrentScore + (step >= Steps && score.IncreaseScore ? 1 : 0);
            string text = score.Player.name + "  " + points + "/" + score.TargetScore;
            if (step >= 1) {
                text += "  " + (score.Survived ? "survived" : score.Killer == null ? "died"
                    : "killed by " + score.Killer.name + " (" + LocalisationManager.GetLocalisedString(TrapDefines.GetTrapData(score.KillerTrap).TrapName) + ")");
            }
            if (step >= 2) {
                foreach (PlayerScore.TrapAwards award in score.Awards) {
                    text += "  [" + LocalisationManager.GetLocalisedString(PlayerScore.GetAwardNameString(award)) + "]";
                }
            }
            if (step >= 3) {
                int limit = Config.Game.ScoreLimits.BonusPointsForTrap;
                int bonus = score.StartingBonusPoints + score.BonusPoints;
                text += "  coins " + score.CoinsCollected + "  bonus " + bonus % limit + "/" + limit;
                if (bonus >= limit) {
                    text += " +" + bonus / limit + " bonus trap";
                }
            }
            if (step >= Steps && score.IncreaseScore) {
                text += "  +1";
            }
            return text;
        }
    }
}
