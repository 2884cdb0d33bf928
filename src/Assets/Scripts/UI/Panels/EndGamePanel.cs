// The end-of-match statistics: the rounds played and one column of stats per player.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace com.lordelix.TIAD.UI {
    public class EndGamePanel : MonoBehaviour {
        public class EndGameScoreInfo {
            public string playerName;
            public Color playerColour;
            public int points, survivedCount, coinsCollected, awardsCount, eliminationCount;
            public string victimName, nemesisName;
            public TrapDefines.TrapType? weaknessTrap, favouriteTrap;
        }

        [SerializeField] private Text roundsText;
        [SerializeField] private Text playerTemplate;

        public void SetData(List<EndGameScoreInfo> players, int roundNumber) {
            gameObject.SetActive(true);
            roundsText.text = "Rounds played: " + roundNumber;
            foreach (EndGameScoreInfo info in players) {
                Text column = this.InstantiateTemplate(playerTemplate);
                column.color = info.playerColour;
                column.text = info.playerName + "\nPoints: " + info.points + "\nSurvived: " + info.survivedCount
                    + "\nCoins: " + info.coinsCollected + "\nAwards: " + info.awardsCount + "\nEliminations: " + info.eliminationCount
                    + "\nVictim: " + info.victimName + "\nNemesis: " + info.nemesisName
                    + "\nWeakness: " + TrapName(info.weaknessTrap) + "\nFavourite trap: " + TrapName(info.favouriteTrap);
            }
        }

        private static string TrapName(TrapDefines.TrapType? trap) {
            return trap.HasValue ? LocalisationManager.GetLocalisedString(TrapDefines.GetTrapData(trap.Value).TrapName) : "-";
        }
    }
}
