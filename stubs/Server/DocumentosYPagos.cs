// Part of the server stand-in: documentos, pagos, facturas, listas y descuentos.
using System.Text.Json.Nodes;

public static class DocumentosYPagos
{
    const string F = "yyyy-MM-ddTHH:mm:ss";
    const int Anulado = 3;
    // Column of each idTipoPago in the totals; 7 (dólares, in pesos) is cash too.
    static readonly string[] TiposPago = { null, "efectivo", "tarjetaDebito", "tarjetaCredito", "transferenciaBancaria", "cheque", "cuentaCorriente", "efectivo" };
    static readonly HashSet<string> SoloPago = new() { "importes", "pagoComentarios", "totalPagado", "idCaja", "idColaborador", "idDocumento", "idEstadoPago", "iVA" };
    static long version;

    public static void Map()
    {
        // Documentos
        Api.Post("/api/Documento/CrearOModificarDocumento", b => Guardar(b, "Documento registrado con éxito"));
        Api.Post("/api/Factura/CrearOModificarFacturaCompra", b => Guardar(b, "Factura de compra registrada con éxito"));
        Api.Post("/api/Documento/ObtenerDocumentoConListaItems", b =>
            Db.Find("documentos", "id", b["idDocumento"]) is { } d ? Api.Ok(Vista(d)) : Api.Fail("Documento no encontrado"));
        Api.Post("/api/Documento/ObtenerDocumentosPorNumero", b => Docs(b, d => Api.Int(d, "numeroDocumento") == Api.Int(b, "numeroDocumento")));
        Api.Post("/api/Documento/ObtenerDocumentosPorTipoYSucursal", b => Docs(b, d => Tipo(d) == Api.Int(b, "idTipoDocumento")));
        Api.Post("/api/Documento/ObtenerDocumentosPorTipos", b =>
            Docs(b, d => b["idsTipoDocumento"]?.AsArray().Any(t => t.GetValue<int>() == Tipo(d)) == true));
        Api.Post("/api/Documento/TraerDocumentosConListaItems", b => Docs(b, d => true));
        Api.Post("/api/Documento/TraerDocumentosDiaActual", b => Docs(b, d => Api.Date(d, "fechaEmision").Date == DateTime.Today));
        Api.Post("/api/Documento/TraerDocumentosSemanaActual", b =>
            Docs(b, d => Api.Date(d, "fechaEmision") >= DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7))));
        Api.Post("/api/Documento/AsignarDocumentoAOrden", b =>
        {
            var d = Db.Find("documentos", "id", b["idDocumento"]);
            var ot = Db.Find("ordenes", "id", b["idOrdenTrabajo"]);
            if (d == null || ot == null) return Api.Fail(d == null ? "Documento no encontrado" : "Orden de trabajo no encontrada");
            ot["numeroDocumento"] = Api.Int(d, "numeroDocumento");
            d["idOrdenTrabajo"] = Api.Int(ot, "id");
            return Api.Ok(null, $"Documento {d["numeroDocumento"]} asignado a la orden {ot["numeroOrden"]}");
        });
        Api.Post("/api/Documento/ActualizarStockPorDocumento", b => MoverStock(b, -1));
        Api.Post("/api/Factura/AumentarStockPorDocumento", b => MoverStock(b, 1));

        // Facturas de compra
        Api.Post("/api/Factura/TraerDocumentosConListaItemsTipo7", b => Docs(b, d => Tipo(d) == 7));
        Api.Post("/api/Factura/TraerDocumentosConListaItemsTipo8", b => Docs(b, d => Tipo(d) == 8));
        Api.Post("/api/Factura/ObtenerFacturasPorProductoYSucursal", b => Docs(b, d => Compra(d, b)));
        Api.Post("/api/Factura/ObtenerFacturasPorProductoYPlaza", b =>
        {
            var sucursales = Db.T("sucursales").Where(s => Api.Int(s, "idPlaza") == Api.Int(b, "idPlaza")).Select(s => Api.Int(s, "id")).ToHashSet();
            return Api.Ok(new JsonArray(Db.T("documentos").Where(d => sucursales.Contains(Api.Int(d, "idSucursal")) && Compra(d, b)).Select(Vista).ToArray()));
        });

        // Listas de ítems
        Api.Post("/api/Lista/CrearOModificarListaItem", b => Api.Int(b, "idListaItem") != 0 && Db.Find("listas", "idListaItem", b["idListaItem"]) == null
            ? Api.Fail("Lista no encontrada") : Api.Ok(Api.Copy(GuardarLista(b)), "Lista guardada"));
        Api.Post("/api/Lista/ObtenerListaItemPorId", b =>
            Db.Find("listas", "idListaItem", b["idListaItem"]) is { } l ? Api.Ok(Api.Copy(l)) : Api.Fail("Lista no encontrada"));
        Api.Post("/api/Lista/TraerListaItemsConItemsPorSucursal", b => Api.Ok(Api.Array(Db.T("listas").Where(l => Suc(l, b)))));

        // Pagos y recaudación
        Api.Post("/api/Pago/RegistrarPagoYActualizarDocumento", Pagar);
        Api.Post("/api/Pago/ObtenerPagoPorIdDocumento", b =>
            Db.T("pagos").LastOrDefault(p => Api.Int(p, "id_documento") == Api.Int(b, "idDocumento")) is { } p
                ? Api.Ok(Api.Copy(p)) : Api.Fail("El documento no tiene pagos"));
        Api.Post("/api/Pago/AnularPago", b =>
        {
            var p = Activos().LastOrDefault(p => Api.Int(Db.Find("documentos", "id", p["id_documento"]), "numeroDocumento") == Api.Int(b, "numeroDocumento"));
            if (p == null) return Api.Fail($"El documento {b["numeroDocumento"]} no tiene un pago vigente");
            p["id_estado_pago"] = Anulado;
            p["fecha_modificacion"] = DateTime.Now.ToString(F);
            p["comentarioAnulacion"] = Api.Copy(b["comentarioAnulacion"]);
            return Api.Ok(null, "Pago anulado con éxito.");
        });
        Api.Post("/api/Pago/ObtenerTotalesRecaudadosPorDia", b => PorDia(Activos().Where(p => EnMes(p, b))));
        Api.Post("/api/Pago/ObtenerTotalesRecaudadosPorDiaYCaja", b =>
            PorDia(Activos().Where(p => EnMes(p, b) && (b["idCaja"] == null || Api.Int(p, "id_caja") == Api.Int(b, "idCaja")))));
        Api.Post("/api/Pago/ObtenerPagosPorCajaYDia", b => Api.Ok(new JsonArray(Activos()
            .Where(p => Api.Int(p, "id_caja") == Api.Int(b, "idCaja") && Api.Date(p, "fecha_pago").Date == Api.Date(b, "fecha").Date)
            .Select(p =>
            {
                var d = Db.Find("documentos", "id", p["id_documento"]);
                var o = Sumas(new[] { p });
                o.Remove("totalRecaudado");
                o["fechaHoraPago"] = Api.Copy(p["fecha_pago"]);
                o["totalPagado"] = Api.Copy(p["total_Pagado"]);
                o["idDocumento"] = Api.Copy(p["id_documento"]);
                o["idSucursal"] = Api.Copy(p["id_sucursal"]);
                o["idColaborador"] = Api.Copy(p["id_colaborador"]);
                o["rutReceptor"] = Api.Copy(d["rutReceptor"]);
                o["nombreReceptor"] = Api.Copy(d["nombreReceptor"]);
                o["idTipoCliente"] = Api.Copy(d["idTipoCliente"]);
                o["numerosComprobante"] = string.Join(", ", p["importes"].AsArray().Select(i => Api.Str(i.AsObject(), "numeroComprobante")).Where(c => c != ""));
                return (JsonNode)o;
            }).ToArray())));
        Api.Post("/api/Pago/ObtenerItemsVendidos", b => Api.Ok(ItemsVendidos(Ventas(b))));
        Api.Post("/api/Pago/ObtenerItemsVendidosConTotales", b =>
        {
            var ventas = Ventas(b);
            return Api.Ok(new JsonObject
            {
                ["itemsVendidos"] = ItemsVendidos(ventas),
                ["totalesPeriodo"] = new JsonObject
                {
                    ["totalDescuentosPeriodo"] = ventas.Sum(v => Api.Dec(v.doc, "totalDescuentos")),
                    ["totalVendidoPeriodo"] = ventas.Sum(v => Api.Dec(v.doc, "total")),
                    ["totalNetoPeriodo"] = ventas.Sum(v => Api.Dec(v.doc, "neto")),
                    ["totalIVAPeriodo"] = ventas.Sum(v => Api.Dec(v.doc, "iva"))
                }
            });
        });

        // Descuentos (seed rows). The sucursal's list gives those in force with their estado, which the screen filters.
        Api.Post("/api/Descuento/ObtenerDescuentosActivosPorSucursal", b =>
            Api.Ok(Api.Array(Db.T("descuentos").Where(d => Suc(d, b) && Vigente(d)))));
        Api.Post("/api/Descuento/ObtenerDescuentosActivosPorProductoYSucursal", b => Api.Ok(Particulares("descuentosProductos", "idProducto", "idDescuentoProducto", b)));
        Api.Post("/api/Descuento/ObtenerDescuentosActivosPorServicioYSucursal", b => Api.Ok(Particulares("descuentosServicios", "idServicio", "idDescuentoServicio", b)));
        Api.Post("/api/Descuento/ObtenerDescuentosServiciosPorSucursal", b => Api.Ok(new JsonArray(Relaciones("descuentosServicios", b).Select(x =>
        {
            var s = Db.Find("servicios", "id", x.r["idServicio"]);
            return (JsonNode)new JsonObject
            {
                ["id_descuento_servicio"] = Api.Copy(x.r["id"]),
                ["id_descuento"] = Api.Copy(x.d["id"]),
                ["nombre_descuento"] = Api.Copy(x.d["nombreDescuento"]),
                ["porcentaje_descuento"] = Api.Copy(x.d["porcentajeDescuento"]),
                ["fecha_inicio"] = Api.Copy(x.d["fechaInicio"]),
                ["fecha_termino"] = Api.Copy(x.d["fechaTermino"]),
                ["id_servicio"] = Api.Copy(x.r["idServicio"]),
                ["nombre_servicio"] = Api.Copy(s?["nombre"]),
                ["descripcion_servicio"] = Api.Copy(s?["descripcion"])
            };
        }).ToArray())));
    }

    static int Tipo(JsonObject d) => Api.Int(d, "idTipoDocumento");
    static bool Suc(JsonObject r, JsonObject b) => Api.Int(r, "idSucursal") == Api.Int(b, "idSucursal");

    static IEnumerable<JsonObject> Items(JsonObject d) =>
        Db.Find("listas", "idListaItem", d["idListaItem"])?["items"]?.AsArray().Select(i => i.AsObject()) ?? Enumerable.Empty<JsonObject>();

    /// <summary>A document as the client reads it: with its listaItem and items.</summary>
    static JsonNode Vista(JsonObject d)
    {
        var v = d.DeepClone().AsObject();
        v["listaItem"] = Api.Copy(Db.Find("listas", "idListaItem", d["idListaItem"]));
        return v;
    }

    static JsonObject Docs(JsonObject b, Func<JsonObject, bool> filtro) =>
        Api.Ok(new JsonArray(Db.T("documentos").Where(d => Suc(d, b) && filtro(d)).Select(Vista).ToArray()));

    static bool Compra(JsonObject d, JsonObject b) => Tipo(d) is 7 or 8 && Items(d).Any(i => Api.Int(i, "codigo") == Api.Int(b, "idProducto"));

    /// <summary>Alta o modificación: the list is kept in "listas", the number follows the last of its sucursal and type.</summary>
    static JsonObject Guardar(JsonObject b, string mensaje)
    {
        var previo = Api.Int(b, "id") == 0 ? null : Db.Find("documentos", "id", b["id"]);
        if (Api.Int(b, "id") != 0 && previo == null) return Api.Fail("Documento no encontrado");
        var lista = b["listaItem"]?.DeepClone() as JsonObject ?? new JsonObject();
        b.Remove("listaItem");
        if (Api.Int(lista, "idListaItem") == 0 && previo != null) lista["idListaItem"] = Api.Int(previo, "idListaItem");
        lista["idSucursal"] = Api.Int(b, "idSucursal");
        b["idListaItem"] = Api.Int(GuardarLista(lista), "idListaItem");
        Numerar(b, previo);
        if (Api.Date(b, "fechaEmision") == DateTime.MinValue) b["fechaEmision"] = Api.Copy(previo?["fechaEmision"]) ?? DateTime.Now.ToString(F);
        if (previo != null) foreach (var (k, v) in previo) b.TryAdd(k, Api.Copy(v));
        Db.Save("documentos", b);
        return Api.Ok(Vista(b), mensaje);
    }

    static void Numerar(JsonObject d, JsonObject previo)
    {
        if (Api.Int(d, "numeroDocumento") != 0) return;
        d["numeroDocumento"] = previo != null && Tipo(previo) == Tipo(d) && Suc(previo, d) ? Api.Int(previo, "numeroDocumento")
            : Db.T("documentos").Where(x => Tipo(x) == Tipo(d) && Suc(x, d)).Select(x => Api.Int(x, "numeroDocumento")).DefaultIfEmpty().Max() + 1;
    }

    static JsonObject GuardarLista(JsonObject l)
    {
        l["fechaModificacion"] = DateTime.Now.ToString(F);
        l["version"] = Convert.ToBase64String(BitConverter.GetBytes(++version));
        l["estado"] ??= true;
        if (l["items"] is not JsonArray) l["items"] = new JsonArray();
        int siguiente = Db.T("listas").SelectMany(x => x["items"].AsArray()).Select(i => Api.Int(i.AsObject(), "id")).DefaultIfEmpty().Max();
        foreach (JsonObject i in l["items"].AsArray()) if (Api.Int(i, "id") == 0) i["id"] = ++siguiente;
        return Db.Save("listas", l, "idListaItem");
    }

    /// <summary>Takes out (-1) or puts in (+1) the quantities of the document's items at each item's ubicación.</summary>
    static JsonObject MoverStock(JsonObject b, int signo)
    {
        var d = Db.Find("documentos", "id", b["idDocumento"]);
        if (d == null) return Api.Fail("Documento no encontrado");
        if (signo > 0 && Tipo(d) is not (7 or 8)) return Api.Fail("El documento no es una factura de compra");
        var movimientos = Items(d).Where(i => Api.Int(i, "idUbicacionStock") != 0)
            .GroupBy(i => (producto: Api.Int(i, "codigo"), ubicacion: Api.Int(i, "idUbicacionStock")))
            .Select(g => (g.Key.producto, g.Key.ubicacion, cantidad: g.Sum(i => Api.Int(i, "cantidad")), descripcion: Api.Str(g.First(), "descripcion"))).ToList();
        JsonObject Fila(int producto, int ubicacion) => Db.T("stock").FirstOrDefault(s =>
            Api.Int(s, "idProducto") == producto && Api.Int(s, "idUbicacionStock") == ubicacion);
        foreach (var m in movimientos)
            if (signo < 0 && Api.Int(Fila(m.producto, m.ubicacion) ?? new JsonObject(), "cantidad") < m.cantidad)
                return Api.Fail($"Stock insuficiente de {m.descripcion}");
        foreach (var m in movimientos)
        {
            var s = Fila(m.producto, m.ubicacion) ?? Db.Save("stock", new JsonObject
            {
                ["idProducto"] = m.producto, ["idUbicacionStock"] = m.ubicacion, ["idSucursal"] = Api.Int(d, "idSucursal"), ["cantidad"] = 0
            });
            s["cantidad"] = Api.Int(s, "cantidad") + signo * m.cantidad;
        }
        return Api.Ok(null, signo < 0 ? "Stock actualizado según el documento" : "Stock aumentado según la factura");
    }

    /// <summary>Stores the payment with its importes and brings the document up to the paid one (type, afecto, totals).</summary>
    static JsonObject Pagar(JsonObject b)
    {
        var previo = Db.Find("documentos", "id", b["idDocumento"]);
        if (previo == null) return Api.Fail("Documento no encontrado");
        if (Activos().Any(p => Api.Int(p, "id_documento") == Api.Int(previo, "id"))) return Api.Fail("El documento ya está pagado");
        var importes = b["importes"] as JsonArray ?? new JsonArray();
        var d = previo.DeepClone().AsObject();
        foreach (var (k, v) in b) if (!SoloPago.Contains(k)) d[k] = Api.Copy(v);
        if (b["iVA"] != null) d["iva"] = Api.Copy(b["iVA"]);
        d["idTipoPago"] = importes.Select(i => i.AsObject()).OrderByDescending(i => Api.Dec(i, "monto")).Select(i => Api.Int(i, "idTipoPago")).FirstOrDefault();
        if (Tipo(d) != Tipo(previo) || !Suc(d, previo)) { d.Remove("numeroDocumento"); Numerar(d, previo); }
        Db.Save("documentos", d);
        string ahora = DateTime.Now.ToString(F);
        Db.Save("pagos", new JsonObject
        {
            ["id_documento"] = Api.Int(d, "id"), ["id_colaborador"] = Api.Int(b, "idColaborador"), ["id_sucursal"] = Api.Int(d, "idSucursal"),
            ["id_caja"] = Api.Int(b, "idCaja"), ["id_ListaItem"] = Api.Int(d, "idListaItem"), ["id_estado_pago"] = Api.Int(b, "idEstadoPago"),
            ["fecha_modificacion"] = ahora, ["fecha_pago"] = ahora, ["total_Pagado"] = Api.Dec(b, "totalPagado"),
            ["comentarios"] = Api.Copy(b["pagoComentarios"]), ["importes"] = importes.DeepClone()
        });
        return Api.Ok(Vista(d), "Pago registrado");
    }

    static IEnumerable<JsonObject> Activos() => Db.T("pagos").Where(p => Api.Int(p, "id_estado_pago") != Anulado);

    static bool EnMes(JsonObject p, JsonObject b) => Api.Int(p, "id_sucursal") == Api.Int(b, "idSucursal")
        && (b["mes"] == null || Api.Date(p, "fecha_pago").Month == Api.Int(b, "mes"))
        && (b["anio"] == null || Api.Date(p, "fecha_pago").Year == Api.Int(b, "anio"));

    /// <summary>Amounts per payment type; the change given back comes out of efectivo, so the columns add up to totalRecaudado.</summary>
    static JsonObject Sumas(IEnumerable<JsonObject> pagos)
    {
        var s = TiposPago.Skip(1).Distinct().Append("totalRecaudado").ToDictionary(t => t, _ => 0m);
        foreach (var p in pagos)
        {
            decimal abonado = 0;
            foreach (JsonObject i in p["importes"].AsArray())
            {
                int t = Api.Int(i, "idTipoPago");
                abonado += Api.Dec(i, "monto");
                if (t > 0 && t < TiposPago.Length) s[TiposPago[t]] += Api.Dec(i, "monto");
            }
            s["efectivo"] -= Math.Max(0, abonado - Api.Dec(p, "total_Pagado"));
            s["totalRecaudado"] += Api.Dec(p, "total_Pagado");
        }
        return new JsonObject(s.Select(kv => KeyValuePair.Create(kv.Key, (JsonNode)kv.Value)));
    }

    static JsonObject PorDia(IEnumerable<JsonObject> pagos) => Api.Ok(new JsonArray(pagos
        .GroupBy(p => Api.Date(p, "fecha_pago").Date).OrderBy(g => g.Key).Select(g =>
        {
            var o = Sumas(g);
            o["fecha"] = g.Key.ToString(F);
            return (JsonNode)o;
        }).ToArray()));

    /// <summary>The paid documents of a sucursal whose payment falls within the dates.</summary>
    static List<(JsonObject doc, JsonObject pago)> Ventas(JsonObject b) => Activos()
        .Where(p => Api.Int(p, "id_sucursal") == Api.Int(b, "idSucursal")
            && Api.Date(p, "fecha_pago").Date >= Api.Date(b, "fechaInicio").Date && Api.Date(p, "fecha_pago").Date <= Api.Date(b, "fechaFin").Date)
        .Select(p => (Db.Find("documentos", "id", p["id_documento"]), p)).ToList();

    static JsonArray ItemsVendidos(List<(JsonObject doc, JsonObject pago)> ventas) => new(ventas.SelectMany(v => Items(v.doc).Select(i =>
    {
        var producto = Api.Int(i, "idUbicacionStock") != 0 ? Db.Find("productos", "id", i["codigo"]) : null;
        return (JsonNode)new JsonObject
        {
            ["codigo"] = Api.Copy(i["codigo"]), ["codigoInterno"] = Api.Copy(i["codigoInterno"]), ["codigoProveedor"] = Api.Copy(producto?["codigoProveedor"]),
            ["cantidad"] = Api.Copy(i["cantidad"]), ["descuentoTotal"] = Api.Copy(i["descuentoTotal"]), ["valorTotal"] = Api.Copy(i["valorTotal"]),
            ["tipoItem"] = Api.Copy(i["idTipoItem"]), ["categoria"] = Api.Copy(producto?["idCategoria"]),
            ["fecha"] = Api.Copy(v.pago["fecha_pago"]), ["idDocumento"] = Api.Copy(v.doc["id"])
        };
    })).ToArray());

    static bool Vigente(JsonObject d) => Api.Date(d, "fechaInicio") <= DateTime.Now
        && (Api.Str(d, "sinTermino") == "true" || Api.Date(d, "fechaTermino") >= DateTime.Now);

    /// <summary>Relation rows (product or service to discount) whose discount is of the sucursal, enabled and in force.</summary>
    static IEnumerable<(JsonObject r, JsonObject d)> Relaciones(string tabla, JsonObject b, string clave = null) => Db.T(tabla)
        .Where(r => clave == null || Api.Int(r, clave) == Api.Int(b, clave))
        .Select(r => (r, d: Db.Find("descuentos", "id", r["idDescuento"])))
        .Where(x => x.d != null && Suc(x.d, b) && Api.Str(x.d, "estado") == "true" && Vigente(x.d));

    static JsonArray Particulares(string tabla, string clave, string idRelacion, JsonObject b) => new(Relaciones(tabla, b, clave)
        .Select(x => (JsonNode)new JsonObject
        {
            [idRelacion] = Api.Copy(x.r["id"]), ["idDescuento"] = Api.Copy(x.d["id"]), ["nombreDescuento"] = Api.Copy(x.d["nombreDescuento"]),
            ["procentajeDescuento"] = Api.Copy(x.d["porcentajeDescuento"]), ["fechaInicio"] = Api.Copy(x.d["fechaInicio"]),
            ["fechaTermino"] = Api.Copy(x.d["fechaTermino"]), ["sinTermino"] = Api.Copy(x.d["sinTermino"]),
            ["fechaModificacion"] = Api.Copy(x.d["fechaModificacion"])
        }).ToArray());
}
