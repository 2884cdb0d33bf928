/*
 * Extension helpers that clone a template component under the same parent and check authority for
 * UNet and Photon objects. Each authority check also returns true in local multiplayer.
 */
using UnityEngine;
using UnityEngine.Networking;
using Photon;

namespace com.lordelix.TIAD
{
    public static class ObjectExtensions
    {
        public static T InstantiateTemplate<T>(this Object behaviour, T original) where T : MonoBehaviour
        {
            T instance = GameObject.Instantiate(original);
            // With worldPositionStays false, the clone keeps the template's local position,
            // rotation and scale under the shared parent.
            instance.transform.SetParent(original.transform.parent, false);
            // Activates the clone even when the template itself is inactive.
            instance.gameObject.SetActive(true);
            return instance;
        }

		public static bool HasGameAuthority(this NetworkBehaviour component)
		{
			return component.isLocalPlayer || (GameController.Instance != null && GameController.IsLocalMultiplayer);
		}
		
		public static bool HasGameAuthority(this NetworkIdentity identity)
		{
			return identity.isLocalPlayer || (GameController.Instance != null && GameController.IsLocalMultiplayer);
		}
		
		public static bool HasGameAuthority(this PunBehaviour component)
		{
			// Delegates to the PhotonView overload, so both share the same rule.
			return HasGameAuthority (component.photonView);
		}

		public static bool HasGameAuthority(this PhotonView photonView)
		{
			return photonView.isMine || (GameController.Instance != null && GameController.IsLocalMultiplayer);
		}

		public static bool isServer(this PunBehaviour component)
		{
			// Depends only on Photon's global state: true on the master client or in offline mode.
			return PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode;
		}
    }
}
