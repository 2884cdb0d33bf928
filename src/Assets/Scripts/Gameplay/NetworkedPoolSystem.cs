/*
 * Photon-synchronised object pooling: one scene singleton builds an ObjectPool per configured
 * prefab. PoolInstantiate takes a pooled object, gives its PhotonView an ID and broadcasts a
 * buffered RPC, so every client, including the caller and later joiners, positions and activates a
 * matching object with that same ID. Clients match pools by index, so each must build objectPools
 * from the same pooledObjects list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace com.lordelix.TIAD
{
  public class NetworkedPoolSystem : Photon.PunBehaviour
  {
    [SerializeField]
    private PooledObject[] pooledObjects;

    private List<ObjectPool> objectPools;

    public static NetworkedPoolSystem Instance;

    /// <summary>
    /// A second copy destroys itself before building pools, so only the first instance stays in
    /// Instance.
    /// </summary>
    protected void Awake()
    {
      if(Instance != null && Instance != this)
      {
        Destroy(gameObject);
        return;
      }

      InitialisePool();

      Instance = this;
    }

    protected void OnDestroy()
    {
      if(Instance == this)
      {
        Instance = null;
      }
    }

    public void InitialisePool()
    {
      objectPools = new List<ObjectPool>();
      foreach(PooledObject pooledObject in pooledObjects)
      {
        // Skipped entries shift later pool indexes down, so pool indexes need not match positions
        // in pooledObjects.
        if(pooledObject.amount <= 0)
        {
          Debug.LogWarning("Object " + pooledObject.gameObject.name + " has 0 instances!");
          continue;
        }
        objectPools.Add(new ObjectPool(pooledObject.gameObject, pooledObject.amount));
      }
    }

    private GameObject InternalPoolInstantiate(GameObject prefab, Vector3 position, Quaternion rotation)
    {
      int poolIndex = GetObjectPool(prefab);
      return InternalPoolSpawn(poolIndex, position, rotation);
    }

    private GameObject InternalPoolSpawn(int poolIndex, Vector3 position, Quaternion rotation)
    {
      ObjectPool op = objectPools[poolIndex];
      GameObject returnObject = op.GetObjectFromPool();

      PhotonView view = returnObject.GetComponent<PhotonView>();
      // IDs below 1 are unassigned; a recycled object keeps the ID it got on an earlier spawn.
      if(view.viewID < 1)
      {
        view.viewID = PhotonNetwork.AllocateViewID();
      }
      photonView.RPC("RpcInternalPoolSpawn", PhotonTargets.AllBuffered, poolIndex, view.viewID, position, rotation);

      return returnObject;
    }

    [PunRPC]
    private void RpcInternalPoolSpawn(int poolIndex, int viewID, Vector3 position, Quaternion rotation)
    {
      // A view already registered under this ID, as on the calling client or for a reused object,
      // is used as is. Otherwise a pool object takes the sender's ID, with didAwake raised only
      // while the ID is set.
      PhotonView view = PhotonView.Find(viewID);
      GameObject returnObject = null;

      if(view != null)
      {
        returnObject = view.gameObject;
      }
      else
      {
        ObjectPool op = objectPools[poolIndex];
        returnObject = op.GetObjectFromPool();

        view = returnObject.GetComponent<PhotonView>();
        view.didAwake = true;
        view.viewID = 0;
        view.viewID = viewID;
        view.didAwake = false;
      }

      // Detached from any parent before the world position and rotation are applied.
      returnObject.transform.SetParent(null);
      returnObject.transform.position = position;
      returnObject.transform.rotation = rotation;

      returnObject.SetActive(true);
    }

    public static GameObject PoolInstantiate(GameObject prefab, Vector3 position, Quaternion rotation)
    {
      return Instance.InternalPoolInstantiate(prefab, position, rotation);
    }

    public static T PoolInstantiate<T>(T prefab, Vector3 position, Quaternion rotation) where T : Photon.PunBehaviour
    {
      return PoolInstantiate(prefab.gameObject, position, rotation).GetComponent<T>();
    }

    public void ResetPooledObjects()
    {
      foreach(ObjectPool pool in objectPools)
      {
        pool.ResetObjects();
      }
    }

    private int GetObjectPool(GameObject prefab)
    {
      for(int i = 0; i < objectPools.Count; i++)
      {
        // Returns -1 when no pool holds the prefab.
        if(objectPools[i].prefab.Equals(prefab))
        {
          return i;
        }
      }

      return -1;
    }

    [Serializable]
    public class PooledObject
    {
      public GameObject gameObject;
      public int amount = 10;
    }
  }
}
