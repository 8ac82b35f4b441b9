/*
 * Keyed object pool. m_List tracks every object the pool created and still owns, and m_Pool holds
 * the subset that has been released and is free for reuse. Create returns a free object of the
 * requested key or builds one through the create callback. Release and ReleaseAll run the
 * deactivate callback and return objects to the free set, or destroy them once the free set has
 * reached the cap. Release ignores objects that Create did not make.
 */
using UnityEngine;
using System.Collections.Generic;

public class ObjectPool<T, K>
{
    public delegate T OnCreate(K type);
    public delegate void OnDeactive(T o);

    OnCreate m_OnCreate;
    OnDeactive m_OnDeactive;
    OnDeactive m_OnDestroy;
    int m_MaxCount = 0;

    List<Element> m_List = new List<Element>();
    List<Element> m_Pool = new List<Element>();

    private class Element
    {
        public K Type;
        public T Object;
    }

    public ObjectPool(OnCreate _OnCreate, OnDeactive _OnDeactive, OnDeactive _OnDesttoy = null, int MaxCount = 0)
    {
        m_OnCreate = _OnCreate;
        m_OnDeactive = _OnDeactive;
        m_OnDestroy = _OnDesttoy;
        // Without a destroy callback the cap is forced to 0, which leaves the free set unbounded.
        m_MaxCount = m_OnDestroy == null ? 0 : MaxCount;
    }

    public T Create(K type)
    {
        // Searches from the end, so the most recently released object of that key is reused first.
        // No callback runs when an object is reused.
        for (int ii = m_Pool.Count - 1; ii >= 0; --ii)
        {
            if (m_Pool[ii].Type.Equals(type))
            {
                T obj = m_Pool[ii].Object;
                m_Pool.RemoveAt(ii);
                return obj;
            }
        }

        Element element = new Element();
        element.Type = type;
        element.Object = m_OnCreate(type);
        m_List.Add(element);
        return element.Object;
    }

    public void Release(T o)
    {
        for (int ii = 0; ii < m_List.Count; ++ii)
        {
            if (m_List[ii].Object.Equals(o))
            {
                m_OnDeactive(o);
                // A repeated release still calls the deactivate callback but never adds the
                // element to the free set twice.
                for (int jj = 0; jj < m_Pool.Count; ++jj)
                {
                    if (m_Pool[jj].Object.Equals(o))
                        return;
                }
                // The cap counts free objects only. For example, with MaxCount 3 and three already
                // free, a fourth released object is dropped from tracking and destroyed.
                if (m_MaxCount != 0 && m_MaxCount <= m_Pool.Count)
                {
                    // remove pool
                    m_List.RemoveAt(ii);
                    m_OnDestroy(o);
                }
                else
                {
                    m_Pool.Add(m_List[ii]);
                }
                return;
            }
        }
    }

    public void ReleaseAll()
    {
        for (int ii = 0; ii < m_List.Count; ++ii)
        {
            // The first pass removes entries whose object reports Equals(null) from both lists;
            // --ii revisits the slot the removal shifted into.
            if(m_List[ii].Object.Equals(null))
            {
                m_Pool.Remove(m_List[ii]);
                m_List.RemoveAt(ii);
                --ii;

            }
        }

        for (int ii = 0; ii < m_List.Count; ++ii)
        {
            // The second pass releases every object that is not already free, using the same cap
            // rule as Release.
            if (m_Pool.IndexOf(m_List[ii]) == -1)
            {
                m_OnDeactive(m_List[ii].Object);

                if (m_MaxCount != 0 && m_MaxCount <= m_Pool.Count)
                {
                    T o = m_List[ii].Object;

                    // remove pool
                    m_List.RemoveAt(ii);
                    m_OnDestroy(o);
                    --ii;
                }
                else
                {
                    if (m_Pool.IndexOf(m_List[ii]) == -1)
                        m_Pool.Add(m_List[ii]);
                }
            }
        }
    }
}
