// Stand-in for Photon PUN (classic API) in offline mode: one local player who is master, RPCs run at once on the local objects.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Photon {
    public class PunBehaviour : UnityEngine.MonoBehaviour {
        [NonSerialized] PhotonView view;
        public PhotonView photonView {
            get {
                if (view == null) view = GetComponent<PhotonView>();
                return view;
            }
        }
        public virtual void OnPhotonInstantiate(PhotonMessageInfo info) { }
        public virtual void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) { }
    }
}

public enum PhotonTargets { All, Others, MasterClient, AllBuffered, AllViaServer, AllBufferedViaServer }

public enum CloudRegionCode { none }

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public interface IPunObservable {
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
}

public struct PhotonMessageInfo { }

public class PhotonPlayer { }

public class PhotonStream {
    readonly Queue<object> data = new Queue<object>();
    public bool isWriting;
    public void SendNext(object obj) { data.Enqueue(obj); }
    public object ReceiveNext() { return data.Dequeue(); }
}

public class PhotonTransformView : MonoBehaviour { }

public class NetworkingPeer {
    public int RoundTripTime;
}

public static class PhotonNetwork {
    static int lastViewId = 1000;
    // No server here: the only mode that works is offline, with the local player as master of the room.
    public static bool offlineMode = true;
    public static bool isMasterClient { get { return true; } }
    public static readonly PhotonPlayer player = new PhotonPlayer();
    public static PhotonPlayer[] playerList { get { return new[] { player }; } }
    public static readonly NetworkingPeer networkingPeer = new NetworkingPeer();

    public static int AllocateViewID() {
        do lastViewId++; while (PhotonView.Find(lastViewId) != null);
        return lastViewId;
    }

    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group) {
        GameObject prefab = Resources.Load<GameObject>(prefabName);
        if (prefab == null) {
            Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder.");
            return null;
        }
        GameObject go = UnityEngine.Object.Instantiate(prefab, position, rotation);
        foreach (PhotonView view in go.GetComponentsInChildren<PhotonView>(true)) {
            view.owner = player;
            if (view.viewID == 0) view.viewID = AllocateViewID();
        }
        Engine.SendToBehaviours(go, "OnPhotonInstantiate", new PhotonMessageInfo());
        return go;
    }

    public static void Destroy(GameObject go) { UnityEngine.Object.Destroy(go); }
    public static void Destroy(PhotonView view) { UnityEngine.Object.Destroy(view.gameObject); }
    public static void CloseConnection(PhotonPlayer kickPlayer) { }
    public static void LoadLevel(string levelName) { SceneManager.LoadScene(levelName); }
}

public class PhotonView : MonoBehaviour {
    static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
    static readonly Dictionary<string, MethodInfo[]> rpcCache = new Dictionary<string, MethodInfo[]>();
    [NonSerialized] int id;
    [NonSerialized] public PhotonPlayer owner;
    public bool didAwake;

    // Scene views keep the id the host gave them; the rest (and every clone) get a new one.
    public int viewID {
        get { return id; }
        set {
            if (views.TryGetValue(id, out PhotonView old) && ReferenceEquals(old, this)) views.Remove(id);
            id = value;
            if (value != 0 && !gameObject.isAsset) views[value] = this;
        }
    }

    public bool isMine { get { return owner == null ? PhotonNetwork.isMasterClient : owner == PhotonNetwork.player; } }

    public static PhotonView Find(int viewID) {
        PhotonView view;
        return views.TryGetValue(viewID, out view) ? view : null;
    }

    void Awake() {
        if (id == 0) viewID = PhotonNetwork.AllocateViewID();
    }

    void OnDestroy() { viewID = 0; }

    // No remote peer: Others reaches nobody, every other target is this machine.
    public void RPC(string methodName, PhotonTargets target, params object[] parameters) {
        if (target != PhotonTargets.Others) Execute(methodName, parameters);
    }

    public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters) {
        if (targetPlayer == PhotonNetwork.player) Execute(methodName, parameters);
    }

    void Execute(string methodName, object[] parameters) {
        bool found = false;
        foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>()) {
            foreach (MethodInfo m in Rpcs(mb.GetType(), methodName)) {
                object[] args = Match(m, parameters);
                if (args == null) continue;
                found = true;
                try {
                    m.Invoke(mb, args);
                } catch (TargetInvocationException ex) {
                    Debug.LogException(ex.InnerException);
                }
                break;
            }
        }
        if (!found) Debug.LogError("PhotonView with ID " + id + " has no method \"" + methodName + "\" marked with [PunRPC] that takes these arguments.");
    }

    // [PunRPC] methods of that name, most derived class first (an override comes before the method it overrides).
    static MethodInfo[] Rpcs(Type type, string name) {
        string key = type.FullName + ":" + name;
        MethodInfo[] found;
        if (rpcCache.TryGetValue(key, out found)) return found;
        var list = new List<MethodInfo>();
        for (Type t = type; t != null; t = t.BaseType) {
            list.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .Where(m => m.Name == name && m.IsDefined(typeof(PunRPC), true)));
        }
        return rpcCache[key] = list.ToArray();
    }

    static object[] Match(MethodInfo m, object[] parameters) {
        ParameterInfo[] ps = m.GetParameters();
        if (ps.Length != parameters.Length) return null;
        object[] args = new object[ps.Length];
        for (int i = 0; i < ps.Length; i++) {
            Type type = ps[i].ParameterType;
            object a = parameters[i];
            if (type.IsEnum && a is int) a = Enum.ToObject(type, a);
            if (a == null ? type.IsValueType : !type.IsInstanceOfType(a)) return null;
            args[i] = a;
        }
        return args;
    }
}

public static class Extensions {
    public static PhotonView GetPhotonView(this GameObject go) { return go.GetComponent<PhotonView>(); }
}
