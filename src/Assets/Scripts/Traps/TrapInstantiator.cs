// A level trap from the .lvl file (on the master): spawns that trap, owned by the GameController's PhotonView.
using UnityEngine;

namespace com.lordelix.TIAD {
    public class TrapInstantiator : MonoBehaviour {
        public TrapDefines.TrapType type;
        public bool InstantSpawn;

        // Loaded with the level (InstantSpawn false): the trap comes now. Otherwise the caller spawns it.
        private void Start() {
            if (!InstantSpawn) {
                ForceInstantiate();
            }
        }

        public void ForceInstantiate() {
            GameObject trap = PhotonNetwork.Instantiate(TrapDefines.GetTrapData(type).Prefab.name, transform.position, transform.rotation, 0);
            trap.GetComponent<BaseTrap>().Owner = GameController.Instance.photonView;
        }
    }
}
