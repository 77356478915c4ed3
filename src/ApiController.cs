/*
 * Sends HTTP requests to a backend API from a Unity scene and reports each outcome through event
 * assets wired in the inspector instead of return values. Awake makes the component a single
 * shared instance and picks the base address that every request path is appended to. Each public
 * entry point only starts a coroutine, which posts a model, waits for the reply and reads it as
 * SimpleJSON. A false "success" flag shows the server's "error" text. Otherwise results are parsed
 * into DataManager lists and a response event is raised. The loading-screen event is raised on
 * every exit of the cost coroutines.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using SimpleJSON;
using System;
using System.Globalization;

public partial class ApiController : MonoBehaviour
{
    #region VARIABLES
    /// <summary>
    /// Inspector reference to the data store; the cost coroutines below go through
    /// DataManager.Instance instead, so their lists land wherever that static points.
    /// </summary>
    public DataManager DataManager;
    /// <summary>
    /// Static handle set in Awake so other components can call the API without a reference; it
    /// stays null until the first ApiController has run Awake.
    /// </summary>
    public static ApiController Instance;
    /// <summary>
    /// Raised with the text to show the user: server "error" or "mensaje" values, a fixed
    /// no-results notice, or an exception message.
    /// </summary>
    public GameEventStringSO Modal;
    /// <summary>
    /// Raised on every exit path of the cost coroutines (failure flag, empty result, success,
    /// exception), so a waiting screen is never left up by them.
    /// </summary>
    public GameEventSO OffCargaScreen;

    #region Eventos Clientes
    /// <summary>
    /// Payload-free events: listeners are told that something finished and must read the data
    /// themselves, for example from DataManager lists filled just before the raise.
    /// </summary>
    [Header("Eventos Clientes")]
    [Space]
    public GameEventSO ListaClientesRecibida;
    /// <summary>
    /// Events of the string type carry text with the notification, unlike the GameEventSO fields
    /// that only signal.
    /// </summary>
    public GameEventStringSO RespuestaConsultaCliente;
    public GameEventStringSO RespuestaConsultaClientes;
    public GameEventSO RespuestaDatosPersona;
    public GameEventSO RespuestaDatosEmpresa;
    public GameEventSO AltaClientesExitosa;
    #endregion

    #region Eventos Sucursales
    [Header("Eventos Sucursales")]
    [Space]
    public GameEventSO ListaSucursalesRecibida;
    public GameEventSO SucursalModificacionOAltaExitoso;
    public GameEventSO ListaCajasRecibida;
    public GameEventSO CajaModificacionOAltaExitoso;
    public GameEventStringSO RespuestaConsultaSucursales;
    #endregion

    #region Eventos Cargos
    [Header("Eventos Cargos")]
    [Space]
    public GameEventSO ListaCargosRecibida;
    public GameEventStringSO RespuestaConsultaCargos;
    #endregion

    #region Eventos Persona
    [Header("Eventos Persona")]
    [Space]
    public GameEventSO PersonaConsultadaRecibida;
    public GameEventStringSO RespuestaConsultaPersona;
    #endregion

    #region Eventos Colaboradores
    [Header("Eventos Colaboradores")]
    [Space]
    public GameEventSO ListaColaboradoresRecibida;
    public GameEventSO ColaboradorModificacionOAltaExitoso;
    public GameEventSO AdministradorAutorizado;
    public GameEventSO AdministradorAutorizaRetiro;
    public GameEventSO AdministradorAutorizaDescuentoValor;
    public GameEventSO AdministradorAutorizaAnulacion;
    public GameEventSO AdministradorAutorizaAltaCredito;
    public GameEventSO AdministradorAutorizaActualizarCupoCredito;
    public GameEventSO ServiciosOperadorRecibidos;
    #endregion

    #region Eventos Categorías
    [Header("Eventos Categorías")]
    [Space]
    public GameEventSO ListaCategoriasRecibida;
    public GameEventSO CategoriaModificacionOAltaExitoso;
    public GameEventSO SubcategoriaModificacionOAltaExitoso;
    #endregion

    #region Eventos Clasificacion de Productos
    [Header("Eventos Clasificacion de Productos")]
    [Space]
    public GameEventSO ListaMedidasRecibida;
    public GameEventSO MedidaModificacionOAltaExitoso;
    public GameEventSO ListaOrigenesRecibida;
    public GameEventSO OrigenModificacionOAltaExitoso;
    public GameEventSO ListaMarcasRecibida;
    public GameEventSO MarcaModificacionOAltaExitoso;
    #endregion

    #region Eventos Descuentos
    [Header("Eventos Descuentos")]
    [Space]
    public GameEventSO DescuentoCreacionOModificacionExitoso;
    public GameEventSO DescuentoBajaExitosa;
    public GameEventSO DescuentoServicioCreacionOModificacionExitoso;
    public GameEventSO DescuentoProductoCreacionOModificacionExitoso;
    public GameEventSO DescuentosServiciosRecibidos;
    public GameEventSO DescuentosProductosRecibidos;
    public GameEventSO DescuentosServiciosParticularRecibidos;
    public GameEventSO DescuentosProductosParticularRecibidos;
    public GameEventSO StockDocumentoActualizadoConExito;
    public GameEventSO DescuentoSucursalCreacionExitosa;
    public GameEventSO DescuentosSucursalRecibidos;
    #endregion

    #region Eventos Negocio
    [Header("Eventos Negocio")]
    [Space]
    public GameEventSO NegocioModificacionOAltaExitoso;
    public GameEventSO UltimoNegocioRecibido;
    public GameEventSO HistorialNegocioRecibido;
    public GameEventSO NegociosConsultadosRecibido;
    public GameEventStringSO RespuestaConsultaNegocio;
    #endregion

    #region Eventos Stock
    [Header("Eventos Stock")]
    [Space]
    public GameEventSO StockModificacionOAltaExitoso;
    public GameEventSO StockPorProductoRecibido;
    public GameEventSO ListaStockGlobalRecibida;
    public GameEventSO StockRotacionRecibido;
    public GameEventSO StockDocumentoModificacionOAltaExitoso;


    #endregion

    #region Eventos UbicacionStock
    [Header("Eventos UbicacionStock")]
    [Space]
    public GameEventSO UbicacionStockModificacionOAltaExitoso;
    public GameEventSO ListaUbicacionesRecibida;
    #endregion

    #region Eventos Productos
    [Header("Eventos Productos")]
    [Space]
    public GameEventSO ListaProductosRecibida;
    public GameEventSO ProductoModificacionOAltaExitoso;
    #endregion

    #region Eventos Productos Venta
    [Header("Eventos Productos Venta")]
    [Space]
    public GameEventSO ListaProductosVentaRecibida;
    #endregion

    #region Eventos Plazas
    [Header("Eventos Plazas")]
    [Space]
    [SerializeField] private GameEventSO ListaPlazasRecibida;
    [SerializeField] private GameEventSO PlazaModificacionOAltaExitoso;
    #endregion

    #region Eventos Lista
    [Header("Eventos Lista")]
    [Space]
    [SerializeField] private GameEventSO ListaRecibida;
    [SerializeField] private GameEventSO ListasRecibidas;
    [SerializeField] private GameEventSO ListaItemModificacionOAltaExitoso;
    #endregion

    #region Eventos Proveedor
    [Header("Eventos Proveedor")]
    [Space]
    public GameEventSO ListaProveedoresProductoRecibida;
    public GameEventSO ProveedorModificacionOAltaExitoso;
    public GameEventSO ListaProveedoresRecibida;
    #endregion

    #region Eventos Servicios
    [Header("Eventos Servicios")]
    [Space]
    public GameEventSO ServicioModificacionOAltaExitoso;
    public GameEventSO ServiciosRecibidos;
    public GameEventSO TipoServicioModificacionOAltaExitoso;
    public GameEventSO TiposServiciosRecibidos;
    #endregion

    #region Eventos Vehiculo
    [Header("Eventos Vehiculo")]
    [Space]
    public GameEventSO VehiculoModificacionOAltaExitoso;
    public GameEventSO VehiculoRecibido;
    public GameEventStringSO RespuestaConsultaPatente;
    #endregion

    #region Documentos
    [Header("Documentos")]
    [Space]
    public GameEventSO DocumentoModificacionOAltaExitoso;
    public GameEventSO CotizacionRecibida;
    public GameEventSO ReservaDeStockRecibida;
    public GameEventSO FacturaCompraAltaExitosa;
    public GameEventSO DocumentosRecibidos;
    public GameEventSO CotizacionesRecibidas;
    public GameEventSO DocumentosFactura7Recibidos;
    public GameEventSO DocumentosFactura8Recibidos;
    public GameEventSO FacturasPorProductoYSucursalRecibidas;
    public GameEventSO FacturasPorProductoYPlazaRecibidas;
    public GameEventSO DocumentoRecibido;
    public GameEventSO ItemsVendidosRecibidos;
    public GameEventSO VoucherAnulado;
    #endregion

    #region Ordenes
    [Header("Ordenes")]
    [Space]
    public GameEventSO OrdenModificacionOAltaExitoso;
    public GameEventSO OrdenesRecibidas;
    public GameEventSO OperadoresRecibidos;
    public GameEventSO OrdenRecibida;
    #endregion

    #region Cargas Masivas
    [Header("Cargas Masivas")]
    [Space]
    public GameEventStringSO CargaMasivaExitosa;
    #endregion

    #region Pagos
    [Header("Pagos")]
    [Space]
    public GameEventSO PagoExitoso;
    public GameEventSO listaRecaudacionesDelMesRecibida;
    public GameEventSO ListaRecaudacionDiariaRecibida;
    public GameEventSO RetirosDiariosRecibidos;
    public GameEventSO RetirosMensualesRecibidos;
    public GameEventSO RetiroExitoso;
    public GameEventSO AnulacionExitosa;
    public GameEventSO ItemsVendidosConTotalesRecibidos;
    #endregion

    #region Credito
    [Header("Credito")]
    [Space]
    public GameEventSO RespuestaCreditoCliente;
    public GameEventSO RespuestaHistorialCredito;
    public GameEventSO RespuestaActualizarEstadoCreditoCliente;
    public GameEventSO RespuestaActualizarCupoCredito;
    public GameEventSO RespuestaClientesConDeuda;
    public GameEventSO RespuestaAbonarCupoCredito;
    public GameEventSO RespuestaAbonosCreditoMes;
    public GameEventSO RespuestaAbonosCreditoDia;
    public GameEventSO RespuestaUsarCupoCredito;
    #endregion

    #region Caja Chica
    [Header("Caja Chica")]
    [Space]
    public GameEventSO RespuestaHistorialCajaChica;
    public GameEventSO RespuestaRegistrarMovimientoCajaChica;
    public GameEventSO RespuestaRetiroConReposicionCajaChica;
    public GameEventSO RespuestaModificarCupoCajaChica;
    #endregion

    #region Eventos Login
    [Header("Eventos Login")]
    [Space]
    public GameEventSO LoginSuccessful;
    #endregion

    #region API URI's
    [Header("API URI's")]
    [Space]
    [SerializeField] private bool useLocalAPI;
    /// <summary>
    /// Base address prefixed to every relative path below; it is empty until Awake runs, so a
    /// request started earlier would carry only the relative path.
    /// </summary>
    private string DEFAULT_API = "";
    /// <summary>
    /// Relative endpoint paths, joined to DEFAULT_API by plain string concatenation, so each must
    /// keep its leading slash.
    /// </summary>
    private const string MODIFICAR_STOCK = "/api/Stock/ModificarStock";
    private const string TRAER_UBICACIONES = "/api/Stock/TraerTodasLasUbicacionesStock";
    public const string TRAER_TODOS_LOS_ULTIMOS_STOCK = "/api/Stock/TraerTodosLosUltimosStock";
    public const string MOVER_STOCK = "/api/Stock/MoverStock";
    public const string ACTUALIZAR_STOCK_MULTIPLE = "/api/Stock/ActualizarStockMultiple";
    public const string MOVER_STOCK_MULTIPLE = "/api/Stock/MoverStockMultiple";
    public const string OBTENER_STOCK_POR_PRODUCTO_Y_SUCURSAL = "/api/Stock/ObtenerHistorialStockPorProductoYSucursal";
    public const string OBTENER_STOCK_POR_PRODUCTO_Y_SUCURSAL_Y_UBICACION = "/api/Stock/ObtenerHistorialStockPorProductoYSucursalYUbicacion";

    private const string LISTAR_TODOS_LOS_PRODUCTOS = "/api/Producto/ListarTodosLosProductos";

    private const string OBTENER_DOCUMENTO = "/api/Documento/ObtenerDocumentoConListaItems";
    private const string UPDATE_STOCK = "/api/Documento/ActualizarStockPorDocumento";
    private const string ASIGNAR_DOCUMENTO_A_ORDEN = "/api/Documento/AsignarDocumentoAOrden";
    private const string OBTENER_DOCUMENTOS_POR_TIPO = "/api/Documento/ObtenerDocumentosPorTipoYSucursal";
    private const string OBTENER_DOCUMENTO_POR_NUMERO = "/api/Documento/ObtenerDocumentosPorNumero";
    private const string OBTENER_DOCUMENTOS_POR_TIPOS = "/api/Documento/ObtenerDocumentosPorTipos";

    private const string POST_AGREGAR_O_MODIFICAR_PROVEEDOR = "/api/Proveedor/AgregarOModificarProveedor";
    private const string GET_PROVEEDORES = "/api/Proveedor/TraerProveedores";

    private const string GET_PLANILLA_SERVICIOS = "/api/Servicio/GenerarPlantillaCargaMasivaServicios";
    private const string POST_CARGA_MASIVA_SERVICIOS = "/api/Servicio/CargaMasivaServicios";

    private const string LISTA_ITEMS = "/api/Lista/ObtenerListaItemPorId";
    private const string LISTA_ITEMS_POR_SUCURSAL = "/api/Lista/TraerListaItemsConItemsPorSucursal";
    private const string CREAR_MODIFICAR_LISTA_ITEM = "/api/Lista/CrearOModificarListaItem";

    private const string LISTA_DESCUENTOS_ACTIVOS = "/api/Descuento/ObtenerDescuentosActivosPorSucursal";
    private const string LISTA_DESCUENTOS_SERVICIOS_ACTIVOS = "/api/Descuento/ObtenerDescuentosServiciosPorSucursal";
    /// <summary>
    /// Holds the same path as LISTA_DESCUENTOS_ACTIVOS, so both constants reach one endpoint.
    /// </summary>
    private const string LISTA_DESCUENTOS_SUCURSAL = "/api/Descuento/ObtenerDescuentosActivosPorSucursal";
    private const string LISTA_DESCUENTOS_PRODUCTOS_ACTIVOS = "/api/Descuento/ObtenerDescuentosProductosPorSucursal";
    private const string LISTA_DESCUENTOS_SERVICIOS_ACTIVOS_PARTICULAR = "/api/Descuento/ObtenerDescuentosActivosPorServicioYSucursal";
    private const string LISTA_DESCUENTOS_PRODUCTOS_ACTIVOS_PARTICULAR = "/api/Descuento/ObtenerDescuentosActivosPorProductoYSucursal";
    private const string BAJA_DESCUENTO = "/api/Descuento/DarBajaDescuento";
    private const string ALTA_DESCUENTO = "/api/Descuento/CrearOModificarDescuento";
    private const string ALTA_DESCUENTO_SUCURSAL = "/api/Descuento/CrearDescuentoSucursal";
    private const string RELACION_PRODUCTO_DESCUENTO = "/api/Descuento/EstablecerRelacionDescuentoProducto";
    private const string RELACION_SERVICIO_DESCUENTO = "/api/Descuento/EstablecerRelacionDescuentoServicio";
    private const string ALTA_DESCUENTO_PRODUCTO = "/api/Descuento/CrearDescuentoYRelacionarProducto";
    private const string ALTA_DESCUENTO_SERVICIO = "/api/Descuento/CrearDescuentoYRelacionarServicio";

    private const string ALTA_VEHICULO = "/api/Vehiculo/AltaOModificarVehiculo";
    private const string TRAER_VEHICULO_PATENTE = "/api/Vehiculo/TraerVehiculoPorPatente";
    private const string TRAER_VEHICULO_ID = "/api/Vehiculo/TraerVehiculoPorId";

    private const string ALTA_OT = "/api/OrdenDeTrabajo/CrearOModificarOrdenDeTrabajo";
    private const string TRAER_OTS_DIA = "/api/OrdenDeTrabajo/ObtenerOrdenesDeTrabajoDiaActual";
    private const string TRAER_OTS_SEMANA = "/api/OrdenDeTrabajo/ObtenerOrdenesDeTrabajoSemanaActual";
    private const string TRAER_OTS = "/api/OrdenDeTrabajo/ObtenerOTsPorSucursal";
    private const string TRAER_OPERADORES = "/api/OrdenDeTrabajo/ObtenerOperadoresPorOrdenDeTrabajo";
    private const string TRAER_SERVICIOS_OPERADOR = "/api/OrdenDeTrabajo/ObtenerServiciosPorOperador";
    private const string TRAER_SERVICIOS_REALIZADOS = "/api/OrdenDeTrabajo/ObtenerServiciosRealizadosPorOperadorYSucursal";
    private const string TRAER_OT_ID = "/api/OrdenDeTrabajo/ObtenerOTPorId";

    private const string TRAER_IMPORTESDELMES_CAJA = "/api/Pago/ObtenerTotalesRecaudadosPorDiaYCaja";
    private const string GET_PAGO = "/api/Pago/ObtenerPagoPorIdDocumento";
    private const string TRAER_IMPORTESDELMES = "/api/Pago/ObtenerTotalesRecaudadosPorDia";
    private const string TRAER_PAGOS_DIA = "/api/Pago/ObtenerPagosPorCajaYDia";
    private const string GET_ITEMS_VENDIDOS = "/api/Pago/ObtenerItemsVendidos";
    private const string GET_ITEMS_VENDIDOS_CON_TOTALES = "/api/Pago/ObtenerItemsVendidosConTotales";

    private const string TRAER_FACTURAS7 = "/api/Factura/TraerDocumentosConListaItemsTipo7";
    private const string TRAER_FACTURAS8 = "/api/Factura/TraerDocumentosConListaItemsTipo8";
    private const string TRAER_FACTURAS_NEGOCIO = "/api/Factura/ObtenerFacturasPorProductoYSucursal";

    private const string CARGARFACTURACOMPRA = "/api/Factura/CrearOModificarFacturaCompra";
    private const string CARGARSTOCKFACTURASCOMPRA = "/api/Factura/AumentarStockPorDocumento";
    private const string TRAER_FACTURAS_PLAZA = "/api/Factura/ObtenerFacturasPorProductoYPlaza";

    private const string CONSULTAR_CREDITO_CLIENTE = "/api/Credito/ObtenerCreditoClientePorRutPersona";
    private const string CONSULTAR_HISTORIAL_CREDITO_CLIENTE = "/api/Credito/ObtenerHistorialCredito";
    private const string ACTUALIZAR_ESTADO_CLIENTE = "/api/Credito/ActualizarEstadoCreditoCliente";
    private const string ACTUALIZAR_CUPO_CREDITO = "/api/Credito/ActualizarCupoCredito";
    private const string OBTENER_CLIENTES_CON_DEUDA_POR_SUCURSAL = "/api/Credito/ObtenerClientesConDeudaCreditoPorSucursal";
    private const string ABONAR_CUPO_CREDITO = "/api/Credito/AbonarCupoCredito";
    private const string OBTENER_ABONOS_DIA = "/api/Credito/ObtenerAbonosCreditoPorDia";
    private const string OBTENER_ABONOS_MES = "/api/Credito/ObtenerAbonosCreditoPorMes";
    private const string USAR_CUPO_CREDITO = "/api/Credito/UsarCupoCredito";


    private const string OBTENER_HISTORIAL_CAJA_CHICA = "/api/CajaChica/ObtenerHistorialCajaChicaPorSucursal";
    private const string REGISTRAR_MOV_CAJA_CHICA = "/api/CajaChica/RegistrarMovimientoCajaChica";
    private const string RETIRO_CON_REPOSICION_CAJA_CHICA = "/api/CajaChica/RetiroConReposicionCajaChica";
    private const string MODIFICAR_CUPO_CAJA_CHICA = "/api/CajaChica/ModificarCupoCajaChica";

    private const string GUARDAR_COSTO_OPERACIONAL = "/api/CostoOperacional/GuardarCostoOperacional";
    private const string OBTENER_COSTOS_SUCURSAL_RANGO = "/api/CostoOperacional/ObtenerCostosPorSucursalYRango";
    /// <summary>
    /// Raised after a cost save whose reply had success set to true.
    /// </summary>
    public GameEventSO RespuestaGuardarCostoOperacional;
    /// <summary>
    /// Raised once DataManager.Instance.CostosOperacionales has been refilled from a non-empty
    /// result array.
    /// </summary>
    public GameEventSO RespuestaObtenerCostosOperacionales;

    private const string GUARDAR_DEPOSITO = "/api/Deposito/GuardarDeposito";
    private const string OBTENER_DEPOSITOS_SUCURSAL_RANGO = "/api/Deposito/ObtenerDepositosPorSucursalYRango";
    /// <summary>
    /// Events for the deposit requests, kept next to their endpoint paths rather than in the event
    /// regions above.
    /// </summary>
    public GameEventSO RespuestaGuardarDeposito;
    public GameEventSO RespuestaObtenerDepositos;
    #endregion

    #endregion

    /// <summary>
    /// Runs before Start on every ApiController, so the singleton and base address are ready before
    /// other scripts' Start methods call in.
    /// </summary>
    private void Awake()
    {
        // Caps rendering at 30 frames per second for the whole application, not just this
        // component.
        Application.targetFrameRate = 30;
        // A second ApiController loses to the first one registered, so Instance keeps pointing at
        // the original.
        if (Instance != null && Instance != this)
        {
            // Destroy(this) removes only the duplicate component; its GameObject and other
            // components stay in the scene. The base address below is still set on it before
            // destruction takes effect.
            Destroy(this);
        }
        else
        {
            Instance = this;
        }

        // Chooses between LOCAL_API and CLOUD_API once; every URL built afterwards uses that
        // choice.
        if (useLocalAPI)
        {
            DEFAULT_API = LOCAL_API;
        }
        else
        {
            DEFAULT_API = CLOUD_API;
        }
    }

    /// <summary>
    /// Returns at once; the save finishes on later frames, and callers learn the result only
    /// through RespuestaGuardarCostoOperacional, Modal and OffCargaScreen.
    /// </summary>
    public void GuardarCostoOperacional(GuardarCostoOperacionalViewModel model)
    {
        StartCoroutine(GuardarCostoOperacionalAPI(model));
    }

    /// <summary>
    /// Posts one operational cost and judges the outcome only from the reply body: its success
    /// flag, optional objetoGenerico and optional mensaje.
    /// </summary>
    private IEnumerator GuardarCostoOperacionalAPI(GuardarCostoOperacionalViewModel model)
    {
        string url = DEFAULT_API + GUARDAR_COSTO_OPERACIONAL;
        // The request object created here is owned by this coroutine and is disposed on each of
        // its exit paths.
        var request = CreateRequestData(url, RequestType.POST, model);
        // Suspends the coroutine until the exchange completes, without blocking the frame loop; if
        // the GameObject is deactivated meanwhile, the coroutine stops and never resumes.
        yield return request.SendWebRequest();

        string responseData = request.downloadHandler.text;
        // A yield return cannot sit inside a try block that has a catch, so the wait happens
        // before it and only parsing is guarded.
        try
        {
            // A body that is not a JSON object makes the cast or the following lookups throw,
            // which is reported through the catch block.
            var root = (JSONObject)JSON.Parse(responseData);
            // A missing "success" key reads as false in SimpleJSON, so such replies also take the
            // error branch.
            if (!root["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise(root["error"]);
                // Disposed here because yield break skips the Dispose call at the end of the
                // method.
                request.Dispose();
                yield break;
            }

            // Missing keys in SimpleJSON compare equal to null, so an absent objetoGenerico skips
            // the parsing block below.
            var objAux = root["objetoGenerico"];
            if (objAux != null)
            {
                // Optional fields become null when their text is empty or absent. TotalConIva has
                // no such check, so an empty or missing total makes decimal.Parse throw and the
                // catch shows the error. Decimals use the invariant culture, so "19.5" is 19.5 on
                // any device. The dates use DateTime.Parse with the device culture. The
                // description is read from the key "descripccion" spelled exactly so. A missing
                // integer such as "id" reads as 0.
                CostoOperacional addCostoOperacional = new CostoOperacional
                {
                    Id = objAux["id"].AsInt,
                    FechaModificacion = string.IsNullOrEmpty(objAux["fecha_modificacion"]) ? null : DateTime.Parse(objAux["fecha_modificacion"]),
                    RutProveedor = objAux["rut_proveedor"],
                    NombreProveedor = objAux["nombre_proveedor"],
                    NumeroFactura = string.IsNullOrEmpty(objAux["numero_factura"]) ? null : objAux["numero_factura"].AsInt,
                    NumeroBoleta = string.IsNullOrEmpty(objAux["numero_boleta"]) ? null : objAux["numero_boleta"].AsInt,
                    Descripcion = objAux["descripccion"],
                    Tipo = objAux["tipo"],
                    FormaDePago = objAux["forma_de_pago"],
                    Iva = string.IsNullOrEmpty(objAux["iva"]) ? null : decimal.Parse(objAux["iva"], CultureInfo.InvariantCulture),
                    Descuento = string.IsNullOrEmpty(objAux["descuento"]) ? null : decimal.Parse(objAux["descuento"], CultureInfo.InvariantCulture),
                    TotalConIva = decimal.Parse(objAux["total_con_iva"], CultureInfo.InvariantCulture),
                    TotalNeto = string.IsNullOrEmpty(objAux["total_neto"]) ? null : decimal.Parse(objAux["total_neto"], CultureInfo.InvariantCulture),
                    IdEstadoPago = objAux["id_estadoPago"].AsInt,
                    IdCategoriaCosto = string.IsNullOrEmpty(objAux["id_categoriaCosto"]) ? null : objAux["id_categoriaCosto"].AsInt,
                    FechaVencimiento = string.IsNullOrEmpty(objAux["fecha_vencimiento"]) ? null : DateTime.Parse(objAux["fecha_vencimiento"]),
                    IdSucursal = objAux["id_sucursal"].AsInt,
                    FechaPago = string.IsNullOrEmpty(objAux["fecha_pago"]) ? null : DateTime.Parse(objAux["fecha_pago"]),
                };
            }

            // Listeners are notified before the loading screen is dismissed and before any server
            // message is shown.
            RespuestaGuardarCostoOperacional.Raise();
            OffCargaScreen.Raise();
            // The message is optional; an empty or absent "mensaje" shows nothing.
            if (!string.IsNullOrEmpty(root["mensaje"]))
            {
                Modal.Raise(root["mensaje"]);
            }
        }
        catch (Exception e)
        {
            // Logs the whole exception, stack trace included, while the user sees only e.Message.
            Debug.Log("Error GuardarCostoOperacionalAPI: " + e);
            OffCargaScreen.Raise();
            Modal.Raise("Error al guardar costo operacional: " + e.Message);
        }
        // Reached after both success and a caught exception; the failure branch has already
        // disposed and returned.
        request.Dispose();
    }

    /// <summary>
    /// Starts the range query as a coroutine and returns immediately. Results arrive in
    /// DataManager.Instance.CostosOperacionales, followed by RespuestaObtenerCostosOperacionales.
    /// </summary>
    public void ObtenerCostosOperacionalesPorSucursalYRango(ObtenerCostosOperacionalesRangoViewModel filtro)
    {
        StartCoroutine(ObtenerCostosOperacionalesPorSucursalYRangoAPI(filtro));
    }

    /// <summary>
    /// Fetches the costs that match the filter model and replaces the shared list with them. A
    /// server failure leaves the list untouched. An empty or non-array result clears it.
    /// </summary>
    private IEnumerator ObtenerCostosOperacionalesPorSucursalYRangoAPI(ObtenerCostosOperacionalesRangoViewModel filtro)
    {
        string url = DEFAULT_API + OBTENER_COSTOS_SUCURSAL_RANGO;
        var request = CreateRequestData(url, RequestType.POST, filtro);
        yield return request.SendWebRequest();

        string responseData = request.downloadHandler.text;
        try
        {
            var root = (JSONObject)JSON.Parse(responseData);
            // On a failure flag the previous list contents stay as they were, unlike the
            // no-results branch below.
            if (!root["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise(root["error"]);
                request.Dispose();
                yield break;
            }

            var objAux = root["objetoGenerico"];
            // An object or scalar in objetoGenerico counts as no results, the same as an absent
            // one.
            if (objAux == null || !objAux.IsArray)
            {
                // Cleared so screens do not keep showing costs from an earlier range when the new
                // one has none.
                DataManager.Instance.CostosOperacionales.Clear();
                OffCargaScreen.Raise();
                // No result event is raised on this path, so listeners waiting for
                // RespuestaObtenerCostosOperacionales are not notified of the empty result.
                Modal.Raise("Sin resultados de costos operacionales.");
                request.Dispose();
                yield break;
            }

            // Replaces rather than appends: each query leaves only its own rows in the shared
            // list.
            DataManager.Instance.CostosOperacionales.Clear();
            foreach (JSONNode item in objAux.AsArray)
            {
                // Same field rules as in the save reply. If one item throws, for example on an
                // empty total_con_iva, the catch runs, the items before it remain in the list and
                // the result event is not raised.
                CostoOperacional addCostoOperacional = new CostoOperacional
                {
                    Id = item["id"].AsInt,
                    FechaModificacion = string.IsNullOrEmpty(item["fecha_modificacion"]) ? null : DateTime.Parse(item["fecha_modificacion"]),
                    RutProveedor = item["rut_proveedor"],
                    NombreProveedor = item["nombre_proveedor"],
                    NumeroFactura = string.IsNullOrEmpty(item["numero_factura"]) ? null : item["numero_factura"].AsInt,
                    NumeroBoleta = string.IsNullOrEmpty(item["numero_boleta"]) ? null : item["numero_boleta"].AsInt,
                    Descripcion = item["descripccion"],
                    Tipo = item["tipo"],
                    FormaDePago = item["forma_de_pago"],
                    Iva = string.IsNullOrEmpty(item["iva"]) ? null : decimal.Parse(item["iva"], CultureInfo.InvariantCulture),
                    Descuento = string.IsNullOrEmpty(item["descuento"]) ? null : decimal.Parse(item["descuento"], CultureInfo.InvariantCulture),
                    TotalConIva = decimal.Parse(item["total_con_iva"], CultureInfo.InvariantCulture),
                    TotalNeto = string.IsNullOrEmpty(item["total_neto"]) ? null : decimal.Parse(item["total_neto"], CultureInfo.InvariantCulture),
                    IdEstadoPago = item["id_estadoPago"].AsInt,
                    IdCategoriaCosto = string.IsNullOrEmpty(item["id_categoriaCosto"]) ? null : item["id_categoriaCosto"].AsInt,
                    FechaVencimiento = string.IsNullOrEmpty(item["fecha_vencimiento"]) ? null : DateTime.Parse(item["fecha_vencimiento"]),
                    IdSucursal = item["id_sucursal"].AsInt,
                    FechaPago = string.IsNullOrEmpty(item["fecha_pago"]) ? null : DateTime.Parse(item["fecha_pago"]),
                };
                // Items are added in the order the server sent them; no sorting or de-duplication
                // is done here.
                DataManager.Instance.CostosOperacionales.Add(addCostoOperacional);
            }

            // Raised only after the whole array parsed, so listeners see the complete list.
            RespuestaObtenerCostosOperacionales.Raise();
            OffCargaScreen.Raise();
        }
        catch (Exception e)
        {
            // A parse failure part-way leaves the list partly filled; the modal tells the user the
            // query failed.
            Debug.Log("Error ObtenerCostosOperacionalesPorSucursalYRangoAPI: " + e);
            OffCargaScreen.Raise();
            Modal.Raise("Error al consultar costos operacionales: " + e.Message);
        }
        // Single dispose point for the success and exception paths; the early returns above
        // dispose before leaving.
        request.Dispose();
    }

    /// <summary>
    /// Like the other public entry points, this returns before the request is sent and reports
    /// nothing to the caller directly.
    /// </summary>
    public void GuardarDeposito(GuardarDepositoViewModel model)
    {
        StartCoroutine(GuardarDepositoAPI(model));
    }
}
