/*
 * Sends deposit, petty-cash and credit-payment requests to the backend and loads the replies into
 * DataManager.Instance collections for the UI. Each public method only starts a coroutine. The
 * coroutine POSTs a model through CreateRequestData to DEFAULT_API plus an endpoint constant,
 * waits for the reply and parses the body with SimpleJSON. A false "success" flag hides the
 * loading screen through OffCargaScreen and shows the server's "error" text in Modal. Otherwise
 * the "objetoGenerico" payload is mapped into typed records, a matching Respuesta event is raised
 * and the loading screen is hidden. A parse or conversion exception is logged and shown in Modal
 * instead, and each return path disposes the request.
 */
using System;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using SimpleJSON;
using UnityEngine.UIElements;

public partial class ApiController : MonoBehaviour {

    // ================================================================
    // DEPOSITOS / CUENTAS
    // ================================================================

    private IEnumerator GuardarDepositoAPI(GuardarDepositoViewModel model)
    {
        // Saves one deposit by posting the model. On success it parses the deposit record returned
        // in objetoGenerico, raises RespuestaGuardarDeposito, closes the loader and shows the
        // server's optional message.
        var url = DEFAULT_API + GUARDAR_DEPOSITO;
        UnityWebRequest request = CreateRequestData(url, RequestType.POST, model);
        // The coroutine resumes here once the request has finished. The body is then read whatever
        // the HTTP outcome was, so a transport failure shows up as a parsing error in the catch
        // block.
        yield return request.SendWebRequest();

        string response = request.downloadHandler.text;
        try
        {
            // A body that is not a JSON object makes this cast, or the indexing right after it,
            // throw. That sends control to the catch block instead of the server-error branch.
            var res = (SimpleJSON.JSONObject)JSON.Parse(response);

            // SimpleJSON reads a missing "success" key as false, so a reply without the flag is
            // handled as a server error and its "error" text is shown.
            if (!res["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise(res["error"]);
                // Dispose is needed here because yield break skips the Dispose call at the end of
                // the method.
                request.Dispose();
                yield break;
            }

            var data = res["objetoGenerico"];
            // In SimpleJSON a missing key compares equal to null, so this skips the record mapping
            // when the server sends no payload.
            if (data != null)
            {
                // Each field is read from the snake_case key and falls back to the PascalCase key
                // when that one is empty. For example, {"Monto":"1500.50"} gives Monto 1500.50m. A
                // malformed date or amount throws here, so RespuestaGuardarDeposito is not raised
                // even though the server reported success.
                var dep = new Deposito
                {
                    Id = data["id"].AsInt,
                    Cuenta = string.IsNullOrEmpty(data["cuenta"]) ? data["Cuenta"] : data["cuenta"],
                    FechaModificacion = DateTime.Parse(string.IsNullOrEmpty(data["fecha_modificacion"]) ? data["FechaModificacion"] : data["fecha_modificacion"]),
                    FechaIni = (!string.IsNullOrEmpty(data["fecha_ini"]) || !string.IsNullOrEmpty(data["FechaIni"])) ? (DateTime?)DateTime.Parse(string.IsNullOrEmpty(data["fecha_ini"]) ? data["FechaIni"] : data["fecha_ini"]) : null,
                    FechaTer = (!string.IsNullOrEmpty(data["fecha_ter"]) || !string.IsNullOrEmpty(data["FechaTer"])) ? (DateTime?)DateTime.Parse(string.IsNullOrEmpty(data["fecha_ter"]) ? data["FechaTer"] : data["fecha_ter"]) : null,
                    NumeroDocumento = data["numero_documento"].AsInt,
                    Monto = decimal.Parse(string.IsNullOrEmpty(data["monto"]) ? data["Monto"] : data["monto"], CultureInfo.InvariantCulture),
                    IdSucursal = data["id_sucursal"].AsInt,
                    FechaDeposito = DateTime.Parse(string.IsNullOrEmpty(data["fecha_deposito"]) ? data["FechaDeposito"] : data["fecha_deposito"]),
                };
            }

            // The response event fires before the loading screen closes. The same order is used by
            // the other deposit and caja chica handlers.
            RespuestaGuardarDeposito.Raise();
            OffCargaScreen.Raise();

            // An absent or empty "mensaje" shows no modal here. The caja chica handlers, by
            // contrast, pass the message to Modal without checking it.
            if (!string.IsNullOrEmpty(res["mensaje"]))
                Modal.Raise(res["mensaje"]);
        }
        catch (Exception ex)
        {
            // The log gets the full exception with its stack trace, while the user sees only its
            // message.
            Debug.Log("Error GuardarDepositoAPI: " + ex);
            OffCargaScreen.Raise();
            Modal.Raise("Error al guardar depósito: " + ex.Message);
        }

        // Reached after both the success path and the catch block. The early-failure branch
        // disposes the request on its own before leaving.
        request.Dispose();
    }

    public void ObtenerDepositosPorSucursalYRango(ObtenerDepositosRangoViewModel filtro)
    {
        // Starts the query as a coroutine, so the caller returns at once. The results arrive later
        // through DataManager.Instance.Depositos and RespuestaObtenerDepositos.
        StartCoroutine(ObtenerDepositosPorSucursalYRangoAPI(filtro));
    }

    private IEnumerator ObtenerDepositosPorSucursalYRangoAPI(ObtenerDepositosRangoViewModel filtro)
    {
        var url = DEFAULT_API + OBTENER_DEPOSITOS_SUCURSAL_RANGO;
        UnityWebRequest request = CreateRequestData(url, RequestType.POST, filtro);
        yield return request.SendWebRequest();

        string response = request.downloadHandler.text;
        try
        {
            var res = (SimpleJSON.JSONObject)JSON.Parse(response);

            if (!res["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise(res["error"]);
                request.Dispose();
                yield break;
            }

            var data = res["objetoGenerico"];
            // A missing or non-array payload empties Depositos, so rows from an earlier range are
            // not left behind. It then reports no results and does not raise
            // RespuestaObtenerDepositos. An empty array passes this check instead: the list stays
            // empty, the event is raised and no modal appears.
            if (data == null || !data.IsArray)
            {
                DataManager.Instance.Depositos.Clear();
                OffCargaScreen.Raise();
                Modal.Raise("Sin resultados de depósitos.");
                request.Dispose();
                yield break;
            }

            // The list is cleared before it is filled. If one entry fails to parse, the list keeps
            // only the entries before it and the catch block runs without raising the event.
            DataManager.Instance.Depositos.Clear();
            foreach (var it in data.AsArray)
            {
                var d = it.Value;
                // Uses the same snake_case-first key fallback as the save path. FechaIni and
                // FechaTer stay null only when both spellings are empty. Dates go through
                // DateTime.Parse with the device's current culture, while amounts use
                // InvariantCulture, so "1234.56" reads as 1234.56 even on devices that use a comma
                // as the decimal separator.
                var dep = new Deposito
                {
                    Id = d["id"].AsInt,
                    Cuenta = string.IsNullOrEmpty(d["cuenta"]) ? d["Cuenta"] : d["cuenta"],
                    FechaModificacion = DateTime.Parse(string.IsNullOrEmpty(d["fecha_modificacion"]) ? d["FechaModificacion"] : d["fecha_modificacion"]),
                    FechaIni = (!string.IsNullOrEmpty(d["fecha_ini"]) || !string.IsNullOrEmpty(d["FechaIni"])) ? (DateTime?)DateTime.Parse(string.IsNullOrEmpty(d["fecha_ini"]) ? d["FechaIni"] : d["fecha_ini"]) : null,
                    FechaTer = (!string.IsNullOrEmpty(d["fecha_ter"]) || !string.IsNullOrEmpty(d["FechaTer"])) ? (DateTime?)DateTime.Parse(string.IsNullOrEmpty(d["fecha_ter"]) ? d["FechaTer"] : d["fecha_ter"]) : null,
                    NumeroDocumento = d["numero_documento"].AsInt,
                    Monto = decimal.Parse(string.IsNullOrEmpty(d["monto"]) ? d["Monto"] : d["monto"], CultureInfo.InvariantCulture),
                    IdSucursal = d["id_sucursal"].AsInt,
                    FechaDeposito = DateTime.Parse(string.IsNullOrEmpty(d["fecha_deposito"]) ? d["FechaDeposito"] : d["fecha_deposito"]),
                };
                DataManager.Instance.Depositos.Add(dep);
            }

            RespuestaObtenerDepositos.Raise();
            OffCargaScreen.Raise();
        }
        catch (Exception ex)
        {
            Debug.Log("Error ObtenerDepositosPorSucursalYRangoAPI: " + ex);
            OffCargaScreen.Raise();
            Modal.Raise("Error al consultar depósitos: " + ex.Message);
        }

        request.Dispose();
    }

    // ================================================================
    // CAJA CHICA
    // ================================================================

    public void ObtenerHistorialCajaChica(int idSucursal, DateTime? fechaInicio = null, DateTime? fechaFin = null) {
        // Null dates are put into the request model unchanged; no default range is filled in here.
        CajaChicaHistorialRequestVM model = new CajaChicaHistorialRequestVM {
            IdSucursal = idSucursal,
            FechaInicio = fechaInicio,
            FechaFin = fechaFin,
        };
        StartCoroutine(ObtenerHistorialCajaChicaAPI(model));
    }

    private IEnumerator ObtenerHistorialCajaChicaAPI(CajaChicaHistorialRequestVM model) {
        // Loads the petty-cash history. It replaces CajaChicaMovimientos with the "movimientos"
        // array and, when a "saldo" object is present, replaces CajaChicaSaldo, then raises
        // RespuestaHistorialCajaChica.
        string url = DEFAULT_API + OBTENER_HISTORIAL_CAJA_CHICA;
        UnityWebRequest request = CreateRequestData(url, RequestType.POST, model);
        yield return request.SendWebRequest();
        // PrintResult is called before the success check, so it receives failed replies as well as
        // good ones.
        PrintResult(request, url);

        string response = request.downloadHandler.text;
        try {
            SimpleJSON.JSONObject res = (SimpleJSON.JSONObject)JSON.Parse(response);
            if (!res["success"].AsBool) {
                OffCargaScreen.Raise();
                Modal.Raise(res["error"]);
                request.Dispose();
                yield break;
            }

            var data = res["objetoGenerico"];
            // A missing payload ends with a message and no event, and both CajaChicaMovimientos
            // and CajaChicaSaldo keep their earlier contents.
            if (data == null) {
                OffCargaScreen.Raise();
                Modal.Raise("Sin datos de historial.");
                request.Dispose();
                yield break;
            }

            // The list is cleared only after the payload check passes. If a movement fails to
            // parse, the entries mapped so far remain, and both the saldo update and the event are
            // skipped.
            DataManager.Instance.CajaChicaMovimientos.Clear();
            foreach (KeyValuePair<string, JSONNode> kvp in data["movimientos"].AsArray) {
                var mov = kvp.Value;
                // IdRetiro, CupoAnterior and CupoNuevo become null when their value is empty or
                // missing. monto and fechaMovimiento are required, because decimal.Parse and
                // DateTime.Parse throw when given a missing value.
                CajaChicaMovimiento cm = new CajaChicaMovimiento {
                    IdMovimiento = mov["idMovimiento"].AsInt,
                    IdCajaChica = mov["idCajaChica"].AsInt,
                    IdSucursal = mov["idSucursal"].AsInt,
                    NombreSucursal = mov["nombreSucursal"],
                    IdTipoMovimiento = mov["idTipoMovimiento"].AsInt,
                    TipoMovimiento = mov["tipoMovimiento"],
                    Monto = decimal.Parse(mov["monto"], CultureInfo.InvariantCulture),
                    Descripcion = mov["descripcion"],
                    FechaMovimiento = DateTime.Parse(mov["fechaMovimiento"]),
                    IdColaborador = mov["idColaborador"].AsInt,
                    NombreColaborador = mov["nombreColaborador"],
                    IdRetiro = (string.IsNullOrEmpty(mov["idRetiro"])) ? (int?)null : mov["idRetiro"].AsInt,
                    CupoAnterior = (string.IsNullOrEmpty(mov["cupoAnterior"])) ? (decimal?)null : decimal.Parse(mov["cupoAnterior"], CultureInfo.InvariantCulture),
                    CupoNuevo = (string.IsNullOrEmpty(mov["cupoNuevo"])) ? (decimal?)null : decimal.Parse(mov["cupoNuevo"], CultureInfo.InvariantCulture),
                };
                DataManager.Instance.CajaChicaMovimientos.Add(cm);
            }

            var saldoData = data["saldo"];
            // Without a "saldo" object, CajaChicaSaldo keeps the value it had before this call.
            if (saldoData != null) {
                DataManager.Instance.CajaChicaSaldo = new CajaChicaSaldoViewModel {
                    IdCajaChica = saldoData["idCajaChica"].AsInt,
                    IdSucursal = saldoData["idSucursal"].AsInt,
                    Cupo = decimal.Parse(saldoData["cupo"], CultureInfo.InvariantCulture),
                    CupoUtilizado = decimal.Parse(saldoData["cupoUtilizado"], CultureInfo.InvariantCulture),
                    Disponible = decimal.Parse(saldoData["disponible"], CultureInfo.InvariantCulture),
                };
            }

            RespuestaHistorialCajaChica.Raise();
            OffCargaScreen.Raise();
        } catch (Exception e) {
            Debug.Log("Error al procesar historial caja chica: "+ e);
            OffCargaScreen.Raise();
            Modal.Raise("Error al procesar historial: " + e.Message);
        }
        request.Dispose();
    }

    public void RegistrarMovimientoCajaChica(RegistrarMovimientoCajaChicaRequestVM model) {
        StartCoroutine(RegistrarMovimientoCajaChicaAPI(model));
    }

    private IEnumerator RegistrarMovimientoCajaChicaAPI(RegistrarMovimientoCajaChicaRequestVM model) {
        // Registers one movement. On success only the balance is refreshed, from
        // objetoGenerico.saldo; the movement list is not reloaded here.
        string url = DEFAULT_API + REGISTRAR_MOV_CAJA_CHICA;
        UnityWebRequest request = CreateRequestData(url, RequestType.POST, model);
        yield return request.SendWebRequest();

        string response = request.downloadHandler.text;
        try {
            SimpleJSON.JSONObject res = (SimpleJSON.JSONObject)JSON.Parse(response);
            if (!res["success"].AsBool) {
                OffCargaScreen.Raise();
                Modal.Raise(res["error"]);
                request.Dispose();
                yield break;
            }

            // Indexing into a missing objetoGenerico gives SimpleJSON's null-equal placeholder
            // rather than throwing, so a reply without a balance simply skips the update.
            var saldoData = res["objetoGenerico"]["saldo"];
            if (saldoData != null) {
                DataManager.Instance.CajaChicaSaldo = new CajaChicaSaldoViewModel {
                    IdCajaChica = saldoData["idCajaChica"].AsInt,
                    IdSucursal = saldoData["idSucursal"].AsInt,
                    Cupo = decimal.Parse(saldoData["cupo"], CultureInfo.InvariantCulture),
                    CupoUtilizado = decimal.Parse(saldoData["cupoUtilizado"], CultureInfo.InvariantCulture),
                    Disponible = decimal.Parse(saldoData["disponible"], CultureInfo.InvariantCulture),
                };
            }

            // The event fires before the loader closes and before "mensaje" is passed to Modal,
            // which happens without an emptiness check.
            RespuestaRegistrarMovimientoCajaChica.Raise();
            OffCargaScreen.Raise();
            Modal.Raise(res["mensaje"]);
        } catch (Exception e) {
            Debug.Log("Error al registrar movimiento caja chica: " + e);
            OffCargaScreen.Raise();
            Modal.Raise("Error al registrar movimiento: " + e.Message);
        }
        request.Dispose();
    }

    public void RetiroConReposicionCajaChica(RetiroConReposicionCajaChicaRequestVM model) {
        StartCoroutine(RetiroConReposicionCajaChicaAPI(model));
    }

    private IEnumerator RetiroConReposicionCajaChicaAPI(RetiroConReposicionCajaChicaRequestVM model) {
        // Follows the same flow as registering a movement, but reads the balance from
        // objetoGenerico.saldoCajaChica instead of saldo.
        string url = DEFAULT_API + RETIRO_CON_REPOSICION_CAJA_CHICA;
        UnityWebRequest request = CreateRequestData(url, RequestType.POST, model);
        yield return request.SendWebRequest();

        string response = request.downloadHandler.text;
        try {
            SimpleJSON.JSONObject res = (SimpleJSON.JSONObject)JSON.Parse(response);
            if (!res["success"].AsBool) {
                OffCargaScreen.Raise();
                Modal.Raise(res["error"]);
                request.Dispose();
                yield break;
            }

            var saldoData = res["objetoGenerico"]["saldoCajaChica"];
            if (saldoData != null) {
                DataManager.Instance.CajaChicaSaldo = new CajaChicaSaldoViewModel {
                    IdCajaChica = saldoData["idCajaChica"].AsInt,
                    IdSucursal = saldoData["idSucursal"].AsInt,
                    Cupo = decimal.Parse(saldoData["cupo"], CultureInfo.InvariantCulture),
                    CupoUtilizado = decimal.Parse(saldoData["cupoUtilizado"], CultureInfo.InvariantCulture),
                    Disponible = decimal.Parse(saldoData["disponible"], CultureInfo.InvariantCulture),
                };
            }

            RespuestaRetiroConReposicionCajaChica.Raise();
            OffCargaScreen.Raise();
            Modal.Raise(res["mensaje"]);
        } catch (Exception e) {
            Debug.Log("Error en RetiroConReposicionCajaChica: " + e);
            OffCargaScreen.Raise();
            Modal.Raise("Error al procesar retiro con reposición: " + e.Message);
        }
        request.Dispose();
    }

    public void ModificarCupoCajaChica(ModificarCupoCajaChicaRequestVM model) {
        StartCoroutine(ModificarCupoCajaChicaAPI(model));
    }

    private IEnumerator ModificarCupoCajaChicaAPI(ModificarCupoCajaChicaRequestVM model) {
        // Changes the petty-cash limit. In this reply the balance fields sit directly on
        // objetoGenerico rather than under a nested saldo object.
        string url = DEFAULT_API + MODIFICAR_CUPO_CAJA_CHICA;
        UnityWebRequest request = CreateRequestData(url, RequestType.POST, model);
        yield return request.SendWebRequest();
        PrintResult(request, url);

        string response = request.downloadHandler.text;
        try {
            SimpleJSON.JSONObject res = (SimpleJSON.JSONObject)JSON.Parse(response);
            if (!res["success"].AsBool) {
                OffCargaScreen.Raise();
                Modal.Raise(res["error"]);
                request.Dispose();
                yield break;
            }

            var data = res["objetoGenerico"];
            if (data != null) {
                // Cupo is read from "cupoNuevo". For example, after a change from 100000 to
                // 150000, the stored balance shows Cupo 150000 next to the server's cupoUtilizado
                // and disponible.
                DataManager.Instance.CajaChicaSaldo = new CajaChicaSaldoViewModel {
                    IdCajaChica = data["idCajaChica"].AsInt,
                    IdSucursal = data["idSucursal"].AsInt,
                    Cupo = decimal.Parse(data["cupoNuevo"], CultureInfo.InvariantCulture),
                    CupoUtilizado = decimal.Parse(data["cupoUtilizado"], CultureInfo.InvariantCulture),
                    Disponible = decimal.Parse(data["disponible"], CultureInfo.InvariantCulture),
                };
            }

            RespuestaModificarCupoCajaChica.Raise();
            OffCargaScreen.Raise();
            Modal.Raise(res["mensaje"]);
        } catch (Exception e) {
            Debug.Log("Error en ModificarCupoCajaChica: " + e);
            OffCargaScreen.Raise();
            Modal.Raise("Error al modificar cupo: " + e.Message);
        }
        request.Dispose();
    }

    // ================================================================
    // ABONOS CRÉDITO (filtrados por día/mes)
    // ================================================================

    public void ObtenerAbonosCreditoPorDia(int? idSucursal, DateTime fecha) {
        // idSucursal may be null and is placed in the model as given, next to the day being
        // queried.
        var model = new ObtenerAbonosCreditoPorDiaViewModel {
            IdSucursal = idSucursal,
            FechaDia = fecha
        };
        StartCoroutine(ObtenerAbonosCreditoPorDiaAPI(model));
    }

    private IEnumerator ObtenerAbonosCreditoPorDiaAPI(ObtenerAbonosCreditoPorDiaViewModel model) {
        // Loads one day's credit payments into DataManager.Instance.AbonosCredito. The monthly
        // query fills the same list, so the last reply to arrive decides what the list holds.
        string url = DEFAULT_API + OBTENER_ABONOS_DIA;
        UnityWebRequest request = CreateRequestData(url, RequestType.POST, model);
        yield return request.SendWebRequest();

        string response = request.downloadHandler.text;
        try {
            SimpleJSON.JSONObject res = (SimpleJSON.JSONObject)JSON.Parse(response);
            if (!res["success"].AsBool) {
                OffCargaScreen.Raise();
                Modal.Raise(res["error"]);
                request.Dispose();
                yield break;
            }

            // The list is replaced only after a successful reply, so a server error leaves the
            // earlier payments in place.
            SimpleJSON.JSONArray lista = res["objetoGenerico"].AsArray;
            DataManager.Instance.AbonosCredito.Clear();
            foreach (KeyValuePair<string, JSONNode> kvp in lista) {
                var data = kvp.Value;
                // Keys are renamed while mapping: nombreSucursal becomes SucursalNombre and
                // nombreCajero becomes CajeroNombre. IdDocumento is null when empty, while fecha
                // and monto must be present or parsing throws.
                HistorialCreditoResult cred = new HistorialCreditoResult {
                    Id = data["id"].AsInt,
                    Fecha = DateTime.Parse(data["fecha"]),
                    Monto = decimal.Parse(data["monto"], CultureInfo.InvariantCulture),
                    IdDocumento = string.IsNullOrEmpty(data["idDocumento"]) ? (int?)null : data["idDocumento"].AsInt,
                    Comentario = data["comentario"],
                    IdCredito = data["idCredito"].AsInt,
                    IdSucursal = data["idSucursal"].AsInt,
                    SucursalNombre = data["nombreSucursal"],
                    IdCajero = data["idCajero"].AsInt,
                    CajeroNombre = data["nombreCajero"],
                    RutCliente = data["rutCliente"],
                    NombreCliente = data["nombreCliente"],
                };
                DataManager.Instance.AbonosCredito.Add(cred);
            }

            RespuestaAbonosCreditoDia.Raise();
            OffCargaScreen.Raise();
        } catch (Exception e) {
            Debug.Log("Error al procesar abonos por día: " + e);
            OffCargaScreen.Raise();
            Modal.Raise("Error al procesar abonos por día: " + e.Message);
        }
        request.Dispose();
    }

    public void ObtenerAbonosCreditoPorMes(int? idSucursal, int mes, int anio) {
        // The month and year are not checked here, so a value such as mes 13 is sent as given.
        var model = new ObtenerAbonosCreditoPorMesViewModel {
            IdSucursal = idSucursal,
            Mes = mes,
            Anio = anio
        };
        StartCoroutine(ObtenerAbonosCreditoPorMesAPI(model));
    }

    private IEnumerator ObtenerAbonosCreditoPorMesAPI(ObtenerAbonosCreditoPorMesViewModel model) {
        // Uses the same mapping and the same shared AbonosCredito list as the daily query. Only
        // the endpoint, the request model and the event that is raised differ.
        string url = DEFAULT_API + OBTENER_ABONOS_MES;
        UnityWebRequest request = CreateRequestData(url, RequestType.POST, model);
        yield return request.SendWebRequest();

        string response = request.downloadHandler.text;
        try {
            SimpleJSON.JSONObject res = (SimpleJSON.JSONObject)JSON.Parse(response);
            if (!res["success"].AsBool) {
                OffCargaScreen.Raise();
                Modal.Raise(res["error"]);
                request.Dispose();
                yield break;
            }

            SimpleJSON.JSONArray lista = res["objetoGenerico"].AsArray;
            DataManager.Instance.AbonosCredito.Clear();
            foreach (KeyValuePair<string, JSONNode> kvp in lista) {
                var data = kvp.Value;
                HistorialCreditoResult cred = new HistorialCreditoResult {
                    Id = data["id"].AsInt,
                    Fecha = DateTime.Parse(data["fecha"]),
                    Monto = decimal.Parse(data["monto"], CultureInfo.InvariantCulture),
                    IdDocumento = string.IsNullOrEmpty(data["idDocumento"]) ? (int?)null : data["idDocumento"].AsInt,
                    Comentario = data["comentario"],
                    IdCredito = data["idCredito"].AsInt,
                    IdSucursal = data["idSucursal"].AsInt,
                    SucursalNombre = data["nombreSucursal"],
                    IdCajero = data["idCajero"].AsInt,
                    CajeroNombre = data["nombreCajero"],
                    RutCliente = data["rutCliente"],
                    NombreCliente = data["nombreCliente"],
                };
                DataManager.Instance.AbonosCredito.Add(cred);
            }

            RespuestaAbonosCreditoMes.Raise();
            OffCargaScreen.Raise();
        } catch (Exception e) {
            Debug.Log("Error al procesar abonos por mes: " + e);
            OffCargaScreen.Raise();
            Modal.Raise("Error al procesar abonos por mes: " + e.Message);
        }
        request.Dispose();
    }

    public void AbonarCupoCredito(AbonarCupoCreditoViewModel model) {
        StartCoroutine(AbonarCupoCreditoAPI(model));
    }

    private IEnumerator AbonarCupoCreditoAPI(AbonarCupoCreditoViewModel model) {
        // Posts a credit payment. On success the loader closes, the server message is shown and
        // then RespuestaAbonarCupoCredito fires; no local data is updated.
        string url = DEFAULT_API + ABONAR_CUPO_CREDITO;
        UnityWebRequest request = CreateRequestData(url, RequestType.POST, model);
        yield return request.SendWebRequest();

        string response = request.downloadHandler.text;
        try {
            SimpleJSON.JSONObject res = (SimpleJSON.JSONObject)JSON.Parse(response);
            if (!res["success"].AsBool) {
                OffCargaScreen.Raise();
                Modal.Raise(res["error"]);
                request.Dispose();
                yield break;
            }

            OffCargaScreen.Raise();
            Modal.Raise(res["mensaje"]);
            RespuestaAbonarCupoCredito.Raise();
        } catch(Exception e) {
            Debug.Log("Error al abonar cupo: " + e);
            OffCargaScreen.Raise();
            Modal.Raise("Error al procesar abono: " + e.Message);
        }
        request.Dispose();
    }

    public void ConsultarClientesConDeudaPorSucursal(int idSucursal) {
        StartCoroutine(ConsultarClientesConDeudaPorSucursalAPI(idSucursal));
    }

    private IEnumerator ConsultarClientesConDeudaPorSucursalAPI(int idSucursal) {
        #region requestbody
        // Here the branch id is wrapped into IdSucursalViewModel, whereas the other handlers
        // receive a ready-made model from their callers.
        string url = DEFAULT_API + OBTENER_CLIENTES_CON_DEUDA_POR_SUCURSAL;
        IdSucursalViewModel model = new IdSucursalViewModel {
            IdSucursal = idSucursal,
        };
        UnityWebRequest request = CreateRequestData(url, RequestType.POST, model);
        #endregion

        yield return request.SendWebRequest();
        string response = request.downloadHandler.text;
        try {
            SimpleJSON.JSONObject res = (SimpleJSON.JSONObject)JSON.Parse(response);
            if (!res["success"].AsBool) {
                OffCargaScreen.Raise();
                Modal.Raise(res["error"]);
                request.Dispose();
                yield break;
            }

            SimpleJSON.JSONArray listaClientesPorSucursal = res["objetoGenerico"].AsArray;
            // ClientesConDeuda is cleared only after a successful reply, so a failed call leaves
            // the previous list in place.
            DataManager.Instance.ClientesConDeuda.Clear();
            foreach (KeyValuePair<string, JSONNode> kvp in listaClientesPorSucursal) {
                var data = kvp.Value;
                // AsInt gives 0 for a missing or non-numeric value, so absent ids or
                // diasDesdeUltimoUso read as 0. The amounts and fechaUltimoUso throw when missing.
                ClienteDeudorCreditoViewModel clienteDeudor = new ClienteDeudorCreditoViewModel {
                    idCliente = data["idCliente"].AsInt,
                    rutCliente = data["rutCliente"],
                    nombreCliente = data["nombreCliente"],
                    idCredito = data["idCredito"].AsInt,
                    cupoUtilizado = decimal.Parse(data["cupoUtilizado"], CultureInfo.InvariantCulture),
                    fechaUltimoUso = DateTime.Parse(data["fechaUltimoUso"]),
                    montoUltimoUso = decimal.Parse(data["montoUltimoUso"], CultureInfo.InvariantCulture),
                    idDocumento = data["idDocumento"].AsInt,
                    idCajero = data["idCajero"].AsInt,
                    nombreCajero = data["nombreCajero"],
                    idSucursal = data["idSucursal"].AsInt,
                    nombreSucursal = data["nombreSucursal"],
                    diasDesdeUltimoUso = data["diasDesdeUltimoUso"].AsInt
                };
                DataManager.Instance.ClientesConDeuda.Add(clienteDeudor);
            }

            // Here the loader closes before the event fires, which is the reverse of the deposit,
            // caja chica and abono query handlers.
            OffCargaScreen.Raise();
            RespuestaClientesConDeuda.Raise();
        } catch(Exception e) {
            Debug.Log("Error al procesar clientes con deuda: " + e);
            OffCargaScreen.Raise();
            Modal.Raise("Error al procesar clientes con deuda: " + e.Message);
        }
        request.Dispose();
    }

    public void ActualizarCupoCredito(ActualizarCupoCreditoViewModel model) {
        StartCoroutine(ActualizarCupoCreditoAPI(model));
    }

    private IEnumerator ActualizarCupoCreditoAPI(ActualizarCupoCreditoViewModel model) {
        #region requestbody
        // Updates a client's credit limit. On success it only shows the server message and raises
        // RespuestaActualizarCupoCredito, leaving DataManager untouched.
        string url = DEFAULT_API + ACTUALIZAR_CUPO_CREDITO;
        UnityWebRequest request = CreateRequestData(url, RequestType.POST, model);
        #endregion
        yield return request.SendWebRequest();

        string response = request.downloadHandler.text;
        try {
            SimpleJSON.JSONObject res = (SimpleJSON.JSONObject)JSON.Parse(response);
            if (!res["success"].AsBool) {
                OffCargaScreen.Raise();
                Modal.Raise(res["error"]);
                request.Dispose();
                yield break;
            }

            OffCargaScreen.Raise();
            Modal.Raise(res["mensaje"]);
            RespuestaActualizarCupoCredito.Raise();
        } catch (Exception e) {
            Debug.Log("Error al procesar respuesta cupo crédito: " + e);
            OffCargaScreen.Raise();
            Modal.Raise("Error al procesar respuesta: " + e.Message);
        }
        request.Dispose();
    }

    public void ActualizarEstadoCreditoCliente(int idCliente, bool poseeCredito, int idCajero, int idSucursal) {
        // The four values go straight to the coroutine; no request model is built in this method.
        StartCoroutine(ActualizarEstadoCreditoClienteAPI(idCliente, poseeCredito, idCajero, idSucursal));
    }
}
