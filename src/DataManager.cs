/*
 * Keeps the session, the chosen branch and cash register, and the lists loaded for each screen in
 * one scene object that is reached through the static Instance. Other code fills the public lists
 * and fields. The methods here only pick an item out of a loaded list by id, reset a selection,
 * count finished loads or empty a list. Every lookup needs its list to be loaded first, and
 * List.Find returns null when no item has the id.
 */
using System.Collections.Generic;
using UnityEngine;
using DatosWeb.Entidades;
using DatosWeb.Entidades.SP;

/// <summary>
/// Datos compartidos entre las pantallas y ApiController.
/// </summary>
public class DataManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it points to the most recently awakened DataManager and is null until one
    /// has awoken.
    /// </summary>
    public static DataManager Instance;

    /// <summary>
    /// The Header attributes only group these fields in the Unity inspector and change nothing at
    /// runtime.
    /// </summary>
    [Header("Sesión")]
    public CredencialesColaborador Credenciales;
    public CredencialesColaborador CredencialesAdmin;
    public Sucursal sucursalActual;
    // Nunca es null: sin caja elegida su Id es 0 (ver Caja).
    public Caja CajaActual = new Caja();
    /// <summary>
    /// Only ever grows, through CompletarTarea; nothing in this class sets it back to zero.
    /// </summary>
    public int tareasCompletadas;

    [Header("Sucursales")]
    public List<Plaza> Plazas = new List<Plaza>();
    public List<Sucursal> sucursales = new List<Sucursal>();
    public List<Caja> cajasConsultadas = new List<Caja>();
    public List<Cargo> Cargos = new List<Cargo>();
    public List<Colaborador> colaboradores = new List<Colaborador>();
    public List<RetiroResultViewModel> retirosDelDia = new List<RetiroResultViewModel>();
    public List<RetiroResultViewModel> retirosDelMes = new List<RetiroResultViewModel>();
    public RetiroResultViewModel retiroIngresado;
    public List<CostoOperacional> CostosOperacionales = new List<CostoOperacional>();
    public List<Deposito> Depositos = new List<Deposito>();

    [Header("Clientes y Crédito")]
    public List<Cliente> clientes = new List<Cliente>();
    public Cliente clienteConsultado;
    public Persona PersonaConsultada;
    public DatosParticular ParticularConsultado;
    public Empresa EmpresaConsultada;
    public CreditoCliente CreditoClienteConsultado;
    public List<HistorialCreditoResult> HistorialCredito = new List<HistorialCreditoResult>();
    public List<HistorialCreditoResult> AbonosCredito = new List<HistorialCreditoResult>();
    public List<ClienteDeudorCreditoViewModel> ClientesConDeuda = new List<ClienteDeudorCreditoViewModel>();
    public AbonarCupoCreditoViewModel UltimoAbonoRegistrado;

    [Header("Caja Chica")]
    public List<CajaChicaMovimiento> CajaChicaMovimientos = new List<CajaChicaMovimiento>();
    public CajaChicaSaldoViewModel CajaChicaSaldo;

    [Header("Documentos y Pagos")]
    public List<Documento> documentos = new List<Documento>();
    public List<Documento> factrurasIngresadas = new List<Documento>();
    public Documento documentoConsultado;
    public Documento documentoParaImpresion;
    public AltaOModificacionDocumentoViewModel documentoAEmitir;
    public Pago pagoConsultado;
    public List<PagosPorCajaYDiaViewModel> importesDelDia = new List<PagosPorCajaYDiaViewModel>();
    public List<TotalesRecaudadosPorDiaViewModel> importesDelMesPorDia = new List<TotalesRecaudadosPorDiaViewModel>();
    public List<ItemVendidoViewModel> itemsVendidos = new List<ItemVendidoViewModel>();
    public TotalesPeriodoViewModel totalesPeriodo;
    public List<ListaItem> listas = new List<ListaItem>();
    public ListaItem listaConsultada;

    [Header("Taller")]
    public List<OrdenDeTrabajo> ordenesConsultadas = new List<OrdenDeTrabajo>();
    public OrdenDeTrabajo ordenConsultada;
    public List<OperadorServicio> operadoresConsultados = new List<OperadorServicio>();
    public List<ServicioRealizado> serviciosRealizadosConsultados = new List<ServicioRealizado>();
    public Vehiculo VehiculoConsultado;
    public List<Servicio> servicios = new List<Servicio>();
    public List<TipoServicio> tiposServicios = new List<TipoServicio>();

    [Header("Catálogo")]
    public List<Producto> productos = new List<Producto>();
    public List<ProductoResultado> productosVenta = new List<ProductoResultado>();
    public List<Categoria> categorias = new List<Categoria>();
    public List<Marca> marcas = new List<Marca>();
    public List<Medida> medidas = new List<Medida>();
    public List<Origen> origenes = new List<Origen>();

    [Header("Descuentos")]
    public List<Descuento> descuentosSucursal = new List<Descuento>();
    public List<DescuentoServicioViewModel> descuentosServicios = new List<DescuentoServicioViewModel>();
    public List<DescuentoActivoProductoViewModel> descuentosProductosParticular = new List<DescuentoActivoProductoViewModel>();
    public List<DescuentoActivoServicioViewModel> descuentosServiciosParticular = new List<DescuentoActivoServicioViewModel>();

    private void Awake()
    {
        Instance = this;
    }

    public void AsignarSucursal(int id)
    {
        // Looks the id up only in sucursales, so that list must be loaded first. The result is
        // what NombreSucursalActual and any other reader of sucursalActual will see.
        sucursalActual = sucursales.Find(s => s.id == id);
    }

    public string NombreSucursalActual()
    {
        // Reads the branch last set by AsignarSucursal, so call that method first.
        return sucursalActual.Nombre;
    }

    public List<Sucursal> ObtenerSucursalesPorPlaza(int idPlaza)
    {
        // FindAll returns a new list, which is empty when no branch belongs to the plaza. Each
        // branch's Plaza must be set for the comparison to work.
        return sucursales.FindAll(s => s.Plaza.Id == idPlaza);
    }

    public void AsignarCaja(int id)
    {
        // Searches only cajasConsultadas, so the registers must be loaded before one is chosen by
        // id.
        CajaActual = cajasConsultadas.Find(c => c.Id == id);
    }

    public void ResetearCaja()
    {
        // Replaces the selection with a new empty Caja object instead of null, so readers of
        // CajaActual can still read its Id.
        CajaActual = new Caja();
    }

    public Documento ObtenerDocumentoPorId(int id)
    {
        // Only the documentos list is searched, not factrurasIngresadas or documentoConsultado.
        return documentos.Find(d => d.Id == id);
    }

    public Descuento ObtenerDescuentoSucursalPorId(int id)
    {
        return descuentosSucursal.Find(d => d.Id == id);
    }

    // Cuenta las cargas que avisan al terminar.
    public void CompletarTarea()
    {
        tareasCompletadas++;
    }

    /// <summary>
    /// Clear empties each list in place, so any other object that holds the same list reference
    /// also sees it empty.
    /// </summary>
    public void LimpiarPlazas() { Plazas.Clear(); }
    public void LimpiarSucursales() { sucursales.Clear(); }
    public void LimpiarCargos() { Cargos.Clear(); }
    public void LimpiarClientes() { clientes.Clear(); }
    public void LimpiarCategorias() { categorias.Clear(); }
    public void LimpiarMarcas() { marcas.Clear(); }
    public void LimpiarMedidas() { medidas.Clear(); }

    // Los ítems son los de la lista consultada.
    public void LimpiarItems() { listaConsultada = null; }
}
