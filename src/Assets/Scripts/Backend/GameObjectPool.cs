/*
 * Reuses MonoBehaviour instances: destroy deactivates an object and parks it under the game's
 * free-list object, and instantiate reactivates the most recently freed one before falling back to
 * cloning the prefab.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameObjectPool<T> where T : MonoBehaviour
{
    private List<T> freeList = new List<T>();

    public T instantiate(T prefab, Transform parent = null)
    {
        T instance = null;
        if (freeList.Count > 0)
        {
            instance = freeList[freeList.Count-1];
            freeList.RemoveAt(freeList.Count-1);
            instance.gameObject.SetActive(true);
        }
        else
        {
            // The prefab is used only when the pool is empty; a reused instance keeps whatever
            // prefab it was originally cloned from.
            instance = Object.Instantiate(prefab);
        }
        instance.transform.SetParent(parent);
        return instance;
    }

    public void destroy(T obj)
    {
        obj.gameObject.SetActive(false);
        freeList.Add(obj);
        obj.transform.parent = PiperMain.p.game.freeListObject.transform;
    }
}
