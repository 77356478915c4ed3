/*
 * Sends requests to the backend API for client and person records, job positions, branches, cash
 * registers, plazas, withdrawals and collaborator login, and turns each JSON reply into model
 * objects held on DataManager. Most operations come in pairs: a public method that starts a
 * coroutine, and the coroutine itself. The coroutine joins DEFAULT_API with a route constant,
 * sends the body through CreateRequestData, yields until the reply arrives and parses it with
 * SimpleJSON. Apart from TestURI, replies are read through one envelope: a success flag, an error
 * or mensaje text, and the payload under objetoGenerico. Results are reported by raising events:
 * OffCargaScreen to close the loading screen, Modal with a message, and a specific event once data
 * is stored, so listeners should read DataManager only after that event.
 */
using System.Collections;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using SimpleJSON;
using System;
using System.Collections.Generic;

public partial class ApiController : MonoBehaviour
{
    /// <summary>
    /// Creates or updates a private client by posting cp to ALTA_CLIENTE_PERSONA. On every outcome
    /// the loading screen is closed before the Modal message is raised. Only a true success flag
    /// also raises AltaClientesExitosa, and it does so after the server's mensaje has been shown.
    /// </summary>
    public IEnumerator AltaOModificacionClienteParticularAPI(ClienteParticular cp)
    {
        string uri = DEFAULT_API + ALTA_CLIENTE_PERSONA;
        UnityWebRequest ClientesRequest = CreateRequestData(uri,RequestType.POST,cp);

        yield return ClientesRequest.SendWebRequest();
        // The body text is taken whatever the HTTP outcome, so every reply goes through the JSON
        // parse below.
        string response = ClientesRequest.downloadHandler.text;

        try
        {
            // The cast to JSONObject throws InvalidCastException if the reply parses to another
            // node kind, such as an array. That sends control to the catch, which shows the
            // exception message.
            JSONObject responseJson = (JSONObject)JSON.Parse(response);
            if (!responseJson["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise(responseJson["error"]);
            }
            else
            {
                OffCargaScreen.Raise();
                Modal.Raise(responseJson["mensaje"]);
                AltaClientesExitosa.Raise();
            }
        }
        catch( Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise(" Error : "+e.Message);
        }
        // Dispose sits after the try/catch, so it runs whether the reply was a success, a server
        // error or unparseable.
        ClientesRequest.Dispose();
    }

    /// <summary>
    /// Logs the parsed reply of any route under DEFAULT_API.
    /// </summary>
    public IEnumerator TestURI(string route)
    {
        string uri = DEFAULT_API + route;
        UnityWebRequest request = CreateRequestData(uri, RequestType.GET);
        // This is a GET with no body. The parsed result is logged as it is, so a reply whose
        // success flag is false is logged the same way as a success.
        yield return request.SendWebRequest();
        JSONNode responseJson = JSON.Parse(request.downloadHandler.text);

        try
        {
            Debug.Log(responseJson);
        }
        catch (Exception e)
        {
            Debug.Log("Error " + e);
        }
        request.Dispose();
    }

    /// <summary>
    /// Looks up one person by rut, posting a CredencialesCliente with only rut set to DATA_PERSONA.
    /// On success, the flat fields of objetoGenerico are copied into a DatosParticular and stored
    /// as ParticularConsultado. RespuestaConsultaCliente receives the server's error or mensaje
    /// text, and RespuestaDatosPersona fires only after the data is stored.
    /// </summary>
    public IEnumerator ConsultarDataPersonaAPI(string _rut)
    {
        string uri = DEFAULT_API + DATA_PERSONA;

        CredencialesCliente cc = new CredencialesCliente()
        {
            rut = _rut
        };

        UnityWebRequest ClientesRequest = CreateRequestData(uri, RequestType.POST, cc);
        yield return ClientesRequest.SendWebRequest();
        string response = ClientesRequest.downloadHandler.text;

        // Reset before parsing, so any failure path leaves ParticularConsultado null instead of
        // holding the previous person's data.
        DataManager.ParticularConsultado = null;

        try
        {
            JSONObject responseJson = (JSONObject)JSON.Parse(response);

            if (!responseJson["success"].AsBool)
            {
                OffCargaScreen.Raise();
                RespuestaConsultaCliente.Raise(responseJson["error"]);
            }
            else
            {
                // Mapping errors are caught here rather than in the outer catch. They are reported
                // with the whole exception text, including its type and stack trace, in both the
                // log and the Modal.
                try
                {
                    DatosParticular datos = new DatosParticular()
                    {
                        id_rut = responseJson["objetoGenerico"]["id_rut"],
                        nombre = responseJson["objetoGenerico"]["nombre"],
                        fecha_nacimiento = responseJson["objetoGenerico"]["fecha_nacimiento"],
                        direccion = responseJson["objetoGenerico"]["direccion"],
                        comuna = responseJson["objetoGenerico"]["comuna"],
                        ciudad = responseJson["objetoGenerico"]["ciudad"],
                        telefono_principal = responseJson["objetoGenerico"]["telefono_principal"],
                        telefono_secundario = responseJson["objetoGenerico"]["telefono_secundario"],
                        email = responseJson["objetoGenerico"]["email"]
                    };

                    // The data is stored before the events are raised, so listeners of
                    // RespuestaDatosPersona can read ParticularConsultado at once.
                    DataManager.ParticularConsultado = datos;
                    OffCargaScreen.Raise();
                    RespuestaConsultaCliente.Raise(responseJson["mensaje"]);
                    RespuestaDatosPersona.Raise();

                }
                catch (Exception e)
                {
                    Debug.Log("Error " + e);
                    Modal.Raise("Error " + e);
                }
            }
        }
        catch( Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise("Error " + e);
        }
        ClientesRequest.Dispose();
    }

    /// <summary>
    /// Starts ConsultarPersonaRoutine on this MonoBehaviour, so the request runs as a coroutine of
    /// this component.
    /// </summary>
    public void ConsultarRutPersona(string rut)
    {
        StartCoroutine(ConsultarPersonaRoutine(rut));
    }

    /// <summary>
    /// Posts the rut to the fixed route /api/Persona/ConsultaPersona and maps a nested reply. Here
    /// direccion and contacto are sub-objects of objetoGenerico, unlike the flat layout read by
    /// ConsultarDataPersonaAPI. A false success flag shows fixed texts instead of the server's
    /// error, and sends "Persona no registrada" to RespuestaConsultaPersona.
    /// </summary>
    private IEnumerator ConsultarPersonaRoutine(string _rut)
    {
        string uri = DEFAULT_API + "/api/Persona/ConsultaPersona";
        ConsultaPersonaViewModel consulta = new ConsultaPersonaViewModel
        {
            rut = _rut
        };

        UnityWebRequest personaRequest = CreateRequestData(uri, RequestType.POST, consulta);
        yield return personaRequest.SendWebRequest();
        JSONNode response = JSON.Parse(personaRequest.downloadHandler.text);

        // Cleared before the reply is checked, so callers reading PersonaConsultada after a
        // failure see null rather than an older result.
        DataManager.Instance.PersonaConsultada = null;

        try
        {
            if (!response["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise("Persona no encontrada");
                RespuestaConsultaPersona.Raise("Persona no registrada");
            }
            else
            {
                JSONNode data = response["objetoGenerico"];
                // Handles a reply flagged as successful that carries no objetoGenerico. In that
                // case only the modal is shown and no RespuestaConsultaPersona event is raised.
                if (data == null)
                {
                    OffCargaScreen.Raise();
                    Modal.Raise("Persona no encontrada");
                }
                else
                {
                    Persona persona = new Persona
                    {
                        rut_persona = data["rut_persona"],
                        nombre_completo = data["nombre_completo"],
                        fecha_nacimiento = data["fecha_nacimiento"],
                        Direccion = new Direccion
                        {
                            direccion = data["direccion"]["direccion"],
                            comuna = data["direccion"]["comuna"],
                            ciudad = data["direccion"]["ciudad"]
                        },
                        Contacto = new Contacto
                        {
                            telefono_principal = data["contacto"]["telefono_principal"],
                            telefono_secundario = data["contacto"]["telefono_secundario"],
                            email = data["contacto"]["email"]
                        }
                    };

                    // The Persona is stored first, and only then are PersonaConsultadaRecibida and
                    // the "Persona encontrada" response raised, so either listener can read it.
                    DataManager.Instance.PersonaConsultada = persona;
                    OffCargaScreen.Raise();
                    PersonaConsultadaRecibida.Raise();
                    RespuestaConsultaPersona.Raise("Persona encontrada");
                }
            }
        }
        catch (Exception e)
        {
            Debug.Log("Error " + e);
            OffCargaScreen.Raise();
            Modal.Raise("Error " + e);
        }

        personaRequest.Dispose();
    }

    public void ListarCargos()
    {
        StartCoroutine(ListarCargosAPI());
    }

    /// <summary>
    /// Loads all job positions with a GET to GET_CARGOS into DataManager.Instance.Cargos.
    /// LimpiarCargos runs before success is checked. The list is then filled with one Cargo per
    /// array element, reading id as an int and cargo as text. ListaCargosRecibida fires only after
    /// every element was added.
    /// </summary>
    public IEnumerator ListarCargosAPI()
    {
        string uri = DEFAULT_API + GET_CARGOS;
        UnityWebRequest cargosRequest = CreateRequestData(uri, RequestType.GET);
        yield return cargosRequest.SendWebRequest();

        JSONNode response = JSON.Parse(cargosRequest.downloadHandler.text);
        DataManager.Instance.LimpiarCargos();

        try
        {
            // objetoGenerico is read before the success check; on a failure reply it is simply not
            // used.
            JSONArray data = response["objetoGenerico"].AsArray;

            if (!response["success"].AsBool)
            {
                OffCargaScreen.Raise();
                RespuestaConsultaCargos.Raise(response["error"]);
            }
            else
            {
                try
                {
                    // Each array entry enumerates as a key/value pair and only the value is used.
                    // For example, an objetoGenerico holding two objects with ids 3 and 7 yields
                    // two Cargo entries with those ids, in reply order.
                    foreach (KeyValuePair<string, JSONNode> item in data)
                    {
                        JSONNode jsonItem = item.Value;

                        Cargo cargo = new Cargo
                        {
                            id = jsonItem["id"].AsInt,
                            cargo = jsonItem["cargo"]
                        };

                        DataManager.Instance.Cargos.Add(cargo);
                    }

                    OffCargaScreen.Raise();
                    ListaCargosRecibida.Raise();
                }
                catch (Exception e)
                {
                    // A failure while mapping is reported through RespuestaConsultaCargos, not
                    // Modal. Cargos may then still hold the elements added before the failing one.
                    Debug.Log("Error " + e);
                    OffCargaScreen.Raise();
                    RespuestaConsultaCargos.Raise("Error " + e);
                }
            }
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }
        finally
        {
            // CompletarTarea sits in finally, so it runs once per call on the success,
            // server-error and exception paths alike. ListarSucursalesAPI and ListarPlazasAPI
            // follow the same pattern.
            DataManager.Instance.CompletarTarea();
        }

        cargosRequest.Dispose();
    }


    public void TraerRetirosPorMesYCaja(int idSucursal, int idCaja , int mes, int anio)
    {
        StartCoroutine(TraerRetirosPorMesYCajaAPI(idSucursal, idCaja, mes, anio));
    }

    /// <summary>
    /// Loads a month of withdrawals for one register of one branch by posting a
    /// RetirosPorMesYCajaRequest to GET_RETIROS_MES_CAJA. For example, sucursal 2, caja 5 and mes 3
    /// are sent together with the year. The reply array is converted by ConvertirJSONARetiros and
    /// replaces retirosDelMes before RetirosMensualesRecibidos fires.
    /// </summary>
    private IEnumerator TraerRetirosPorMesYCajaAPI(int idSucursal, int idCaja, int mes, int anio)
    {
        var apiUrl = DEFAULT_API + GET_RETIROS_MES_CAJA; 

        var requestData = new RetirosPorMesYCajaRequest
        {
            IdSucursal = idSucursal,
            IdCaja = idCaja,
            Mes = mes,
            Anio = anio
        };

        UnityWebRequest retirosRequest = CreateRequestData(apiUrl, RequestType.POST, requestData);
        yield return retirosRequest.SendWebRequest();
        string response = retirosRequest.downloadHandler.text;

        // Cleared as soon as the reply arrives, so a failed call leaves an empty list instead of
        // the previous month's data.
        DataManager.Instance.retirosDelMes.Clear();

        try
        {
            JSONObject responseJson = (JSONObject)JSON.Parse(response);

            if (!responseJson["success"].AsBool)
            {
                Modal.Raise(responseJson["error"]);
                // yield break still runs the finally block, so the loading screen is closed and
                // the request disposed on this early exit too.
                yield break;
            }

            // A withdrawal whose fecha cannot be parsed throws inside ConvertirJSONARetiros.
            // Nothing is assigned and retirosDelMes stays the emptied list.
            var retiros = ConvertirJSONARetiros(responseJson["objetoGenerico"]);
            DataManager.Instance.retirosDelMes = retiros;

            RetirosMensualesRecibidos.Raise();
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise("Error en TraerRetirosPorMesYCajaAPI: " + e.Message);
        }
        finally
        {
            OffCargaScreen.Raise();
            retirosRequest.Dispose();
        }
    }

    public void TraerCajasPorSucursal(int idSucursal)
    {
        StartCoroutine(TraerCajasPorSucursalAPI(idSucursal));
    }

    /// <summary>
    /// Loads the cash registers of one branch by posting an IdSucursalViewModel to
    /// GET_CAJAS_POR_SUCURSAL. One Caja is added per array element to cajasConsultadas, and
    /// ListaCajasRecibida fires only after the loop completes.
    /// </summary>
    private IEnumerator TraerCajasPorSucursalAPI(int idSucursal)
    {
        string uri = DEFAULT_API + GET_CAJAS_POR_SUCURSAL;

        IdSucursalViewModel viewModel = new IdSucursalViewModel
        {
            IdSucursal = idSucursal
        };

        UnityWebRequest cajasRequest = CreateRequestData(uri, RequestType.POST, viewModel);
        yield return cajasRequest.SendWebRequest();
        JSONNode response = JSON.Parse(cajasRequest.downloadHandler.text);

        // Emptied before success is checked, so any failure leaves no registers listed.
        DataManager.cajasConsultadas.Clear();

        try
        {
            if (!response["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise(response["error"]);
            }
            else
            {
                try
                {
                    // Reads camelCase keys (nombreCaja, idSucursal). Each element becomes one
                    // Caja, so a two-element reply yields two entries, each tagged with its own
                    // idSucursal.
                    foreach (KeyValuePair<string, JSONNode> item in response["objetoGenerico"].AsArray)
                    {
                        JSONNode jsonItem = item.Value;
                        Caja caja = new Caja
                        {
                            Id = jsonItem["id"].AsInt,
                            NombreCaja = jsonItem["nombreCaja"],
                            IdSucursal = jsonItem["idSucursal"].AsInt
                        };

                        DataManager.cajasConsultadas.Add(caja);
                    }

                    OffCargaScreen.Raise();
                    ListaCajasRecibida.Raise();
                }
                catch (Exception e)
                {
                    OffCargaScreen.Raise();
                    Modal.Raise("Error al procesar las cajas: " + e);
                }
            }
        }
        catch (Exception e)
        {
            // This outer handler only logs and closes the loading screen. Errors raised outside
            // the mapping loop, such as a failed parse, show no Modal.
            Debug.LogError("Error al obtener cajas: " + e.Message);
            OffCargaScreen.Raise();
        }

        cajasRequest.Dispose();
    }

    public void ActualizarCaja(CajaViewModel caja)
    {
        StartCoroutine(ActualizarCajaAPI(caja));
    }

    /// <summary>
    /// Sends a CajaViewModel to ALTA_CAJA. Success raises CajaModificacionOAltaExitoso without any
    /// Modal, while a false flag shows the server's error text.
    /// </summary>
    private IEnumerator ActualizarCajaAPI(CajaViewModel caja)
    {
        string uri = DEFAULT_API + ALTA_CAJA;

        UnityWebRequest cajaRequest = CreateRequestData(uri, RequestType.POST, caja);
        yield return cajaRequest.SendWebRequest();
        var response = cajaRequest.downloadHandler.text;

        try
        {
            // The parse result is not cast to JSONObject here, so any node kind is accepted and
            // only the success lookup decides the branch.
            var jsonResponse = JSON.Parse(response);

            if (!jsonResponse["success"].AsBool)
            {
                Modal.Raise(jsonResponse["error"]);
            }
            else
            {
                CajaModificacionOAltaExitoso.Raise();
            }
        }
        catch (Exception e)
        {
            // The log keeps the exception message, while the Modal shows a fixed text.
            Debug.LogError("Error al procesar la respuesta de la caja: " + e.Message);
            Modal.Raise("Error al procesar la respuesta de la caja.");
        }

        cajaRequest.Dispose();
    }


    public void ListarSucursales()
    {
        StartCoroutine(ListarSucursalesAPI());
    }

    /// <summary>
    /// Loads all branches with a GET from GET_SUCURSALES into DataManager.sucursales. For each
    /// element it builds a Sucursal with nested Direccion, Contacto and Plaza objects taken from
    /// the element's direccion, contacto and plaza sub-objects. ListaSucursalesRecibida fires once
    /// the whole array is added.
    /// </summary>
    public IEnumerator ListarSucursalesAPI()
    {
        string uri = DEFAULT_API + GET_SUCURSALES;
        UnityWebRequest sucursalesRequest = CreateRequestData(uri, RequestType.GET);
        yield return sucursalesRequest.SendWebRequest();

        // Called before parsing, so the branch list is reset even when the reply is a failure.
        this.DataManager.LimpiarSucursales();

        try
        {
            JSONNode response = JSON.Parse(sucursalesRequest.downloadHandler.text);
            JSONArray data = response["objetoGenerico"].AsArray;

            if (!response["success"].AsBool)
            {
                OffCargaScreen.Raise();
                RespuestaConsultaSucursales.Raise(response["error"]);
            }
            else
            {
                try
                {
                    // Only the plaza's id and nombrePlaza are copied, so each Sucursal.Plaza
                    // carries just those two fields from the embedded object.
                    foreach (KeyValuePair<string, JSONNode> item in data)
                    {
                        JSONNode jsonItem = item.Value;

                        Sucursal sucursal = new Sucursal
                        {
                            id = jsonItem["id"].AsInt,
                            Nombre = jsonItem["nombre"],
                            Direccion = new Direccion
                            {
                                direccion = jsonItem["direccion"]["direccion"],
                                comuna = jsonItem["direccion"]["comuna"],
                                ciudad = jsonItem["direccion"]["ciudad"]
                            },
                            Contacto = new Contacto
                            {
                                telefono_principal = jsonItem["contacto"]["telefono_principal"],
                                telefono_secundario = jsonItem["contacto"]["telefono_secundario"],
                                email = jsonItem["contacto"]["email"]
                            },
                            Plaza = new Plaza
                            {
                                Id = jsonItem["plaza"]["id"].AsInt,
                                NombrePlaza = jsonItem["plaza"]["nombrePlaza"]
                            }
                        };

                        this.DataManager.sucursales.Add(sucursal);
                    }

                    OffCargaScreen.Raise();
                    ListaSucursalesRecibida.Raise();
                }
                catch (Exception e)
                {
                    Debug.Log("Error " + e);
                    OffCargaScreen.Raise();
                    RespuestaConsultaSucursales.Raise("Error " + e);
                }
            }
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }
        finally
        {
            DataManager.Instance.CompletarTarea();
        }

        sucursalesRequest.Dispose();
    }

    public void ActualizarSucursal(SucursalView s)
    {
        // ActualizarSucursal starts AltaSucursalAPI, so both entry points share the same coroutine
        // and route.
        StartCoroutine(AltaSucursalAPI(s));
    }

    /// <summary>
    /// Posts a SucursalView to ALTA_SUCURSAL. It first checks UnityWebRequest.result: connection
    /// and HTTP protocol errors show "Error de red" with the request error and the URL, and never
    /// reach the JSON parsing.
    /// </summary>
    public IEnumerator AltaSucursalAPI(SucursalView s)
    {
        var uri = DEFAULT_API + ALTA_SUCURSAL;
        var sucursalRequest = CreateRequestData(uri, RequestType.POST, s);
        yield return sucursalRequest.SendWebRequest();

        // ConnectionError covers failing to reach the server. ProtocolError covers HTTP error
        // statuses such as 404 or 500, whose body is then left unparsed.
        if (sucursalRequest.result == UnityWebRequest.Result.ConnectionError || sucursalRequest.result == UnityWebRequest.Result.ProtocolError)
        {
            var networkError = "Error de red: " + sucursalRequest.error + ". URL: " + uri;
            Debug.LogError(networkError);
            Modal.Raise(networkError);
        }
        else
        {
            var response = sucursalRequest.downloadHandler.text;

            try
            {
                var responseJson = (JSONObject)JSON.Parse(response);

                if (!responseJson["success"].AsBool)
                {
                    // The failure text here comes from mensaje, not error. When the conversion to
                    // string yields null, the fixed fallback text is shown instead.
                    var serverError = (string)responseJson["mensaje"] ?? "Error desconocido del servidor";
                    Debug.LogError("Error del servidor: " + serverError);
                    Modal.Raise(serverError);
                }
                else
                {
                    // On success, mensaje (or the fallback) is logged and shown first, then
                    // SucursalModificacionOAltaExitoso is raised.
                    var successMessage = (string)responseJson["mensaje"] ?? "Operación completada con éxito";
                    Debug.Log(successMessage);
                    Modal.Raise(successMessage);
                    SucursalModificacionOAltaExitoso.Raise();
                }
            }
            catch (Exception e)
            {
                // The raw reply is appended to the log, so the unparsed body is visible when the
                // cast or a lookup fails.
                Debug.LogError("Error procesando la respuesta: " + e.Message + "\nRespuesta JSON: " + response);
                OffCargaScreen.Raise();
                Modal.Raise("Error procesando la respuesta: " + e.Message);
            }
        }

        sucursalRequest.Dispose();
    }

    public void ListarPlazas()
    {
        StartCoroutine(ListarPlazasAPI());
    }

    /// <summary>
    /// Loads all plazas with a GET to GET_PLAZAS into DataManager.Plazas, one Plaza per array
    /// element with id and nombrePlaza. It then raises ListaPlazasRecibida, and CompletarTarea in
    /// finally reports completion on every path.
    /// </summary>
    IEnumerator ListarPlazasAPI()
    {
        string uri = DEFAULT_API + GET_PLAZAS;
        UnityWebRequest plazasRequest = CreateRequestData(uri, RequestType.GET);
        yield return plazasRequest.SendWebRequest();

        // Reset before the reply is parsed, so a failure leaves the plaza list empty.
        DataManager.LimpiarPlazas();

        try
        {
            JSONNode response = JSON.Parse(plazasRequest.downloadHandler.text);
            JSONArray data = response["objetoGenerico"].AsArray;

            if (!response["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise(response["error"]);
            }
            else
            {
                try
                {
                    foreach (KeyValuePair<string, JSONNode> item in data)
                    {
                        JSONNode jsonItem = item.Value;

                        Plaza plaza = new Plaza
                        {
                            Id = jsonItem["id"].AsInt,
                            NombrePlaza = jsonItem["nombrePlaza"]
                        };

                        DataManager.Plazas.Add(plaza);
                    }
                    OffCargaScreen.Raise();
                    ListaPlazasRecibida.Raise();
                }
                catch (Exception e)
                {
                    Debug.Log("Error " + e);
                    OffCargaScreen.Raise();
                    Modal.Raise("Error " + e);
                }
            }
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }
        finally
        {
            DataManager.Instance.CompletarTarea();
        }

        plazasRequest.Dispose();
    }

    public void AltaOModificacionPlaza(AltaOModificacionPlazaViewModel plaza)
    {
        StartCoroutine(AltaOModificacionPlazaAPI(plaza));
    }

    /// <summary>
    /// Posts an AltaOModificacionPlazaViewModel to ALTA_PLAZA. A false flag shows the error text;
    /// success shows mensaje and then raises PlazaModificacionOAltaExitoso. Only the exception path
    /// raises OffCargaScreen here.
    /// </summary>
    IEnumerator AltaOModificacionPlazaAPI(AltaOModificacionPlazaViewModel plaza)
    {
        string uri = DEFAULT_API + ALTA_PLAZA;
        UnityWebRequest plazaRequest = CreateRequestData(uri, RequestType.POST, plaza);
        yield return plazaRequest.SendWebRequest();
        var response = plazaRequest.downloadHandler.text;

        try
        {
            var responseJson = JSON.Parse(response);

            if (!responseJson["success"].AsBool)
            {
                Modal.Raise(responseJson["error"]);
            }
            else
            {
                Modal.Raise(responseJson["mensaje"]);
                PlazaModificacionOAltaExitoso.Raise();
            }
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }

        plazaRequest.Dispose();
    }

    public void IngresarRetiro(RetiroViewModel retiroViewModel)
    {
        StartCoroutine(IngresarRetiroAPI(retiroViewModel));
    }

    /// <summary>
    /// Records a withdrawal by posting a RetiroViewModel to ALTA_RETIRO. The created record in
    /// objetoGenerico is mapped into a RetiroResultViewModel and stored as retiroIngresado before
    /// RetiroExitoso fires. The finally closes the loading screen and disposes the request on the
    /// success, server-error and exception paths.
    /// </summary>
    IEnumerator IngresarRetiroAPI(RetiroViewModel retiroViewModel)
    {
        var apiUrl = DEFAULT_API + ALTA_RETIRO;
        UnityWebRequest retiroRequest = CreateRequestData(apiUrl, RequestType.POST, retiroViewModel);
        yield return retiroRequest.SendWebRequest();
        var response = retiroRequest.downloadHandler.text;
        
        try
        {
            var responseJson = (JSONObject)JSON.Parse(response);

            if (!responseJson["success"].AsBool)
            {
                Modal.Raise(responseJson["error"]);
                // Leaving with yield break still runs the finally, so the loader closes after the
                // error Modal.
                yield break;
            }

            var resultadoObj = responseJson["objetoGenerico"].AsObject;

            // This reply uses snake_case keys and a capitalised Id (Id, id_caja, id_cajero), while
            // the list replies read by ConvertirJSONARetiros use camelCase. A change to either
            // server format must be matched in the mapper that reads it. DateTime.Parse reads
            // fecha with the current culture; an unparseable value throws, the catch reports it,
            // and retiroIngresado keeps its previous value.
            var retiroCreado = new RetiroResultViewModel
            {
                Id = resultadoObj["Id"].AsInt,
                IdCaja = resultadoObj["id_caja"].AsInt,
                IdCajero = resultadoObj["id_cajero"].AsInt,
                IdSucursal = resultadoObj["id_sucursal"].AsInt,
                IdAdministrador = resultadoObj["id_administrador"].AsInt,
                Comentario = resultadoObj["comentario"],
                Documento = resultadoObj["documento"].AsInt,
                Fecha = DateTime.Parse(resultadoObj["fecha"]),
                Monto = resultadoObj["monto"].AsDecimal,
                Receptor = resultadoObj["receptor"],
                NombreAdministrador = resultadoObj["nombreAdministrador"],
                NombreCajero = resultadoObj["nombreCajero"],
                NombreCaja = resultadoObj["nombreCaja"],
                NombreSucursal = resultadoObj["nombreSucursal"]
            };

            // Stored before the Modal and RetiroExitoso, so listeners of RetiroExitoso can read
            // the created withdrawal.
            DataManager.Instance.retiroIngresado = retiroCreado;

            Modal.Raise("Retiro ingresado exitosamente.");
            RetiroExitoso.Raise();
        }

        catch (Exception e)
        {
            Modal.Raise("Error en IngresarRetiroAPI: " + e.Message);
        }

        finally
        {
            OffCargaScreen.Raise();
            retiroRequest.Dispose();
        }
    }

    public void TraerRetirosPorCajaYDia(int idCaja, DateTime fecha)
    {
        StartCoroutine(TraerRetirosPorCajaYDiaAPI(idCaja, fecha));
    }

    /// <summary>
    /// Loads one register's withdrawals for one day by posting a PagosPorCajaYDiaRequest with
    /// IdCaja and Fecha to GET_RETIROS_DIA. The converted list replaces retirosDelDia, and then
    /// RetirosDiariosRecibidos is raised.
    /// </summary>
    private IEnumerator TraerRetirosPorCajaYDiaAPI(int idCaja, DateTime fecha)
    {
        var apiUrl = DEFAULT_API + GET_RETIROS_DIA;

        var requestData = new PagosPorCajaYDiaRequest
        {
            IdCaja = idCaja,
            Fecha = fecha
        };

        UnityWebRequest retirosRequest = CreateRequestData(apiUrl, RequestType.POST, requestData);
        yield return retirosRequest.SendWebRequest();
        string response = retirosRequest.downloadHandler.text;

        // Emptied before the reply is checked, so a failure, or a bad date in any element, leaves
        // no withdrawals for the day.
        DataManager.Instance.retirosDelDia.Clear();

        try
        {
            JSONObject responseJson = (JSONObject)JSON.Parse(response);

            if (!responseJson["success"].AsBool)
            {
                // This branch does not leave early as the monthly loaders do; control goes on to
                // the OffCargaScreen below and then to the finally.
                Modal.Raise(responseJson["error"]);
            }
            else
            {
                List<RetiroResultViewModel> retiros = ConvertirJSONARetiros(responseJson["objetoGenerico"]);
                DataManager.Instance.retirosDelDia = retiros;

                RetirosDiariosRecibidos.Raise();
            }

            OffCargaScreen.Raise();
        }
        catch (Exception e)
        {
            Modal.Raise("Error en TraerRetirosPorCajaYDiaAPI: " + e.Message);
            OffCargaScreen.Raise();
        }
        finally
        {
            // The finally closes the loading screen on every path, including the catch.
            OffCargaScreen.Raise();
            retirosRequest.Dispose();
        }
    }

    public void TraerRetirosPorMes(int idSucursal, int mes, int anio)
    {
        // The request object is built here, outside the coroutine, so TraerRetirosPorMesAPI
        // receives IdSucursal, Mes and Anio already packed in a TotalesRecaudadosPorMesRequest.
        var requestData = new TotalesRecaudadosPorMesRequest
        {
            IdSucursal = idSucursal,
            Mes = mes,
            Anio = anio
        };

        StartCoroutine(TraerRetirosPorMesAPI(requestData));
    }

    /// <summary>
    /// Loads a branch's withdrawals for a month from GET_RETIROS_MES, with no register in the
    /// request. It writes the same retirosDelMes list and raises the same RetirosMensualesRecibidos
    /// event as TraerRetirosPorMesYCajaAPI, so listeners see whichever of the two replies was
    /// handled last.
    /// </summary>
    private IEnumerator TraerRetirosPorMesAPI(TotalesRecaudadosPorMesRequest request)
    {
        string apiUrl = DEFAULT_API + GET_RETIROS_MES; 

        UnityWebRequest retirosRequest = CreateRequestData(apiUrl, RequestType.POST, request);
        yield return retirosRequest.SendWebRequest();
        string response = retirosRequest.downloadHandler.text;

        DataManager.Instance.retirosDelMes.Clear();

        try
        {
            JSONObject responseJson = (JSONObject)JSON.Parse(response);

            if (!responseJson["success"].AsBool)
            {
                Modal.Raise(responseJson["error"]);
                // The finally below still runs on this exit, closing the loader and disposing the
                // request.
                yield break;
            }

            List<RetiroResultViewModel> retiros = ConvertirJSONARetiros(responseJson["objetoGenerico"]);
            DataManager.Instance.retirosDelMes = retiros;

            RetirosMensualesRecibidos.Raise();
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise("Error en TraerRetirosPorMesAPI: " + e.Message);
        }
        finally
        {
            OffCargaScreen.Raise();
            retirosRequest.Dispose();
        }
    }

    /// <summary>
    /// Shared mapper for withdrawal lists: builds one RetiroResultViewModel per element of the
    /// array in data, in reply order, reading camelCase keys. It returns the new list only after
    /// every element succeeds, so an element whose fecha fails DateTime.Parse throws out of the
    /// method and the caller gets no partial list. For a three-element array whose second fecha is
    /// unparseable, nothing is returned and the caller's catch reports the error.
    /// </summary>
    private List<RetiroResultViewModel> ConvertirJSONARetiros(JSONNode data)
    {
        List<RetiroResultViewModel> retiros = new List<RetiroResultViewModel>();

        foreach (KeyValuePair<string, JSONNode> item in data.AsArray)
        {
            JSONNode jsonItem = item.Value;
            var retiro = new RetiroResultViewModel
            {
                Id = jsonItem["id"].AsInt,
                IdCaja = jsonItem["idCaja"].AsInt,
                IdCajero = jsonItem["idCajero"].AsInt,
                IdSucursal = jsonItem["idSucursal"].AsInt,
                IdAdministrador = jsonItem["idAdministrador"].AsInt,
                Comentario = jsonItem["comentario"],
                Documento = jsonItem["documento"].AsInt,
                Fecha = DateTime.Parse(jsonItem["fecha"]),
                Monto = jsonItem["monto"].AsDecimal,
                Receptor = jsonItem["receptor"],
                NombreAdministrador = jsonItem["nombreAdministrador"],
                NombreCajero = jsonItem["nombreCajero"],
                NombreCaja = jsonItem["nombreCaja"],
                NombreSucursal = jsonItem["nombreSucursal"]
            };
            retiros.Add(retiro);
        }
        return retiros;
    }

    /// <summary>
    /// tipo defaults to 10, which matches no case in ValidarAdministradorAPI's switch and so raises
    /// the generic AdministradorAutorizado.
    /// </summary>
    public void ValidarAdministrador(LoginClientViewModel loginModel, int tipo = 10)
    {
        StartCoroutine(ValidarAdministradorAPI(loginModel , tipo));
    }
    /// <summary>
    /// Checks an administrator's login against PERMISO_ADMIN. On success, the returned id, nombre,
    /// cargo, sucursal and id_sucursal are stored as CredencialesAdmin, leaving the collaborator's
    /// Credenciales untouched. tipo then selects which authorization event is raised.
    /// </summary>
    public IEnumerator ValidarAdministradorAPI(LoginClientViewModel loginModel, int tipo = 10)
    {
        string apiUrl = DEFAULT_API + PERMISO_ADMIN;

        UnityWebRequest validarAdministradorRequest = CreateRequestData(apiUrl, RequestType.POST, loginModel);
        yield return validarAdministradorRequest.SendWebRequest();
        string response = validarAdministradorRequest.downloadHandler.text;

        try
        {
            JSONObject responseJson = (JSONObject)JSON.Parse(response);

            if (!responseJson["success"].AsBool)
            {
                // The failure Modal joins mensaje and error with a space between them.
                Modal.Raise((string)responseJson["mensaje"] + " " + (string)responseJson["error"]);
            }
            else
            {
                CredencialesColaborador credenciales = new CredencialesColaborador()
                {
                    id = responseJson["objetoGenerico"]["id"].AsInt,
                    nombre = responseJson["objetoGenerico"]["nombre"],
                    cargo = responseJson["objetoGenerico"]["cargo"],
                    sucursal = responseJson["objetoGenerico"]["sucursal"],
                    id_sucursal = responseJson["objetoGenerico"]["id_sucursal"].AsInt,
                };


                // Stored before the switch, so the handler of whichever event is raised can read
                // CredencialesAdmin.
                DataManager.Instance.CredencialesAdmin = credenciales;

                Modal.Raise("Autorización exitosa: El usuario tiene permisos.");

                // Values 1 to 5 each raise their own specific event; any other value, such as the
                // default 10 or 0, raises AdministradorAutorizado. For tipo 3, only
                // AdministradorAutorizaAnulacion fires.
                switch (tipo)
                {
                    case 1:
                        AdministradorAutorizaRetiro.Raise();
                        break;
                    case 2:
                        AdministradorAutorizaDescuentoValor.Raise();
                        break;
                    case 3:
                        AdministradorAutorizaAnulacion.Raise();
                        break;
                    case 4:
                        AdministradorAutorizaAltaCredito.Raise();
                        break;
                    case 5:
                        AdministradorAutorizaActualizarCupoCredito.Raise();
                        break;

                    default:
                        AdministradorAutorizado.Raise(); 
                        break;
                }

            }

            OffCargaScreen.Raise();
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise("Error en ValidarAdministradorAPI: " + e.Message);
        }
        finally
        {
            // Dispose sits in finally, so the request is released on the success, failure and
            // exception paths.
            validarAdministradorRequest.Dispose();
        }
    }


    public void LoginColaborador(LoginClientViewModel loginModel)
    {
        StartCoroutine(LoginColaboradorAPI(loginModel));
    }

    /// <summary>
    /// Logs a collaborator in by posting the model to LOGIN. On success, objetoGenerico's Token,
    /// id, nombre, cargo, sucursal and id_sucursal become DataManager.Instance.Credenciales.
    /// LoginSuccessful is raised before the "Login exitoso." Modal.
    /// </summary>
    public IEnumerator LoginColaboradorAPI(LoginClientViewModel lc)
    {
        string uri = DEFAULT_API + LOGIN;

        UnityWebRequest LoginRequest = CreateRequestData(uri, RequestType.POST, lc);
        yield return LoginRequest.SendWebRequest();
        string response = LoginRequest.downloadHandler.text;

        try
        {
            JSONObject responseJson = (JSONObject)JSON.Parse(response);

            if (!responseJson["success"].AsBool)
            {
                // mensaje and error are joined with no separator here, unlike in
                // ValidarAdministradorAPI.
                Modal.Raise((string)responseJson["mensaje"] + (string)responseJson["error"]);
            }
            else
            {
                CredencialesColaborador credenciales = new CredencialesColaborador()
                {
                    Token = responseJson["objetoGenerico"]["Token"],
                    id = responseJson["objetoGenerico"]["id"].AsInt,
                    nombre = responseJson["objetoGenerico"]["nombre"],
                    cargo = responseJson["objetoGenerico"]["cargo"],
                    sucursal = responseJson["objetoGenerico"]["sucursal"],
                    id_sucursal = responseJson["objetoGenerico"]["id_sucursal"].AsInt,
                };


                // Token is read with a capital T while the other keys are lower case. Each
                // successful login replaces the earlier Credenciales object.
                DataManager.Instance.Credenciales = credenciales;
                LoginSuccessful.Raise();
                Modal.Raise("Login exitoso.");
            }

            OffCargaScreen.Raise();

        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            // The Modal gets the whole exception text, including its type and stack trace, because
            // e itself is concatenated.
            Modal.Raise("LoginColaboradoresAPI " + e);
        }

        LoginRequest.Dispose();
    }

    /// <summary>
    /// Starts AltaOModificarColaboradorAPI with the AltaColaboradorPersonaViewModel exactly as
    /// given.
    /// </summary>
    public void DarAltaOModificarColaborador(AltaColaboradorPersonaViewModel c)
    {
        StartCoroutine(AltaOModificarColaboradorAPI(c));
    }
}
