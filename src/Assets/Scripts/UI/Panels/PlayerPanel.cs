// The list of player rows: one PlayerInfoPanel cloned from the template per player.
using System.Collections.Generic;
using UnityEngine;

namespace com.lordelix.TIAD.UI {
    public class PlayerPanel : MonoBehaviour {
        [SerializeField] private PlayerInfoPanel template;

        private readonly Dictionary<GameObject, PlayerInfoPanel> panels = new Dictionary<GameObject, PlayerInfoPanel>();

        public void ClearAllPlayers() {
            foreach (PlayerInfoPanel panel in panels.Values) {
                Destroy(panel.gameObject);
            }
            panels.Clear();
        }

        public void AddPlayer(GameObject player) {
            if (panels.ContainsKey(player)) {
                return;
            }
            PlayerInfoPanel panel = this.InstantiateTemplate(template);
            panel.SetPlayer(player);
            panels.Add(player, panel);
        }

        public void RemovePlayer(GameObject player) {
            PlayerInfoPanel panel;
            if (panels.TryGetValue(player, out panel)) {
                Destroy(panel.gameObject);
                panels.Remove(player);
            }
        }

        public void SetIcon(GameObject player, PlayerInfoPanel.IconType icon) {
            PlayerInfoPanel panel;
            if (panels.TryGetValue(player, out panel)) {
                panel.SetIcon(icon);
            }
        }

        public void SetReady(GameObject player, bool ready) {
            SetIcon(player, ready ? PlayerInfoPanel.IconType.Tick : PlayerInfoPanel.IconType.Character);
        }

        public void UpdatePlayerPanel(GameObject player) {
            PlayerInfoPanel panel;
            if (panels.TryGetValue(player, out panel)) {
                panel.UpdatePanel();
            }
        }
    }
}
