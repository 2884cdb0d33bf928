/*
 * On pool reset, tells every client by RPC to stop this particle system, including its children,
 * and to clear its live particles.
 */
using UnityEngine;

namespace com.lordelix.TIAD
{
  public class PooledParticle : Photon.PunBehaviour, IPooledObjectEvents
  {
    private ParticleSystem particles;

    private void Start()
    {
      particles = GetComponent<ParticleSystem>();
    }

    public void ResetObject()
    {
      photonView.RPC("RpcResetParticles", PhotonTargets.All);
    }

    [PunRPC]
    private void RpcResetParticles()
    {
      particles.Stop(true);
      particles.Clear();
    }
  }
}
