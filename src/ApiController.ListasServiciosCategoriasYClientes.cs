/*
 * Sends requests to the backend for item lists, services and service types, categories and
 * subcategories, and clients and companies, then stores the parsed results on DataManager and
 * reports outcomes through raised events. Each public method only starts a coroutine. That
 * coroutine appends a route constant to DEFAULT_API, gets a UnityWebRequest from
 * CreateRequestData, waits until the request finishes, and parses the body with SimpleJSON. Most
 * replies are read as an envelope with "success", "error", "mensaje" and "objetoGenerico" keys. On
 * most paths OffCargaScreen is raised so the loading screen is dismissed whether the call
 * succeeded or not. Loaders empty their shared DataManager collection before refilling it, so
 * listeners should read that data only after the matching received event fires.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;
using System.IO;
using UnityEngine.Networking;
using System;
using SFB;
using Newtonsoft.Json;

public partial class ApiController : MonoBehaviour
{
    #region LISTAS DE ITEMS

    /// <summary>
    /// Loads the item lists of one branch into DataManager.Instance.listas. The branch id goes in
    /// the POST body, wrapped in ListaItemPorSucursalViewModel, rather than in the URL.
    /// </summary>
    private IEnumerator ObtenerListasPorSucursalAPI(int idSucursal)
    {
        string listasURL = DEFAULT_API + LISTA_ITEMS_POR_SUCURSAL;

        ListaItemPorSucursalViewModel requestData = new ListaItemPorSucursalViewModel
        {
            IdSucursal = idSucursal
        };

        // CreateRequestData receives the view model as the request payload for this POST.
        UnityWebRequest listaRequest = CreateRequestData(listasURL, RequestType.POST, requestData);

        // The coroutine resumes only when the request has finished. The body is read without
        // checking request.result, so failures are judged only from what the body contains.
        yield return listaRequest.SendWebRequest();
        string Response = listaRequest.downloadHandler.text;

        try
        {

            // The explicit cast throws if the parsed root is not a JSON object (for example a
            // top-level array). That sends control to the catch block and its " Error : " modal.
            var responseJson = (JSONObject)JSON.Parse(Response);

            // chequeo respuesta
            if (!responseJson["success"].AsBool)
            {
                // On a failure envelope the server's "error" text is shown and listas keeps its
                // previous contents, because clearing happens only in the success branch.
                Modal.Raise(responseJson["error"]);
            }
            else
            {
                // Emptied before mapping. If mapping throws partway, for example DateTime.Parse on
                // a malformed "fechaModificacion", listas keeps only the entries added so far and
                // ListasRecibidas is not raised.
                DataManager.Instance.listas.Clear();

                // Iterating a SimpleJSON array yields key/value pairs, so each element is taken
                // from .Value.
                foreach (var listaTemp in responseJson["objetoGenerico"].AsArray)
                {
                    JSONNode ListaJson = listaTemp.Value;

                    // Items starts as an empty list so the inner loop can append to it.
                    ListaItem listaItem = new ListaItem
                    {
                        IdListaItem = ListaJson["idListaItem"].AsInt,
                        Comentario = ListaJson["comentario"],
                        FechaModificacion = DateTime.Parse(ListaJson["fechaModificacion"]),
                        IdSucursal = ListaJson["idSucursal"].AsInt,
                        Estado = ListaJson["estado"].AsBool,
                        Items = new List<Item>()
                    };

                    // Each element of the list's "items" array becomes an Item. Money fields are
                    // read as decimal; ids, codes and quantities are read as int.
                    foreach (var itemTemp in ListaJson["items"].AsArray)
                    {
                        JSONNode ItemJson = itemTemp.Value;
                        Item item = new Item
                        {
                            Id = ItemJson["id"].AsInt,
                            IdTipoItem = ItemJson["idTipoItem"].AsInt,
                            Codigo = ItemJson["codigo"].AsInt,
                            CodigoInterno = ItemJson["codigoInterno"],
                            Descripcion = ItemJson["descripcion"],
                            Cantidad = ItemJson["cantidad"].AsInt,
                            PrecioUnitario = ItemJson["precioUnitario"].AsDecimal,
                            DescuentoUnitario = ItemJson["descuentoUnitario"].AsDecimal,
                            ValorTotal = ItemJson["valorTotal"].AsDecimal,
                            Estado = ItemJson["estado"].AsBool,
                            DescuentoTotal = ItemJson["descuentoTotal"].AsDecimal,
                            IdUbicacionStock = ItemJson["idUbicacionStock"].AsInt
                        };
                        listaItem.Items.Add(item);
                    }

                    DataManager.Instance.listas.Add(listaItem);
                }
                // Fires only after every list and item has mapped without an exception.
                ListasRecibidas.Raise();
            }
            // Raised on both the success and the failure branch, so the loading screen goes away
            // once a parsable envelope arrives.
            OffCargaScreen.Raise();

        }
        catch (Exception e)
        {
            // Manejar excepciones (por ejemplo, mostrar un mensaje de error)
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }
        // Reached after either branch, because the catch absorbs the exceptions thrown while
        // parsing or mapping.
        listaRequest.Dispose();
    }

    public void CrearOModificarListaItem(ListaItem listaItem)
    {
        StartCoroutine(CrearOModificarListaItemAPI(listaItem));
    }
    /// <summary>
    /// Posts the ListaItem object itself as the body to CREAR_MODIFICAR_LISTA_ITEM and reports the
    /// outcome. Nothing in DataManager is updated here.
    /// </summary>
    private IEnumerator CrearOModificarListaItemAPI(ListaItem listaItem)
    {
        string listasURL = DEFAULT_API + CREAR_MODIFICAR_LISTA_ITEM;

        UnityWebRequest listaRequest = CreateRequestData(listasURL, RequestType.POST, listaItem);
        yield return listaRequest.SendWebRequest();
        string Response = listaRequest.downloadHandler.text;
        try
        {
            var responseJson = (JSONObject)JSON.Parse(Response);

            // chequeo respuesta
            if (!responseJson["success"].AsBool)
            {
                Modal.Raise(responseJson["error"]);
            }
            else
            {
                // The success text is fixed. The server's "mensaje" is ignored here, unlike in the
                // service and category saves.
                Modal.Raise("Lista Actualizada de manera exitosa.");
                ListaItemModificacionOAltaExitoso.Raise();
            }
            OffCargaScreen.Raise();
        }
        catch (Exception e)
        {
            // Manejar excepciones (por ejemplo, mostrar un mensaje de error)
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }

        listaRequest.Dispose();
    }

    public void ObtenerListaPorId(int idListaItem)
    {
        StartCoroutine(ObtenerListaPorIdAPI(idListaItem));
    }
    /// <summary>
    /// Loads one list, chosen by id and sent in an IdListaItemViewModel body, into
    /// DataManager.Instance.listaConsultada, then raises ListaRecibida.
    /// </summary>
    private IEnumerator ObtenerListaPorIdAPI(int idListaItem)
    {
        string listasURL = DEFAULT_API + LISTA_ITEMS;

        IdListaItemViewModel requestData = new IdListaItemViewModel
        {
            IdListaItem = idListaItem
        };

        UnityWebRequest listaRequest = CreateRequestData(listasURL, RequestType.POST, requestData);

        yield return listaRequest.SendWebRequest();
        string Response = listaRequest.downloadHandler.text;

        // Called before the response is inspected, so it runs on success, on failure and when an
        // exception is thrown.
        DataManager.Instance.LimpiarItems();

        try
        {

            var responseJson = (JSONObject)JSON.Parse(Response);
            // There is no "success" check here. The as-cast yields null when "objetoGenerico" is
            // not a JSON object, which routes to the else branch instead of throwing.
            JSONObject ListaJson = responseJson["objetoGenerico"] as JSONObject;

            if (ListaJson != null)
            {
                ListaItem listaItem = new ListaItem
                {
                    IdListaItem = ListaJson["idListaItem"].AsInt,
                    Comentario = ListaJson["comentario"],
                    FechaModificacion = DateTime.Parse(ListaJson["fechaModificacion"]),
                    IdSucursal = ListaJson["idSucursal"].AsInt,
                    Estado = ListaJson["estado"].AsBool,
                    Items = new List<Item>()
                };

                foreach (var itemTemp in ListaJson["items"].AsArray)
                {
                    JSONNode ItemJson = itemTemp.Value;
                    Item item = new Item
                    {
                        Id = ItemJson["id"].AsInt,
                        IdTipoItem = ItemJson["idTipoItem"].AsInt,
                        Codigo = ItemJson["codigo"].AsInt,
                        CodigoInterno = ItemJson["codigoInterno"],
                        Descripcion = ItemJson["descripcion"],
                        Cantidad = ItemJson["cantidad"].AsInt,
                        PrecioUnitario = ItemJson["precioUnitario"].AsDecimal,
                        DescuentoUnitario = ItemJson["descuentoUnitario"].AsDecimal,
                        ValorTotal = ItemJson["valorTotal"].AsDecimal,
                        Estado = ItemJson["estado"].AsBool,
                        DescuentoTotal = ItemJson["descuentoTotal"].AsDecimal,
                        IdUbicacionStock = ItemJson["idUbicacionStock"].AsInt
                    };
                    listaItem.Items.Add(item);
                }


                // Assigned only after the list and all its items have mapped; a mapping exception
                // leaves listaConsultada unchanged.
                DataManager.Instance.listaConsultada = listaItem;

                // The loading screen is hidden before ListaRecibida is raised, so listeners run
                // with it already dismissed.
                OffCargaScreen.Raise();
                ListaRecibida.Raise();
            }
            else
            {
                OffCargaScreen.Raise();
                // The envelope's "error" text is not read on this path. Any reply without an
                // object under "objetoGenerico" gets this fixed message.
                Modal.Raise("Error: El objetoGenerico no es un JSONObject.");
            }


        }
        catch (Exception e)
        {
            // Manejar excepciones (por ejemplo, mostrar un mensaje de error)
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }
        listaRequest.Dispose();
    }

    #endregion

    #region SERVICIOS 
    public void AltaServicio(AltaModificarServicioViewModel model)
    {
        StartCoroutine(AltaServicioAPI(model));
    }
    /// <summary>
    /// Posts the service model to ALTA_SERVICIO. Because this coroutine is public, another
    /// coroutine can also yield on it directly.
    /// </summary>
    public IEnumerator AltaServicioAPI(AltaModificarServicioViewModel model)
    {
        string servicioURL = DEFAULT_API + ALTA_SERVICIO;

        UnityWebRequest request = CreateRequestData(servicioURL, RequestType.POST, model);

        yield return request.SendWebRequest();
        string Response = request.downloadHandler.text;
        try
        {
            var responseJson = (JSONObject)JSON.Parse(Response);

            // chequeo respuesta
            if (!responseJson["success"].AsBool)
            {
                Modal.Raise(responseJson["error"]);
            }
            else
            {
                // On success the server's own "mensaje" is shown before
                // ServicioModificacionOAltaExitoso is raised.
                Modal.Raise(responseJson["mensaje"]);

                ServicioModificacionOAltaExitoso.Raise();
            }
            OffCargaScreen.Raise();

        }
        catch (Exception e)
        {
            // Manejar excepciones (por ejemplo, mostrar un mensaje de error)
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }


        request.Dispose();
    }

    public void ObtenerServicios(int idSucursal)
    {
        StartCoroutine(ObtenerServiciosAPI(idSucursal));
    }
    /// <summary>
    /// Reloads DataManager.Instance.servicios for one branch, with the branch id sent in a
    /// TraerServiciosViewModel body.
    /// </summary>
    public IEnumerator ObtenerServiciosAPI(int idSucursal)
    {
        string serviciosURL = DEFAULT_API + OBTENER_SERVICIOS;

        TraerServiciosViewModel requestData = new TraerServiciosViewModel
        {
            IdSucursal = idSucursal
        };

        UnityWebRequest request = CreateRequestData(serviciosURL, RequestType.POST, requestData);

        yield return request.SendWebRequest();
        string Response = request.downloadHandler.text;

        try
        {

            var responseJson = (JSONObject)JSON.Parse(Response);

            // chequeo respuesta
            if (!responseJson["success"].AsBool)
            {
                Modal.Raise(responseJson["error"]);
            }
            else
            {
                // Emptied only on success; a failure envelope keeps the previous services.
                DataManager.Instance.servicios.Clear();


                foreach (var servicio in responseJson["objetoGenerico"].AsArray)
                {
                    JSONNode ServicioJson = servicio.Value;

                    // The optional fields (minutos and the three bonificacion values) stay null
                    // when the JSON holds null instead of taking a numeric default. For example,
                    // "minutos": null gives Minutos == null, while "minutos": 45 gives 45.
                    Servicio oServicio = new Servicio
                    {
                        Id = ServicioJson["id"].AsInt,
                        Nombre = ServicioJson["nombre"],
                        Descripcion = ServicioJson["descripcion"],
                        Precio = ServicioJson["precio"].AsDecimal,
                        IdSucursal = ServicioJson["idSucursal"].AsInt,
                        Minutos = ServicioJson["minutos"] != null && !ServicioJson["minutos"].IsNull ? (int?)ServicioJson["minutos"].AsInt : null,
                        IdTipoServicio = ServicioJson["idTipoServicio"].AsInt,
                        BonificacionPorcentaje = ServicioJson["bonificacionPorcentaje"] != null && !ServicioJson["bonificacionPorcentaje"].IsNull ? (float?)ServicioJson["bonificacionPorcentaje"].AsFloat : null,
                        BonificacionValor = ServicioJson["bonificacionValor"] != null && !ServicioJson["bonificacionValor"].IsNull ? (decimal?)ServicioJson["bonificacionValor"].AsDecimal : null,
                        BonificacionTotal = ServicioJson["bonificacionTotal"] != null && !ServicioJson["bonificacionTotal"].IsNull ? (decimal?)ServicioJson["bonificacionTotal"].AsDecimal : null
                    };




                    DataManager.Instance.servicios.Add(oServicio);
                }
            }
            OffCargaScreen.Raise();
            // Raised after the if/else, so it fires even when the server reported failure. In that
            // case servicios still holds the previous data.
            ServiciosRecibidos.Raise();

        }
        catch (Exception e)
        {
            // Manejar excepciones (por ejemplo, mostrar un mensaje de error)
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }


        request.Dispose();
    }
    public void AltaTipoServicio(AltaModificarTipoServicioViewModel model)
    {
        StartCoroutine(AltaTipoServicioAPI(model));
    }
    /// <summary>
    /// Follows the same flow as AltaServicioAPI, posting to ALTA_TIPOSERVICIO and raising
    /// TipoServicioModificacionOAltaExitoso on success.
    /// </summary>
    public IEnumerator AltaTipoServicioAPI(AltaModificarTipoServicioViewModel model)
    {
        string tipoServicioURL = DEFAULT_API + ALTA_TIPOSERVICIO;

        UnityWebRequest tipoServicioRequest = CreateRequestData(tipoServicioURL, RequestType.POST, model);

        yield return tipoServicioRequest.SendWebRequest();
        string Response = tipoServicioRequest.downloadHandler.text;
       
        try
        {
            var responseJson = (JSONObject)JSON.Parse(Response);

            // chequeo respuesta
            if (!responseJson["success"].AsBool)
            {
                Modal.Raise(responseJson["error"]);
            }
            else
            {
                Modal.Raise(responseJson["mensaje"]);

                TipoServicioModificacionOAltaExitoso.Raise();
            }
            OffCargaScreen.Raise();

        }
        catch (Exception e)
        {
            // Manejar excepciones (por ejemplo, mostrar un mensaje de error)
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }


        tipoServicioRequest.Dispose();
    }
    public void ObtenerTiposServicio()
    {
        StartCoroutine(ObtenerTiposServicioAPI());
    }
    /// <summary>
    /// Fetches all service types and replaces DataManager.Instance.tiposServicios with them.
    /// </summary>
    public IEnumerator ObtenerTiposServicioAPI()
    {
        string tipoServiciosURL = DEFAULT_API + TRAER_TIPOSERVICIO;

        // A GET with no payload, so null is passed as the body.
        UnityWebRequest Request = CreateRequestData(tipoServiciosURL, RequestType.GET, null);

        yield return Request.SendWebRequest();
        string Response = Request.downloadHandler.text;

        try
        {
            var responseJson = (JSONObject)JSON.Parse(Response);

            // chequeo respuesta
            if (!responseJson["success"].AsBool)
            {
                Modal.Raise(responseJson["error"]);
            }
            else
            {
                DataManager.Instance.tiposServicios.Clear();
                foreach (var tipoServicio in responseJson["objetoGenerico"].AsArray)
                {
                    JSONNode tipoServicioJson = tipoServicio.Value;

                    // Only the id and the name are mapped for each type.
                    TipoServicio oTipoServicio = new TipoServicio
                    {
                        Id = tipoServicioJson["id"].AsInt,
                        TipoServicioNombre = tipoServicioJson["tipoServicioNombre"],
                    };




                    DataManager.Instance.tiposServicios.Add(oTipoServicio);
                }
                // Fires only when the success branch finishes mapping, unlike ServiciosRecibidos.
                TiposServiciosRecibidos.Raise();
            }
            OffCargaScreen.Raise();

        }
        catch (Exception e)
        {
            // Manejar excepciones (por ejemplo, mostrar un mensaje de error)
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }
        finally
        {
            // The finally block runs on every path, including exceptions, so CompletarTarea is
            // called whatever the outcome.
            DataManager.Instance.CompletarTarea();
        }

        Request.Dispose();
    }
    public void DescargarPlantillaServicios()
    {
        StartCoroutine(DescargarPlantillaServiciosAPI());
    }

    /// <summary>
    /// Downloads the bulk-load services template and saves it as a local .xlsx file. Success is
    /// judged from request.result because the body is raw file bytes, not a JSON envelope.
    /// </summary>
    private IEnumerator DescargarPlantillaServiciosAPI()
    {
        string plantillaUrl = DEFAULT_API + GET_PLANILLA_SERVICIOS;

        UnityWebRequest request = CreateRequestData(plantillaUrl, RequestType.GET, null);
        yield return request.SendWebRequest();

        try
        {
            // The save dialog opens only after a successful download. If the returned path is null
            // or empty, the code below falls back to a default location.
            if (request.result == UnityWebRequest.Result.Success)
            {
                // Obtener la ruta de guardado seleccionada por el usuario
                string savePath = "";

                 // ABRE EXPLORADOR
                savePath = StandaloneFileBrowser.SaveFilePanel(
                    title: "Guardar plantilla",
                    directory: "",
                    defaultName: "PlantillaCargaMasivaServicios",
                    extension: "xlsx"
                );
                // Si el usuario no selecciona una ruta, usar la predeterminada
                if (string.IsNullOrEmpty(savePath))
                {
                    // When no path was chosen the file is still saved, as
                    // PlantillaCargaMasivaServicios.xlsx inside Application.persistentDataPath.
                    // This modal can then be followed by the success modal.
                    savePath = Path.Combine(Application.persistentDataPath, "PlantillaCargaMasivaServicios.xlsx");
                    Debug.LogWarning("Ruta de guardado no seleccionada. Usando ruta predeterminada: " + savePath);
                    Modal.Raise("Ruta no seleccionada. Archivo guardado en ubicación predeterminada.");
                }



                // Guardar el archivo en la ruta seleccionada
                try
                {
                    // Writes the downloaded bytes as-is. Write errors go to the inner catch, so
                    // the user sees a save-specific message instead of the generic "Error
                    // inesperado".
                    File.WriteAllBytes(savePath, request.downloadHandler.data);
                    Debug.Log("Archivo guardado correctamente en: " + savePath);
                    Modal.Raise("Plantilla descargada exitosamente en: " + savePath);

                    Application.OpenURL("file://" + Path.GetDirectoryName(savePath));

                }
                catch (Exception saveEx)
                {
                    Debug.LogError($"Error al guardar el archivo: {saveEx.Message}");
                    Modal.Raise("Error al guardar el archivo: " + saveEx.Message);
                }
            }
            else
            {
                Debug.LogError($"Error al descargar la plantilla: {request.error}");
                Modal.Raise("Error al descargar la plantilla: " + request.error);
            }
        }
        catch (Exception ex)
        {
            Debug.LogError($"DescargarPlantillaServiciosAPI Exception: {ex.Message}");
            Modal.Raise("Error inesperado: " + ex.Message);
        }
        finally
        {
            // Because this is a finally block, the loading screen is hidden and the request
            // disposed on every outcome, including the download-error branch.
            OffCargaScreen.Raise();
            request.Dispose();
        }
    }

    public void CargaMasivaServicios(List<Servicio> servicios)
    {
        StartCoroutine(CargaMasivaServiciosAPI(servicios));
    }

    /// <summary>
    /// Posts the whole services list as the body to POST_CARGA_MASIVA_SERVICIOS. The response body
    /// is not read here.
    /// </summary>
    private IEnumerator CargaMasivaServiciosAPI(List<Servicio> servicios)
    {
        string cargaMasivaUrl = DEFAULT_API + POST_CARGA_MASIVA_SERVICIOS;
        UnityWebRequest request = CreateRequestData(cargaMasivaUrl, RequestType.POST, servicios);

        yield return request.SendWebRequest();

        try
        {
            // Success means only that the transport completed without a connection or HTTP error,
            // as reported by UnityWebRequest.
            if (request.result == UnityWebRequest.Result.Success)
            {
                Debug.Log("Carga masiva de servicios exitosa.");
                Modal.Raise("Carga masiva de servicios exitosa.");
            }
            else
            {
                Debug.LogError($"Error en la carga masiva de servicios: {request.error}");
                Modal.Raise($"Error en la carga masiva de servicios: {request.error}");
            }
        }
        catch (Exception ex)
        {
            Debug.LogError($"Excepción durante la carga masiva de servicios: {ex.Message}");
            Modal.Raise($"Excepción durante la carga masiva de servicios: {ex.Message}");
        }
        finally
        {
            OffCargaScreen.Raise();
            request.Dispose();
        }
    }

    #endregion

    #region CATEGORIAS E INVENTARIOS 

    public void ListarCategorias()
    {
        StartCoroutine(ListarCategoriasAPI());
    }

    /// <summary>
    /// Replaces the DataManager categories, each with its nested subcategories, using the reply
    /// from GET_CATEGORIAS.
    /// </summary>
    public IEnumerator ListarCategoriasAPI()
    {

        string categoriasURL = DEFAULT_API + GET_CATEGORIAS;

        UnityWebRequest categoriaRequest = CreateRequestData(categoriasURL, RequestType.GET, null);

        yield return categoriaRequest.SendWebRequest();

        // Runs before the response is checked, so it takes effect on failure and on exceptions
        // too.
        DataManager.Instance.LimpiarCategorias();
        try
        {
            // Parsed without a cast. "objetoGenerico" is read before "success" is checked, but
            // that array is used only in the success branch.
            var responses = JSON.Parse(categoriaRequest.downloadHandler.text);
            JSONArray categoriasJson = responses["objetoGenerico"].AsArray;

            // chequeo respuesta
            if (!responses["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise(responses["error"]);
            }
            else
            {
                // The inner try handles mapping errors separately. Their modal shows the full
                // exception text ("Error " + e) rather than only its message.
                try
                {
                    // Iteramos sobre cada ítem del JSON
                    foreach (var categoriaTemp in categoriasJson)
                    {
                        // Convertimos cada ítem en un JSONObject
                        JSONNode categoriaJson = categoriaTemp.Value;

                        // Creamos una instancia de Categoria y asignamos los valores
                        Categoria cat = new Categoria
                        {
                            Id = categoriaJson["id"].AsInt,
                            Nombre = categoriaJson["nombre"]
                        };

                        foreach (var subcategoriaTemp in categoriaJson["subcategorias"].AsArray)
                        {
                            JSONNode subcategoriaJson = subcategoriaTemp.Value;

                            Subcategoria sub = new Subcategoria()
                            {
                                Id = subcategoriaJson["id"].AsInt,
                                Nombre = subcategoriaJson["nombre"],
                                IdCategoria = subcategoriaJson["idCategoria"].AsInt
                            };

                            // Each subcategory is attached to the category object being built. Its
                            // own "idCategoria" is stored as received and is not compared with the
                            // parent id.
                            cat.Subcategorias.Add(sub);

                        }



                        DataManager.Instance.categorias.Add(cat);


                    }
                    OffCargaScreen.Raise();
                    // Fires only if every category and subcategory mapped; categories added before
                    // a failure remain in DataManager.
                    ListaCategoriasRecibida.Raise();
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
            // Manejar excepciones (por ejemplo, mostrar un mensaje de error)
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }
        finally
        {
            // Runs on every path, so CompletarTarea is called even after a failure or an
            // exception.
            DataManager.Instance.CompletarTarea();
        }

        categoriaRequest.Dispose();
    }

    public void AltaOModificarCategoria(AltaOModificacionCategoriaViewModel model)
    {
        StartCoroutine(AltaOModificacionCategoriaAPI(model));
    }

    /// <summary>
    /// Posts the category model to ALTA_CATEGORIA. It shows "mensaje" or "error" and raises
    /// CategoriaModificacionOAltaExitoso on success.
    /// </summary>
    public IEnumerator AltaOModificacionCategoriaAPI(AltaOModificacionCategoriaViewModel model)
    {
        string categoriaURL = DEFAULT_API + ALTA_CATEGORIA;

        UnityWebRequest categoriaRequest = CreateRequestData(categoriaURL, RequestType.POST, model);

        yield return categoriaRequest.SendWebRequest();
        string Response = categoriaRequest.downloadHandler.text;

        try
        {
            var responseJson = (JSONObject)JSON.Parse(Response);

            // chequeo respuesta
            if (!responseJson["success"].AsBool)
            {
                Modal.Raise(responseJson["error"]);
            }
            else
            {
                Modal.Raise(responseJson["mensaje"]);

                CategoriaModificacionOAltaExitoso.Raise();
            }
            OffCargaScreen.Raise();

        }
        catch (Exception e)
        {
            // Manejar excepciones (por ejemplo, mostrar un mensaje de error)
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }
        finally
        {
            // As in the category list loader, CompletarTarea is called whether the save worked or
            // not.
            DataManager.Instance.CompletarTarea();
        }


        categoriaRequest.Dispose();
    }

    public void AltaOModificarSubcategoria(AltaOModificacionSubcategoriaViewModel model)
    {
        StartCoroutine(AltaOModificacionSubcategoriaAPI(model));
    }

    /// <summary>
    /// Same flow as the category save, posting to ALTA_SUBCATEGORIA and raising
    /// SubcategoriaModificacionOAltaExitoso. There is no CompletarTarea call here.
    /// </summary>
    public IEnumerator AltaOModificacionSubcategoriaAPI(AltaOModificacionSubcategoriaViewModel model)
    {
        string subcategoriaURL = DEFAULT_API + ALTA_SUBCATEGORIA;

        UnityWebRequest subcategoriaRequest = CreateRequestData(subcategoriaURL, RequestType.POST, model);

        yield return subcategoriaRequest.SendWebRequest();
        string Response = subcategoriaRequest.downloadHandler.text;

        try
        {
            var responseJson = (JSONObject)JSON.Parse(Response);

            // chequeo respuesta
            if (!responseJson["success"].AsBool)
            {
                Modal.Raise(responseJson["error"]);
            }
            else
            {
                Modal.Raise(responseJson["mensaje"]);

                SubcategoriaModificacionOAltaExitoso.Raise();
            }
            OffCargaScreen.Raise();

        }
        catch (Exception e)
        {
            // Manejar excepciones (por ejemplo, mostrar un mensaje de error)
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }


        subcategoriaRequest.Dispose();
    }
    #endregion

    #region CLIENTES
    /// <summary>
    /// Starts the overload below with the default clients route GET_CLIENTES.
    /// </summary>
    public void ListarClientes()
    {
        StartCoroutine(ListarClientes(GET_CLIENTES));
    }
    /// <summary>
    /// Loads clients into DataManager.clientes. The route is appended to DEFAULT_API, so the same
    /// mapping applies to whatever endpoint is passed.
    /// </summary>
    public IEnumerator ListarClientes(string route)
    {
        string consultaClientesURL = DEFAULT_API + route;

        UnityWebRequest ClientesRequest = CreateRequestData(consultaClientesURL, RequestType.GET, null);

        yield return ClientesRequest.SendWebRequest();

        // Parsed outside the try, so a parse exception is not caught here.
        var responses = JSON.Parse(ClientesRequest.downloadHandler.text);
        // Clients are cleared after parsing but before "success" is checked, so a failure reply
        // leaves the list empty.
        DataManager.LimpiarClientes();
        try
        {
            JSONArray clientesJson = responses["objetoGenerico"].AsArray;

            // chequeo respuesta
            if (!responses["success"].AsBool)
            {
                OffCargaScreen.Raise();
                // Server-side failures are reported through RespuestaConsultaClientes with the
                // server's text, not through Modal.
                RespuestaConsultaClientes.Raise(responses["error"]);
            }
            else
            {
                // If mapping throws, the error is reported and execution continues past this
                // catch. OffCargaScreen and ListaClientesRecibida then still fire, with only the
                // clients mapped before the failure.
                try
                {
                    // Iteramos sobre cada ítem del JSON
                    foreach (var clienteTemp in clientesJson)
                    {
                        // Convertimos cada ítem en un JSONObject
                        JSONNode clienteJson = clienteTemp.Value;

                        // Creamos una instancia de Cliente y asignamos los valores
                        Cliente cliente = new Cliente
                        {
                            id = clienteJson["id"],
                            id_rut = clienteJson["id_rut"],
                            nombre = clienteJson["nombre"],
                            fecha_alta = DateTime.Parse(clienteJson["fecha_alta"]),
                            fecha_baja = !string.IsNullOrEmpty(clienteJson["fecha_baja"]) ? DateTime.Parse(clienteJson["fecha_baja"]) : (DateTime?)null,
                            estado = clienteJson["estado"].AsBool,
                            posee_credito = clienteJson["posee_credito"].AsBool,
                            id_credito = clienteJson["id_credito"],
                            id_tipoCliente = clienteJson["id_tipoCliente"],
                            email = clienteJson["email"],
                            telefono_principal = clienteJson["telefono_principal"],
                            id_direccion = clienteJson["id_direccion"],
                            id_contacto = clienteJson["id_contacto"]
                        };
                        // A client is added only after its whole initializer succeeds. fecha_alta
                        // must parse as a date or the mapping throws, while an empty fecha_baja
                        // becomes null instead of being parsed.
                        DataManager.clientes.Add(cliente);

                    }
                }
                catch (Exception e)
                {
                    Debug.Log("Error " + e);
                    OffCargaScreen.Raise();
                    RespuestaConsultaClientes.Raise("Error " + e);
                }
                // Also reached after the inner catch has already raised OffCargaScreen, so the
                // event can fire twice in that case.
                OffCargaScreen.Raise();
                ListaClientesRecibida.Raise();
            }


        }
        catch (Exception e)
        {
            // Manejar excepciones (por ejemplo, mostrar un mensaje de error)
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }

        ClientesRequest.Dispose();
    }

    public void ConsultarCliente(string rut)
    {
        StartCoroutine(ConsultarClienteAPI(rut));
    }

    /// <summary>
    /// Looks up a single client by rut, sent in a CredencialesCliente POST body, and stores the
    /// result in DataManager.clienteConsultado.
    /// </summary>
    public IEnumerator ConsultarClienteAPI(string _rut)
    {
        string consultaClienteURL = DEFAULT_API + CONSULTA_CLIENTE;

        CredencialesCliente credenciales = new CredencialesCliente
        {
            rut = _rut
        };

        UnityWebRequest ClientesRequest = CreateRequestData(consultaClienteURL, RequestType.POST, credenciales);

        yield return ClientesRequest.SendWebRequest();

        string Response = ClientesRequest.downloadHandler.text;
        // Reset before parsing, so any failure leaves no previously consulted client behind.
        DataManager.clienteConsultado = null;
        try
        {
            var responses = (JSONObject)JSON.Parse(Response);

            // chequeo respuesta
            if (!responses["success"].AsBool)
            {
                OffCargaScreen.Raise();
                // Both outcomes go through RespuestaConsultaCliente: the "error" text on failure
                // and "mensaje" on success. Modal is used only for exceptions in the outer catch.
                RespuestaConsultaCliente.Raise(responses["error"]);
            }
            else
            {
                try
                {

                    // Creamos una instancia de Cliente y asignamos los valores
                    Cliente cliente = new Cliente
                    {
                        id = responses["objetoGenerico"]["id"],
                        id_rut = responses["objetoGenerico"]["id_rut"],
                        nombre = responses["objetoGenerico"]["nombre"],
                        fecha_alta = responses["objetoGenerico"]["fecha_alta"],
                        fecha_baja = responses["objetoGenerico"]["fecha_baja"],
                        estado = responses["objetoGenerico"]["estado"].AsBool,
                        posee_credito = responses["objetoGenerico"]["posee_credito"].AsBool,
                        id_credito = responses["objetoGenerico"]["id_credito"],
                        id_tipoCliente = responses["objetoGenerico"]["id_tipoCliente"],
                        email = responses["objetoGenerico"]["email"],
                        telefono_principal = responses["objetoGenerico"]["telefono_principal"],
                        id_direccion = responses["objetoGenerico"]["id_direccion"],
                        id_contacto = responses["objetoGenerico"]["id_contacto"]
                    };
                    // Set only when every field has been read from "objetoGenerico" without an
                    // exception.
                    DataManager.clienteConsultado = cliente;

                    OffCargaScreen.Raise();
                    RespuestaConsultaCliente.Raise(responses["mensaje"]);

                }
                catch (Exception e)
                {
                    Debug.Log("Error " + e);
                    OffCargaScreen.Raise();
                    RespuestaConsultaCliente.Raise("Error " + e);
                }
            }


        }
        catch (Exception e)
        {
            // Manejar excepciones (por ejemplo, mostrar un mensaje de error)
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }

        ClientesRequest.Dispose();
    }

    /// <summary>
    /// Starts ConsultarDataPersonaAPI for the given rut.
    /// </summary>
    public void ConsultarDatosPersona(string rut)
    {
        StartCoroutine(ConsultarDataPersonaAPI(rut));
    }
    public void ConsultarDatosEmpresa(string rut)
    {
        Debug.Log("ConsultarDatosEmpresa");
        StartCoroutine(ConsultarDataEmpresaAPI(rut));
    }
    /// <summary>
    /// Looks up company data by rut and stores it as DataManager.Instance.EmpresaConsultada. The
    /// reply is a flat object: its address fields are grouped into a Direccion, its phones and
    /// email into a Contacto, and "id_rut" becomes rut_empresa.
    /// </summary>
    public IEnumerator ConsultarDataEmpresaAPI(string _rut)
    {
        string consultaDatosEmpresaURL = DEFAULT_API + DATA_EMPRESA;

        CredencialesCliente credenciales = new CredencialesCliente
        {
            rut = _rut
        };

        UnityWebRequest ClientesRequest = CreateRequestData(consultaDatosEmpresaURL, RequestType.POST, credenciales);

        yield return ClientesRequest.SendWebRequest();

        string Response = ClientesRequest.downloadHandler.text;
        // Reset before parsing, so a failed lookup leaves EmpresaConsultada null.
        DataManager.Instance.EmpresaConsultada = null;
        try
        {
            var responses = (JSONObject)JSON.Parse(Response);

            // chequeo respuesta
            if (!responses["success"].AsBool)
            {
                OffCargaScreen.Raise();
                RespuestaConsultaCliente.Raise(responses["error"]);
            }
            else
            {
                try
                {
                    // Creamos una instancia de Empresa y asignamos los valores
                    Empresa empresa = new Empresa
                    {
                        rut_empresa = responses["objetoGenerico"]["id_rut"],
                        razon_social = responses["objetoGenerico"]["razon_social"],
                        giro = responses["objetoGenerico"]["giro"],
                        direccion = new Direccion
                        {
                            direccion = responses["objetoGenerico"]["direccion"],
                            comuna = responses["objetoGenerico"]["comuna"],
                            ciudad = responses["objetoGenerico"]["ciudad"],
                        },
                        contacto = new Contacto
                        {
                            telefono_principal = responses["objetoGenerico"]["telefono_principal"],
                            telefono_secundario = responses["objetoGenerico"]["telefono_secundario"],
                            email = responses["objetoGenerico"]["email"],
                        }
                    };
                    DataManager.Instance.EmpresaConsultada = empresa;

                    OffCargaScreen.Raise();
                    RespuestaConsultaCliente.Raise(responses["mensaje"]);
                    // Raised after RespuestaConsultaCliente, so the shared client listeners
                    // receive the message first. This event then signals that EmpresaConsultada
                    // has been filled.
                    RespuestaDatosEmpresa.Raise();
                }
                catch (Exception e)
                {
                    Debug.Log("Error " + e);
                    OffCargaScreen.Raise();
                    RespuestaConsultaCliente.Raise("Error " + e);
                }
            }


        }
        catch (Exception e)
        {
            // Manejar excepciones (por ejemplo, mostrar un mensaje de error)
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }

        ClientesRequest.Dispose();
    }

    /// <summary>
    /// Starts the particular-client save coroutine, AltaOModificacionClienteParticularAPI.
    /// </summary>
    public void AltaClienteParticular(ClienteParticular cp)
    {
        StartCoroutine(AltaOModificacionClienteParticularAPI(cp));
    }

    public void AltaClienteEmpresa (ClienteEmpresa ce)
    {
        StartCoroutine(AltaOModificacionClienteEmpresaAPI(ce));
    }

    /// <summary>
    /// Posts a ClienteEmpresa to ALTA_CLIENTE_EMPRESA. In each branch the loading screen is hidden
    /// before the modal is shown.
    /// </summary>
    public IEnumerator AltaOModificacionClienteEmpresaAPI(ClienteEmpresa ce)
    {
        string altaClienteURL = DEFAULT_API + ALTA_CLIENTE_EMPRESA;

        UnityWebRequest ClientesRequest = CreateRequestData(altaClienteURL, RequestType.POST, ce);

        yield return ClientesRequest.SendWebRequest();

        string Response = ClientesRequest.downloadHandler.text;
            
        try
        {
                    
            var responseJson = (JSONObject)JSON.Parse(Response);

            // chequeo respuesta
            if (!responseJson["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise(responseJson["error"]);
            }
            else
            {
                // On success the server's "mensaje" is shown, and AltaClientesExitosa is raised
                // afterwards.
                OffCargaScreen.Raise();
                Modal.Raise(responseJson["mensaje"]);

                AltaClientesExitosa.Raise();
            }

        }
        catch (Exception e)
        {
            // Manejar excepciones (por ejemplo, mostrar un mensaje de error)
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }
        ClientesRequest.Dispose();
    }
    #endregion


}
