// Guard spawner trap (sword, spear, axe): a level trap that puts its NPC guard back on its tile each round and lets it walk
// only while the run is on (in the replay the recorded steps move it).
using UnityEngine;

namespace com.lordelix.TIAD
{
    public class GuardSpawner : BaseTrap
    {
        [SerializeField] private CharacterMovement guard;
        [SerializeField] private BaseNPCInput input;

        protected override void TrapReset()
        {
            base.TrapReset();
            input.StopAllCoroutines();
            input.enabled = false;
            guard.Respawn(TrapPosition, TrapRotation);
        }

        protected override void TrapGameStart()
        {
            base.TrapGameStart();
            input.enabled = !GameController.Instance.IsReplayState();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (guard != null)
            {
                Destroy(guard.gameObject);
            }
        }
    }
}
