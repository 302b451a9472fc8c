/*
 * An object pool that clones a template under the template's own parent. Init hides the template
 * and fills the pool up to n items. Get takes the most recently returned item, or clones a new one
 * when the pool is empty. Return puts an item back and deactivates it by default.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Pool<T> where T : Component
{
    public T template;
    public List<T> pool = new List<T>();

    public void Init(int n)
    {
        template.gameObject.SetActive(false);
        while (pool.Count < n)
        {
            pool.Add(Create());
        }
    }

    public T Get(bool activate = true)
    {
        T item;
        if (pool.Count > 0)
        {
            item = pool[pool.Count - 1];
            pool.RemoveAt(pool.Count - 1);
        }
        else
        {
            item = Create();
        }
        if (activate)
        {
            item.gameObject.SetActive(true);
        }
        return item;
    }

    public void Return(T item, bool deactivate = true)
    {
        pool.Add(item);
        if (deactivate)
        {
            item.gameObject.SetActive(false);
        }
    }

    private T Create()
    {
        // Clones copy the template's active state, which Init sets to inactive.
        return UnityEngine.Object.Instantiate(template, template.transform.parent, false);
    }
}
