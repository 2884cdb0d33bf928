/*
 * Empty Photon behaviour base with no members of its own.
 */
using UnityEngine;

namespace com.lordelix.TIAD
{
  public class PooledNetworkBehaviour : Photon.PunBehaviour
  {
  }
}
