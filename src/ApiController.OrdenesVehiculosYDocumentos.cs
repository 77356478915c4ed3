/*
 * Loads work orders, operator services, vehicles and documents from the backend and hands them to
 * the rest of the scene. Each public method starts a coroutine that builds a small view model,
 * posts it with CreateRequestData to DEFAULT_API plus a route constant, waits for the reply and
 * parses it with SimpleJSON. A reply whose "success" flag is false shows a Modal message.
 * Otherwise the matching list or field on DataManager.Instance is cleared and refilled, and an
 * event tells listeners the data is ready. ConvertirJSONAOrden and MapVehiculoFromNode turn nodes
 * into entities, and OffCargaScreen hides the loading screen once the reply has been handled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using DatosWeb.Entidades;
using DatosWeb.Entidades.SP;
using Newtonsoft.Json;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;
using JSON = SimpleJSON.JSON;

public partial class ApiController : MonoBehaviour
{
    /// <summary>
    /// Fetches today's work orders for one branch into DataManager.Instance.ordenesConsultadas. Its
    /// structure is repeated by the week and all-orders variants below, which differ only in route
    /// and error text.
    /// </summary>
    IEnumerator ObtenerOrdenesDiaActualAPI(int idSucursal)
    {
        string uri = DEFAULT_API + TRAER_OTS_DIA;
        
        IdSucursalViewModel idSucursalViewModel = new IdSucursalViewModel
        {
            IdSucursal = idSucursal
        };

        using UnityWebRequest ordenRequest = CreateRequestData(uri, RequestType.POST, idSucursalViewModel);
        // The coroutine pauses here until the request finishes. The request result is never
        // checked, so any body text that arrived goes straight to the parser.
        yield return ordenRequest.SendWebRequest();

        string responseText = ordenRequest.downloadHandler.text;
        
        try
        {
            // A body that does not parse to a JSON object makes the cast or the next index throw,
            // so such replies end in the catch branch.
            JSONObject ordenesObject = (JSONObject)JSON.Parse(responseText);

            // An absent "success" key reads as false, so a reply without it takes the error path
            // and shows the server's "error" text.
            if (!ordenesObject["success"].AsBool)
            {
                Modal.Raise(ordenesObject["error"]);
            }
            else
            {
                // The list is cleared only on success, so a failed query leaves the previous
                // orders visible. A successful one replaces them rather than appending.
                DataManager.Instance.ordenesConsultadas.Clear();
                var jsonArrayOrdenes = ordenesObject["objetoGenerico"].AsArray;

                // Enumerating a SimpleJSON array yields key/value pairs. SimpleJSON's implicit
                // conversion hands the value node to ConvertirJSONAOrden.
                foreach (KeyValuePair<string,JSONNode> node in jsonArrayOrdenes)
                {
                    // If one order fails to convert, the exception leaves the loop. The list then
                    // keeps the orders added so far, and OrdenesRecibidas is not raised.
                    OrdenDeTrabajo orden = ConvertirJSONAOrden(node);
                    DataManager.Instance.ordenesConsultadas.Add(orden);
                }
                // Listeners are expected to read ordenesConsultadas after this event, since the
                // coroutine returns nothing to its caller.
                OrdenesRecibidas.Raise();
            }
            
            OffCargaScreen.Raise();
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise("Error en ObtenerOrdenesDiaActualAPI: " + e.Message);
            
        }
        
        // Reached after both the success and catch paths, so the loading screen is hidden even
        // when the try block raised it already.
        OffCargaScreen.Raise();
    }
    
    /// <summary>
    /// Same flow as the daily query, using the TRAER_OTS_SEMANA route. Its results overwrite the
    /// same ordenesConsultadas list and raise the same OrdenesRecibidas event.
    /// </summary>
    IEnumerator ObtenerOrdenesSemanaActualAPI(int idSucursal)
    {
        string uri = DEFAULT_API + TRAER_OTS_SEMANA;
        
        IdSucursalViewModel idSucursalViewModel = new IdSucursalViewModel
        {
            IdSucursal = idSucursal
        };

        using UnityWebRequest ordenRequest = CreateRequestData(uri, RequestType.POST, idSucursalViewModel);
        yield return ordenRequest.SendWebRequest();

        string responseText = ordenRequest.downloadHandler.text;
        
        try
        {
            JSONObject ordenesObject = (JSONObject)JSON.Parse(responseText);

            if (!ordenesObject["success"].AsBool)
            {
                Modal.Raise(ordenesObject["error"]);
            }
            else
            {
                DataManager.Instance.ordenesConsultadas.Clear();
                var jsonArrayOrdenes = ordenesObject["objetoGenerico"].AsArray;

                foreach (KeyValuePair<string,JSONNode> node in jsonArrayOrdenes)
                {
                    OrdenDeTrabajo orden = ConvertirJSONAOrden(node);
                    DataManager.Instance.ordenesConsultadas.Add(orden);
                }
                OrdenesRecibidas.Raise();
            }
            
            OffCargaScreen.Raise();
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise("Error en ObtenerOrdenesSemanaActualAPI: " + e.Message);
            
        }
        
        OffCargaScreen.Raise();
    }

    /// <summary>
    /// Same flow with the TRAER_OTS route. Because all three order queries share one list and one
    /// event, the last reply to arrive decides what listeners see.
    /// </summary>
    IEnumerator ObtenerTodasLasOrdenesAPI(int idSucursal)
    {
        string uri = DEFAULT_API + TRAER_OTS;

        IdSucursalViewModel idSucursalViewModel = new IdSucursalViewModel
        {
            IdSucursal = idSucursal
        };

        using UnityWebRequest ordenRequest = CreateRequestData(uri, RequestType.POST, idSucursalViewModel);
        yield return ordenRequest.SendWebRequest();

        string responseText = ordenRequest.downloadHandler.text;
        
        try
        {
            JSONObject ordenesObject = (JSONObject)JSON.Parse(responseText);

            if (!ordenesObject["success"].AsBool)
            {
                Modal.Raise(ordenesObject["error"]);
            }
            else
            {
                DataManager.Instance.ordenesConsultadas.Clear();
                var jsonArrayOrdenes = ordenesObject["objetoGenerico"].AsArray;

                foreach (KeyValuePair<string,JSONNode> node in jsonArrayOrdenes)
                {
                    OrdenDeTrabajo orden = ConvertirJSONAOrden(node);
                    DataManager.Instance.ordenesConsultadas.Add(orden);
                }
                OrdenesRecibidas.Raise();
            }
            
            OffCargaScreen.Raise();
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise("Error en ObtenerTodasLasOrdenesAPI: " + e.Message);
            
        }
        
        OffCargaScreen.Raise();
    }
    

    
    /// <summary>
    /// Builds an OrdenDeTrabajo, including its cart and items, from one order node. Optional fields
    /// test both "!= null", which catches an absent key, and IsNull, which catches an explicit JSON
    /// null, before converting. Plain AsInt fields become 0 when absent. A missing or unparsable
    /// fechaEntrada or fechaModificacion makes DateTime.Parse throw, and the throw reaches the
    /// calling coroutine's catch. Version fields arrive as base64 text and are decoded to bytes
    /// with Convert.FromBase64String.
    /// </summary>
    private OrdenDeTrabajo ConvertirJSONAOrden(JSONNode ordenNode)
    {
        OrdenDeTrabajo orden = new OrdenDeTrabajo
        {
            VersionOrdenTrabajo = ordenNode["versionOrdenTrabajo"] != null && !ordenNode["versionOrdenTrabajo"].IsNull ? 
                Convert.FromBase64String(ordenNode["versionOrdenTrabajo"]) : null,
            Id = ordenNode["id"].AsInt,
            IdCliente = ordenNode["idCliente"].AsInt,
            IdVehiculo = ordenNode["idVehiculo"].AsInt,
            IdEstadoOT = ordenNode["idEstadoOT"].AsInt,
            IdListaItem = ordenNode["idListaItem"].AsInt,
            IdSupervisor = ordenNode["idSupervisor"].AsInt,
            IdSucursal = ordenNode["idSucursal"].AsInt,
            Comentario = ordenNode["comentario"],
            ComentarioSalida = ordenNode["comentarioSalida"],
            FechaEntrada = DateTime.Parse(ordenNode["fechaEntrada"]),
            FechaSalida = ordenNode["fechaSalida"] != null ? DateTime.Parse(ordenNode["fechaSalida"]) : null,
            FechaModificacion = DateTime.Parse(ordenNode["fechaModificacion"]),
            HoraInicio = ordenNode["horaInicio"] != null && !ordenNode["horaInicio"].IsNull ? 
                DateTime.Parse(ordenNode["horaInicio"]) : null,
            TiempoEstimado = ordenNode["tiempoEstimado"].AsInt,
            ValorServicios = (decimal)ordenNode["valorServicios"].AsDouble,
            NumeroOrden = ordenNode["numeroOrden"].AsInt,
            RutCliente = ordenNode["rutCliente"],
            IdTipoCliente = ordenNode["idTipoCliente"].AsInt,
            NumeroDocumento = ordenNode["numeroDocumento"] != null && !ordenNode["numeroDocumento"].IsNull ? 
                ordenNode["numeroDocumento"].AsInt:null,
            Patente = ordenNode["patente"],
            Kilometraje = ordenNode["kilometraje"].AsInt,
            KilometrajeSalida = ordenNode["kilometrajeSalida"].AsInt,
            Marca = ordenNode["marca"],
            Year = ordenNode["year"].AsShort,
            Version = ordenNode["version"],
            Modelo = ordenNode["modelo"],
            Motor = ordenNode["motor"],
            Chassis = ordenNode["chassis"],
            Color = ordenNode["color"],
            Faire = ordenNode["faire"],
            Faceite = ordenNode["faceite"],
            FCabina = ordenNode["fcabina"],
            FComb = ordenNode["fcomb"],
            Trasera = ordenNode["trasera"],
            Delantera = ordenNode["delantera"],
            ProximoServicio = ordenNode["proximoServicio"].AsInt,
            Solicitante = ordenNode["solicitante"],
            IdEstadoNotificacionOT = ordenNode["idEstadoNotificacionOT"] != null &&
                                     !ordenNode["idEstadoNotificacionOT"].IsNull
                ? ordenNode["idEstadoNotificacionOT"].AsInt
                : null,
            Carro = new ListaItem
            {
                IdListaItem = ordenNode["carro"]["idListaItem"].AsInt,
                Comentario = ordenNode["carro"]["comentario"],
                FechaModificacion = DateTime.Parse(ordenNode["carro"]["fechaModificacion"]),
                IdSucursal = ordenNode["carro"]["idSucursal"].AsInt,
                Estado = ordenNode["carro"]["estado"].AsBool,
                Version = ordenNode["carro"]["version"] != null && !ordenNode["carro"]["version"].IsNull
                    ? Convert.FromBase64String(ordenNode["carro"]["version"])
                    : null,
                Items = new List<Item>()
            }
        };


        // Items are read after the object initializer because the initializer creates Carro.Items
        // as an empty list that this loop fills. An order with no "items" array yields an empty
        // cart.
        foreach (KeyValuePair<string,JSONNode> node in ordenNode["carro"]["items"].AsArray)
        {
            JSONNode itemNode = node;
            // Money fields are parsed with the invariant culture and NumberStyles.Float, and fall
            // back to 0m. For example "1234.50" gives 1234.50m and "1.5E2" gives 150m, while
            // "1.234,50" fails because Float allows no group separators, so it becomes 0m.
            Item item = new Item
            {
                Id = itemNode["id"].AsInt,
                IdTipoItem = itemNode["idTipoItem"].AsInt,
                Codigo = itemNode["codigo"].AsInt,
                CodigoInterno = itemNode["codigoInterno"],
                Descripcion = itemNode["descripcion"],
                Cantidad= itemNode["cantidad"].AsInt,
                PrecioUnitario = decimal.TryParse(itemNode["precioUnitario"], NumberStyles.Float, CultureInfo.InvariantCulture, out decimal pu) ? pu : 0m,
                DescuentoUnitario = decimal.TryParse(itemNode["descuentoUnitario"], NumberStyles.Float, CultureInfo.InvariantCulture, out decimal du) ? du : 0m,
                DescuentoTotal = decimal.TryParse(itemNode["descuentoTotal"], NumberStyles.Float, CultureInfo.InvariantCulture, out decimal dt) ? dt : 0m,
                ValorTotal= decimal.TryParse(itemNode["valorTotal"], NumberStyles.Float, CultureInfo.InvariantCulture, out decimal vt) ? vt : 0m,
                Estado = itemNode["estado"].AsBool,
                IdUbicacionStock = itemNode["idUbicacionStock"].AsInt
            };
            orden.Carro.Items.Add(item);
        }
        // The finished order is returned with every cart item attached, in the order the server
        // listed them.
        return orden;
    }
    
    /// <summary>
    /// Entry point for UI code; it starts the coroutine so the request runs across frames.
    /// </summary>
    public void ObtenerOperadoresPorOrdenDeTrabajo( int idOrdenTrabajo)
    {
        StartCoroutine(ObtenerOperadoresPorOrdenDeTrabajoAPI(idOrdenTrabajo));
    }

    /// <summary>
    /// Loads the operator/service assignments of one work order into
    /// DataManager.Instance.operadoresConsultados and then raises OperadoresRecibidos.
    /// </summary>
    IEnumerator ObtenerOperadoresPorOrdenDeTrabajoAPI(int idOrdenTrabajo)
    {
        string uri = DEFAULT_API + TRAER_OPERADORES;
        
        IdOrdenTrabajoViewModel idOrdenTrabajoViewModel = new IdOrdenTrabajoViewModel
        {
            IdOrdenTrabajo = idOrdenTrabajo
        };

        using UnityWebRequest operadoresRequest = CreateRequestData(uri, RequestType.POST, idOrdenTrabajoViewModel);
        yield return operadoresRequest.SendWebRequest();

        string responseText = operadoresRequest.downloadHandler.text;
        
        try
        {
            JSONObject operadoresObject = (JSONObject)JSON.Parse(responseText);

            if (!operadoresObject["success"].AsBool)
            {
                // Any unsuccessful reply is treated as "no operators on this order", and the
                // server's own error text is not shown.
                Modal.Raise("Sin Operadores ingresado en esta OT");
            }
            else
            {
               
                // This list is also refilled by ObtenerServiciosPorOperadorAPI, so whichever query
                // answers last decides its contents.
                DataManager.Instance.operadoresConsultados.Clear();
                var jsonArrayOperadores = operadoresObject["objetoGenerico"].AsArray;

                foreach (KeyValuePair<string,JSONNode> node in jsonArrayOperadores)
                {
                    JSONNode operadorNode = node;
                    // Fecha becomes null when the key is absent or its text is empty. Any other
                    // text must parse as a date or the loop stops in the catch.
                    OperadorServicio operador = new OperadorServicio()
                    {
                        Id = operadorNode["id"].AsInt,
                        IdOT = operadorNode["idOT"].AsInt,
                        IdServicio = operadorNode["idServicio"].AsInt,
                        IdOperador = operadorNode["idOperador"].AsInt,
                        IdEstadoServicio = operadorNode["idEstadoServicio"].AsInt,
                        ValorServicio = (decimal)operadorNode["valorServicio"].AsFloat,
                        NombreServicio = operadorNode["nombreServicio"],
                        Fecha = operadorNode["fecha"] != null && !string.IsNullOrEmpty(operadorNode["fecha"].Value)
                            ? DateTime.Parse(operadorNode["fecha"].Value)
                            : (DateTime?)null
                    };
                    DataManager.Instance.operadoresConsultados.Add(operador); 
                }
                // Listeners read operadoresConsultados after this event.
                OperadoresRecibidos.Raise();
            }
            
            OffCargaScreen.Raise();
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise( " Error : "+ e.Message);
        }
        
        OffCargaScreen.Raise();
    }

    /// <summary>
    /// Starts the per-operator services query as a coroutine.
    /// </summary>
    public void ObtenerServiciosPorOperador(int idOperario)
    {
        StartCoroutine(ObtenerServiciosPorOperadorAPI(idOperario));
    }

    /// <summary>
    /// Loads every service assigned to one operator. The results go into the same
    /// operadoresConsultados list as the per-order query, with the same field mapping, but a
    /// different event is raised.
    /// </summary>
    IEnumerator ObtenerServiciosPorOperadorAPI(int idOperario)
    {
        string uri = DEFAULT_API + TRAER_SERVICIOS_OPERADOR;
        
        IdOperarioViewModel idOperarioViewModel = new IdOperarioViewModel
        {
            IdOperario = idOperario
        };

        using UnityWebRequest serviciosRequest = CreateRequestData(uri, RequestType.POST, idOperarioViewModel);
        yield return serviciosRequest.SendWebRequest();

        string responseText = serviciosRequest.downloadHandler.text;
        
        try
        {
            JSONObject serviciosObject = (JSONObject)JSON.Parse(responseText);

            if (!serviciosObject["success"].AsBool)
            {
                // This route reports failures under "mensaje" rather than "error".
                Modal.Raise(serviciosObject["mensaje"]);
            }
            else
            {
               
                // Clearing here discards any per-order operator list loaded earlier.
                DataManager.Instance.operadoresConsultados.Clear();
                var jsonArrayServicios = serviciosObject["objetoGenerico"].AsArray;

                foreach (KeyValuePair<string,JSONNode> node in jsonArrayServicios)
                {
                    JSONNode operadorNode = node;
                    OperadorServicio operador = new OperadorServicio()
                    {
                        Id = operadorNode["id"].AsInt,
                        IdOT = operadorNode["idOT"].AsInt,
                        IdServicio = operadorNode["idServicio"].AsInt,
                        IdOperador = operadorNode["idOperador"].AsInt,
                        IdEstadoServicio = operadorNode["idEstadoServicio"].AsInt,
                        ValorServicio = (decimal)operadorNode["valorServicio"].AsFloat,
                        NombreServicio = operadorNode["nombreServicio"],
                        Fecha = operadorNode["fecha"] != null && !string.IsNullOrEmpty(operadorNode["fecha"].Value)
                            ? DateTime.Parse(operadorNode["fecha"].Value)
                            : (DateTime?)null
                    };
                    DataManager.Instance.operadoresConsultados.Add(operador);
                }
                // Raising ServiciosOperadorRecibidos, not OperadoresRecibidos, is how listeners
                // tell this result apart from the per-order query.
                ServiciosOperadorRecibidos.Raise();
            }
            
            OffCargaScreen.Raise();
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise("Error en ObtenerServiciosPorOperadorAPI: " + e.Message);
        }
        
        OffCargaScreen.Raise();
    }
    
    /// <summary>
    /// Starts the completed-services query for one operator within one branch.
    /// </summary>
    public void ObtenerServiciosRealizadosPorOperadorYSucursal(int idOperador,int idSucursal)
    {
        StartCoroutine(ObtenerServiciosRealizadosPorOperadorYSucursalAPI(idOperador,idSucursal));
    }

    /// <summary>
    /// Loads completed services into DataManager.Instance.serviciosRealizadosConsultados. On this
    /// method the loading screen is hidden only inside the try and catch blocks.
    /// </summary>
    IEnumerator ObtenerServiciosRealizadosPorOperadorYSucursalAPI(int idOperador,int idSucursal)
    {
        string uri = DEFAULT_API + TRAER_SERVICIOS_REALIZADOS;

        ServiciosOperadorSucursalViewModel servicios = new ServiciosOperadorSucursalViewModel()
        {
            IdOperador = idOperador,
            IdSucursal = idSucursal
        };
        
        using UnityWebRequest serviciosRequest = CreateRequestData(uri, RequestType.POST,servicios);
        yield return serviciosRequest.SendWebRequest();

        string responseText = serviciosRequest.downloadHandler.text;
        
        try
        {
            JSONObject serviciosObject = (JSONObject)JSON.Parse(responseText);

            if (!serviciosObject["success"].AsBool)
            {
                Modal.Raise(serviciosObject["mensaje"]);
            }
            else
            {
               
                // Only serviciosRealizadosConsultados is replaced here; operadoresConsultados is
                // left as it was.
                DataManager.Instance.serviciosRealizadosConsultados.Clear();
                var jsonArrayServicios = serviciosObject["objetoGenerico"].AsArray;

                foreach (KeyValuePair<string,JSONNode> node in jsonArrayServicios)
                {
                    JSONNode operadorNode = node;
                    // Minutos, IdTipoServicio and BonificacionPorcentaje stay null when the server
                    // sends JSON null. The remaining amounts are read as floats and then cast to
                    // decimal.
                    ServicioRealizado servicioRealizado = new ServicioRealizado()
                    {
                        Id = operadorNode["id"].AsInt,
                        IdOT = operadorNode["idOT"].AsInt,
                        IdServicio = operadorNode["idServicio"].AsInt,
                        IdOperador = operadorNode["idOperador"].AsInt,
                        IdEstadoServicio = operadorNode["idEstadoServicio"].AsInt,
                        ValorServicio = (decimal)operadorNode["valorServicio"].AsFloat,
                        NombreServicio = operadorNode["nombreServicio"],
                        Fecha = operadorNode["fecha"] != null && !string.IsNullOrEmpty(operadorNode["fecha"].Value)
                            ? DateTime.Parse(operadorNode["fecha"].Value)
                            : (DateTime?)null,
                        Descripcion = operadorNode["descripcion"],
                        Precio = (decimal)operadorNode["precio"].AsFloat,
                        IdSucursal = operadorNode["idSucursal"].AsInt,
                        Minutos = operadorNode["minutos"].IsNull ? null : operadorNode["minutos"].AsInt,
                        IdTipoServicio =  operadorNode["idTipoServicio"].IsNull ? null : operadorNode["idTipoServicio"].AsInt,
                        BonificacionPorcentaje = operadorNode["bonificacionPorcentaje"].IsNull ? null : operadorNode["bonificacionPorcentaje"].AsDouble,
                        BonificacionValor = (decimal)operadorNode["bonificacionValor"].AsFloat,
                        BonificacionTotal = (decimal)operadorNode["bonificacionTotal"].AsFloat,
                        CodigoInterno = operadorNode["codigoInterno"]
                    };
                    DataManager.Instance.serviciosRealizadosConsultados.Add(servicioRealizado);
                }
                // This is the same event ObtenerServiciosPorOperadorAPI raises, so each listener
                // has to read whichever list it needs.
                ServiciosOperadorRecibidos.Raise();
            }
            OffCargaScreen.Raise();
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise("Error en ObtenerServiciosRealizadosPorOperadorYSucursalAPI: " + e.Message);
        }
        
    }
    
    
    
    /// <summary>
    /// Starts the vehicle create request as a coroutine.
    /// </summary>
    public void AltaVehiculo(Vehiculo vehiculo)
    {
        StartCoroutine(AltaVehiculoAPI(vehiculo));
    }
    
    /// <summary>
    /// Posts the Vehiculo entity itself as the request body, with no view-model wrapper.
    /// </summary>
    public IEnumerator AltaVehiculoAPI(Vehiculo vehiculo)
    {
        string uri = DEFAULT_API + ALTA_VEHICULO;

        
        using UnityWebRequest vehiculoRequest = CreateRequestData(uri, RequestType.POST, vehiculo);
       
        yield return vehiculoRequest.SendWebRequest();

        string responseText = vehiculoRequest.downloadHandler.text;
        
        try
        {
            JSONObject vehiculoObject = (JSONObject)JSON.Parse(responseText);

            if (!vehiculoObject["success"].AsBool)
            {
                // On failure the server's "error" text is shown and no success event is raised.
                Modal.Raise(vehiculoObject["error"]);
            }
            else
            {
                // On success the server's "mensaje" is shown before
                // VehiculoModificacionOAltaExitoso fires, so listeners react after the message is
                // queued.
                Modal.Raise(vehiculoObject["mensaje"]);
                VehiculoModificacionOAltaExitoso.Raise();
            }
            OffCargaScreen.Raise();
        }
        catch (Exception e)
        {
            Modal.Raise( " Error : "+ e.Message);
            OffCargaScreen.Raise();
        }
        
        OffCargaScreen.Raise();
        
    }
    
    
    /// <summary>
    /// Starts the licence-plate lookup as a coroutine.
    /// </summary>
    public void ObtenerVehiculoPorPatente(string patente)
    {
        StartCoroutine(ObtenerVehiculoPorPatenteAPI(patente));
    }
    
    
    /// <summary>
    /// Looks up one vehicle by licence plate and stores it in
    /// DataManager.Instance.VehiculoConsultado. It also reports the outcome as text through
    /// RespuestaConsultaPatente.
    /// </summary>
    public IEnumerator ObtenerVehiculoPorPatenteAPI(string patente)
    {
        string uri = DEFAULT_API + TRAER_VEHICULO_PATENTE;

        TraerVehiculoViewModel request = new TraerVehiculoViewModel()
        {
            Patente = patente
        };
        
        using UnityWebRequest vehiculoRequest = CreateRequestData(uri, RequestType.POST, request);
        
        yield return vehiculoRequest.SendWebRequest();

        string responseText = vehiculoRequest.downloadHandler.text;
        // Parsing happens before the try block, so an exception raised by JSON.Parse itself is not
        // handled by this method's catch.
        JSONNode root = JSON.Parse(responseText);
       
        try
        {
            // Each early exit hides the loading screen first, because yield break skips the
            // OffCargaScreen call at the end.
            if (!root["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise("Patente no encontrada");
                // Only the failed-success path sends "Patente no registrada". The empty-object
                // path below shows the modal but raises no RespuestaConsultaPatente.
                RespuestaConsultaPatente.Raise("Patente no registrada");
                yield break;
            }
       
            JSONNode node = root["objetoGenerico"];
            // An absent "objetoGenerico" key compares equal to null in SimpleJSON, so this catches
            // a successful reply that carries no vehicle.
            if (node == null)
            {
                OffCargaScreen.Raise();
                Modal.Raise("Patente no encontrada");
                yield break;
            }
                
            // Replaces the previously consulted vehicle; on every failure path the old one is
            // kept.
            DataManager.Instance.VehiculoConsultado = MapVehiculoFromNode(node);
            OffCargaScreen.Raise();
            VehiculoRecibido.Raise();
            // Fires after VehiculoRecibido, so text listeners run once the vehicle data is in
            // place.
            RespuestaConsultaPatente.Raise("Vehículo encontrado");
        }
        catch (Exception e)
        {
            Debug.Log("Error " + e);
            OffCargaScreen.Raise();
            Modal.Raise("Error " + e);
        }

        OffCargaScreen.Raise();
    }

    /// <summary>
    /// Starts the lookup by vehicle id as a coroutine.
    /// </summary>
    public void ObtenerVehiculoPorId(int idVehiculo)
    {
        StartCoroutine(ObtenerVehiculoPorIdAPI(idVehiculo));
    }
    
    
    
    /// <summary>
    /// Same flow as the plate lookup, but keyed by id. It raises no RespuestaConsultaPatente on any
    /// path.
    /// </summary>
    public IEnumerator ObtenerVehiculoPorIdAPI(int idVehiculo)
    {
        string uri = DEFAULT_API + TRAER_VEHICULO_ID;

        IdVehiculoViewModel request = new IdVehiculoViewModel()
        {
            IdVehiculo = idVehiculo
        };
        
        using UnityWebRequest vehiculoRequest = CreateRequestData(uri, RequestType.POST, request);
        
        yield return vehiculoRequest.SendWebRequest();

        string responseText = vehiculoRequest.downloadHandler.text;
        JSONNode root = JSON.Parse(responseText);
       
        try
        {
            // An unsuccessful reply and an empty objetoGenerico both show the same message and
            // keep the previous VehiculoConsultado.
            if (!root["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise("Vehículo no encontrado por ID");
                yield break;
            }
       
            JSONNode node = root["objetoGenerico"];
            if (node == null)
            {
                OffCargaScreen.Raise();
                Modal.Raise("Vehículo no encontrado por ID");
                yield break;
            }
                
            // Both vehicle lookups share MapVehiculoFromNode, so the two stored vehicles have the
            // same shape.
            DataManager.Instance.VehiculoConsultado = MapVehiculoFromNode(node);
            OffCargaScreen.Raise();
            VehiculoRecibido.Raise();
        }
        catch (Exception e)
        {
            Debug.Log("Error " + e);
            OffCargaScreen.Raise();
            Modal.Raise("Error " + e);
        }

        OffCargaScreen.Raise();
    }
    
    /// <summary>
    /// Maps a vehicle node to a Vehiculo. Kilometraje, Year and ProximoServicio become null only
    /// when the key is absent. Text fields are copied as they come, and the order node's "fcabina"
    /// and "fcomb" keys map to Fcabina and Fcomb here.
    /// </summary>
    private Vehiculo MapVehiculoFromNode(JSONNode node)
    {
        return new Vehiculo
        {
            Id = node["id"].AsInt,
            Patente    = node["patente"],
            Kilometraje= node["kilometraje"] != null ? node["kilometraje"].AsInt : (int?)null,
            Marca      = node["marca"],
            Year       = node["year"] != null ? node["year"].AsShort : (short?)null,
            Version    = node["version"],
            Modelo     = node["modelo"],
            Motor      = node["motor"],
            Chassis    = node["chassis"],
            Color      = node["color"],
            Faire      = node["faire"],
            Faceite    = node["faceite"],
            Fcabina    = node["fcabina"],
            Fcomb      = node["fcomb"],
            Trasera    = node["trasera"],
            Delantera  = node["delantera"],
            ProximoServicio = node["proximoServicio"] != null ? node["proximoServicio"].AsInt : (int?)null
        };
    }
    
    /// <summary>
    /// Starts a document query that covers several document types at once.
    /// </summary>
    public void ObtenerDocumentosPorTipos(int idSucursal, List<int> idsTipoDocumento)
    {
        StartCoroutine(ObtenerDocumentosPorTiposAPI(idSucursal, idsTipoDocumento));
    }
    
    /// <summary>
    /// Loads the branch's documents of every type in idsTipoDocumento into
    /// DataManager.Instance.documentos and then raises DocumentosRecibidos.
    /// </summary>
    IEnumerator ObtenerDocumentosPorTiposAPI( int idSucursal , List<int> idsTipoDocumento)
    {
        string uri = DEFAULT_API + OBTENER_DOCUMENTOS_POR_TIPOS;

        DocumentosPorTiposViewModel viewModel = new DocumentosPorTiposViewModel()
        {
            IdSucursal = idSucursal,
            IdsTipoDocumento = idsTipoDocumento
        };

        using UnityWebRequest documentoRequest = CreateRequestData(uri, RequestType.POST,viewModel);
        yield return documentoRequest.SendWebRequest();

        string responseText = documentoRequest.downloadHandler.text;
        
        try
        {
            JSONObject documentosObject = (JSONObject)JSON.Parse(responseText);

            if (!documentosObject["success"].AsBool)
            {
                Modal.Raise(documentosObject["error"]);
                // yield break leaves the list untouched. Because it sits inside try, the finally
                // block still runs.
                yield break;
            }
            
            // Each successful reply replaces the list, and the per-type query below writes to this
            // same list.
            DataManager.Instance.documentos.Clear();
            var jsonArrayDocumentos = documentosObject["objetoGenerico"].AsArray;

            foreach (KeyValuePair<string,JSONNode> node in jsonArrayDocumentos)
            {
                // ConvertirJSONADocumento turns each node into a Documento. A throw stops the loop
                // with the list partly filled, and DocumentosRecibidos is not raised.
                Documento documento = ConvertirJSONADocumento(node);
                DataManager.Instance.documentos.Add(documento);
            }
            DocumentosRecibidos.Raise();
            
        }
        catch (Exception e)
        {
            Modal.Raise("ObtenerDocumentosPorTiposAPI: " + e.Message);
            
        }
        finally
        {
            // The finally block runs on success, on the early break and after the catch. The
            // loading screen is therefore hidden exactly once, whichever way the coroutine ends.
            OffCargaScreen.Raise();
            documentoRequest.Dispose();
        }
        
    }
    
    /// <summary>
    /// Starts a document query for a single type within one branch.
    /// </summary>
    public void ObtenerDocumentosPorTipoYSucursal( int idSucursal, int idTipoDocumento)
    {
        StartCoroutine(ObtenerDocumentosPorTipoYSucursalAPI(idSucursal, idTipoDocumento));
    }
    
    /// <summary>
    /// Loads one document type for a branch into the shared documentos list. It uses the same
    /// finally pattern as the multi-type query.
    /// </summary>
    IEnumerator ObtenerDocumentosPorTipoYSucursalAPI( int idSucursal, int idTipoDocumento)
    {
        string uri = DEFAULT_API + OBTENER_DOCUMENTOS_POR_TIPO;

        DocumentoPorTipoViewModel viewModel = new DocumentoPorTipoViewModel()
        {
            IdSucursal = idSucursal,
            IdTipoDocumento = idTipoDocumento
        };

        using UnityWebRequest request = CreateRequestData(uri, RequestType.POST,viewModel);
        yield return request.SendWebRequest();

        string responseText = request.downloadHandler.text;
        
        try
        {
            JSONObject documentosObject = (JSONObject)JSON.Parse(responseText);

            if (!documentosObject["success"].AsBool)
            {
                Modal.Raise(documentosObject["error"]);
                yield break;
            }
            
            DataManager.Instance.documentos.Clear();
            var jsonArrayDocumentos = documentosObject["objetoGenerico"].AsArray;

            foreach (KeyValuePair<string,JSONNode> node in jsonArrayDocumentos)
            {
                Documento documento = ConvertirJSONADocumento(node);
                DataManager.Instance.documentos.Add(documento);
            }

            // Only type 4 raises an event, CotizacionesRecibidas. For every other type the list is
            // refilled silently, so listeners must read documentos on their own schedule.
            if (idTipoDocumento == 4)
            {
                CotizacionesRecibidas.Raise();
            }
            
        }
        catch (Exception e)
        {
            Modal.Raise( "Error en ObtenerDocumentosPorTipoYSucursalAPI: " + e.Message);
            
        }
        finally
        {
            OffCargaScreen.Raise();
            request.Dispose();
        }
        
    }

    /// <summary>
    /// Starts the document query that looks up by branch and document number.
    /// </summary>
    public void ObtenerDocumentosPorNumero(int idSucursal, int numeroDocumento)
    {
        StartCoroutine(ObtenerDocumentosPorNumeroAPI(idSucursal, numeroDocumento));
    }
}
