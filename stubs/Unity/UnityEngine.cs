// Stand-in for the Unity engine's API (UnityEngine core): objects, components, coroutines and the
// player loop (EngineLoop), which the host drives frame by frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        internal bool destruido;
        public virtual string name { get; set; }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var raiz = original as GameObject ?? ((Component)(Object)original).gameObject;
            var mapa = new Dictionary<Object, Object>();
            var copia = raiz.Copiar(mapa);
            foreach (var par in mapa)
                if (par.Value is Component c && !(c is Transform)) Remapear(c, mapa);
            copia.transform.SetParent(parent);
            if (copia.activeInHierarchy) copia.Propagar(true);
            return (T)mapa[original];
        }

        static void Remapear(Component c, Dictionary<Object, Object> mapa)
        {
            for (var t = c.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var v = f.GetValue(c);
                    if (v is Object o && mapa.TryGetValue(o, out var nuevo)) f.SetValue(c, nuevo);
                    else if (v is UnityEventBase e) f.SetValue(c, e.Copiar(mapa));
                }
        }

        public static void Destroy(Object obj) => EngineLoop.porDestruir.Add(obj);

        internal virtual void Destruir() => destruido = true;

        internal Object Clonar() => (Object)MemberwiseClone();

        public static bool operator ==(Object a, Object b) =>
            ((object)a == null || a.destruido) ? ((object)b == null || b.destruido) : (object)a == b;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => base.Equals(o);
        public override int GetHashCode() => base.GetHashCode();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> componentes = new List<Component>();
        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            componentes.Add(transform);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type tipo)
        {
            var c = (Component)Activator.CreateInstance(tipo, true);
            c.gameObject = this;
            componentes.Add(c);
            if (activeInHierarchy) c.Activar(true);
            return c;
        }

        public T GetComponent<T>() => componentes.Find(c => c is T) is T t ? t : default;

        public void SetActive(bool value)
        {
            if (value == activeSelf) return;
            bool antes = activeInHierarchy;
            activeSelf = value;
            if (activeInHierarchy != antes) Propagar(value);
        }

        internal void Propagar(bool activo)
        {
            foreach (var c in componentes.ToArray()) c.Activar(activo);
            foreach (var h in transform.hijos.ToArray())
                if (h.gameObject.activeSelf) h.gameObject.Propagar(activo);
        }

        internal GameObject Copiar(Dictionary<Object, Object> mapa)
        {
            var copia = new GameObject(name) { activeSelf = activeSelf };
            mapa[this] = copia;
            mapa[transform] = copia.transform;
            foreach (var c in componentes)
            {
                if (c is Transform) continue;
                var nuevo = (Component)c.Clonar();
                nuevo.gameObject = copia;
                if (nuevo is MonoBehaviour m) m.despierto = m.habilitado = false;
                copia.componentes.Add(nuevo);
                mapa[c] = nuevo;
            }
            foreach (var h in transform.hijos)
                h.gameObject.Copiar(mapa).transform.SetParent(copia.transform);
            return copia;
        }

        internal override void Destruir()
        {
            base.Destruir();
            foreach (var c in componentes.ToArray()) c.Destruir();
            foreach (var h in transform.hijos.ToArray()) h.gameObject.Destruir();
            transform.parent?.hijos.Remove(transform);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        internal virtual void Activar(bool activo) { }

        internal override void Destruir()
        {
            base.Destruir();
            gameObject.componentes.Remove(this);
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> hijos = new List<Transform>();
        public Transform parent { get; private set; }
        public int childCount => hijos.Count;
        public Transform GetChild(int index) => hijos[index];

        public void SetParent(Transform p)
        {
            bool antes = gameObject.activeInHierarchy;
            parent?.hijos.Remove(this);
            parent = p;
            p?.hijos.Add(this);
            if (gameObject.activeInHierarchy != antes) gameObject.Propagar(!antes);
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool despierto, habilitado;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine { rutina = routine, propietario = this };
            if (c.Avanzar()) EngineLoop.vivas.Add(c);
            return c;
        }

        internal override void Activar(bool activo)
        {
            if (activo == habilitado) return;
            habilitado = activo;
            if (activo && !despierto)
            {
                despierto = true;
                Llamar("Awake");
                EngineLoop.porIniciar.Add(this);
            }
            Llamar(activo ? "OnEnable" : "OnDisable");
        }

        internal void Llamar(string metodo)
        {
            for (var t = GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var m = t.GetMethod(metodo, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m == null) continue;
                try { m.Invoke(this, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                return;
            }
        }
    }

    public class ScriptableObject : Object { }

    public class YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone { get; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal IEnumerator rutina;
        internal MonoBehaviour propietario;
        internal bool terminada;

        internal bool Lista() => rutina.Current switch
        {
            AsyncOperation op => op.isDone,
            Coroutine c => c.terminada,
            _ => true,
        };

        // Runs up to the next yield; false when the coroutine has ended.
        internal bool Avanzar()
        {
            try
            {
                if (rutina.MoveNext()) return true;
            }
            catch (Exception e) { Debug.LogException(e); }
            terminada = true;
            return false;
        }
    }

    // Stand-in for the engine's player loop, driven by the host.
    public static class EngineLoop
    {
        internal static readonly List<Coroutine> vivas = new List<Coroutine>();
        internal static readonly List<Object> porDestruir = new List<Object>();
        internal static readonly List<MonoBehaviour> porIniciar = new List<MonoBehaviour>();

        public static bool Busy => vivas.Count > 0;

        public static void RunFrame()
        {
            var iniciar = porIniciar.ToArray();
            porIniciar.Clear();
            foreach (var m in iniciar)
                if (m != null) m.Llamar("Start");

            foreach (var c in vivas.ToArray())
            {
                if (c.propietario == null) { c.terminada = true; vivas.Remove(c); }
                else if (c.Lista() && !c.Avanzar()) vivas.Remove(c);
            }

            var destruir = porDestruir.ToArray();
            porDestruir.Clear();
            foreach (var o in destruir)
                if (o != null) o.Destruir();
        }

        public static void RunUntilIdle(int timeoutMs = 30000)
        {
            var reloj = Stopwatch.StartNew();
            do
            {
                RunFrame();
                Thread.Sleep(1);
            } while (Busy && reloj.ElapsedMilliseconds < timeoutMs);
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public static class Mathf
    {
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static int Max(int a, int b) => Math.Max(a, b);
        public static int Min(int a, int b) => Math.Min(a, b);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
        public static void LogException(Exception exception) => Console.Error.WriteLine(exception);
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;

        public static string persistentDataPath
        {
            get
            {
                var ruta = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Pos");
                Directory.CreateDirectory(ruta);
                return ruta;
            }
        }

        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class SpaceAttribute : Attribute { }
}

// Namespaces that the code imports and calls nothing from.
namespace UnityEngine.SceneManagement { public static class SceneManager { } }
namespace UnityEngine.Rendering { public class RenderPipeline { } }
namespace UnityEngine.UIElements { public class VisualElement { } }
