/*
 * Fixed set of prefab copies handed out round-robin. An object counts as free while it is
 * inactive, and callers activate it. When every copy is in use, GetObjectFromPool grows the pool
 * by one.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD
{
  public class ObjectPool
  {
    private int currentIndex;
    private List<GameObject> objects;

    public GameObject prefab;

    public ObjectPool(GameObject prefab, int startingCount)
    {
      this.prefab = prefab;

      objects = new List<GameObject>();
      for(int i = 0; i < startingCount; i++)
      {
        GameObject newObject = GameObject.Instantiate(prefab);
        newObject.name = prefab.gameObject.name + "(" + i + ")";
        objects.Add(newObject);

        newObject.SetActive(false);
      }

      currentIndex = 0;
    }

    public void AddObjectToPool(GameObject newObject)
    {
      objects.Add(newObject);
    }

    /// <summary>
    /// Scans from currentIndex with wraparound. With 3 objects all active and currentIndex 0, it
    /// checks objects 0, 1, 2 and 0 again; the counter reaches 3, and a new inactive copy named
    /// with (x) is appended and returned, with currentIndex pointing at it.
    /// </summary>
    public GameObject GetObjectFromPool()
    {
      GameObject returnObject = objects[currentIndex];

      currentIndex++;
      currentIndex %= objects.Count;

      int deadEnd = 0;
      while((returnObject == null || returnObject.activeSelf) && deadEnd < objects.Count)
      {
        returnObject = objects[currentIndex];

        currentIndex++;
        currentIndex %= objects.Count;
        deadEnd++;
      }

      if(deadEnd >= objects.Count)
      {
        GameObject newObject = GameObject.Instantiate(prefab);
        newObject.name = prefab.gameObject.name + "(x)";
        objects.Add(newObject);
        newObject.SetActive(false);

        currentIndex = objects.IndexOf(newObject);
        returnObject = newObject;
      }

      return returnObject;
    }

    public GameObject GetObjectFromPool(Vector3 position)
    {
      GameObject returnObject = GetObjectFromPool();
      returnObject.transform.position = position;

      return returnObject;
    }

    public void ResetObjects()
    {
      foreach(GameObject obj in objects)
      {
        // Sends ResetObject to each object's IPooledObjectEvents components through the event
        // system.
        ExecuteEvents.Execute<IPooledObjectEvents>(obj, null, (x, y) => x.ResetObject());
      }
    }
  }
}
