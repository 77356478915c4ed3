/*
 * The same event pattern without a payload: Raise invokes the listeners in the order they were
 * registered, duplicates included.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class GameEventSO : ScriptableObject
{
    private readonly List<UnityAction> listeners = new List<UnityAction>();

    public void RegisterListener(UnityAction listener)
    {
        listeners.Add(listener);
    }

    public void Raise()
    {
        // Count is read on each pass, so a listener registered during Raise is also called in that
        // same pass.
        for (int i = 0; i < listeners.Count; i++)
        {
            listeners[i]();
        }
    }
}
