/*
 * Coroutines that call the backend for collaborators, products, brands, measures and origins. Each
 * public void entry point only starts its coroutine. The coroutine builds a UnityWebRequest,
 * yields until it is sent, parses the JSON reply with SimpleJSON and branches on its "success"
 * flag, raising Modal with "error" when the flag is false. List calls refill a collection on
 * DataManager.Instance and raise a "...Recibida" event, while create and edit calls raise an
 * "...Exitoso" event and show "mensaje". OffCargaScreen is raised on the paths to hide the loading
 * screen, and three list coroutines also call DataManager.Instance.CompletarTarea.
 */
using SimpleJSON;
using System;
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

public partial class ApiController : MonoBehaviour
{

    #region Metodos Colaboradores

    // Alta o Modificar Colaborador
    public IEnumerator AltaOModificarColaboradorAPI(AltaColaboradorPersonaViewModel colaborador)
    {

        Debug.Log("AltaOModificarColaboradorAPI");


        // The URL is DEFAULT_API followed by a route constant; the same pattern is used
        // throughout.
        var API = DEFAULT_API + ALTA_COLABORADOR;
        UnityWebRequest ColaboradorRequest = CreateRequestData(API, RequestType.POST, colaborador);

        // Execution resumes here in a later frame, once the request has finished.
        yield return ColaboradorRequest.SendWebRequest();
        var data = ColaboradorRequest.downloadHandler.text;

        try
        {
            // If the reply is not a JSON object, for example an empty body, the cast throws. The
            // catch then shows the exception text in the modal.
            JSONObject jsObject = (JSONObject)JSON.Parse(data);
            // In SimpleJSON a missing "success" key reads as false, so a reply without the flag
            // takes the error branch.
            if (!jsObject["success"].AsBool)
            {
                Modal.Raise(jsObject["error"]);
            }
            else
            {
                // The success event is raised before the "mensaje" modal.
                ColaboradorModificacionOAltaExitoso.Raise();
                Modal.Raise(jsObject["mensaje"]);

            }
            // The loading screen is hidden on both outcomes of the flag check.
            OffCargaScreen.Raise();
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise(e + " AltaOModificarColaborador");
        }
        // The catch swallows every exception, so execution always reaches the Dispose after the
        // try.
        ColaboradorRequest.Dispose();

      
    }
    //Trae datos de la DB 
    public void ListarColaboradores()
    {
        // A void wrapper, so UI events that cannot start coroutines can trigger the load.
        StartCoroutine(TraerColaboradores());
    }
    // Obtener Colaboradores  
    public IEnumerator TraerColaboradores()
    {
        var API = DEFAULT_API + GET_COLABORADORES;
        UnityWebRequest colaboradoresRequest = CreateRequestData(API, RequestType.GET, null);

        yield return colaboradoresRequest.SendWebRequest();

        var data = JSON.Parse(colaboradoresRequest.downloadHandler.text);
        // The list is emptied before any item is read, so a failed request leaves it empty rather
        // than holding the previous data.
        DataManager.Instance.colaboradores.Clear();

        try
        {

            // The array is read before the success flag is checked; the outer catch handles a
            // malformed reply.
            var jS_Array = data["objetoGenerico"].AsArray;


            if (!data["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise(data["error"]);
            }
            else
            {
                try
                {
                    #region Asignacion de Valores

                    foreach (KeyValuePair<string, JSONNode> item in jS_Array)
                    {
                        // SimpleJSON converts each array entry, given as a key-value pair, into
                        // its node.
                        var jS_colaborador = (JSONNode)item;


                        // In SimpleJSON a JSON null or missing "fecha_baja" compares equal to
                        // null, which gives a null end date. "fecha_alta" is always parsed, and a
                        // bad value is caught by the inner catch. Nested persona, cargo and
                        // sucursal objects are copied field by field.
                        Colaborador elemento = new Colaborador
                        {
                            id = jS_colaborador["id"].AsInt,
                            rut_persona = jS_colaborador["rut_persona"],
                            fecha_alta = System.DateTime.Parse(jS_colaborador["fecha_alta"]),
                            fecha_baja = jS_colaborador["fecha_baja"] != null ? System.DateTime.Parse(jS_colaborador["fecha_baja"]) : (DateTime?)null,
                            password = jS_colaborador["password"],
                            id_cargo = jS_colaborador["id_cargo"].AsInt,
                            id_permisos = jS_colaborador["id_permisos"].AsInt,
                            estado = jS_colaborador["estado"].AsBool,
                            id_sucursal = jS_colaborador["id_sucursal"].AsInt,

                            Persona = new Persona
                            {
                                rut_persona = jS_colaborador["persona"]["rut_persona"],
                                nombre_completo = jS_colaborador["persona"]["nombre_completo"],
                                fecha_nacimiento = jS_colaborador["persona"]["fecha_nacimiento"],
                                id_direccion = jS_colaborador["persona"]["id_direccion"].AsInt,
                                id_contacto = jS_colaborador["persona"]["id_contacto"].AsInt,
                                Contacto = new Contacto
                                {
                                    telefono_principal = jS_colaborador["persona"]["contacto"]["telefono_principal"],
                                    telefono_secundario = jS_colaborador["persona"]["contacto"]["telefono_secundario"],
                                    email = jS_colaborador["persona"]["contacto"]["email"],
                                },
                                Direccion = new Direccion
                                {
                                    direccion = jS_colaborador["persona"]["direccion"]["direccion"],
                                    comuna = jS_colaborador["persona"]["direccion"]["comuna"],
                                    ciudad = jS_colaborador["persona"]["direccion"]["ciudad"],
                                }
                            },
                            Cargo = new Cargo
                            {
                                id = jS_colaborador["cargo"]["id"].AsInt,
                                cargo = jS_colaborador["cargo"]["cargo"],
                            },
                            Sucursal = new Sucursal
                            {
                                id = jS_colaborador["sucursal"]["id"].AsInt,
                                Nombre = jS_colaborador["sucursal"]["nombre"],
                                Direccion = new Direccion
                                {
                                    direccion = jS_colaborador["sucursal"]["direccion"]["direccion"],
                                    comuna = jS_colaborador["sucursal"]["direccion"]["comuna"],
                                    ciudad = jS_colaborador["sucursal"]["direccion"]["ciudad"],
                                },
                                Contacto = new Contacto
                                {
                                    telefono_principal = jS_colaborador["sucursal"]["contacto"]["telefono_principal"],
                                    telefono_secundario = jS_colaborador["sucursal"]["contacto"]["telefono_secundario"],
                                    email = jS_colaborador["sucursal"]["contacto"]["email"],
                                },
                            }
                        };

                        DataManager.Instance.colaboradores.Add(elemento);
                    }
                    #endregion

                    // The loading screen is hidden before listeners of the received-list event
                    // react.
                    OffCargaScreen.Raise();
                    ListaColaboradoresRecibida.Raise();
                }
                catch (Exception e)
                {
                    Debug.Log("Error " + e);


                    OffCargaScreen.Raise();
                    Modal.Raise("Error " + e);
                }
            }
        }
        catch(Exception e)
        {
            // This outer catch covers failures outside the item loop, such as reading the flag or
            // the array.
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }
        finally
        {
            // The task is completed whether the request succeeded or failed.
            DataManager.Instance.CompletarTarea();

        }

        colaboradoresRequest.Dispose();
    
    }
    #endregion

    #region Metodos Productos
    //Trae datos de la DB 
    public void ListarTodosLosProductos()
    {
        StartCoroutine(ListarTodosLosProductosAPI());
    }

    private IEnumerator ListarTodosLosProductosAPI()
    {
        var API = DEFAULT_API + LISTAR_TODOS_LOS_PRODUCTOS;
        // A plain GET built with UnityWebRequest.Get, not through CreateRequestData.
        UnityWebRequest productosRequest = UnityWebRequest.Get(API);

        yield return productosRequest.SendWebRequest();

        var data = JSON.Parse(productosRequest.downloadHandler.text);
        // Cleared before parsing, so an error leaves the product list empty.
        DataManager.Instance.productos.Clear();

        try
        {
            if (!data["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise(data["error"]);
            }
            else
            {
                JSONArray jS_Array = data["objetoGenerico"].AsArray;

                foreach (KeyValuePair<string, JSONNode> item in jS_Array)
                {
                    var jS_producto = (JSONNode)item;

                    // JSON nulls map to null for the codes and the measure, to an empty string for
                    // the name and description, to null for the ids, and to DateTime.MinValue for
                    // the dates. The oems and numerosParte arrays become lists of their string
                    // values.
                    Producto elemento = new Producto
                    {
                        Id = jS_producto["id"].AsInt,
                        CodigoInterno = jS_producto["codigoInterno"].IsNull ? null : jS_producto["codigoInterno"],
                        CodigoProveedor = jS_producto["codigoProveedor"].IsNull ? null : jS_producto["codigoProveedor"],
                        CodigoReferencia = jS_producto["codigoReferencia"].IsNull ? null : jS_producto["codigoReferencia"],
                        NombreCorto = jS_producto["nombreCorto"].IsNull ? string.Empty : jS_producto["nombreCorto"],
                        DescripcionProducto = jS_producto["descripcionProducto"].IsNull ? string.Empty : jS_producto["descripcionProducto"],

                        IdMarca = jS_producto["idMarca"].IsNull ? (int?)null : jS_producto["idMarca"].AsInt,
                        IdOrigen = jS_producto["idOrigen"].IsNull ? (int?)null : jS_producto["idOrigen"].AsInt,
                        IdCategoria = jS_producto["idCategoria"].IsNull ? (int?)null : jS_producto["idCategoria"].AsInt,
                        IdSubcategoria = jS_producto["idSubcategoria"].IsNull ? (int?)null : jS_producto["idSubcategoria"].AsInt,

                        FechaAlta = jS_producto["fechaAlta"].IsNull ? DateTime.MinValue : DateTime.Parse(jS_producto["fechaAlta"]),
                        FechaModificacion = jS_producto["fechaModificacion"].IsNull ? DateTime.MinValue : DateTime.Parse(jS_producto["fechaModificacion"]),
                        Estado = jS_producto["estado"].AsBool,
                        Medida = jS_producto["medida"].IsNull ? null : jS_producto["medida"],
                        Oems = jS_producto["oems"].IsNull ? null : new List<string>(jS_producto["oems"].AsArray.Children.Select(oemNode => oemNode.Value)),
                        NumerosParte = jS_producto["numerosParte"].IsNull ? null : new List<string>(jS_producto["numerosParte"].AsArray.Children.Select(numeroParteNode => numeroParteNode.Value))
                    };

                    DataManager.Instance.productos.Add(elemento);
                }

                OffCargaScreen.Raise();
                ListaProductosRecibida.Raise();
            }
        }
        catch (Exception e)
        {
            Debug.Log("Error " + e);


            OffCargaScreen.Raise();
            Modal.Raise("Error " + e);
        }
        productosRequest.Dispose();
          

       
    }

    //Trae datos de la DB 
    public void ListarProductosNegocio(int idSucursal)
    {
        StartCoroutine(ListarProductosNegocioAPI(idSucursal));
    }
    private IEnumerator ListarProductosNegocioAPI(int idSucursal)
    {
        var API = DEFAULT_API + TRAER_PRODUCTOS_NEGOCIO;


        // The branch id is the only field of the POST body.
        TraerProductosNegocioViewModel traerProductosNegocio = new TraerProductosNegocioViewModel { IdSucursal = idSucursal };



        UnityWebRequest productosRequest = CreateRequestData(API, RequestType.POST, traerProductosNegocio);

        yield return productosRequest.SendWebRequest();

        var data = JSON.Parse(productosRequest.downloadHandler.text);
        // productosVenta is a separate list from productos, filled only by this call.
        DataManager.Instance.productosVenta.Clear();

        try
        {
            if (!data["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise(data["error"]);
            }
            else
            {
                JSONArray jS_Array = data["objetoGenerico"].AsArray;

                foreach (KeyValuePair<string, JSONNode> item in jS_Array)
                {
                    var jS_producto = (JSONNode)item;

                    // Unlike Producto, JSON null dates here stay null and a null NombreCorto stays
                    // null. Precio is rounded to whole units with ties away from zero, so 1234.5
                    // becomes 1235 and -2.5 becomes -3. PermiteDescuentos is true when the field
                    // is null, so a missing rule allows discounts.
                    ProductoResultado elemento = new ProductoResultado
                    {
                        Id = jS_producto["id"].AsInt,
                        CodigoInterno = jS_producto["codigoInterno"].IsNull ? null : jS_producto["codigoInterno"],
                        CodigoProveedor = jS_producto["codigoProveedor"].IsNull ? null : jS_producto["codigoProveedor"],
                        CodigoReferencia = jS_producto["codigoReferencia"].IsNull ? null : jS_producto["codigoReferencia"],
                        NombreCorto = jS_producto["nombreCorto"].IsNull ? null : jS_producto["nombreCorto"],
                        DescripcionProducto = jS_producto["descripcionProducto"].IsNull ? string.Empty : jS_producto["descripcionProducto"],

                        IdMarca = jS_producto["idMarca"].IsNull ? (int?)null : jS_producto["idMarca"].AsInt,
                        IdOrigen = jS_producto["idOrigen"].IsNull ? (int?)null : jS_producto["idOrigen"].AsInt,
                        IdCategoria = jS_producto["idCategoria"].IsNull ? (int?)null : jS_producto["idCategoria"].AsInt,
                        IdSubcategoria = jS_producto["idSubcategoria"].IsNull ? (int?)null : jS_producto["idSubcategoria"].AsInt,

                        FechaAlta = jS_producto["fechaAlta"].IsNull ? (DateTime?)null : DateTime.Parse(jS_producto["fechaAlta"]),
                        FechaModificacion = jS_producto["fechaModificacion"].IsNull ? (DateTime?)null : DateTime.Parse(jS_producto["fechaModificacion"]),
                        Estado = jS_producto["estado"].AsBool,
                        Precio = Math.Round(jS_producto["precio"].AsDecimal, 0, MidpointRounding.AwayFromZero),
                        TotalStock = jS_producto["totalStock"].IsNull ? (int?)null : jS_producto["totalStock"].AsInt,
                        NombreUbicacion = jS_producto["nombreUbicacion"].IsNull ? null : jS_producto["nombreUbicacion"],
                        IdUbicacionStock = jS_producto["idUbicacionStock"].IsNull ? (int?)null : jS_producto["idUbicacionStock"].AsInt,
                        NombreSucursal = jS_producto["nombreSucursal"].IsNull ? null : jS_producto["nombreSucursal"],
                        Medida = jS_producto["medida"].IsNull ? null : jS_producto["medida"],
                        Oems = jS_producto["oems"].IsNull ? null : new List<string>(jS_producto["oems"].AsArray.Children.Select(oemNode => oemNode.Value)),
                        NumerosParte = jS_producto["numerosParte"].IsNull ? null : new List<string>(jS_producto["numerosParte"].AsArray.Children.Select(numeroParteNode => numeroParteNode.Value)),
                        PermiteDescuentos = jS_producto["permite_descuentos"].IsNull || jS_producto["permite_descuentos"].AsBool 
                    };

                    DataManager.Instance.productosVenta.Add(elemento);
                }

              
                // The success branch does not hide the loading screen itself; the raise after the
                // try does it.
                ListaProductosVentaRecibida.Raise();
            }
        }
        catch(Exception e)
        {
            Debug.Log("Error " + e);

            Modal.Raise("Error " + e);
            OffCargaScreen.Raise();
        }

        // Raised after the try on every outcome, including after the catch has already raised it.
        OffCargaScreen.Raise();

        productosRequest.Dispose();
    }


    #endregion

    //Mt Producto
    public void AltaOModificarProducto(AltaOModificacionProductoViewModel model)
    {
        StartCoroutine(AltaOModificarProductoAPI(model));
    }

    private IEnumerator AltaOModificarProductoAPI(AltaOModificacionProductoViewModel model)
    {

        var API = DEFAULT_API + ALTA_MODIFICACION_PRODUCTO;
        UnityWebRequest productoRequest = CreateRequestData(API, RequestType.POST, model);

        yield return productoRequest.SendWebRequest();
        var data = productoRequest.downloadHandler.text;

        try
        {
            JSONObject jsObject = (JSONObject)JSON.Parse(data);
            // There are three outcomes: failure shows "error", a success whose "mensaje" starts
            // with "Advertencia:" shows only the message, and any other success raises the success
            // event and then shows the message.
            if (!jsObject["success"].AsBool)
            {
                Modal.Raise(jsObject["error"]);
            }
            else if (jsObject["mensaje"].Value.StartsWith("Advertencia:"))
            {
                // A warning does not raise ProductoModificacionOAltaExitoso, so listeners of that
                // event do not run.
                Modal.Raise(jsObject["mensaje"]);
            }
            else
            {
                ProductoModificacionOAltaExitoso.Raise();
                Modal.Raise(jsObject["mensaje"]);
            }
            OffCargaScreen.Raise();
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise("Error " + e);
        }
        productoRequest.Dispose();

    }

    public void CargaMasivaProductos(List<Producto> productos)
    {
        StartCoroutine(CargaMasivaProductosAPI(productos));
    }

    private IEnumerator CargaMasivaProductosAPI(List<Producto> productos)
    {
        var API = DEFAULT_API + CARGA_MASIVA_PRODUCTOS;
        // The whole product list is sent as the body of one POST.
        UnityWebRequest request = CreateRequestData(API, RequestType.POST, productos);

        yield return request.SendWebRequest();
        var data = request.downloadHandler.text;

        try
        {
            JSONObject jsObject = (JSONObject)JSON.Parse(data);
            if (!jsObject["success"].AsBool)
            {
                Modal.Raise(jsObject["error"]);
            }
            else
            {
                Modal.Raise(jsObject["mensaje"]);
            }
            OffCargaScreen.Raise();
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            // The exception text appears twice in this message.
            Modal.Raise(e + " CargaMasivaProductosAPI: " + e);
        }
        request.Dispose();
    }

    public void DescargarPlantillaProductos()
    {
        StartCoroutine(DescargarPlantillaProductosAPI());
    }

    private IEnumerator DescargarPlantillaProductosAPI()
    {
        var API = DEFAULT_API + GET_PLANILLA_PRODUCTOS;

        UnityWebRequest request = CreateRequestData(API, RequestType.GET, null);

        yield return request.SendWebRequest();

        try
        {
            // This download checks the transport result instead of a JSON flag, because the body
            // is the raw bytes of the spreadsheet.
            if (request.result == UnityWebRequest.Result.Success)
            {

                string path = "";

                // SaveFilePanel returns an empty path when the dialog is cancelled; that case
                // falls back to a file in persistentDataPath.
                path = SFB.StandaloneFileBrowser.SaveFilePanel("Guardar plantilla", "", "PlantillaCargaMasivaProductos", "xlsx");
                if (string.IsNullOrEmpty(path))
                {
                    // Usar ruta predeterminada si no se selecciona
                    path = Path.Combine(Application.persistentDataPath, "PlantillaCargaMasivaProductos.xlsx");
                    Debug.LogWarning("Ruta de guardado no seleccionada. Usando ruta predeterminada: " + path);
                    Modal.Raise("Ruta no seleccionada. Archivo guardado en ubicación predeterminada.");
                }

                try
                {
                    // An existing file at the path is overwritten.
                    File.WriteAllBytes(path, request.downloadHandler.data);

                    Debug.Log("Archivo guardado correctamente en: " + path);
                    Modal.Raise("Plantilla descargada exitosamente en: " + path);

                    Application.OpenURL("file://" + Path.GetDirectoryName(path));

                }
                catch (Exception ex)
                {
                    // Manejo de errores durante la escritura del archivo
                    Debug.LogError("Error al guardar el archivo: " + ex.Message);
                    Modal.Raise("Error al guardar el archivo: " + ex.Message);
                }
            }
            else
            {
                Debug.LogError("Error al descargar la plantilla: " + request.error);
                Modal.Raise("Error al descargar la plantilla: " + request.error);
            }
        }
        catch (Exception e)
        {
            // Manejo de errores inesperados
            Debug.LogError("DescargarPlantillaProductosAPI Exception: " + e.Message);
            Modal.Raise("Error inesperado: " + e.Message);
        }
        finally
        {
            // Ocultar pantalla de carga
            OffCargaScreen.Raise();
            // The loading screen is hidden and the request disposed in finally, so both happen on
            // every path.
            request.Dispose();
        }
    }




    public void DescargarProductosExistentesExcel()
    {
        StartCoroutine(DescargarProductosExistentesExcelAPI());
    }

    private IEnumerator DescargarProductosExistentesExcelAPI()
    {
        // Unlike the other calls, this route is written inline.
        var API = DEFAULT_API + "/api/Producto/GenerarPlanillaProductosExistentes";

        // A plain GET built with UnityWebRequest.Get, not through CreateRequestData.
        UnityWebRequest request = UnityWebRequest.Get(API);

        yield return request.SendWebRequest();

        try
        {
            if (request.result == UnityWebRequest.Result.Success)
            {

                string path = "";

                // As with the template, a cancelled dialog falls back to persistentDataPath.
                path = SFB.StandaloneFileBrowser.SaveFilePanel("Guardar archivo", "", "ProductosExistentes", "xlsx");


                if (string.IsNullOrEmpty(path))
                {
                    // Usar ruta predeterminada si no se selecciona
                    path = Path.Combine(Application.persistentDataPath, "ProductosExistentes.xlsx");
                    Debug.LogWarning("Ruta no seleccionada. Usando ruta predeterminada: " + path);
                    Modal.Raise("Ruta no seleccionada. Archivo guardado en ubicación predeterminada.");
                }

                try
                {
                    File.WriteAllBytes(path, request.downloadHandler.data);

                    Debug.Log("Archivo guardado correctamente en: " + path);
                    Modal.Raise("Archivo de productos descargado exitosamente en: " + path);

                    Application.OpenURL("file://" + Path.GetDirectoryName(path));
                }
                catch (Exception ex)
                {
                    // Manejo de errores durante la escritura del archivo
                    Debug.LogError("Error al guardar el archivo: " + ex.Message);
                    Modal.Raise("Error al guardar el archivo: " + ex.Message);
                }
            }
            else
            {
                Debug.LogError("Error al descargar archivo de productos: " + request.error);
                Modal.Raise("Error al descargar archivo de productos: " + request.error);
            }
        }
        catch (Exception e)
        {
            // Manejo de errores inesperados
            Debug.LogError("DescargarProductosExistentesExcelAPI Exception: " + e.Message);
            Modal.Raise("Error inesperado: " + e.Message);
        }
        finally
        {
            // Ocultar pantalla de carga
            OffCargaScreen.Raise();
            request.Dispose();
        }
    }



    #region Metodos de Clasificacion De Productos
    public void ListarMarcas()
    {
        StartCoroutine(ListarMarcasAPI());
    }

    public IEnumerator ListarMarcasAPI()
    {
        var API = DEFAULT_API + GET_MARCAS;
        UnityWebRequest marcaRequest = CreateRequestData(API, RequestType.GET, null);

        yield return marcaRequest.SendWebRequest();

        var data = JSON.Parse(marcaRequest.downloadHandler.text);

        // The marcas list is cleared through DataManager before parsing, so a failure leaves it
        // empty.
        DataManager.Instance.LimpiarMarcas();

        try
        {

            var jS_Array = data["objetoGenerico"].AsArray;

            if (!data["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise(data["error"]);
            }
            else
            {
                try
                {
                    #region Asignacion de Valores

                    foreach (KeyValuePair<string, JSONNode> item in jS_Array)
                    {
                        var jS_marca = (JSONNode)item;

                        Marca elemento = new Marca
                        {
                            Id = jS_marca["id"].AsInt,
                            Nombre = jS_marca["nombre"],
                        };

                        // The Marca is added directly to DataManager.Instance.marcas.
                        DataManager.Instance.marcas.Add(elemento);
                    }
                    #endregion

                    OffCargaScreen.Raise();
                    ListaMarcasRecibida.Raise();
                }
                catch (Exception e)
                {
                    Debug.Log("Error " + e);


                    OffCargaScreen.Raise();
                    Modal.Raise("Error " + e);
                }
            }
        }
        catch(Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }
        finally
        {
            // The task completes and the loading screen is hidden in finally, in addition to the
            // raises in the branches.
            DataManager.Instance.CompletarTarea();
            OffCargaScreen.Raise();
        }

        marcaRequest.Dispose();

        
    }


    // Crear o editar Marca
    public void AltaOModificarMarca(AltaOModificacionMarcaViewModel model)
    {
        StartCoroutine(AltaOModificacionMarcaAPI(model));
    }
    public IEnumerator AltaOModificacionMarcaAPI(AltaOModificacionMarcaViewModel model)
    {
        var API = DEFAULT_API + ALTA_MARCA;

        UnityWebRequest marcaRequest = CreateRequestData(API, RequestType.POST, model);

        yield return marcaRequest.SendWebRequest();
        var data = marcaRequest.downloadHandler.text;

        try
        {
            JSONObject jsObject = (JSONObject)JSON.Parse(data);
            if (!jsObject["success"].AsBool)
            {
                Modal.Raise(jsObject["error"]);
            }
            else
            {
                // Here the message is shown before the success event, the reverse of the
                // collaborator call.
                Modal.Raise(jsObject["mensaje"]);
                MarcaModificacionOAltaExitoso.Raise();

            }
            // Terminar screen Carga

            OffCargaScreen.Raise();

        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise(" AltaOModificacionMarcaAPI " + e);

        }
        marcaRequest.Dispose();

      
    }

    public void ListarMedidas()
    {
        StartCoroutine(ListarMedidasAPI());
    }
    public IEnumerator ListarMedidasAPI()
    {
        var API = DEFAULT_API + GET_MEDIDAS;
        UnityWebRequest medidaRequest = CreateRequestData(API, RequestType.GET, null);

        yield return medidaRequest.SendWebRequest();

        var data = JSON.Parse(medidaRequest.downloadHandler.text);
        // Medidas are cleared through DataManager before parsing, so a failure leaves the list
        // empty.
        DataManager.Instance.LimpiarMedidas();

        try
        {
            var jS_Array = data["objetoGenerico"].AsArray;

            if (!data["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise(data["error"]);
            }
            else
            {
                try
                {
                    #region Asignacion de Valores

                    foreach (KeyValuePair<string, JSONNode> item in jS_Array)
                    {
                        var jS_medida = (JSONNode)item;

                        Medida elemento = new Medida
                        {
                            Id = jS_medida["id"].AsInt,
                            UnidadMedida = jS_medida["unidadMedida"],
                        };

                        // Each measure keeps only its id and its unit.
                        DataManager.Instance.medidas.Add(elemento);
                    }
                    #endregion

                    OffCargaScreen.Raise();
                    ListaMedidasRecibida.Raise();
                }
                catch (Exception e)
                {
                    Debug.Log("Error " + e);


                    OffCargaScreen.Raise();
                    Modal.Raise("Error " + e);
                }
            }
        }
        catch(Exception  e)
        {
            OffCargaScreen.Raise();
            Modal.Raise("Error " + e);
        }
      

        medidaRequest.Dispose();

 
    }

    // Crear o editar Medida
    public void AltaOModificarMedida(AltaOModificacionMedidaViewModel model)
    {
        StartCoroutine(AltaOModificacionMedidaAPI(model));
    }
    public IEnumerator AltaOModificacionMedidaAPI(AltaOModificacionMedidaViewModel model)
    {
        var API = DEFAULT_API + ALTA_MEDIDA;

        UnityWebRequest medidaRequest = CreateRequestData(API, RequestType.POST, model);

        yield return medidaRequest.SendWebRequest();
        var data = medidaRequest.downloadHandler.text;

        try
        {
            JSONObject jsObject = (JSONObject)JSON.Parse(data);
            if (!jsObject["success"].AsBool)
            {
                Modal.Raise(jsObject["error"]);
            }
            else
            {
                // As with brands, the message comes before the success event.
                Modal.Raise(jsObject["mensaje"]);
                MedidaModificacionOAltaExitoso.Raise();

            }
            // Terminar screen Carga

            OffCargaScreen.Raise();

        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise(e + " AltaOModificacionMedidaAPI");

        }
        medidaRequest.Dispose();

        
    }
    public void ListarOrigenes()
    {
        StartCoroutine(ListarOrigenesAPI());
    }
    public IEnumerator ListarOrigenesAPI()
    {
        // The URL and request are built in one step; the result is the same GET as the other list
        // calls.
        UnityWebRequest origenRequest = CreateRequestData(DEFAULT_API + GET_ORIGENES, RequestType.GET, null);
        yield return origenRequest.SendWebRequest();
        var data = JSON.Parse(origenRequest.downloadHandler.text);
        DataManager.Instance.origenes.Clear();
        try
        {
            if (!data["success"].AsBool)
            {
                Modal.Raise(data["error"]);
            }
            else
            {
                foreach (KeyValuePair<string, JSONNode> item in data["objetoGenerico"].AsArray)
                {
                    // item.Value is the node for each origin; only id and nombre are read.
                    DataManager.Instance.origenes.Add(new Origen { Id = item.Value["id"].AsInt, Nombre = item.Value["nombre"] });
                }
                ListaOrigenesRecibida.Raise();
            }
        }
        catch (Exception e)
        {
            Modal.Raise(" Error : " + e.Message);
        }
        finally
        {
            // The task is completed and the loading screen hidden on every outcome.
            DataManager.Instance.CompletarTarea();
            OffCargaScreen.Raise();
        }
        origenRequest.Dispose();
    }
    
    #endregion
}
