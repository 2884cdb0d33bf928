// A level trap from the .lvl file (on the master): spawns that trap, owned by the GameController's PhotonView.
using UnityEngine;

namespace com.lordelix.TIAD
{
    public class TrapInstantiator : MonoBehaviour
    {
        public TrapDefines.TrapType type;
        public bool InstantSpawn;
        private GameObject trap;

        // Loaded with the level (InstantSpawn false): the trap comes now. Otherwise the caller spawns it.
        private void Start()
        {
            if (!InstantSpawn)
            {
                ForceInstantiate();
            }
        }

        // In the editor a reload (edit mode entered, tileset, resize) destroys the level's traps: the trap comes again.
        private void Update()
        {
            if (trap == null && GameController.IsInLevelEditState)
            {
                ForceInstantiate();
            }
        }

        public void ForceInstantiate()
        {
            trap = PhotonNetwork.Instantiate(TrapDefines.GetTrapData(type).Prefab.name, transform.position, transform.rotation, 0);
            trap.GetComponent<BaseTrap>().Owner = GameController.Instance.photonView;
        }
    }
}
