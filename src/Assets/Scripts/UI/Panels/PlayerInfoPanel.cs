// One player's row: name, state icon, score pips, this round's coins and the line to the character.
using System.Collections.Generic;
using com.lordelix.TIAD.CustomisationOptions;
using UnityEngine;
using UnityEngine.UI;

namespace com.lordelix.TIAD.UI {
    public class PlayerInfoPanel : MonoBehaviour {
        public enum IconType { Character, Cross, Tick, TickThreeLeft, Pending }

        private static readonly string[] IconTexts = { "", "✗", "✓", "✓", "…" };

        [SerializeField] private Text nameText;
        [SerializeField] private Text iconText;
        [SerializeField] private InfoPanelScore scoreTemplate;
        [SerializeField] private InfoPanelCoin coinTemplate;
        [SerializeField] private PlayerIdentifierLine identifierLine;

        private GameObject player;
        private PlayerCoinCollection coinCollection;
        private readonly List<InfoPanelScore> scores = new List<InfoPanelScore>();
        private readonly List<InfoPanelCoin> coins = new List<InfoPanelCoin>();

        public void SetPlayer(GameObject target) {
            player = target;
            coinCollection = player.GetComponent<PlayerCoinCollection>();
            coinCollection.OnCoinCountChanged += SetCoins;
            SetCoins(coinCollection.CoinsCollected);
            SetIcon(IconType.Character);
            UpdatePanel();
            LateUpdate();
            identifierLine.EnableLine();
        }

        public void SetIcon(IconType icon) {
            iconText.text = IconTexts[(int)icon];
        }

        public void UpdatePanel() {
            nameText.text = player.name;
            nameText.color = Values.GetAccessoryColour(player.GetComponent<CharacterCustomise>().BodyColor);
            while (scores.Count < GameController.Instance.TargetScore) {
                scores.Add(this.InstantiateTemplate(scoreTemplate));
            }
            int score = player.GetComponent<PlayerScore>().Score;
            for (int i = 0; i < scores.Count; i++) {
                scores[i].SetFilled(i < score);
            }
        }

        private void SetCoins(int count) {
            while (coins.Count < count) {
                InfoPanelCoin coin = this.InstantiateTemplate(coinTemplate);
                coin.PlayShowAnimation();
                coins.Add(coin);
            }
            while (coins.Count > count) {
                Destroy(coins[coins.Count - 1].gameObject);
                coins.RemoveAt(coins.Count - 1);
            }
        }

        void LateUpdate() {
            if (player != null) {
                identifierLine.UpdateLine(player.transform, this, nameText.color);
            }
        }

        void OnDestroy() {
            if (coinCollection != null) {
                coinCollection.OnCoinCountChanged -= SetCoins;
            }
        }
    }
}
