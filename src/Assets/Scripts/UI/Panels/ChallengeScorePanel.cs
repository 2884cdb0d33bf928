// The challenge results: the level, its three stars (completed, coins, time) and the Retry and Next buttons.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace com.lordelix.TIAD {
    public class ChallengeScorePanel : MonoBehaviour {
        public class ChallengeResultsData {
            public string levelName;
            public bool alreadyCompleted, alreadyDoneCoins, alreadyDoneTime;
            public int coinCount, requiredCoins;
            public float userTime, timeLimit;
            public bool doneTime, doneCoins, completed;
        }

        [SerializeField] private Text levelNameText;
        [SerializeField] private Text completedText;
        [SerializeField] private Text coinsText;
        [SerializeField] private Text timeText;
        [SerializeField] private Button retryButton;
        [SerializeField] private Button nextButton;

        void Awake() {
            retryButton.onClick.AddListener(() => Send(x => x.OnRetry()));
            nextButton.onClick.AddListener(() => Send(x => x.OnNextLevel()));
        }

        private static void Send(System.Action<IChallengeModeGameEvents> call) {
            ExecuteEvents.Execute<IChallengeModeGameEvents>(GameController.Instance.gameObject, null, (x, y) => call(x));
        }

        public void Show() {
            gameObject.SetActive(true);
        }

        public void Hide() {
            gameObject.SetActive(false);
        }

        public void SetData(ChallengeResultsData data) {
            levelNameText.text = LocalisationManager.GetLocalisedString(data.levelName);
            completedText.text = Star(data.completed, data.alreadyCompleted) + "Completed";
            coinsText.text = Star(data.doneCoins, data.alreadyDoneCoins) + "Coins " + data.coinCount + "/" + data.requiredCoins;
            timeText.text = Star(data.doneTime, data.alreadyDoneTime) + "Time " + data.userTime.ToString("0.00") + "s / " + data.timeLimit + "s";
        }

        // A star won this time is marked new; one won before stays won.
        private static string Star(bool done, bool alreadyDone) {
            return done && !alreadyDone ? "★ NEW " : done || alreadyDone ? "★ " : "☆ ";
        }
    }
}
