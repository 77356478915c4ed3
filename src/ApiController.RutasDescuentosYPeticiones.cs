/*
 * Builds JSON POST requests that fetch active discounts for a branch, a product or a service, and
 * turns each reply into view models stored in DataManager lists. Each fetch coroutine sends its
 * request through CreateRequestData and parses the body with SimpleJSON. If the success flag is
 * false it shows the server's error and stops; otherwise it clears and refills its list and raises
 * the matching received event. All four coroutines raise OffCargaScreen and dispose the request in
 * a finally block, so the loading screen closes on every path once the send has finished.
 * PrintResult formats the outcome of a finished request for the log.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Text;
using SimpleJSON;
using System.Net.Http;
using TMPro;
using UnityEngine.Rendering;
using System.Net.Http.Headers;
public partial class ApiController : MonoBehaviour
{
    [Serializable]
    public class CredencialesCliente
    {
        public string rut;
    }

    [Serializable]
    public class ConsultaPersonaViewModel
    {
        public string rut { get; set; }
    }

    /// <summary>
    /// Base addresses. The route strings below are paths appended to a base, as the discount
    /// coroutines do with DEFAULT_API + route.
    /// </summary>
    public readonly string LOCAL_API = "https://localhost:32771";
    public readonly string CLOUD_API = "https://posapi.example";
    /// <summary>
    /// Routes are readonly instance fields, not constants. Each one starts with a slash, so it must
    /// be joined to a base without a trailing slash.
    /// </summary>
    public readonly string GET_CLIENTES = "/api/Cliente/TraerClientes";
    public readonly string CONSULTA_CLIENTE = "/api/Cliente/ConsultaCliente";
    public readonly string ALTA_CLIENTE_PERSONA = "/api/Cliente/ActualizaClientePersona";
    public readonly string ALTA_CLIENTE_EMPRESA = "/api/Cliente/ActualizaClienteEmpresa";
    public readonly string DATA_PERSONA = "/api/Cliente/ObtenerDatosPersona";
    public readonly string DATA_EMPRESA = "/api/Cliente/ObtenerDatosEmpresa";
    public readonly string GET_SUCURSALES = "/api/Sucursal/TraerSucursales";
    public readonly string ALTA_SUCURSAL = "/api/Sucursal/ActualizarSucursal";

    public readonly string GET_CAJAS_POR_SUCURSAL = "/api/Sucursal/TraerCajasPorSucursal";
    public readonly string ALTA_CAJA = "/api/Sucursal/ActualizarCaja";
    public readonly string GET_RETIROS_MES = "/api/Sucursal/TraerRetirosPorMes";
    public readonly string GET_RETIROS_DIA = "/api/Sucursal/TraerRetirosPorCajaYDia";
    public readonly string ALTA_RETIRO = "/api/Sucursal/IngresarRetiro";
    public readonly string GET_RETIROS_MES_CAJA = "/api/Sucursal/TraerRetirosPorMesYCaja";
    public readonly string GET_CARGOS = "/api/Cargo/TraerCargos";
    public readonly string GET_COLABORADORES = "/api/Colaborador/TraerColaboradores";
    public readonly string ALTA_COLABORADOR = "/api/Colaborador/AltaOModificarColaborador";
    public readonly string GET_CATEGORIAS = "/api/Categoria/TraerCategoriasConSubcategorias";
    public readonly string ALTA_CATEGORIA = "/api/Categoria/AltaOModificacionCategoria";
    public readonly string ALTA_SUBCATEGORIA = "/api/categoria/AltaOModificacionSubcategoria";
    public readonly string GET_MARCAS = "/api/Marca/TraerMarcas";
    public readonly string ALTA_MARCA = "/api/Marca/AltaOModificacion";
    public readonly string GET_MEDIDAS = "/api/Medida/TraerMedidas";
    public readonly string ALTA_MEDIDA = "/api/Medida/AltaOModificacion";
    public readonly string GET_ORIGENES = "/api/Origen/TraerOrigenes";
    public readonly string ALTA_ORIGEN = "/api/Origen/AltaOModificacion";
    public readonly string ALTA_NEGOCIO = "/api/Negocio/AltaNegocio";
    public readonly string OBTENER_ULTIMO_NEGOCIO = "/api/Negocio/ObtenerUltimoNegocio";
    public readonly string OBTENER_HISTORIAL_NEGOCIO = "/api/Negocio/ObtenerHistorialNegocio";
    public readonly string POST_CARGA_MASIVA_NEGOCIOS = "/api/Negocio/CargaMasivaNegocios";
    public readonly string GET_PLANILLA_NEGOCIOS = "/api/Negocio/GenerarPlantillaCargaMasivaNegocios";
    public readonly string POST_CARGA_NEGOCIO_FACTURA = "/api/Negocio/CargarNegocioFactura";
    public readonly string OBTENER_ULTIMOS_NEGOCIOS = "/api/Negocio/ObtenerUltimosNegocios";
    public readonly string OBTENER_ULTIMO_STOCK = "/api/Stock/ObtenerUltimoStockPorProductoYUbicacion";
    public readonly string ALTA_MODIFICAR_UBICACION_STOCK = "/api/Stock/AltaOModificarUbicacionStock";
    public readonly string TRAER_UBICACIONES_SUCURSAL = "/api/Stock/TraerUbicacionesPorSucursal";
    public readonly string AGREGAR_STOCK = "/api/Stock/AgregarStock";
    public readonly string TRAER_PRODUCTOS_NEGOCIO = "/api/Producto/TraerProductosNegocio";

    public readonly string ALTA_MODIFICACION_PRODUCTO = "/api/Producto/AltaOModificacionProducto";
    public readonly string PERMISO_ADMIN = "/api/Login/ValidarAdministrador";
    public readonly string LOGIN = "/api/Login/ColaboradorLogin";
    public readonly string GET_PLAZAS = "/api/Plaza/ListarPlazas";
    public readonly string ALTA_PLAZA = "/api/Plaza/AltaOModificacionPlaza";
    public readonly string GET_DOCUMENTOS = "/api/Documento/TraerDocumentosConListaItems";
    public readonly string ALTA_DOCUMENTO = "/api/Documento/CrearOModificarDocumento";
    public readonly string GET_DOCUMENTOS_DIA = "/api/Documento/TraerDocumentosDiaActual";
    public readonly string GET_DOCUMENTOS_SEMANA = "/api/Documento/TraerDocumentosSemanaActual";

    /// <summary>
    /// These routes are private, so only code inside this partial class can build requests with
    /// them.
    /// </summary>
    private readonly string ALTA_SERVICIO = "/api/Servicio/AltaOModificarServicio";
    private readonly string OBTENER_SERVICIOS = "/api/Servicio/TraerServiciosPorSucursal";
    private readonly string TRAER_TIPOSERVICIO = "/api/Servicio/TraerTodosLosTiposDeServicio";
    private readonly string ALTA_TIPOSERVICIO = "/api/Servicio/AltaOModificarTipoServicio";
    private readonly string GET_PLANILLA_PRODUCTOS = "/api/Producto/GenerarPlantillaCargaMasivaProductos";
    private readonly string CARGA_MASIVA_PRODUCTOS = "/api/Producto/CargaMasivaProductos";
    public readonly string GET_PROVEEDORES_POR_PRODUCTO = "/api/Proveedor/TraerProveedoresPorProducto";
    public readonly string ALTA_PAGO = "/api/Pago/RegistrarPagoYActualizarDocumento";
    public readonly string ANULAR_PAGO = "/api/Pago/AnularPago";

    /// <summary>
    /// Fetches the active service discounts for the branch id and refills
    /// DataManager.Instance.descuentosServicios. It is an iterator, so none of it runs until it is
    /// started with StartCoroutine.
    /// </summary>
    public IEnumerator ObtenerDescuentosServiciosPorSucursalAPI(int idSucursal)
    {

        string uri = DEFAULT_API + LISTA_DESCUENTOS_SERVICIOS_ACTIVOS;

        IdSucursalViewModel data = new IdSucursalViewModel() { IdSucursal = idSucursal };

        // Create a POST request
        UnityWebRequest request = CreateRequestData(uri, data: data); // Pasar los datos necesarios al método CreateRequestData
        // Control resumes here once the request finishes. The transfer result is not checked, so
        // after a network or HTTP failure the code goes on to parse whatever text the download
        // buffer holds.
        yield return request.SendWebRequest();

        string response = request.downloadHandler.text;

        try
        {
            // The cast assumes the reply's root is a JSON object. Any exception from parsing, the
            // cast or reading fields lands in the catch below, which shows a generic retry
            // message.
            JSONObject rta = (JSONObject)JSON.Parse(response);
            // A reply with success false stops here and the stored list keeps its previous
            // contents. A yield break inside the try still runs the finally, so the loading screen
            // is closed and the request disposed.
            if (!rta["success"].AsBool)
            {
                Modal.Raise(rta["error"]);
                yield break;
            }

            // The list is replaced, not appended to. If an element throws partway through, the
            // list holds only the elements read before it and the received event is not raised.
            DataManager.Instance.descuentosServicios.Clear();

            // Enumerating a SimpleJSON array yields key/value pairs, so each element node is taken
            // from Value.
            foreach (var descuentoNode in rta["objetoGenerico"].AsArray)
            {
                JSONNode singleDescuento = descuentoNode.Value;

                // These keys are snake_case, while the other fetches in this class read camelCase
                // keys.
                DescuentoServicioViewModel d = new DescuentoServicioViewModel()
                {
                    IdDescuentoServicio = singleDescuento["id_descuento_servicio"].AsInt,
                    IdDescuento = singleDescuento["id_descuento"].AsInt,
                    NombreDescuento = singleDescuento["nombre_descuento"],
                    PorcentajeDescuento = singleDescuento["porcentaje_descuento"].AsFloat,
                    FechaInicio = singleDescuento["fecha_inicio"].AsDateTime,
                    FechaTermino = singleDescuento["fecha_termino"].AsDateTime,
                    IdServicio = singleDescuento["id_servicio"].AsInt,
                    NombreServicio = singleDescuento["nombre_servicio"],
                    DescripcionServicio = singleDescuento["descripcion_servicio"]
                };

                DataManager.Instance.descuentosServicios.Add(d);
            }

            // Raised only after the whole array has been copied, so listeners always read a
            // complete list.
            DescuentosServiciosRecibidos.Raise();
        }
        catch (Exception)
        {
            // The yield break only ends the iterator; the finally below still runs.
            Modal.Raise("Error al obtener descuentos de servicios, por favor reintente la operacion.");
            yield break;
        }
        finally
        {
            // Runs on success, on the success-false exit and after exceptions. The request is
            // disposed here and must not be used once the coroutine ends.
            OffCargaScreen.Raise();
            request.Dispose();
        }
    
    }

    /// <summary>
    /// Runs the coroutine on this MonoBehaviour, so the fetch stops if this component's GameObject
    /// is deactivated or destroyed.
    /// </summary>
    public void ObtenerDescuentosActivosPorSucursal(int idSucursal)
    {
        StartCoroutine(ObtenerDescuentosActivosPorSucursalAPI(idSucursal));
    }

    /// <summary>
    /// Fetches the branch's discounts into DataManager.Instance.descuentosSucursal and raises
    /// DescuentosSucursalRecibidos. It reads an Estado flag for each entry but stores every entry;
    /// filtering by Estado is left to the reader, as AplicarDescuentoSucursal does.
    /// </summary>
    public IEnumerator ObtenerDescuentosActivosPorSucursalAPI(int idSucursal)
    {
        IdSucursalViewModel data = new IdSucursalViewModel() { IdSucursal = idSucursal };
        UnityWebRequest request = CreateRequestData(DEFAULT_API + LISTA_DESCUENTOS_SUCURSAL, data: data);
        yield return request.SendWebRequest();

        string response = request.downloadHandler.text;

        try
        {
            JSONObject rta = (JSONObject)JSON.Parse(response);
            if (!rta["success"].AsBool)
            {
                Modal.Raise(rta["error"]);
                yield break;
            }

            DataManager.Instance.descuentosSucursal.Clear();

            foreach (var descuentoNode in rta["objetoGenerico"].AsArray)
            {
                JSONNode singleDescuento = descuentoNode.Value;

                Descuento d = new Descuento()
                {
                    Id = singleDescuento["id"].AsInt,
                    NombreDescuento = singleDescuento["nombreDescuento"],
                    PorcentajeDescuento = singleDescuento["porcentajeDescuento"].AsFloat,
                    Estado = singleDescuento["estado"].AsBool
                };

                DataManager.Instance.descuentosSucursal.Add(d);
            }

            DescuentosSucursalRecibidos.Raise();
        }
        catch (Exception ex)
        {
            // Unlike the service fetches, this message includes the exception text.
            Modal.Raise("Error al obtener descuentos de la sucursal: " + ex.Message);
        }
        finally
        {
            OffCargaScreen.Raise();
            request.Dispose();
        }
    }

    public void ObtenerDescuentosActivosPorProductoYSucursal(int idProducto, int idSucursal)
    {
        StartCoroutine(ObtenerDescuentosActivosPorProductoYSucursalAPI(idProducto, idSucursal));
    }

    /// <summary>
    /// Fetches the active discounts for one product at one branch into
    /// descuentosProductosParticular. The request body carries both ids.
    /// </summary>
    public IEnumerator ObtenerDescuentosActivosPorProductoYSucursalAPI(int idProducto, int idSucursal)
    {
        string uri = DEFAULT_API + LISTA_DESCUENTOS_PRODUCTOS_ACTIVOS_PARTICULAR;

        DescuentoProductoSucursalViewModel data = new DescuentoProductoSucursalViewModel() { IdProducto = idProducto, IdSucursal = idSucursal };

        // Create a POST request
        UnityWebRequest request = CreateRequestData(uri, data: data); // Pasar los datos necesarios al método CreateRequestData
        yield return request.SendWebRequest();

        string response = request.downloadHandler.text;

        try
        {
            JSONObject rta = (JSONObject)JSON.Parse(response);
            if (!rta["success"].AsBool)
            {
                Modal.Raise(rta["error"]);
                yield break; // Nos salimos del método si no fue exitosa la operación.
            }

            DataManager.Instance.descuentosProductosParticular.Clear();

            foreach (var descuentoNode in rta["objetoGenerico"].AsArray)
            {
                JSONNode singleDescuento = descuentoNode.Value;

                // Besides the date range, each entry has a SinTermino bool and a FechaModificacion
                // date. The percentage is read from the key spelled procentajeDescuento exactly as
                // written.
                DescuentoActivoProductoViewModel d = new DescuentoActivoProductoViewModel()
                {
                    IdDescuentoProducto = singleDescuento["idDescuentoProducto"].AsInt,
                    IdDescuento = singleDescuento["idDescuento"].AsInt,
                    NombreDescuento = singleDescuento["nombreDescuento"],
                    PorcentajeDescuento = singleDescuento["procentajeDescuento"].AsFloat,
                    FechaInicio = singleDescuento["fechaInicio"].AsDateTime,
                    FechaTermino = singleDescuento["fechaTermino"].AsDateTime,
                    SinTermino = singleDescuento["sinTermino"].AsBool,
                    FechaModificacion = singleDescuento["fechaModificacion"].AsDateTime
                };

                DataManager.Instance.descuentosProductosParticular.Add(d);
            }

            DescuentosProductosParticularRecibidos.Raise();
        }
        catch (Exception ex)
        {
            Modal.Raise("Error al obtener descuentos activos por producto y sucursal: " + ex.Message);
            yield break; // Nos salimos del método si no fue exitosa la operación.
        }
        finally
        {
            OffCargaScreen.Raise();
            request.Dispose();
        }
    }

    public void ObtenerDescuentosActivosPorServicioYSucursal(int idServicio, int idSucursal)
    {
        StartCoroutine(ObtenerDescuentosActivosPorServicioYSucursalAPI(idServicio, idSucursal));
    }

    /// <summary>
    /// Follows the same flow as the product fetch, keyed by service id and filling
    /// descuentosServiciosParticular. Its failure message is generic and leaves out the exception
    /// text.
    /// </summary>
    public IEnumerator ObtenerDescuentosActivosPorServicioYSucursalAPI(int idServicio, int idSucursal)
    {
        string uri = DEFAULT_API + LISTA_DESCUENTOS_SERVICIOS_ACTIVOS_PARTICULAR;

        DescuentoServicioSucursalViewModel data = new DescuentoServicioSucursalViewModel() { IdServicio = idServicio, IdSucursal = idSucursal };

        // Create a POST request
        UnityWebRequest request = CreateRequestData(uri, data: data); // Pasar los datos necesarios al método CreateRequestData
        yield return request.SendWebRequest();

        string response = request.downloadHandler.text;

        try
        {
            JSONObject rta = (JSONObject)JSON.Parse(response);
            if (!rta["success"].AsBool)
            {
                Modal.Raise(rta["error"]);
                yield break; // Nos salimos del método si no fue exitosa la operación.
            }


            DataManager.Instance.descuentosServiciosParticular.Clear();

            foreach (var descuentoNode in rta["objetoGenerico"].AsArray)
            {
                JSONNode singleDescuento = descuentoNode.Value;

                DescuentoActivoServicioViewModel d = new DescuentoActivoServicioViewModel()
                {
                    IdDescuentoServicio = singleDescuento["idDescuentoServicio"].AsInt,
                    IdDescuento = singleDescuento["idDescuento"].AsInt,
                    NombreDescuento = singleDescuento["nombreDescuento"],
                    PorcentajeDescuento = singleDescuento["procentajeDescuento"].AsFloat,
                    FechaInicio = singleDescuento["fechaInicio"].AsDateTime,
                    FechaTermino = singleDescuento["fechaTermino"].AsDateTime,
                    SinTermino = singleDescuento["sinTermino"].AsBool,
                    FechaModificacion = singleDescuento["fechaModificacion"].AsDateTime
                };

                DataManager.Instance.descuentosServiciosParticular.Add(d);
            }

            DescuentosServiciosParticularRecibidos.Raise();
        }
        catch (Exception)
        {
            Modal.Raise("Error al obtener descuentos activos por servicio y sucursal, por favor reintente la operacion.");
            yield break; // Nos salimos del método si no fue exitosa la operación.
        }
        finally
        {
            OffCargaScreen.Raise();
            request.Dispose();
        }
    }

    /// <summary>
    /// Member names are sent as the HTTP method through ToString, so renaming a member changes the
    /// verb sent. The numeric values are not used in this code.
    /// </summary>
    public enum RequestType
    {
        GET = 0,
        POST = 1,
        PUT = 2,
        DELETE = 3
    }

    /// <summary>
    /// Builds an unsent request whose method comes from the enum name; for example,
    /// RequestType.POST becomes "POST". With data, the object is serialized by Json.NET without
    /// null members and uploaded as UTF-8. Without data there is no upload handler, but the JSON
    /// content type is still set. The response is buffered so downloadHandler.text can be read
    /// after sending. The caller owns the returned request and disposes it.
    /// </summary>
    private UnityWebRequest CreateRequestData(string path, RequestType type = RequestType.POST, object data = null)
    {
        var request = new UnityWebRequest(path, type.ToString());
        if (data != null)
        {
            var bodyRaw = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(data, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));
            // The logged JSON uses default settings, so it includes null members that the sent
            // body leaves out.
            Debug.Log(JsonConvert.SerializeObject(data));
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
        }
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");
        return request;
    }

    /// <summary>
    /// Thin wrapper over SetRequestHeader, which takes effect only if called before the request is
    /// sent.
    /// </summary>
    private void AttachHeader(UnityWebRequest request, string key, string value)
    {
        request.SetRequestHeader(key, value);
    }
    /// <summary>
    /// Returns a log line named after the last path segment of uri and also writes it to the Unity
    /// log; for example, ".../api/Cliente/TraerClientes" gives "TraerClientes". Connection and
    /// data-processing errors share one format, protocol errors get an HTTP prefix, and success
    /// includes the body. Any other result, such as a request still in progress, returns an empty
    /// string without logging. A uri ending in a slash gives an empty name.
    /// </summary>
    public string PrintResult(UnityWebRequest uwr, string uri)
    {
        string res = "";

        string[] urlNames = uri.Split('/');
        int nameIndex = urlNames.Length - 1;

        switch (uwr.result)
        {
            case UnityWebRequest.Result.ConnectionError:
            case UnityWebRequest.Result.DataProcessingError:
                res = urlNames[nameIndex] + ": Error: " + uwr.error;
                Debug.LogError(res);
                break;
            case UnityWebRequest.Result.ProtocolError:
                res = urlNames[nameIndex] + ": HTTP Error: " + uwr.error;
                Debug.LogError(res);
                break;
            case UnityWebRequest.Result.Success:
                res = urlNames[nameIndex] + ":\nReceived: " + uwr.downloadHandler.text;
                Debug.Log(res);
                break;
            default:
                break;
        }

        return res;
    }

    /// <summary>
    /// Request shape holding product and branch ids; Json.NET serializes the properties by name.
    /// </summary>
    public class IdProductoSucursalViewModel
    {
        public int IdProducto { get; set; }
        public int IdSucursal { get; set; }
    }

    public class IdProductoViewModel
    {
        public int IdProducto { get; set; }
    }
}
