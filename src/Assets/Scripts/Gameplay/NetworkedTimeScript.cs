/*
 * Lets a client set Time.timeScale on every client through a server-relayed RPC; outside the Unity
 * editor the object destroys itself at Start.
 */
using TrueSync;
using UnityEngine;

namespace com.lordelix.TIAD
{
  public class NetworkedTimeScript : Photon.PunBehaviour
  {
    private void Start()
    {
      if(!Application.isEditor)
      {
        Destroy(gameObject);
      }
    }

    [PunRPC]
    private void RpcSetTimeScale(float newTimeScale)
    {
      Time.timeScale = newTimeScale;
    }

    private void SetTime(float newTimeScale)
    {
      photonView.RPC("RpcSetTimeScale", PhotonTargets.AllViaServer, newTimeScale);
    }
  }
}
