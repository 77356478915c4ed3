// Stand-in for the Unity engine's API: UnityEngine.Events (UnityEvent, UnityAction).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        // A copy made by Instantiate: listeners on objects inside the copied prefab follow the copy.
        internal abstract UnityEventBase Copiar(Dictionary<Object, Object> mapa);

        internal static List<D> Remapear<D>(List<D> lista, Dictionary<Object, Object> mapa) where D : Delegate =>
            lista.ConvertAll(d => d.Target is Object o && mapa.TryGetValue(o, out var nuevo)
                ? (D)Delegate.CreateDelegate(typeof(D), nuevo, d.Method) : d);
    }

    public class UnityEvent : UnityEventBase
    {
        List<UnityAction> oyentes = new List<UnityAction>();
        public void AddListener(UnityAction call) => oyentes.Add(call);
        public void RemoveListener(UnityAction call) => oyentes.Remove(call);
        public void Invoke() { foreach (var o in oyentes.ToArray()) o(); }
        internal override UnityEventBase Copiar(Dictionary<Object, Object> mapa) => new UnityEvent { oyentes = Remapear(oyentes, mapa) };
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        List<UnityAction<T0>> oyentes = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => oyentes.Add(call);
        public void RemoveListener(UnityAction<T0> call) => oyentes.Remove(call);
        public void Invoke(T0 arg0) { foreach (var o in oyentes.ToArray()) o(arg0); }
        internal override UnityEventBase Copiar(Dictionary<Object, Object> mapa) => new UnityEvent<T0> { oyentes = Remapear(oyentes, mapa) };
    }
}
