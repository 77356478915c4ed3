/*
 * An int event asset: Raise calls each registered listener in the order it was added, once per
 * registration. This class offers no way to remove a listener.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class GameEventIntSO : ScriptableObject
{
    private readonly List<UnityAction<int>> listeners = new List<UnityAction<int>>();

    public void RegisterListener(UnityAction<int> listener)
    {
        listeners.Add(listener);
    }

    public void Raise(int value)
    {
        for (int i = 0; i < listeners.Count; i++)
        {
            listeners[i](value);
        }
    }
}
