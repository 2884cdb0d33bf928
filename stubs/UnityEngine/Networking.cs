// Stand-in for what the game uses of UNet (UnityEngine.Networking): the spawn-point marker and the local-player flag.
namespace UnityEngine.Networking {
    public class NetworkStartPosition : MonoBehaviour {
    }

    // No UNet session exists here, so no object is a UNet local player.
    public class NetworkBehaviour : MonoBehaviour {
        public bool isLocalPlayer { get { return false; } }
    }

    public class NetworkIdentity : MonoBehaviour {
        public bool isLocalPlayer { get { return false; } }
    }
}
