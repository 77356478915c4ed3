/*
 * Wraps the server's document, invoice and stock endpoints as coroutines on ApiController. Each
 * public method starts a coroutine that builds a view model, POSTs it through CreateRequestData to
 * DEFAULT_API plus an endpoint constant, waits for the reply and parses its JSON body. Each reply
 * is checked for a success flag. On failure the server's error text goes to Modal; on success the
 * nodes under objetoGenerico become Documento objects through ConvertirJSONADocumento, or
 * sold-item view models through ConvertirJSONAItemVendido. Results are written to
 * DataManager.Instance before the matching event is raised, so listeners read state that is
 * already filled. Queries that share a DataManager list each clear and refill it, so the query
 * that finishes last decides its contents.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Globalization;

public partial class ApiController : MonoBehaviour
{
    /// <summary>
    /// Fetches documents by branch and document number. The server's array under objetoGenerico
    /// replaces DataManager.Instance.documentos, and DocumentosRecibidos is raised once the list is
    /// rebuilt.
    /// </summary>
    private IEnumerator ObtenerDocumentosPorNumeroAPI(int idSucursal, int numeroDocumento)
    {
        // The base and the endpoint constant are joined as they are, so the constant must supply
        // any path separator the base lacks.
        string url = DEFAULT_API + OBTENER_DOCUMENTO_POR_NUMERO;
        DocumentoPorNumeroViewModel viewModel = new DocumentoPorNumeroViewModel
        {
            IdSucursal = idSucursal,
            NumeroDocumento = numeroDocumento
        };
        // CreateRequestData builds the POST that carries the view model. The request is owned by
        // this coroutine and disposed in the finally block.
        UnityWebRequest docRequest = CreateRequestData(url, RequestType.POST, viewModel);

        // The coroutine resumes here once the request completes, whether it succeeded or failed.
        yield return docRequest.SendWebRequest();

        // The body is read before the try. The success flag inside the JSON, not the HTTP status,
        // decides which branch runs.
        string jsonString = docRequest.downloadHandler.text;

        try
        {
            // The cast needs the body's root to be a JSON object. Any other shape throws here and
            // ends in the catch block below.
            var jsonResponse = (SimpleJSON.JSONObject)SimpleJSON.JSON.Parse(jsonString);

            // Any value that AsBool does not read as true is treated as failure, and the server's
            // error text is shown.
            if (!jsonResponse["success"].AsBool)
            {
                Modal.Raise(jsonResponse["error"]);
                // yield break still runs the finally block, so the loading screen is closed and
                // the request disposed even when the server reports a failure.
                yield break;
            }

            // The list is cleared only after a successful reply, so a failed call keeps the
            // previous results. If a later node fails to convert, the list keeps the documents
            // added before it and DocumentosRecibidos is not raised.
            DataManager.Instance.documentos.Clear();

            // Each element of objetoGenerico becomes one Documento, added in the order the server
            // sent them.
            foreach (var documentoNode in jsonResponse["objetoGenerico"].AsArray)
            {
                Documento doc = ConvertirJSONADocumento(documentoNode);
                DataManager.Instance.documentos.Add(doc);
            }

            DocumentosRecibidos.Raise();
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            // The coroutine name is put before e.Message so the modal shows which call failed.
            Modal.Raise($"Error en ObtenerDocumentosPorNumeroAPI: {e.Message}");
        }
        finally
        {
            OffCargaScreen.Raise();
            docRequest.Dispose();
        }
    }


    public void ActualizarStockPorDocumento(int idDocumento)
    {
        // StartCoroutine ties the work to this MonoBehaviour, so the request stops being followed
        // if the component's GameObject is deactivated or destroyed. The method returns at once,
        // and results arrive later through events.
        StartCoroutine(ActualizarStockPorDocumentoAPI(idDocumento));
    }

    /// <summary>
    /// Asks the server to apply the stock changes for one document. On success the server's mensaje
    /// is shown and StockDocumentoActualizadoConExito is raised.
    /// </summary>
    private IEnumerator ActualizarStockPorDocumentoAPI(int idDocumento)
    {
        string url = DEFAULT_API + UPDATE_STOCK;

        IdDocumentoViewModel viewModel = new IdDocumentoViewModel
        {
            IdDocumento = idDocumento
        };

        UnityWebRequest stockRequest = CreateRequestData(url, RequestType.POST, viewModel);
        yield return stockRequest.SendWebRequest();
        string jsonString = stockRequest.downloadHandler.text;

        try
        {
            var jsonResponse = (SimpleJSON.JSONObject)SimpleJSON.JSON.Parse(jsonString);

            // This coroutine has no finally block, so it uses if/else instead of yield break. That
            // way every path reaches the OffCargaScreen and Dispose calls after the try.
            if (!jsonResponse["success"].AsBool)
            {
                Modal.Raise(jsonResponse["error"]);
            }
            else
            {
                // The message is raised before the event, so the modal is already showing when
                // listeners react.
                Modal.Raise(jsonResponse["mensaje"]);
                StockDocumentoActualizadoConExito.Raise();
            }

            OffCargaScreen.Raise();
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise($"Error en ActualizarStockPorDocumentoAPI: {e.Message}");
        }

        // Reached after both the try and the catch, so the request is disposed whichever way the
        // parse ended.
        OffCargaScreen.Raise();
        stockRequest.Dispose();
    }


    public void ObtenerDocumentosDiaActual(int idSucursal)
    {
        StartCoroutine(ObtenerDocumentosDiaActualAPI(idSucursal));
    }

    /// <summary>
    /// Loads one branch's documents for the current day into DataManager.Instance.documentos. Only
    /// IdSucursal is sent, so the GET_DOCUMENTOS_DIA endpoint decides which day counts.
    /// </summary>
    private IEnumerator ObtenerDocumentosDiaActualAPI(int idSucursal)
    {
        string url = DEFAULT_API + GET_DOCUMENTOS_DIA;

        IdSucursalViewModel viewModel = new IdSucursalViewModel
        {
            IdSucursal = idSucursal
        };

        UnityWebRequest documentoRequest = CreateRequestData(url, RequestType.POST, viewModel);
        yield return documentoRequest.SendWebRequest();

        string jsonString = documentoRequest.downloadHandler.text;

        try
        {
            var jsonResponse = (SimpleJSON.JSONObject)SimpleJSON.JSON.Parse(jsonString);

            // As in ActualizarStockPorDocumentoAPI, if/else stands in for yield break because the
            // cleanup after the try must still run.
            if (!jsonResponse["success"].AsBool)
            {
                Modal.Raise(jsonResponse["error"]);
            }
            else
            {
                // The list is cleared only in the success branch, so an error reply leaves the
                // previous list untouched.
                DataManager.Instance.documentos.Clear();
                foreach (var documentoNode in jsonResponse["objetoGenerico"].AsArray)
                {
                    Documento doc = ConvertirJSONADocumento(documentoNode);
                    DataManager.Instance.documentos.Add(doc);
                }

                DocumentosRecibidos.Raise();
            }

            OffCargaScreen.Raise();
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise($"Error en ObtenerDocumentosDiaActualAPI: {e.Message}");
        }

        // Reached from both branches and from the catch. This is why the if/else above is used
        // instead of yield break.
        OffCargaScreen.Raise();
        documentoRequest.Dispose();
    }

    public void ObtenerDocumentosSemanaActual(int idSucursal)
    {
        StartCoroutine(ObtenerDocumentosSemanaActualAPI(idSucursal));
    }

    /// <summary>
    /// Same flow as ObtenerDocumentosDiaActualAPI, but against GET_DOCUMENTOS_SEMANA. It fills the
    /// same documentos list and raises the same DocumentosRecibidos, so a listener cannot tell from
    /// the event which range it received.
    /// </summary>
    private IEnumerator ObtenerDocumentosSemanaActualAPI(int idSucursal)
    {
        string url = DEFAULT_API + GET_DOCUMENTOS_SEMANA;

        IdSucursalViewModel viewModel = new IdSucursalViewModel
        {
            IdSucursal = idSucursal
        };

        UnityWebRequest documentoRequest = CreateRequestData(url, RequestType.POST, viewModel);
        yield return documentoRequest.SendWebRequest();

        string jsonString = documentoRequest.downloadHandler.text;

        try
        {
            var jsonResponse = (SimpleJSON.JSONObject)SimpleJSON.JSON.Parse(jsonString);

            if (!jsonResponse["success"].AsBool)
            {
                Modal.Raise(jsonResponse["error"]);
            }
            else
            {
                // The day, week, number and whole-branch queries all rebuild this one list.
                // Whichever finishes last decides what it holds.
                DataManager.Instance.documentos.Clear();
                foreach (var documentoNode in jsonResponse["objetoGenerico"].AsArray)
                {
                    Documento doc = ConvertirJSONADocumento(documentoNode);
                    DataManager.Instance.documentos.Add(doc);
                }

                DocumentosRecibidos.Raise();
            }

            OffCargaScreen.Raise();
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise($"Error en ObtenerDocumentosSemanaActualAPI: {e.Message}");
        }

        OffCargaScreen.Raise();
        documentoRequest.Dispose();
    }

    /// <summary>
    /// Builds a Documento, with its ListaItem and items, from one server node. Integer fields read
    /// through AsInt. String fields are read straight from the node. Any throw here aborts the
    /// whole calling response, not just this document.
    /// </summary>
    private Documento ConvertirJSONADocumento(SimpleJSON.JSONNode documentoNode)
    {
        // Only the integer and string header fields are set in the initializer. The amounts and
        // dates follow as separate statements because TryParse needs out variables and
        // DateTime.Parse may throw.
        var documento = new Documento
        {
            Id = documentoNode["id"].AsInt,
            NumeroDocumento = documentoNode["numeroDocumento"].AsInt,
            RutEmisor = documentoNode["rutEmisor"],
            NombreEmisor = documentoNode["nombreEmisor"],
            RutReceptor = documentoNode["rutReceptor"],
            NombreReceptor = documentoNode["nombreReceptor"],
            GiroEmisor = documentoNode["giroEmisor"],
            GiroReceptor = documentoNode["giroReceptor"],
            ComunaEmisor = documentoNode["comunaEmisor"],
            ComunaReceptor = documentoNode["comunaReceptor"],
            CiudadEmisor = documentoNode["ciudadEmisor"],
            CiudadReceptor = documentoNode["ciudadReceptor"],
            DireccionEmisor = documentoNode["direccionEmisor"],
            DireccionReceptor = documentoNode["direccionReceptor"],
            EmailEmisor = documentoNode["emailEmisor"],
            EmailReceptor = documentoNode["emailReceptor"],
            TelefonoEmisor = documentoNode["telefonoEmisor"],
            TelefonoReceptor = documentoNode["telefonoReceptor"],
            IdVendedor = documentoNode["idVendedor"].AsInt,
            NombreVendedor = documentoNode["nombreVendedor"],
            Comentarios = documentoNode["comentarios"]
        };

        // The TryParse result is ignored, so text that cannot be read leaves the out value at 0.
        // With NumberStyles.Any and the invariant culture, "1,234.50" reads as 1234.50, and "abc"
        // gives 0.
        decimal.TryParse(documentoNode["totalDescuentos"], NumberStyles.Any, CultureInfo.InvariantCulture, out decimal totalDesc);
        documento.TotalDescuentos = totalDesc;
        decimal.TryParse(documentoNode["neto"], NumberStyles.Any, CultureInfo.InvariantCulture, out decimal neto);
        documento.Neto = neto;
        decimal.TryParse(documentoNode["iva"], NumberStyles.Any, CultureInfo.InvariantCulture, out decimal iva);
        documento.Iva = iva;
        decimal.TryParse(documentoNode["total"], NumberStyles.Any, CultureInfo.InvariantCulture, out decimal totalValor);
        documento.Total = totalValor;
        // DateTime.Parse uses the current culture, unlike the invariant-culture amounts above. It
        // throws on text it cannot read, which aborts this document and the whole response.
        documento.FechaEmision = DateTime.Parse(documentoNode["fechaEmision"]);
        // The due date is optional. When the node compares equal to null, the field stays null
        // instead of being parsed.
        documento.FechaVencimiento = documentoNode["fechaVencimiento"] != null ? DateTime.Parse(documentoNode["fechaVencimiento"]) : (DateTime?)null;
        // This IdListaItem comes from the document node itself. The nested listaItem object
        // carries its own idListaItem below, and the two are stored separately.
        documento.IdListaItem = documentoNode["idListaItem"].AsInt;
        documento.IdTipoDocumento = documentoNode["idTipoDocumento"].AsInt;
        documento.IdSucursal = documentoNode["idSucursal"].AsInt;
        documento.IdTipoCliente = documentoNode["idTipoCliente"].AsInt;
        documento.IdTipoAfecto = documentoNode["idTipoAfecto"].AsInt;
        documento.IdTipoPago = documentoNode["idTipoPago"].AsInt;
        documento.DiasCredito = documentoNode["diasCredito"].AsInt;

        // The nested listaItem object is required. Its fechaModificacion goes through
        // DateTime.Parse and its version through Convert.FromBase64String, and either call throws
        // on text it cannot read.
        var listaItem = new ListaItem
        {
            IdListaItem = documentoNode["listaItem"]["idListaItem"].AsInt,
            Comentario = documentoNode["listaItem"]["comentario"],
            FechaModificacion = DateTime.Parse(documentoNode["listaItem"]["fechaModificacion"]),
            IdSucursal = documentoNode["listaItem"]["idSucursal"].AsInt,
            Estado = documentoNode["listaItem"]["estado"].AsBool,
            Version = Convert.FromBase64String(documentoNode["listaItem"]["version"]),
            Items = new List<Item>()
        };

        // Attached before the item loop. Items are appended to this same ListaItem instance, so
        // documento.ListaItem.Items ends up holding them.
        documento.ListaItem = listaItem;

        // An empty items array leaves Items as the empty list created above.
        foreach (SimpleJSON.JSONNode itemNode in documentoNode["listaItem"]["items"].AsArray)
        {
            // Each item amount uses the TryParse result in a conditional, which gives the same
            // outcome as the header amounts: unreadable text yields 0. Codigo and Cantidad are
            // whole numbers through AsInt, and DescuentoPorcentaje is a float, not a decimal.
            var item = new Item
            {
                Id = itemNode["id"].AsInt,
                IdTipoItem = itemNode["idTipoItem"].AsInt,
                Codigo = itemNode["codigo"].AsInt,
                CodigoInterno = itemNode["codigoInterno"],
                Descripcion = itemNode["descripcion"],
                Cantidad = itemNode["cantidad"].AsInt,
                PrecioUnitario = decimal.TryParse(itemNode["precioUnitario"], NumberStyles.Any, CultureInfo.InvariantCulture, out decimal precioUnitario) ? precioUnitario : 0,
                DescuentoUnitario = decimal.TryParse(itemNode["descuentoUnitario"], NumberStyles.Any, CultureInfo.InvariantCulture, out decimal descuentoUnitario) ? descuentoUnitario : 0,
                ValorTotal = decimal.TryParse(itemNode["valorTotal"], NumberStyles.Any, CultureInfo.InvariantCulture, out decimal valorTotal) ? valorTotal : 0,
                DescuentoTotal = decimal.TryParse(itemNode["descuentoTotal"], NumberStyles.Any, CultureInfo.InvariantCulture, out decimal descuentoTotal) ? descuentoTotal : 0,
                Estado = itemNode["estado"].AsBool,
                IdUbicacionStock = itemNode["idUbicacionStock"].AsInt,
                DescuentoPorcentaje = itemNode["descuentoPorcentaje"].AsFloat
            };
            listaItem.Items.Add(item);
        }

        // Returns the filled document. The caller decides where it is stored and which event
        // follows.
        return documento;
    }

    public void ObtenerDocumentosConListaItems(int idSucursal)
    {
        StartCoroutine(ObtenerDocumentosConListaItemsAPI(idSucursal));
    }

    /// <summary>
    /// Loads all documents of a branch, with their item lists, into
    /// DataManager.Instance.documentos. This is the same list the day, week and number queries
    /// fill.
    /// </summary>
    private IEnumerator ObtenerDocumentosConListaItemsAPI(int idSucursal)
    {
        string url = DEFAULT_API + GET_DOCUMENTOS;

        IdSucursalViewModel viewModel = new IdSucursalViewModel
        {
            IdSucursal = idSucursal
        };

        UnityWebRequest documentoRequest = CreateRequestData(url, RequestType.POST, viewModel);
        yield return documentoRequest.SendWebRequest();
        string jsonString = documentoRequest.downloadHandler.text;

        try
        {
            var jsonResponse = (SimpleJSON.JSONObject)SimpleJSON.JSON.Parse(jsonString);

            if (!jsonResponse["success"].AsBool)
            {
                Modal.Raise(jsonResponse["error"]);
                // The list update is skipped, and the finally block still closes the loading
                // screen and disposes the request.
                yield break;
            }

            DataManager.Instance.documentos.Clear();
            foreach (var documentoNode in jsonResponse["objetoGenerico"].AsArray)
            {
                Documento doc = ConvertirJSONADocumento(documentoNode);
                DataManager.Instance.documentos.Add(doc);
            }

            DocumentosRecibidos.Raise();
        }
        catch (Exception e)
        {
            // On this path the loading screen is closed only by the finally block.
            Modal.Raise($"ObtenerDocumentosConListaItemsAPI: {e.Message}");
        }
        finally
        {
            OffCargaScreen.Raise();
            documentoRequest.Dispose();
        }
    }

    public void CrearOModificarDocumento(AltaOModificacionDocumentoViewModel documento)
    {
        StartCoroutine(CrearOModificarDocumentoAPI(documento));
    }

    /// <summary>
    /// Sends a full document view model to ALTA_DOCUMENTO to create or update it. The server sends
    /// back the saved document, which is converted and stored before one event is raised, chosen by
    /// document type.
    /// </summary>
    private IEnumerator CrearOModificarDocumentoAPI(AltaOModificacionDocumentoViewModel documento)
    {
        string url = DEFAULT_API + ALTA_DOCUMENTO;

        // The caller's view model is posted as it is. Nothing in it is read back afterwards.
        UnityWebRequest documentoRequest = CreateRequestData(url, RequestType.POST, documento);
        yield return documentoRequest.SendWebRequest();
        string jsonString = documentoRequest.downloadHandler.text;

        try
        {
            var jsonResponse = (SimpleJSON.JSONObject)SimpleJSON.JSON.Parse(jsonString);

            if (!jsonResponse["success"].AsBool)
            {
                Modal.Raise(jsonResponse["error"]);
                yield break;
            }

            // The stored document is the server's saved version, not the view model that was sent,
            // so DataManager holds what the server recorded.
            Documento doc = ConvertirJSONADocumento(jsonResponse["objetoGenerico"]);


            // The three fields hold the saved document: the first two point to the same instance, the third
            // is its view model. They are set before any event is raised, so handlers can read the saved document.
            DataManager.Instance.documentoConsultado = doc;
            DataManager.Instance.documentoParaImpresion = doc;
            DataManager.Instance.documentoAEmitir = DocumentoMapper.ConvertirADocumentoViewModel(doc);

            // The generic success modal is raised first for every type. Type 16 then adds a second
            // modal after its event.
            Modal.Raise("Documento registrado con éxito");
            // The event depends on IdTipoDocumento: 4 raises CotizacionRecibida, 15 raises
            // ReservaDeStockRecibida, 16 raises VoucherAnulado, and any other value raises
            // DocumentoModificacionOAltaExitoso. Exactly one of these fires for each saved
            // document.
            if (doc.IdTipoDocumento == 4)
            {
                CotizacionRecibida.Raise();
            }
            else if (doc.IdTipoDocumento == 15)
            {
                ReservaDeStockRecibida.Raise();
            }
            else if (doc.IdTipoDocumento == 16)
            {
                VoucherAnulado.Raise();
                Modal.Raise("Voucher anulado exitosamente");
            }
            else
            {
                DocumentoModificacionOAltaExitoso.Raise();
            }
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise($"Error en CrearOModificarDocumentoAPI: {e.Message}");
        }
        finally
        {
            OffCargaScreen.Raise();
            documentoRequest.Dispose();
        }
    }

    public void ObtenerDocumentoConListaItems(int idDocumento)
    {
        StartCoroutine(ObtenerDocumentoConListaItemsAPI(idDocumento));
    }

    /// <summary>
    /// Fetches one document by id and stores the same instance in documentoConsultado and
    /// documentoParaImpresion. Unlike CrearOModificarDocumentoAPI, it leaves documentoAEmitir
    /// unchanged.
    /// </summary>
    private IEnumerator ObtenerDocumentoConListaItemsAPI(int idDocumento)
    {
        string url = DEFAULT_API + OBTENER_DOCUMENTO;

        IdDocumentoViewModel viewModel = new IdDocumentoViewModel
        {
            IdDocumento = idDocumento
        };

        UnityWebRequest documentoRequest = CreateRequestData(url, RequestType.POST, viewModel);
        yield return documentoRequest.SendWebRequest();
        string jsonString = documentoRequest.downloadHandler.text;

        try
        {
            var jsonResponse = (SimpleJSON.JSONObject)SimpleJSON.JSON.Parse(jsonString);

            if (!jsonResponse["success"].AsBool)
            {
                Modal.Raise(jsonResponse["error"]);
                yield break;
            }

            Documento doc = ConvertirJSONADocumento(jsonResponse["objetoGenerico"]);
            DataManager.Instance.documentoConsultado = doc;
            DataManager.Instance.documentoParaImpresion = doc;
            // Raised after both fields are set, so handlers read the new document.
            DocumentoRecibido.Raise();
        }
        catch (Exception e)
        {
            Modal.Raise($"Error en ObtenerDocumentoConListaItemsAPI: {e.Message}");
            OffCargaScreen.Raise();
        }
        finally
        {
            OffCargaScreen.Raise();
            documentoRequest.Dispose();
        }
    }

    public void AsignarDocumentoAOrden(int idOrdenTrabajo, int idDocumento)
    {
        StartCoroutine(AsignarDocumentoAOrdenAPI(idOrdenTrabajo, idDocumento));
    }

    /// <summary>
    /// Links a document to a work order on the server. No DataManager state changes, and the only
    /// result is a modal with the server's mensaje or error.
    /// </summary>
    private IEnumerator AsignarDocumentoAOrdenAPI(int idOrdenTrabajo, int idDocumento)
    {
        string url = DEFAULT_API + ASIGNAR_DOCUMENTO_A_ORDEN;

        AsignarDocumentoAOrdenViewModel viewModel = new AsignarDocumentoAOrdenViewModel
        {
            IdOrdenTrabajo = idOrdenTrabajo,
            IdDocumento = idDocumento
        };

        UnityWebRequest request = CreateRequestData(url, RequestType.POST, viewModel);
        yield return request.SendWebRequest();
        string jsonString = request.downloadHandler.text;

        try
        {
            var jsonResponse = (SimpleJSON.JSONObject)SimpleJSON.JSON.Parse(jsonString);

            if (!jsonResponse["success"].AsBool)
            {
                Modal.Raise(jsonResponse["error"]);
                yield break;
            }

            Modal.Raise(jsonResponse["mensaje"]);
        }
        catch (Exception e)
        {
            Modal.Raise($"Error en AsignarDocumentoAOrdenAPI: {e.Message}");
        }
        finally
        {
            OffCargaScreen.Raise();
            request.Dispose();
        }
    }

    public void ObtenerItemsVendidos(DateTime fechaInicio, DateTime fechaFin, int idSucursal)
    {
        StartCoroutine(ObtenerItemsVendidosAPI(fechaInicio, fechaFin, idSucursal));
    }

    /// <summary>
    /// Requests the items sold in a date range for one branch, and replaces
    /// DataManager.Instance.itemsVendidos with them.
    /// </summary>
    private IEnumerator ObtenerItemsVendidosAPI(DateTime fechaInicio, DateTime fechaFin, int idSucursal)
    {
        var viewModel = new ItemsVendidosRequestViewModel
        {
            FechaInicio = fechaInicio,
            FechaFin = fechaFin,
            IdSucursal = idSucursal
        };

        string url = DEFAULT_API + GET_ITEMS_VENDIDOS;
        // The DateTime values are serialised by CreateRequestData, so their format on the wire is
        // decided there.
        UnityWebRequest request = CreateRequestData(url, RequestType.POST, viewModel);

        yield return request.SendWebRequest();

        string jsonString = request.downloadHandler.text;

        try
        {
            var jsonResponse = (SimpleJSON.JSONObject)SimpleJSON.JSON.Parse(jsonString);

            if (!jsonResponse["success"].AsBool)
            {
                Modal.Raise(jsonResponse["error"]);
            }
            else
            {
                // Cleared only on success. A conversion failure partway through the loop keeps the
                // items converted so far and skips ItemsVendidosRecibidos.
                DataManager.Instance.itemsVendidos.Clear();

                foreach (var itemNode in jsonResponse["objetoGenerico"].AsArray)
                {
                    var item = ConvertirJSONAItemVendido(itemNode);
                    DataManager.Instance.itemsVendidos.Add(item);
                }

                ItemsVendidosRecibidos.Raise();
            }

            OffCargaScreen.Raise();
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise($"Error en ObtenerItemsVendidosAPI: {e.Message}");
        }
        finally
        {
            // Here the finally block only disposes the request. OffCargaScreen is raised
            // separately in the try and in the catch, which between them cover every path past the
            // parse.
            request.Dispose();
        }
    }

    /// <summary>
    /// Converts one sold-item node. Codigo, DescuentoTotal and Categoria are nullable: a null or
    /// empty-string node gives null instead of a number, so an absent value stays distinct from 0.
    /// ValorTotal has no such guard, and Fecha goes through DateTime.Parse, which throws on text it
    /// cannot read and fails the whole response.
    /// </summary>
    private ItemVendidoViewModel ConvertirJSONAItemVendido(SimpleJSON.JSONNode itemNode)
    {
        var item = new ItemVendidoViewModel
        {
            Codigo = itemNode["codigo"] != null && itemNode["codigo"] != "" ? itemNode["codigo"].AsInt : (int?)null,
            CodigoInterno = itemNode["codigoInterno"],
            CodigoProveedor = itemNode["codigoProveedor"],
            Cantidad = itemNode["cantidad"].AsInt,
            DescuentoTotal = (itemNode["descuentoTotal"] != null && itemNode["descuentoTotal"] != "") ?
                itemNode["descuentoTotal"].AsDecimal : (decimal?)null,
            ValorTotal = itemNode["valorTotal"].AsDecimal,
            TipoItem = itemNode["tipoItem"].AsInt,
            Categoria = (itemNode["categoria"] != null && itemNode["categoria"] != "") ? itemNode["categoria"].AsInt : (int?)null,
            Fecha = DateTime.Parse(itemNode["fecha"]),
            IdDocumento = itemNode["idDocumento"].AsInt,
        };

        return item;
    }


    public void CrearOModificarFacturaCompra(FacturaCompraViewModel facturaCompra)
    {
        StartCoroutine(CrearOModificarFacturaCompraAPI(facturaCompra));
    }

    /// <summary>
    /// Sends a purchase invoice to CARGARFACTURACOMPRA. The saved document that comes back is
    /// stored as both documentoConsultado and documentoParaImpresion before
    /// FacturaCompraAltaExitosa is raised.
    /// </summary>
    private IEnumerator CrearOModificarFacturaCompraAPI(FacturaCompraViewModel facturaCompra)
    {
        string url = DEFAULT_API + CARGARFACTURACOMPRA;

        UnityWebRequest facturaRequest = CreateRequestData(url, RequestType.POST, facturaCompra);
        yield return facturaRequest.SendWebRequest();
        string jsonString = facturaRequest.downloadHandler.text;
        try
        {
            var jsonResponse = (SimpleJSON.JSONObject)SimpleJSON.JSON.Parse(jsonString);

            if (!jsonResponse["success"].AsBool)
            {
                Modal.Raise(jsonResponse["error"]);
                yield break;
            }

            // Convertir el documento recibido a objeto local
            Documento documento = ConvertirJSONADocumento(jsonResponse["objetoGenerico"]);
            DataManager.Instance.documentoConsultado = documento;
            DataManager.Instance.documentoParaImpresion = documento;

            // The server's mensaje is shown only after the document is stored, and the success
            // event follows it.
            Modal.Raise(jsonResponse["mensaje"]);
            FacturaCompraAltaExitosa.Raise();
        }
        catch (Exception e)
        {
            Modal.Raise($"Error en CrearOModificarFacturaCompraAPI: {e.Message}");
            OffCargaScreen.Raise();
        }
        finally
        {
            OffCargaScreen.Raise();
            facturaRequest.Dispose();
        }

    }

    public void AumentarStockPorDocumento(int idDocumento)
    {
        StartCoroutine(AumentarStockPorDocumentoAPI(idDocumento));
    }

    /// <summary>
    /// Sends the same IdDocumentoViewModel as ActualizarStockPorDocumentoAPI, but to
    /// CARGARSTOCKFACTURASCOMPRA. It raises the same StockDocumentoActualizadoConExito, so one
    /// listener reacts to both stock updates.
    /// </summary>
    private IEnumerator AumentarStockPorDocumentoAPI(int idDocumento)
    {
        string url = DEFAULT_API + CARGARSTOCKFACTURASCOMPRA;

        IdDocumentoViewModel viewModel = new IdDocumentoViewModel
        {
            IdDocumento = idDocumento
        };

        UnityWebRequest stockRequest = CreateRequestData(url, RequestType.POST, viewModel);
        yield return stockRequest.SendWebRequest();
        string jsonString = stockRequest.downloadHandler.text;

        try
        {
            var jsonResponse = (SimpleJSON.JSONObject)SimpleJSON.JSON.Parse(jsonString);

            if (!jsonResponse["success"].AsBool)
            {
                Modal.Raise(jsonResponse["error"]);
                yield break;
            }

            Modal.Raise(jsonResponse["mensaje"]);
            StockDocumentoActualizadoConExito.Raise();
        }
        catch (Exception e)
        {
            Modal.Raise($"Error en AumentarStockPorDocumentoAPI: {e.Message}");
            OffCargaScreen.Raise();
        }
        finally
        {
            OffCargaScreen.Raise();
            stockRequest.Dispose();
        }
    }

    public void ObtenerDocumentosConListaItemsTipo7(int idSucursal)
    {
        StartCoroutine(ObtenerDocumentosConListaItemsTipo7API(idSucursal));
    }

    /// <summary>
    /// Fetches a branch's documents from TRAER_FACTURAS7 into
    /// DataManager.Instance.factrurasIngresadas. That list is shared with the Tipo8,
    /// product-and-branch and product-and-plaza queries; each clears and refills it and raises its
    /// own event, so the event tells listeners which query filled it.
    /// </summary>
    private IEnumerator ObtenerDocumentosConListaItemsTipo7API(int idSucursal)
    {
        string url = DEFAULT_API + TRAER_FACTURAS7;

        IdSucursalViewModel viewModel = new IdSucursalViewModel
        {
            IdSucursal = idSucursal
        };

        UnityWebRequest documentoRequest = CreateRequestData(url, RequestType.POST, viewModel);
        yield return documentoRequest.SendWebRequest();
        string jsonString = documentoRequest.downloadHandler.text;

        try
        {
            var jsonResponse = (SimpleJSON.JSONObject)SimpleJSON.JSON.Parse(jsonString);

            if (!jsonResponse["success"].AsBool)
            {
                Modal.Raise(jsonResponse["error"]);
                yield break;
            }
            // Cleared only after a successful reply. A failed reply leaves the previous invoices
            // in place.
            DataManager.Instance.factrurasIngresadas.Clear();
            foreach (var documentoNode in jsonResponse["objetoGenerico"].AsArray)
            {
                Documento doc = ConvertirJSONADocumento(documentoNode);
                DataManager.Instance.factrurasIngresadas.Add(doc);

            }

            DocumentosFactura7Recibidos.Raise();
        }
        catch (Exception e)
        {
            Modal.Raise($"Error en ObtenerDocumentosConListaItemsTipo7API: {e.Message}");
            OffCargaScreen.Raise();
        }
        finally
        {
            OffCargaScreen.Raise();
            documentoRequest.Dispose();
        }
    }

    public void ObtenerDocumentosConListaItemsTipo8(int idSucursal)
    {
        StartCoroutine(ObtenerDocumentosConListaItemsTipo8API(idSucursal));
    }

    /// <summary>
    /// Same flow as the Tipo7 query, but against TRAER_FACTURAS8. It writes the same list and
    /// raises DocumentosFactura8Recibidos.
    /// </summary>
    private IEnumerator ObtenerDocumentosConListaItemsTipo8API(int idSucursal)
    {
        string url = DEFAULT_API + TRAER_FACTURAS8;

        IdSucursalViewModel viewModel = new IdSucursalViewModel
        {
            IdSucursal = idSucursal
        };

        UnityWebRequest documentoRequest = CreateRequestData(url, RequestType.POST, viewModel);
        yield return documentoRequest.SendWebRequest();
        string jsonString = documentoRequest.downloadHandler.text;

        try
        {
            var jsonResponse = (SimpleJSON.JSONObject)SimpleJSON.JSON.Parse(jsonString);

            if (!jsonResponse["success"].AsBool)
            {
                Modal.Raise(jsonResponse["error"]);
                yield break;
            }

            // Replaces whatever an earlier Tipo7 or product query left in the shared list.
            DataManager.Instance.factrurasIngresadas.Clear();

            foreach (var documentoNode in jsonResponse["objetoGenerico"].AsArray)
            {
                Documento doc = ConvertirJSONADocumento(documentoNode);
                DataManager.Instance.factrurasIngresadas.Add(doc);
            }

            DocumentosFactura8Recibidos.Raise();
        }
        catch (Exception e)
        {
            Modal.Raise($"Error en ObtenerDocumentosConListaItemsTipo8API: {e.Message}");
            OffCargaScreen.Raise();
        }
        finally
        {
            OffCargaScreen.Raise();
            documentoRequest.Dispose();
        }
    }

    public void ObtenerFacturasPorProductoYSucursal(int idSucursal, int idProducto)
    {
        StartCoroutine(ObtenerFacturasPorProductoYSucursalAPI(idSucursal, idProducto));
    }

    /// <summary>
    /// Fetches the invoices for one product in one branch into factrurasIngresadas, then raises
    /// FacturasPorProductoYSucursalRecibidas.
    /// </summary>
    private IEnumerator ObtenerFacturasPorProductoYSucursalAPI(int idSucursal, int idProducto)
    {
        string url = DEFAULT_API + TRAER_FACTURAS_NEGOCIO;

        IdProductoSucursalViewModel viewModel = new IdProductoSucursalViewModel
        {
            IdSucursal = idSucursal,
            IdProducto = idProducto
        };

        UnityWebRequest facturaRequest = CreateRequestData(url, RequestType.POST, viewModel);
        yield return facturaRequest.SendWebRequest();
        string jsonString = facturaRequest.downloadHandler.text;

        try
        {
            var jsonResponse = (SimpleJSON.JSONObject)SimpleJSON.JSON.Parse(jsonString);

            if (!jsonResponse["success"].AsBool)
            {
                Modal.Raise(jsonResponse["error"]);
                yield break;
            }

            // Cleared only on success, as in the other queries that share this list.
            DataManager.Instance.factrurasIngresadas.Clear();

            foreach (var documentoNode in jsonResponse["objetoGenerico"].AsArray)
            {
                Documento doc = ConvertirJSONADocumento(documentoNode);
                DataManager.Instance.factrurasIngresadas.Add(doc);
            }

            FacturasPorProductoYSucursalRecibidas.Raise();
        }
        catch (Exception e)
        {
            Modal.Raise($"Error en ObtenerFacturasPorProductoYSucursalAPI: {e.Message}");
            OffCargaScreen.Raise();
        }
        finally
        {
            OffCargaScreen.Raise();
            facturaRequest.Dispose();
        }
    }

    public void ObtenerFacturasPorProductoYPlaza(int idPlaza, int idProducto)
    {
        StartCoroutine(ObtenerFacturasPorProductoYPlazaAPI(idPlaza, idProducto));
    }

    /// <summary>
    /// Same as the product-and-branch query, but keyed by IdPlaza. The result replaces
    /// factrurasIngresadas, and FacturasPorProductoYPlazaRecibidas is raised.
    /// </summary>
    private IEnumerator ObtenerFacturasPorProductoYPlazaAPI(int idPlaza, int idProducto)
    {
        string url = DEFAULT_API + TRAER_FACTURAS_PLAZA;

        IdProductoPlazaViewModel viewModel = new IdProductoPlazaViewModel
        {
            IdPlaza = idPlaza,
            IdProducto = idProducto
        };

        UnityWebRequest request = CreateRequestData(url, RequestType.POST, viewModel);
        yield return request.SendWebRequest();
        string jsonString = request.downloadHandler.text;

        try
        {
            var jsonResponse = (SimpleJSON.JSONObject)SimpleJSON.JSON.Parse(jsonString);

            if (!jsonResponse["success"].AsBool)
            {
                Modal.Raise(jsonResponse["error"]);
                yield break;
            }

            DataManager.Instance.factrurasIngresadas.Clear();

            foreach (var documentoNode in jsonResponse["objetoGenerico"].AsArray)
            {
                Documento doc = ConvertirJSONADocumento(documentoNode);
                DataManager.Instance.factrurasIngresadas.Add(doc);
            }

            FacturasPorProductoYPlazaRecibidas.Raise();
        }
        catch (Exception e)
        {
            Modal.Raise($"Error en ObtenerFacturasPorProductoYPlazaAPI: {e.Message}");
            OffCargaScreen.Raise();
        }
        finally
        {
            OffCargaScreen.Raise();
            request.Dispose();
        }
    }

    /// <summary>
    /// Starts the ObtenerListasPorSucursalAPI coroutine for the given branch. It returns at once,
    /// and the work goes on in the coroutine over later frames.
    /// </summary>
    public void ObtenerListasPorSucursal(int idSucursal)
    {
        StartCoroutine(ObtenerListasPorSucursalAPI(idSucursal));
    }
}
