/*
 * Handles the client's requests to the backend for customer credit, sold items with period totals,
 * voiding payments, daily and monthly collection totals, single payments, and work orders. Most
 * public methods only start a coroutine. Each coroutine builds a request model, sends it as a POST
 * through CreateRequestData, and parses the reply with SimpleJSON as an envelope with "success",
 * "error" and "objetoGenerico". On success it maps the payload into fields or lists on
 * DataManager.Instance and then raises an event, so listeners must read the shared DataManager
 * state only after that event fires. The OffCargaScreen event hides the loading screen, and the
 * Modal event shows a message.
 */
using System;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using SimpleJSON;
using Ookii.Dialogs;
using System.Windows.Forms;
using TMPro;
using ExcelDataReader;
using UnityEngine.SceneManagement;
using DatosWeb.Entidades;
public partial class ApiController : MonoBehaviour
{

    #region Credito API
    /// <summary>
    /// On success it stores the client returned by the service and raises
    /// RespuestaActualizarEstadoCreditoCliente. On any failure the shared client is left null.
    /// </summary>
    public IEnumerator ActualizarEstadoCreditoClienteAPI(int idCliente, bool poseeCredito, int idCajero, int idSucursal)
    {
        string uri = DEFAULT_API + ACTUALIZAR_ESTADO_CLIENTE;

        // The caller must start this coroutine itself, because this method is public and has no
        // wrapper that calls StartCoroutine.
        ActualizarEstadoCreditoClienteViewModel requestModel = new()
        {
            IdCliente = idCliente,
            PoseeCredito = poseeCredito,
            IdCajero = idCajero,
            IdSucursal = idSucursal
        };

        // The model is passed to CreateRequestData together with the POST type. Every routine in
        // this class builds its request this way.
        UnityWebRequest request = CreateRequestData(uri, RequestType.POST, requestModel);
        // The coroutine pauses here until the request finishes. Everything after this line runs on
        // a later frame.
        yield return request.SendWebRequest();

        // The body is read without checking request.result, so a transport failure is only caught
        // through the "success" check or the catch blocks below.
        string response = request.downloadHandler.text;
        DataManager.Instance.clienteConsultado = null;

        try
        {
            // The explicit cast throws if the root is not a JSON object. That exception is handled
            // by the outer catch with the "Error general" message.
            var jsonResult = (JSONObject)JSON.Parse(response);

            // On a backend failure the loading screen is hidden first, and then the backend's own
            // "error" text is shown unchanged.
            if (!jsonResult["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise(jsonResult["error"]);
                yield break;
            }

            // This inner try keeps mapping errors apart from envelope errors, so the modal can say
            // that the updated client could not be processed.
            try
            {
                // fecha_alta goes through DateTime.Parse with the current culture and must be
                // present. fecha_baja becomes null when it is empty or missing, and the other
                // fields are taken from the nodes directly.
                Cliente cliente = new()
                {
                    id = jsonResult["objetoGenerico"]["id"], // A veces backend y frontal nos pueden sorprender con la mayuscula y minúscula de los nombres de las keys
                    id_rut = jsonResult["objetoGenerico"]["id_rut"],
                    nombre = jsonResult["objetoGenerico"]["nombre"],
                    fecha_alta = DateTime.Parse(jsonResult["objetoGenerico"]["fecha_alta"]),
                    fecha_baja = string.IsNullOrEmpty(jsonResult["objetoGenerico"]["fecha_baja"])
                        ? null
                        : DateTime.Parse(jsonResult["objetoGenerico"]["fecha_baja"]),
                    estado = jsonResult["objetoGenerico"]["estado"].AsBool,
                    posee_credito = jsonResult["objetoGenerico"]["posee_credito"].AsBool,
                    id_credito = jsonResult["objetoGenerico"]["id_credito"],
                    id_tipoCliente = jsonResult["objetoGenerico"]["id_tipoCliente"],
                    email = jsonResult["objetoGenerico"]["email"],
                    telefono_principal = jsonResult["objetoGenerico"]["telefono_principal"],
                    id_direccion = jsonResult["objetoGenerico"]["id_direccion"],
                    id_contacto = jsonResult["objetoGenerico"]["id_contacto"]
                };

                // The client is stored before RespuestaActualizarEstadoCreditoCliente is raised,
                // so listeners of that event find it already set.
                DataManager.Instance.clienteConsultado = cliente;

                OffCargaScreen.Raise();
                RespuestaActualizarEstadoCreditoCliente.Raise();
                yield break;
            }
            catch (Exception parseEx)
            {
                Debug.Log("Error al deserializar cliente actualizado: " + parseEx);
                OffCargaScreen.Raise();
                Modal.Raise("Error al procesar cliente actualizado: " + parseEx.Message);
                yield break;
            }
        }
        catch (Exception ex)
        {
            OffCargaScreen.Raise();
            Modal.Raise("Error general: " + ex.Message);
        }
        finally
        {
            // In an iterator, a yield break inside the try still runs this finally block, so the
            // request is disposed on every exit path.
            request.Dispose();
        }
    }

    public void ConsultarCreditoPorRut(string rut)
    {
        // Returns at once. The result arrives later through
        // DataManager.Instance.CreditoClienteConsultado and the RespuestaCreditoCliente event.
        StartCoroutine(ConsultarCreditoPorRutAPI(rut));
    }
    private IEnumerator ConsultarCreditoPorRutAPI(string rut)
    {
        string creditoUri = DEFAULT_API + CONSULTAR_CREDITO_CLIENTE;
        ObtenerCreditoPorRutViewModel RequestModelBody = new() { RutPersona = rut };

        var creditoRequest = CreateRequestData(creditoUri, RequestType.POST, RequestModelBody);
        yield return creditoRequest.SendWebRequest();
        // Parsing happens before the try and without the JSONObject cast used by the other
        // routines. The result is kept as a plain JSONNode.
        var result = JSON.Parse(creditoRequest.downloadHandler.text);

        // Clearing the previous credit first means a failed lookup never leaves the last
        // customer's credit visible to listeners.
        DataManager.Instance.CreditoClienteConsultado = null;

        try
        {
            if (!result["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise(result["error"]);
                yield break;
            }

            var creditoData = result["objetoGenerico"];
            // A SimpleJSON node for a missing key or a JSON null compares equal to null. An empty
            // payload therefore shows "Crédito no encontrado" instead of failing later in the
            // mapping.
            if (creditoData == null)
            {
                OffCargaScreen.Raise();
                Modal.Raise("Crédito no encontrado");
                yield break;
            }

            // decimal.Parse and float.Parse read the service's numbers with the invariant culture;
            // DateTime.Parse uses the current culture for the dates. Empty optional
            // dates and an empty interez become null instead of throwing.
            CreditoCliente parsedCredito = new CreditoCliente
            {
                RutPersona = creditoData["rutPersona"],
                NombreCompleto = creditoData["nombreCompleto"],
                IdCliente = creditoData["idCliente"].AsInt,
                ClienteFechaAlta = DateTime.Parse(creditoData["clienteFechaAlta"]),
                ClienteFechaBaja = string.IsNullOrEmpty(creditoData["clienteFechaBaja"])
                    ? null : DateTime.Parse(creditoData["clienteFechaBaja"]),
                ClienteEstado = creditoData["clienteEstado"].AsBool,
                ClientePoseeCredito = creditoData["clientePoseeCredito"].AsBool,
                ClienteIdTipoCliente = creditoData["clienteIdTipoCliente"].AsInt,
                IdCredito = creditoData["idCredito"].AsInt,
                Cupo = decimal.Parse(creditoData["cupo"], CultureInfo.InvariantCulture),
                CupoUtilizado = decimal.Parse(creditoData["cupoUtilizado"], CultureInfo.InvariantCulture),
                VencimientoPeriodo = decimal.Parse(creditoData["vencimientoPeriodo"], CultureInfo.InvariantCulture),
                CreditoFechaAlta = string.IsNullOrEmpty(creditoData["creditoFechaAlta"])
                    ? null : DateTime.Parse(creditoData["creditoFechaAlta"]),
                CreditoFechaBaja = string.IsNullOrEmpty(creditoData["creditoFechaBaja"])
                    ? null : DateTime.Parse(creditoData["creditoFechaBaja"]),
                CreditoFechaModificacion = string.IsNullOrEmpty(creditoData["creditoFechaModificacion"])
                    ? null : DateTime.Parse(creditoData["creditoFechaModificacion"]),
                DiaPago = creditoData["diaPago"].AsInt,
                Interes = string.IsNullOrEmpty(creditoData["interez"]) ? null : float.Parse(creditoData["interez"], CultureInfo.InvariantCulture)
            };

            // The credit is stored before the loading screen is hidden and before
            // RespuestaCreditoCliente is raised. Listeners rely on that order.
            DataManager.Instance.CreditoClienteConsultado = parsedCredito;
            OffCargaScreen.Raise();
            RespuestaCreditoCliente.Raise();
        }
        catch (Exception ex)
        {
            Debug.Log("Error " + ex);
            OffCargaScreen.Raise();
            Modal.Raise("Error al procesar crédito: " + ex.Message);
        }
        finally
        {
            creditoRequest.Dispose();
        }
    }

    public void ConsultarHistorialCredito(int idCredito)
    {
        StartCoroutine(ConsultarHistorialCreditoRoutine(idCredito));
    }
    private IEnumerator ConsultarHistorialCreditoRoutine(int idCredito)
    {
        string historialUri = DEFAULT_API + CONSULTAR_HISTORIAL_CREDITO_CLIENTE;
        // This routine sends an anonymous object with a single IdCredito property as the body,
        // instead of a named view model.
        var historialRequestModel = new { IdCredito = idCredito };
        var historialRequest = CreateRequestData(historialUri, RequestType.POST, historialRequestModel);
        yield return historialRequest.SendWebRequest();
        var result = JSON.Parse(historialRequest.downloadHandler.text);

        // The list is cleared before the success check. A backend failure therefore leaves
        // HistorialCredito empty, not holding the previous credit's movements.
        DataManager.Instance.HistorialCredito.Clear();

        try
        {
            if (!result["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise(result["error"]);
                yield break;
            }

            var historialArray = result["objetoGenerico"].AsArray;
            // If any item fails to parse, the exception leaves the loop, and the items already
            // added stay in HistorialCredito.
            foreach (var item in historialArray)
            {
                var trx = (JSONNode)item;

                // Monto uses the invariant culture, so "1500.50" becomes 1500.50m on any machine
                // locale, while Fecha uses the current culture. The branch key is read as
                // "idsucursal" in lower case. An empty idDocumento or comentario becomes null.
                HistorialCreditoResult convert = new()
                {
                    Id = trx["id"].AsInt,
                    Fecha = DateTime.Parse(trx["fecha"]),
                    Monto = decimal.Parse(trx["monto"], CultureInfo.InvariantCulture),
                    IdTipoMovimiento = trx["idTipoMovimiento"].AsInt,
                    TipoMovimientoNombre = trx["tipoMovimientoNombre"],
                    IdCredito = trx["idCredito"].AsInt,
                    IdCajero = trx["idCajero"].AsInt,
                    CajeroNombre = trx["cajeroNombre"],
                    IdSucursal = trx["idsucursal"].AsInt,
                    SucursalNombre = trx["sucursalNombre"],
                    IdDocumento = string.IsNullOrEmpty(trx["idDocumento"]) ? null : trx["idDocumento"].AsInt,
                    Comentario = string.IsNullOrEmpty(trx["comentario"]) ? null : trx["comentario"]
                };

                DataManager.Instance.HistorialCredito.Add(convert);
            }

            // Here the response event is raised before the loading screen is hidden, which is the
            // reverse of the credit routines above.
            RespuestaHistorialCredito.Raise();
            OffCargaScreen.Raise();
        }
        catch (Exception ex)
        {
            Debug.Log("Error al procesar historial: " + ex);
            OffCargaScreen.Raise();
            Modal.Raise("Error al procesar historial: " + ex.Message);
        }
        finally
        {
            historialRequest.Dispose();
        }
    }

    public void UsarCupoCredito(UsarCupoCreditoViewModel model)
    {
        StartCoroutine(UsarCupoCreditoAPI(model));
    }

    private IEnumerator UsarCupoCreditoAPI(UsarCupoCreditoViewModel model)
    {
        string uri = DEFAULT_API + USAR_CUPO_CREDITO;
        var request = CreateRequestData(uri, RequestType.POST, model);
        yield return request.SendWebRequest();
        // The request and its uri are passed to PrintResult before the body is read.
        PrintResult(request, uri);
        string response = request.downloadHandler.text;

        try
        {
            JSONObject jsonResult = (JSONObject)JSON.Parse(response);

            // A failed use of the quota only shows the backend's error. No DataManager state is
            // touched in this routine, whether it succeeds or fails.
            if (!jsonResult["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise(jsonResult["error"]);
                yield break;
            }

            OffCargaScreen.Raise();
            // On success the backend's "mensaje" is shown first, and then RespuestaUsarCupoCredito
            // lets listeners refresh whatever depends on the quota.
            Modal.Raise(jsonResult["mensaje"]);
            RespuestaUsarCupoCredito.Raise();
        }
        catch (Exception ex)
        {
            Debug.Log("Error al usar cupo de crédito: " + ex);
            OffCargaScreen.Raise();
            Modal.Raise("Error al usar cupo: " + ex.Message);
        }
        finally
        {
            request.Dispose();
        }
    }

    #endregion

    #region Items vendidos con totales API
    public void ObtenerItemsVendidosConTotales(DateTime fechaInicio, DateTime fechaFin, int idSucursal)
    {
        StartCoroutine(ObtenerItemsVendidosConTotalesAPI(fechaInicio, fechaFin, idSucursal));
    }

    private IEnumerator ObtenerItemsVendidosConTotalesAPI(DateTime fechaInicio, DateTime fechaFin, int idSucursal)
    {
        // The date range and the branch are sent as they are. The whole range filtering is done by
        // the backend.
        var ItemsVendidosConTotalesRequestModel = new ItemsVendidosRequestViewModel()
        {
            FechaInicio = fechaInicio,
            FechaFin = fechaFin,
            IdSucursal = idSucursal
        };

        string uri = DEFAULT_API + GET_ITEMS_VENDIDOS_CON_TOTALES;

        UnityWebRequest request = CreateRequestData(uri, RequestType.POST, ItemsVendidosConTotalesRequestModel);
        yield return request.SendWebRequest();

        string response = request.downloadHandler.text;
        try
        {
            JSONObject jsonResult = (JSONObject)JSON.Parse(response);
            // Because the loading screen is hidden in the finally block, this early yield break
            // still hides it, unlike the credit routines, which hide it on each branch.
            if (!jsonResult["success"].AsBool)
            {
                Modal.Raise(jsonResult["error"]);
                yield break;
            }

            // La respuesta es un objeto con las claves "itemsVendidos" y "totalesPeriodo".
            JSONNode data = jsonResult["objetoGenerico"];

            // Extraer el arreglo de ítems vendidos.
            JSONArray itemsArray = data["itemsVendidos"].AsArray;

            // Extraer el objeto de totales del período.
            JSONNode totalesNode = data["totalesPeriodo"];

            // Limpiar la lista previa de ítems vendidos en el DataManager y llenarla con datos mapeados.
            DataManager.Instance.itemsVendidos.Clear();
            // The list is cleared only after the success check, so a backend failure keeps the
            // previous items. A parse error partway through leaves a partial list and leaves
            // totalesPeriodo unchanged.
            foreach (JSONNode node in itemsArray)
            {
                var itemVendido = ConvertirJSONAItemVendido(node);
                DataManager.Instance.itemsVendidos.Add(itemVendido);
            }

            // Asignar los totales del período extraídos.
            DataManager.Instance.totalesPeriodo = new TotalesPeriodoViewModel
            {
                TotalDescuentosPeriodo = totalesNode["totalDescuentosPeriodo"].AsDecimal,
                TotalVendidoPeriodo = totalesNode["totalVendidoPeriodo"].AsDecimal,
                TotalNetoPeriodo = totalesNode["totalNetoPeriodo"].AsDecimal,
                TotalIVAPeriodo = totalesNode["totalIVAPeriodo"].AsDecimal
            };

            // The event fires only after both itemsVendidos and totalesPeriodo are set, so
            // listeners see a matching pair.
            ItemsVendidosConTotalesRecibidos.Raise();
        }
        catch (Exception ex)
        {
            Modal.Raise("Error en ObtenerItemsVendidosConTotalesAPI: " + ex.Message);
        }
        finally
        {
            request.Dispose();
            OffCargaScreen.Raise();
        }
    }

    #endregion
    #region Anular pago API

    /// <summary>
    /// Llama a /api/Pago/AnularPago
    /// </summary>
    public void AnularPago(int numeroDocumento, string comentarioAnulacion)
    {
        StartCoroutine(AnularPagoAPI(numeroDocumento, comentarioAnulacion));
    }

    private IEnumerator AnularPagoAPI(int numeroDocumento, string comentarioAnulacion)
    {
        string uri = DEFAULT_API + ANULAR_PAGO;

        var anularReq = new AnularPagoViewModel()
        {
            NumeroDocumento = numeroDocumento,
            ComentarioAnulacion = comentarioAnulacion
        };

        // The body carries the document number and the voiding comment. The payment itself is
        // identified only by NumeroDocumento.
        var webRequest = CreateRequestData(uri, RequestType.POST, anularReq);
        yield return webRequest.SendWebRequest();

        string response = webRequest.downloadHandler.text;

        try
        {
            JSONObject jsonResult = (JSONObject)JSON.Parse(response);
            // A failure shows the backend error. AnulacionExitosa is raised only on success, after
            // the confirmation modal.
            if (!jsonResult["success"].AsBool)
            {
                Modal.Raise(jsonResult["error"]);
                yield break;
            }

            // Aquí el .NET devuelve { mensaje: "..."} o error
            Modal.Raise((string)jsonResult["mensaje"] ?? "Pago anulado con éxito.");

            // Señal de éxito
            AnulacionExitosa.Raise();
        }
        catch (Exception ex)
        {
            Modal.Raise("Error en AnularPagoAPI: " + ex.Message);
        }
        finally
        {
            // Disposing and hiding the loading screen here covers the success path, the
            // backend-failure path and the exception path alike.
            webRequest.Dispose();
            OffCargaScreen.Raise();
        }
    }

    #endregion

    #region Importes Recibidos API por Caja

    public void ObtenerTotalesRecaudadosPorDiaYCaja(int idSucursal, int? mes, int? anio, int? idCaja)
    {
        StartCoroutine(ObtenerTotalesRecaudadosPorDiaYCajaAPI(idSucursal, mes, anio, idCaja));
    }

    /// <summary>
    /// Month, year and cash register are nullable and are passed into the request body as they are.
    /// This routine does not choose any default for them.
    /// </summary>
    private IEnumerator ObtenerTotalesRecaudadosPorDiaYCajaAPI(
        int idSucursal,
        int? mes,
        int? anio,
        int? idCaja
    )
    {
        string TOTALES_DIA = DEFAULT_API + TRAER_IMPORTESDELMES_CAJA;

        var requestBody = new TotalesRecaudadosPorDiaYCajaRequest
        {
            IdSucursal = idSucursal,
            Mes = mes,
            Anio = anio,
            IdCaja = idCaja
        };

        var webRequest = CreateRequestData(TOTALES_DIA, RequestType.POST, requestBody);
        yield return webRequest.SendWebRequest();
        string response = webRequest.downloadHandler.text;

        try
        {
            JSONObject jsonResult = (JSONObject)JSON.Parse(response);

            if (!jsonResult["success"].AsBool)
            {
                Modal.Raise(jsonResult["error"]);
                yield break;
            }

            // El backend retorna un array de TotalesRecaudadosPorDiaViewModel
            var data = jsonResult["objetoGenerico"];
            // This shares ConvertirJSONATotalesPorDia, the importesDelMesPorDia field and the
            // listaRecaudacionesDelMesRecibida event with ObtenerTotalesRecaudadosPorDiaAPI.
            // Listeners cannot tell which of the two queries filled the list.
            var totalesList = ConvertirJSONATotalesPorDia(data);
            DataManager.Instance.importesDelMesPorDia = totalesList;
            listaRecaudacionesDelMesRecibida.Raise();
        }
        catch (Exception ex)
        {
            Modal.Raise("Error en ObtenerTotalesRecaudadosPorDiaYCajaAPI: " + ex.Message);
        }
        finally
        {
            webRequest.Dispose();
            OffCargaScreen.Raise();
        }
    }




    #endregion

    #region Pagos API

    /// <summary>
    /// Obtiene un Pago según su IdDocumento.
    /// </summary>
    public void ObtenerPagoPorIdDocumento(int idDocumento)
    {
        StartCoroutine(ObtenerPagoPorIdDocumentoAPI(idDocumento));
    }

    /// <summary>
    /// This stores the payment in DataManager.Instance.pagoConsultado and only shows a modal. It
    /// raises no response event, so screens must react to the modal or read the field later.
    /// </summary>
    private IEnumerator ObtenerPagoPorIdDocumentoAPI(int idDocumento)
    {
        string obtenerPagoEndpoint = DEFAULT_API + GET_PAGO;
        var requestBody = new IdDocumentoViewModel { IdDocumento = idDocumento };
        var pagoRequest = CreateRequestData(obtenerPagoEndpoint, RequestType.POST, requestBody);
        yield return pagoRequest.SendWebRequest();

        string response = pagoRequest.downloadHandler.text;

        try
        {
            var jsonResult = (JSONObject)JSON.Parse(response);
            if (!jsonResult["success"].AsBool)
            {
                Modal.Raise(jsonResult["error"]);
                yield break;
            }

            var pago = ConvertirJSONAPago(jsonResult["objetoGenerico"]);
            DataManager.Instance.pagoConsultado = pago;
            Modal.Raise("Pago obtenido con éxito.");
        }
        catch (Exception ex)
        {
            Modal.Raise("Error en ObtenerPagoPorIdDocumentoAPI: " + ex.Message);
        }
        finally
        {
            pagoRequest.Dispose();
            OffCargaScreen.Raise();
        }
    }

    /// <summary>
    /// Convierte un JSON a un objeto Pago.
    /// </summary>
    private Pago ConvertirJSONAPago(JSONNode data)
    {
        // Keys are looked up with the exact spellings below, which mix snake case and capitals. If
        // fecha_modificacion is missing or unparsable, DateTime.Parse throws and the whole
        // conversion fails in the caller's catch.
        return new Pago
        {
            Id = data["id"].AsInt,
            IdDocumento = data["id_documento"].AsInt,
            IdColaborador = data["id_colaborador"].AsInt,
            IdSucursal = data["id_sucursal"].AsInt,
            IdCaja = data["id_caja"].AsInt,
            IdListaItem = data["id_ListaItem"].AsInt,
            IdEstadoPago = data["id_estado_pago"].AsInt,
            FechaModificacion = DateTime.Parse(data["fecha_modificacion"]),
            TotalPagado = data["total_Pagado"].AsDecimal,
        };
    }

    /// <summary>
    /// Realiza un pago y actualiza el documento asociado.
    /// </summary>
    public void RegistrarPagoYActualizarDocumento(PagoViewModel pagoViewModel)
    {
        StartCoroutine(RegistrarPagoYActualizarDocumentoAPI(pagoViewModel));
    }

    private IEnumerator RegistrarPagoYActualizarDocumentoAPI(PagoViewModel pagoViewModel)
    {
        string registrarPagoEndpoint = DEFAULT_API + ALTA_PAGO;
        // The caller's PagoViewModel is sent unchanged. This routine adds no fields to it.
        var pagoRequest = CreateRequestData(registrarPagoEndpoint, RequestType.POST, pagoViewModel);
        yield return pagoRequest.SendWebRequest();

        string pagoResponse = pagoRequest.downloadHandler.text;

        try
        {
            var jsonResult = (JSONObject)JSON.Parse(pagoResponse);
            if (!jsonResult["success"].AsBool)
            {
                Modal.Raise(jsonResult["error"]);
                yield break;
            }

            // The backend answers a registered payment with the updated document, not with the
            // payment.
            var documentoActualizado = ConvertirJSONADocumento(jsonResult["objetoGenerico"]);
            DataManager.Instance.documentoConsultado = documentoActualizado;
            // Both the consulted document and the print document are set from one conversion, so
            // printing uses the state returned by this payment.
            DataManager.Instance.documentoParaImpresion = documentoActualizado;

            Modal.Raise("Pago registrado y documento actualizado con éxito.");
            // PagoExitoso is raised after the confirmation modal and only when the document was
            // mapped and stored.
            PagoExitoso.Raise();
        }
        catch (Exception ex)
        {
            Modal.Raise("Error en RegistrarPagoYActualizarDocumentoAPI: " + ex.Message);
        }
        finally
        {
            pagoRequest.Dispose();
            OffCargaScreen.Raise();
        }
    }


    #endregion

    #region Importes Recibidos API

    public void ObtenerTotalesRecaudadosPorDia(int idSucursal, int mes, int anio)
    {
        StartCoroutine(ObtenerTotalesRecaudadosPorDiaAPI(idSucursal, mes, anio));
    }

    /// <summary>
    /// Unlike the per-register version, month and year are required here, and the body type is
    /// TotalesRecaudadosPorMesRequest.
    /// </summary>
    private IEnumerator ObtenerTotalesRecaudadosPorDiaAPI(int idSucursal, int mes, int anio)
    {
        var requestBody = new TotalesRecaudadosPorMesRequest
        {
            IdSucursal = idSucursal,
            Mes = mes,
            Anio = anio
        };

        string uri = DEFAULT_API + TRAER_IMPORTESDELMES;
        var totalesRequest = CreateRequestData(uri, RequestType.POST, requestBody);
        yield return totalesRequest.SendWebRequest();
        string response = totalesRequest.downloadHandler.text;

        try
        {
            var jsonResult = (JSONObject)JSON.Parse(response);
            if (!jsonResult["success"].AsBool)
            {
                Modal.Raise(jsonResult["error"]);
            }
            else
            {
                var totalesList = ConvertirJSONATotalesPorDia(jsonResult["objetoGenerico"]);
                DataManager.Instance.importesDelMesPorDia = totalesList;
                listaRecaudacionesDelMesRecibida.Raise();
            }
            // The loading screen is hidden in the try after both branches and again in the catch,
            // not in finally. Each path still hides it once.
            OffCargaScreen.Raise();
        }
        catch (Exception ex)
        {
            Modal.Raise("Error en ObtenerTotalesRecaudadosPorDiaAPI: " + ex.Message);
            OffCargaScreen.Raise();
        }
        finally
        {
            totalesRequest.Dispose();
        }
    }



    public void ObtenerPagosPorCajaYDia(int idCaja, DateTime fecha)
    {
        StartCoroutine(ObtenerPagosPorCajaYDiaAPI(idCaja, fecha));
    }

    /// <summary>
    /// The day's payments go to DataManager.Instance.importesDelDia, separate from the monthly
    /// list, and then ListaRecaudacionDiariaRecibida is raised.
    /// </summary>
    private IEnumerator ObtenerPagosPorCajaYDiaAPI(int idCaja, DateTime fecha)
    {
        string RECAUDACIONES_DIA_CAJA = DEFAULT_API + TRAER_PAGOS_DIA;
        var requestBody = new PagosPorCajaYDiaRequest
        {
            IdCaja = idCaja,
            Fecha = fecha
        };

        var pagosRequest = CreateRequestData(RECAUDACIONES_DIA_CAJA, RequestType.POST, requestBody);
        yield return pagosRequest.SendWebRequest();
        string response = pagosRequest.downloadHandler.text;

        try
        {
            var jsonResult = (JSONObject)JSON.Parse(response);
            if (!jsonResult["success"].AsBool)
            {
                Modal.Raise(jsonResult["error"]);
            }
            else
            {
                // ConvertirJSONAPagosPorCajaYDia maps every element of the payload array into the
                // list stored next.
                var pagosList = ConvertirJSONAPagosPorCajaYDia(jsonResult["objetoGenerico"]);
                DataManager.Instance.importesDelDia = pagosList;
                ListaRecaudacionDiariaRecibida.Raise();
            }
            OffCargaScreen.Raise();
        }
        catch (Exception ex)
        {
            Modal.Raise("Error en ObtenerPagosPorCajaYDiaAPI: " + ex.Message);
            OffCargaScreen.Raise();
        }
        finally
        {
            pagosRequest.Dispose();
        }
    }

    #region Convertir JSON a Pago

    /// <summary>
    /// Returns one entry per array element, in the backend's order, and an empty list for an empty
    /// array. Amounts are copied without checks: totalRecaudado 1200 with efectivo 700 and
    /// tarjetaDebito 500 is stored exactly so, and the parts are never summed or compared.
    /// </summary>
    private List<TotalesRecaudadosPorDiaViewModel> ConvertirJSONATotalesPorDia(JSONNode data)
    {
        var result = new List<TotalesRecaudadosPorDiaViewModel>();
        foreach (JSONNode node in data.AsArray)
        {
            result.Add(new TotalesRecaudadosPorDiaViewModel
            {
                Fecha = DateTime.Parse(node["fecha"]),
                TotalRecaudado = node["totalRecaudado"].AsDecimal,
                Efectivo = node["efectivo"].AsDecimal,
                TarjetaCredito = node["tarjetaCredito"].AsDecimal,
                TarjetaDebito = node["tarjetaDebito"].AsDecimal,
                TransferenciaBancaria = node["transferenciaBancaria"].AsDecimal,
                Cheque = node["cheque"].AsDecimal,
                CuentaCorriente = node["cuentaCorriente"].AsDecimal
            });
        }
        return result;
    }

    /// <summary>
    /// Text fields that are missing or JSON null become string.Empty through the null checks. The
    /// numeric fields are converted with AsInt and AsDecimal directly, and fechaHoraPago must parse
    /// or the whole list fails.
    /// </summary>
    private List<PagosPorCajaYDiaViewModel> ConvertirJSONAPagosPorCajaYDia(JSONNode data)
    {
        var result = new List<PagosPorCajaYDiaViewModel>();
        foreach (JSONNode node in data.AsArray)
        {
            result.Add(new PagosPorCajaYDiaViewModel
            {
                FechaHoraPago = DateTime.Parse(node["fechaHoraPago"]),
                TotalPagado = node["totalPagado"].AsDecimal,
                IdDocumento = node["idDocumento"].AsInt,

                IdSucursal = node["idSucursal"].AsInt,
                IdColaborador = node["idColaborador"].AsInt,

                RutReceptor = node["rutReceptor"] != null ? node["rutReceptor"].Value : string.Empty,
                NombreReceptor = node["nombreReceptor"] != null ? node["nombreReceptor"].Value : string.Empty,
                IdTipoCliente = node["idTipoCliente"].AsInt,

                Efectivo = node["efectivo"].AsDecimal,
                TarjetaCredito = node["tarjetaCredito"].AsDecimal,
                TarjetaDebito = node["tarjetaDebito"].AsDecimal,
                TransferenciaBancaria = node["transferenciaBancaria"].AsDecimal,
                Cheque = node["cheque"].AsDecimal,
                CuentaCorriente = node["cuentaCorriente"].AsDecimal,
                NumerosComprobante = node["numerosComprobante"] != null ? node["numerosComprobante"].Value : string.Empty
            });
        }
        return result;
    }


    #endregion


    #endregion



    // =============================================
    //   ÓRDENES DE TRABAJO
    // =============================================

    #region Consultar orden por ID

    public void ObtenerOTPorId(int idOrdenTrabajo)
    {
        StartCoroutine(ObtenerOTPorIdAPI(idOrdenTrabajo));
    }

    private IEnumerator ObtenerOTPorIdAPI(int idOrdenTrabajo)
    {
        // The work order is requested by id only. The reply is mapped by ConvertirJSONAOrden.
        string OBTENER_ORDEN_ENDPOINT = DEFAULT_API + TRAER_OT_ID;
        var requestBody = new IdOrdenTrabajoViewModel
        {
            IdOrdenTrabajo = idOrdenTrabajo
        };

        var ordenRequest = CreateRequestData(OBTENER_ORDEN_ENDPOINT, RequestType.POST, requestBody);
        yield return ordenRequest.SendWebRequest();
        string response = ordenRequest.downloadHandler.text;

        try
        {
            var jsonResult = (JSONObject)JSON.Parse(response);
            if (!jsonResult["success"].AsBool)
            {
                Modal.Raise(jsonResult["error"]);
            }
            else
            {
                var data = jsonResult["objetoGenerico"];
                var ordenConsultada = ConvertirJSONAOrden(data);

                // The order is stored before the confirmation modal and before OrdenRecibida, so
                // listeners of that event can read ordenConsultada.
                DataManager.Instance.ordenConsultada = ordenConsultada;
                Modal.Raise("Orden de Trabajo obtenida exitosamente.");
                OrdenRecibida.Raise();
            }
            OffCargaScreen.Raise();
        }
        catch (Exception e)
        {
            Modal.Raise("Error: " + e.Message);
            OffCargaScreen.Raise();
        }
        finally
        {
            // Liberar recursos del request
            ordenRequest.Dispose();
        }
    }

    #endregion

    #region Alta o modificación de Orden de Trabajo

    public void CrearOModificarOrdenDeTrabajo(AltaOrdenDeTrabajoViewModel ordenDeTrabajo)
    {
        StartCoroutine(CrearOModificarOrdenDeTrabajoAPI(ordenDeTrabajo));
    }

    /// <summary>
    /// Creating and modifying use the same endpoint. The view model sent decides which one happens,
    /// and this routine treats both the same way.
    /// </summary>
    private IEnumerator CrearOModificarOrdenDeTrabajoAPI(AltaOrdenDeTrabajoViewModel ordenDeTrabajo)
    {
        string POST_OT_ENDPOINT = DEFAULT_API + ALTA_OT;
        var ordenRequest = CreateRequestData(POST_OT_ENDPOINT, RequestType.POST, ordenDeTrabajo);
        yield return ordenRequest.SendWebRequest();

        string response = ordenRequest.downloadHandler.text;

        try
        {
            JSONObject jsonResult = (JSONObject)JSON.Parse(response);
            if (!jsonResult["success"].AsBool)
            {
                Modal.Raise(jsonResult["error"]);
            }
            else
            {
                var data = jsonResult["objetoGenerico"];
                OrdenDeTrabajo ordenConsultada = ConvertirJSONAOrden(data);  // Asumimos que devuelve la orden creada/modificada

                // The saved order replaces ordenConsultada, so screens that show the consulted
                // order display what the backend returned after saving.
                DataManager.Instance.ordenConsultada = ordenConsultada;
                Modal.Raise("Orden de trabajo Guardada.");
                OrdenModificacionOAltaExitoso.Raise();
            }
            OffCargaScreen.Raise();
        }
        catch (Exception e)
        {
            Modal.Raise("Error: " + e.Message);
            OffCargaScreen.Raise();
        }
        finally
        {
            OffCargaScreen.Raise();
            // Liberar recursos
            ordenRequest.Dispose();
        }
    }


    #endregion

    #region Consultar Ordenes por Rangos

    public void ObtenerOrdenesDiaActual(int idSucursal)
    {
        // Each of these wrappers only starts its coroutine and returns at once. The range is
        // chosen by which wrapper is called, and the branch id is the only argument.
        StartCoroutine(ObtenerOrdenesDiaActualAPI(idSucursal));
    }

    public void ObtenerOrdenesSemanaActual(int idSucursal)
    {
        StartCoroutine(ObtenerOrdenesSemanaActualAPI(idSucursal));
    }

    public void ObtenerTodasLasOrdenes(int idSucursal)
    {
        StartCoroutine(ObtenerTodasLasOrdenesAPI(idSucursal));
    }

    #endregion
}
