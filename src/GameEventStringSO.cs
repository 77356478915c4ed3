/*
 * The string version of the event asset: Raise passes its value unchanged to every listener, in
 * registration order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class GameEventStringSO : ScriptableObject
{
    private readonly List<UnityAction<string>> listeners = new List<UnityAction<string>>();

    public void RegisterListener(UnityAction<string> listener)
    {
        listeners.Add(listener);
    }

    public void Raise(string value)
    {
        for (int i = 0; i < listeners.Count; i++)
        {
            listeners[i](value);
        }
    }
}
