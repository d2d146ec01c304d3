/*
 * Keeps inactive copies of one prefab under a shared container so they can be handed out and taken
 * back instead of being created and destroyed each time. The constructor fills the pool. GetObject
 * takes from the front or instantiates when empty, and ReturnObject parks an object at the back.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectPool {

    List<GameObject> objects;
    GameObject prefab;
    GameObject container;
    string name;

    public ObjectPool(int size, GameObject obj)
    {
        prefab = obj;
        name = obj.ToString();
        // The random suffix keeps containers for prefabs with the same name apart in the
        // hierarchy.
        container = new GameObject(obj.ToString() + "container" + Random.Range(0.0f, 1.0f));
        objects = new List<GameObject>();

        for(int i = 0; i < size; i++)
        {
            var poolObj = GameObject.Instantiate(prefab);
            poolObj.transform.parent = container.transform;
            poolObj.SetActive(false);
            objects.Add(poolObj);
        }
    }

    public GameObject GetObject()
    {
        GameObject obj;

        if(objects.Count > 0)
        {
            obj = objects[0];
            objects.RemoveAt(0);

            // An entry destroyed while pooled compares equal to null in Unity and is replaced by a
            // fresh instance.
            if(obj == null)
                obj = GameObject.Instantiate(prefab);
        } else
        {
            obj = GameObject.Instantiate(prefab);
        }

        obj.SetActive(true);

        // Only direct children are reactivated; deeper descendants keep their own active state.
        foreach (Transform child in obj.transform)
        {
            child.gameObject.SetActive(true);
        }

        return obj;
    }

    public void ReturnObject(GameObject obj)
    {
        // Ignores an object that is already pooled so it is not handed out twice.
        if (objects.Contains(obj))
            return;

        obj.transform.parent = container.transform;
        obj.SetActive(false);
        objects.Add(obj);
    }


    public void ClearPool()
    {
        // Destroys only objects currently in the pool; ones handed out stay alive, and the
        // container remains.
        for(int i = 0; i < objects.Count; i++)
        {
            GameObject.Destroy(objects[i]);
        }
        objects.Clear();
    }


}
