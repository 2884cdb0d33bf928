// Launcher trap (arrows, saws, fireballs, grabber): while the round runs, the master fires a pooled projectile from each spawn point every refireTime.
using System.Collections;
using UnityEngine;

namespace com.lordelix.TIAD
{
    public class RepeatedProjectileSpawner : BaseTrap
    {
        [SerializeField] private BasicProjectile projectile;
        [SerializeField] private Transform[] spawnPoints;
        [SerializeField] private float initialFireDelay = 0.5f;
        [SerializeField] private float refireTime = 2f;

        private Coroutine fireCycle;

        protected override void TrapGameStart()
        {
            base.TrapGameStart();
            if (this.isServer())
            {
                fireCycle = StartCoroutine(FireCycle());
            }
        }

        protected override void TrapReset()
        {
            base.TrapReset();
            if (fireCycle != null)
            {
                StopCoroutine(fireCycle);
            }
        }

        private IEnumerator FireCycle()
        {
            yield return new WaitForSeconds(initialFireDelay);
            while (true)
            {
                foreach (Transform spawnPoint in spawnPoints)
                {
                    BasicProjectile shot = NetworkedPoolSystem.PoolInstantiate(projectile, spawnPoint.position, spawnPoint.rotation);
                    shot.AttachedTrap = photonView;
                    shot.Fire();
                    shot.LaunchedFromSpawner(this);
                }
                yield return new WaitForSeconds(refireTime);
            }
        }
    }
}
