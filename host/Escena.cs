/*
 * Builds the scene in-process. Each listed component type gets its own inactive GameObject, and
 * Llenar fills its serialized fields by reflection with new child objects, ScriptableObject events
 * shared by name, or the single instance of another listed type. Every event is created with a
 * listener that records each raise in Lineas, which Comandos drains after each command. The
 * constructor order matters: every component exists before any is filled, listeners are connected
 * before the Activos are switched on, and a frame runs at the end. Creating a new Escena destroys
 * the objects held by the previous one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// La parte del motor que carga la escena: crea los objetos, llena cada campo serializado con un widget,
/// un evento compartido por nombre o la instancia única, conecta los oyentes y llama Awake/OnEnable.
/// </summary>
public class Escena
{
    /// <summary>
    /// Keyed by type name and case-insensitive; Comandos looks screens up here.
    /// </summary>
    public readonly Dictionary<string, MonoBehaviour> Componentes = new Dictionary<string, MonoBehaviour>(StringComparer.OrdinalIgnoreCase);
    public readonly List<string> Lineas = new List<string>();
    /// <summary>
    /// There is one event per name, so every component whose field has that name receives the same
    /// instance, and a raise by one reaches listeners registered by the others.
    /// </summary>
    readonly Dictionary<string, ScriptableObject> eventos = new Dictionary<string, ScriptableObject>();
    readonly Dictionary<Type, MonoBehaviour> unicos = new Dictionary<Type, MonoBehaviour>();
    readonly GameObject prefabs = new GameObject("Prefabs");
    static Escena anterior;

    /// <summary>
    /// Only these types are switched on at the end; the Pantallas stay inactive until a command
    /// opens them.
    /// </summary>
    static readonly Type[] Activos = { typeof(DataManager), typeof(ApiController), typeof(PosHandler), typeof(VoucherHandler), typeof(BotonId), typeof(PanelCategoria) };
    static readonly Type[] Pantallas = { typeof(CambioDeSucursal), typeof(CambioDeCaja), typeof(VistaCajaChica), typeof(AbonoCajaChica),
        typeof(UtilizarCajaChica), typeof(ActualizarCupoCajaChica), typeof(AbonoCreditoCliente), typeof(UsarCreditoCliente),
        typeof(VistaActualizarCupo), typeof(Anulacion), typeof(AplicarDescuentoSucursal), typeof(CotizacionesHandler),
        typeof(PagoHandler), typeof(VistaCategoriaServicios) };

    public Escena()
    {
        // Cargar una escena destruye la anterior (y con ella la instancia única de ApiController).
        if (anterior != null) foreach (var c in anterior.unicos.Values) UnityEngine.Object.Destroy(c.gameObject);
        // Object.Destroy takes effect at the end of a frame, so one frame runs before the new
        // objects are created.
        EngineLoop.RunFrame();
        anterior = this;
        prefabs.SetActive(false);
        foreach (var t in Activos.Concat(Pantallas))
        {
            var go = new GameObject(t.Name);
            go.SetActive(false);
            // Both dictionaries point at the same component, so a command and a field reference
            // see one object.
            unicos[t] = Componentes[t.Name] = (MonoBehaviour)go.AddComponent(t);
        }
        // Filling starts only after every listed type exists, so the unicos lookup in Llenar finds
        // every type whatever its position in the arrays.
        foreach (var c in unicos.Values) Llenar(c, true);
        typeof(ApiController).GetField("useLocalAPI", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(unicos[typeof(ApiController)], true);

        Conectar<VistaCajaChica>("RespuestaHistorialCajaChica", p => p.HistorialCajaChicaRecibido());
        Conectar<AplicarDescuentoSucursal>("DescuentosSucursalRecibidos", p => p.ActualizarListaDescuentos());
        Conectar<AplicarDescuentoSucursal>("AdministradorAutorizado", p => p.DescuentoValido());
        Conectar<AplicarDescuentoSucursal>("AdministradorAutorizaDescuentoValor", p => p.IngresarDescuentoValor());
        Conectar<Anulacion>("AdministradorAutorizaAnulacion", p => p.AnularPago());
        Conectar<CotizacionesHandler>("CotizacionesRecibidas", p => p.ActualizarListaCotizaciones());
        // Row events are named "TypeName.field", matching how Llenar names event fields of Fila
        // types, so every row of one type raises the same event.
        ConectarId<CotizacionesHandler>("FilaVoucher.SendId", (p, id) => p.CargarCotizacion(id));
        ConectarId<AplicarDescuentoSucursal>("FilaDescuentoSucursalPOS.SendId", (p, id) => p.AplicarDescuento(id));

        foreach (var t in Activos) unicos[t].gameObject.SetActive(true);
        EngineLoop.RunFrame();
    }

    public void Imprimir(string linea) => Lineas.Add(linea);

    // Como el componente que escucha en Unity, el oyente responde solo con su pantalla abierta.
    void Conectar<T>(string evento, Action<T> metodo) where T : MonoBehaviour
    {
        var p = (T)unicos[typeof(T)];
        ((GameEventSO)Evento(evento, typeof(GameEventSO))).RegisterListener(() => { if (p.gameObject.activeSelf) metodo(p); });
    }

    void ConectarId<T>(string evento, Action<T, int> metodo) where T : MonoBehaviour
    {
        var p = (T)unicos[typeof(T)];
        ((GameEventIntSO)Evento(evento, typeof(GameEventIntSO))).RegisterListener(id => { if (p.gameObject.activeSelf) metodo(p, id); });
    }

    ScriptableObject Evento(string nombre, Type tipo)
    {
        if (eventos.TryGetValue(nombre, out var e)) return e;
        e = (ScriptableObject)Activator.CreateInstance(tipo, true);
        e.name = nombre;
        // Each event gets a printing listener as soon as it is created. String events named
        // "Modal" print as "modal:" lines and all others as "evento:".
        if (e is GameEventSO g) g.RegisterListener(() => Imprimir("evento: " + nombre));
        else if (e is GameEventIntSO i) i.RegisterListener(n => Imprimir($"evento: {nombre} {n}"));
        else if (e is GameEventStringSO s) s.RegisterListener(texto => Imprimir(nombre == "Modal" ? "modal: " + texto : $"evento: {nombre} {texto}"));
        return eventos[nombre] = e;
    }

    public static IEnumerable<FieldInfo> Serializados(Type t)
    {
        // Walks from the concrete type up to MonoBehaviour, so t must derive from MonoBehaviour.
        // DeclaredOnly keeps inherited fields from being listed twice, and readonly fields are
        // skipped.
        for (; t != typeof(MonoBehaviour); t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (!f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))) yield return f;
    }

    void Llenar(MonoBehaviour c, bool pantalla)
    {
        var campos = Serializados(c.GetType()).ToList();
        // The first matching branch wins. A UnityEvent is only made non-null, and a Unity object
        // that is already set is kept. Otherwise the field gets an event, a unique instance, a
        // child GameObject or Transform, a row prefab, or a child component.
        foreach (var f in campos)
        {
            var t = f.FieldType;
            if (t == typeof(UnityEvent))
            {
                if (f.GetValue(c) == null) f.SetValue(c, new UnityEvent());
                string nombre = c.GetType().Name + "." + f.Name;
                // Fields whose name starts with "ModalAdmin" print an "admin:" line when invoked,
                // naming the type and field.
                if (f.Name.StartsWith("ModalAdmin")) ((UnityEvent)f.GetValue(c)).AddListener(() => Imprimir("admin: se pide un administrador (" + nombre + ")"));
            }
            else if (f.GetValue(c) is UnityEngine.Object o && o != null) { }
            else if (typeof(ScriptableObject).IsAssignableFrom(t))
                f.SetValue(c, Evento(c.GetType().Name.StartsWith("Fila") ? c.GetType().Name + "." + f.Name : f.Name, t));
            else if (unicos.TryGetValue(t, out var unico)) f.SetValue(c, unico);
            else if (t == typeof(GameObject)) f.SetValue(c, Hijo(c, f.Name, null).gameObject);
            else if (t == typeof(Transform))
            {
                var lista = (Transform)Hijo(c, f.Name, null);
                // The header is added only for screens, so list rows start at index 1 for Ver and
                // "fila". Lists inside rows and prefabs get no header.
                if (pantalla) new GameObject("Encabezado").transform.SetParent(lista);
                f.SetValue(c, lista);
            }
            else if (t.Name.StartsWith("Fila")) f.SetValue(c, Prefab(t));
            else if (typeof(Component).IsAssignableFrom(t)) f.SetValue(c, Hijo(c, f.Name, t));
        }
        // Un arreglo de Campo lista los campos que la pantalla nombra uno a uno.
        foreach (var f in campos.Where(f => f.FieldType == typeof(Campo[])))
            f.SetValue(c, campos.Where(g => g.FieldType == typeof(Campo)).Select(g => (Campo)g.GetValue(c)).ToArray());
    }

    Component Hijo(MonoBehaviour padre, string nombre, Type tipo)
    {
        // The child is created inactive and filled before it is activated, so any Awake or
        // OnEnable sees filled fields. Only types from ApiController's assembly are filled
        // recursively, and a null tipo yields the bare Transform.
        var go = new GameObject(nombre);
        go.SetActive(false);
        go.transform.SetParent(padre.transform);
        var c = tipo == null ? go.transform : go.AddComponent(tipo);
        if (c is MonoBehaviour m && tipo.Assembly == typeof(ApiController).Assembly) Llenar(m, false);
        go.SetActive(true);
        return c;
    }

    // El prefab queda bajo un contenedor inactivo: no despierta, y cada copia que Instantiate pone en la lista sí.
    Component Prefab(Type tipo)
    {
        var go = new GameObject(tipo.Name);
        go.transform.SetParent(prefabs.transform);
        var c = (MonoBehaviour)go.AddComponent(tipo);
        Llenar(c, false);
        return c;
    }
}
