// Part of the server stand-in: taller y catálogo (órdenes, vehículos, servicios, clasificación y productos).
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using ClosedXML.Excel;

public static class TallerYCatalogo
{
    static readonly string[] ColumnasServicio = { "Nombre", "Descripcion", "Precio", "IdSucursal", "Minutos", "IdTipoServicio",
        "BonificacionPorcentaje", "BonificacionValor", "BonificacionTotal" };
    static readonly string[] ColumnasProducto = { "CodigoInterno", "CodigoProveedor", "CodigoReferencia", "NombreCorto",
        "DescripcionProducto", "IdMarca", "IdOrigen", "IdCategoria", "IdSubcategoria", "Medida", "Oems", "NumerosParte", "Estado" };

    public static void Map()
    {
        // Órdenes de trabajo
        Api.Post("/api/OrdenDeTrabajo/CrearOModificarOrdenDeTrabajo", GuardarOrden);
        Api.Post("/api/OrdenDeTrabajo/ObtenerOTPorId", b =>
            Db.Find("ordenes", "id", b["idOrdenTrabajo"]) is { } o ? Api.Ok(Orden(o)) : Api.Fail("Orden de trabajo no encontrada"));
        Api.Post("/api/OrdenDeTrabajo/ObtenerOTsPorSucursal", b => Ordenes(b, _ => true));
        Api.Post("/api/OrdenDeTrabajo/ObtenerOrdenesDeTrabajoDiaActual", b => Ordenes(b, f => f.Date == DateTime.Today));
        Api.Post("/api/OrdenDeTrabajo/ObtenerOrdenesDeTrabajoSemanaActual", b =>
        {
            var lunes = DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7));
            return Ordenes(b, f => f >= lunes && f < lunes.AddDays(7));
        });
        Api.Post("/api/OrdenDeTrabajo/ObtenerOperadoresPorOrdenDeTrabajo", b =>
        {
            var filas = Servicios(o => Api.Int(o, "id") == Api.Int(b, "idOrdenTrabajo"), false);
            return filas.Count == 0 ? Api.Fail("La orden no tiene servicios asignados") : Api.Ok(filas);
        });
        Api.Post("/api/OrdenDeTrabajo/ObtenerServiciosPorOperador", b =>
            Api.Ok(Servicios(o => Api.Int(o, "idSupervisor") == Api.Int(b, "idOperario"), false)));
        Api.Post("/api/OrdenDeTrabajo/ObtenerServiciosRealizadosPorOperadorYSucursal", b => Api.Ok(Servicios(o =>
            Api.Int(o, "idSupervisor") == Api.Int(b, "idOperador") && Api.Int(o, "idSucursal") == Api.Int(b, "idSucursal"), true)));

        // Vehículos
        Api.Post("/api/Vehiculo/AltaOModificarVehiculo", b => Alta("vehiculos", b, "Vehículo guardado"));
        Api.Post("/api/Vehiculo/TraerVehiculoPorPatente", b => Uno("vehiculos", "patente", b["patente"], "Patente no registrada"));
        Api.Post("/api/Vehiculo/TraerVehiculoPorId", b => Uno("vehiculos", "id", b["idVehiculo"], "Vehículo no encontrado"));

        // Servicios
        Api.Post("/api/Servicio/AltaOModificarServicio", b => Alta("servicios", b, "Servicio guardado"));
        Api.Post("/api/Servicio/TraerServiciosPorSucursal", b => Api.Ok(Api.Array(PorSucursal("servicios", b))));
        Api.Post("/api/Servicio/AltaOModificarTipoServicio", b => Alta("tiposServicio", b, "Tipo de servicio guardado"));
        Api.Get("/api/Servicio/TraerTodosLosTiposDeServicio", () => Api.Ok(Api.Array(Db.T("tiposServicio"))));
        Api.Get("/api/Servicio/GenerarPlantillaCargaMasivaServicios", () => Libro("Servicios", ColumnasServicio, new List<JsonObject>()));
        Api.Post("/api/Servicio/CargaMasivaServicios", b =>
        {
            var filas = b["filas"].AsArray().Select(f => Db.Save("servicios", f.DeepClone().AsObject())).ToList();
            return Api.Ok(filas.Count, filas.Count + " servicios cargados");
        });

        // Clasificación
        Api.Post("/api/Categoria/AltaOModificacionCategoria", b => Alta("categorias", b, "Categoría guardada"));
        Api.Post("/api/Categoria/AltaOModificacionSubcategoria", b => Db.Find("categorias", "id", b["idCategoria"]) == null
            ? Api.Fail("La categoría no existe") : Alta("subcategorias", b, "Subcategoría guardada"));
        Api.Get("/api/Categoria/TraerCategoriasConSubcategorias", () => Api.Ok(new JsonArray(Db.T("categorias").Select(c =>
        {
            var o = c.DeepClone().AsObject();
            o["subcategorias"] = Api.Array(Db.T("subcategorias").Where(s => Api.Int(s, "idCategoria") == Api.Int(c, "id")));
            return (JsonNode)o;
        }).ToArray())));
        Api.Post("/api/Marca/AltaOModificacion", b => Alta("marcas", b, "Marca guardada"));
        Api.Get("/api/Marca/TraerMarcas", () => Api.Ok(Api.Array(Db.T("marcas"))));
        Api.Post("/api/Medida/AltaOModificacion", b => Alta("medidas", b, "Medida guardada"));
        Api.Get("/api/Medida/TraerMedidas", () => Api.Ok(Api.Array(Db.T("medidas"))));
        Api.Get("/api/Origen/TraerOrigenes", () => Api.Ok(Api.Array(Db.T("origenes"))));

        // Productos
        Api.Post("/api/Producto/AltaOModificacionProducto", b => Alta("productos", b, "Producto guardado", GuardarProducto));
        Api.Post("/api/Producto/CargaMasivaProductos", b =>
        {
            var filas = b["filas"].AsArray().Select(f => GuardarProducto(f.DeepClone().AsObject())).ToList();
            return Api.Ok(filas.Count, filas.Count + " productos cargados");
        });
        Api.Get("/api/Producto/ListarTodosLosProductos", () => Api.Ok(Api.Array(Db.T("productos"))));
        Api.Post("/api/Producto/TraerProductosNegocio", b => Api.Ok(new JsonArray(Db.T("productos")
            .Select(p => (JsonNode)ProductoNegocio(p, Api.Int(b, "idSucursal"))).ToArray())));
        Api.Get("/api/Producto/GenerarPlantillaCargaMasivaProductos", () => Libro("Productos", ColumnasProducto, new List<JsonObject>()));
        Api.Get("/api/Producto/GenerarPlanillaProductosExistentes", () =>
            Libro("Productos", ColumnasProducto.Prepend("Id").ToArray(), Db.T("productos")));
    }

    static long version;

    /// <summary>Alta o modificación of an order: the number (next of its sucursal) and the document stay across changes.</summary>
    static JsonObject GuardarOrden(JsonObject b)
    {
        var previo = Db.Find("ordenes", "id", b["id"]);
        if (Api.Int(b, "id") != 0 && previo == null) return Api.Fail("Orden de trabajo no encontrada");
        if (Db.Find("clientes", "id", b["idCliente"]) == null) return Api.Fail("Cliente no encontrado");
        if (Db.Find("vehiculos", "id", b["idVehiculo"]) == null) return Api.Fail("Vehículo no encontrado");
        if (Db.Find("listas", "idListaItem", b["idListaItem"]) == null) return Api.Fail("Lista de ítems no encontrada");
        b["numeroOrden"] = Api.Copy(previo?["numeroOrden"]) ?? Db.T("ordenes").Where(o => Api.Int(o, "idSucursal") == Api.Int(b, "idSucursal"))
            .Select(o => Api.Int(o, "numeroOrden")).DefaultIfEmpty().Max() + 1;
        b["numeroDocumento"] = Api.Copy(previo?["numeroDocumento"]);
        b["fechaModificacion"] = Ahora();
        b["versionOrdenTrabajo"] = Convert.ToBase64String(BitConverter.GetBytes(++version));
        return Api.Ok(Orden(Db.Save("ordenes", b)));
    }

    /// <summary>The stored order joined with its client, its vehicle and its carro (the item list).</summary>
    static JsonObject Orden(JsonObject o)
    {
        var r = o.DeepClone().AsObject();
        var cliente = Db.Find("clientes", "id", o["idCliente"]);
        r["rutCliente"] = Api.Copy(cliente?["id_rut"]);
        r["idTipoCliente"] = Api.Copy(cliente?["id_tipoCliente"]);
        var vehiculo = Db.Find("vehiculos", "id", o["idVehiculo"]);
        foreach (var k in new[] { "patente", "marca", "year", "version", "modelo", "motor", "chassis", "color", "faire", "faceite",
            "fcabina", "fcomb", "trasera", "delantera" })
            r[k] = Api.Copy(vehiculo?[k]);
        r["carro"] = Api.Copy(Db.Find("listas", "idListaItem", o["idListaItem"]));
        return r;
    }

    static JsonObject Ordenes(JsonObject b, Func<DateTime, bool> enFecha) => Api.Ok(new JsonArray(PorSucursal("ordenes", b)
        .Where(o => enFecha(Api.Date(o, "fechaEntrada"))).Select(o => (JsonNode)Orden(o)).ToArray()));

    /// <summary>The services that the stored orders assign: the carro items without a stock location (codigo = id of the
    /// servicio), done by the order's supervisor; "realizados" adds the servicio's own data.</summary>
    static JsonArray Servicios(Func<JsonObject, bool> filtro, bool realizados) => new(Db.T("ordenes").Where(filtro).SelectMany(o =>
        (Db.Find("listas", "idListaItem", o["idListaItem"])?["items"]?.AsArray() ?? new JsonArray()).OfType<JsonObject>()
        .Where(i => Api.Int(i, "idUbicacionStock") == 0).Select(i =>
        {
            var s = Db.Find("servicios", "id", i["codigo"]);
            var r = new JsonObject
            {
                ["id"] = Api.Copy(i["id"]), ["idOT"] = Api.Copy(o["id"]), ["idServicio"] = Api.Copy(i["codigo"]),
                ["idOperador"] = Api.Copy(o["idSupervisor"]), ["idEstadoServicio"] = Api.Copy(o["idEstadoOT"]),
                ["valorServicio"] = Api.Copy(i["valorTotal"]), ["nombreServicio"] = Api.Copy(s?["nombre"] ?? i["descripcion"]),
                ["fecha"] = Api.Copy(o["fechaEntrada"])
            };
            if (realizados)
            {
                foreach (var k in new[] { "descripcion", "precio", "idSucursal", "minutos", "idTipoServicio", "bonificacionPorcentaje",
                    "bonificacionValor", "bonificacionTotal" })
                    r[k] = Api.Copy(s?[k]);
                r["codigoInterno"] = Api.Copy(i["codigoInterno"]);
            }
            return (JsonNode)r;
        })).ToArray());

    static string Ahora() => DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");

    /// <summary>Alta (no id) or modificación of a stored row; an unknown id fails.</summary>
    static JsonObject Alta(string tabla, JsonObject b, string mensaje, Func<JsonObject, JsonObject> guardar = null) =>
        Api.Int(b, "id") != 0 && Db.Find(tabla, "id", b["id"]) == null ? Api.Fail("No existe el registro " + b["id"])
            : Api.Ok(guardar?.Invoke(b) ?? Db.Save(tabla, b), mensaje);

    static IEnumerable<JsonObject> PorSucursal(string tabla, JsonObject b) =>
        Db.T(tabla).Where(r => Api.Int(r, "idSucursal") == Api.Int(b, "idSucursal"));

    static JsonObject Uno(string tabla, string clave, JsonNode valor, string error)
    {
        var fila = Db.Find(tabla, clave, valor);
        return fila == null ? Api.Fail(error) : Api.Ok(Api.Copy(fila));
    }

    /// <summary>Keeps every key that the listings read (absent ones as null) and the alta/modificación dates.</summary>
    static JsonObject GuardarProducto(JsonObject b)
    {
        var previo = Db.Find("productos", "id", b["id"]);
        foreach (var c in ColumnasProducto) b.TryAdd(Clave(c), null);
        b["fechaAlta"] = Api.Copy(previo?["fechaAlta"]) ?? Ahora();
        b["fechaModificacion"] = Ahora();
        b["estado"] ??= true;
        return Db.Save("productos", b);
    }

    /// <summary>A product with its price and its stock in the sucursal; the location is the first one holding it,
    /// else the sucursal's first.</summary>
    static JsonObject ProductoNegocio(JsonObject p, int idSucursal)
    {
        var stock = Db.T("stock").Where(s => Api.Int(s, "idSucursal") == idSucursal && Api.Int(s, "idProducto") == Api.Int(p, "id")).ToList();
        var ubicacion = stock.Select(s => Db.Find("ubicacionesStock", "id", s["idUbicacionStock"])).FirstOrDefault(u => u != null)
            ?? Db.T("ubicacionesStock").FirstOrDefault(u => Api.Int(u, "idSucursal") == idSucursal);
        var o = p.DeepClone().AsObject();
        o["precio"] = Api.Copy(p["precio"] ?? Db.T("precios").FirstOrDefault(r =>
            Api.Int(r, "idProducto") == Api.Int(p, "id") && Api.Int(r, "idSucursal") == idSucursal)?["precio"]);
        o["totalStock"] = stock.Sum(s => Api.Int(s, "cantidad"));
        o["idUbicacionStock"] = Api.Copy(ubicacion?["id"]);
        o["nombreUbicacion"] = Api.Copy(ubicacion?["nombre"]);
        o["nombreSucursal"] = Api.Copy(Db.Find("sucursales", "id", idSucursal)?["nombre"]);
        o["permite_descuentos"] = Api.Copy(p["permiteDescuentos"]);
        return o;
    }

    static string Clave(string columna) => char.ToLowerInvariant(columna[0]) + columna.Substring(1);

    /// <summary>An .xlsx with the columns as its header row and one row per stored row (lists joined by commas).</summary>
    static byte[] Libro(string hoja, string[] columnas, List<JsonObject> filas)
    {
        using var libro = new XLWorkbook();
        var ws = libro.AddWorksheet(hoja);
        for (int c = 0; c < columnas.Length; c++)
        {
            ws.Cell(1, c + 1).Value = columnas[c];
            for (int r = 0; r < filas.Count; r++)
                ws.Cell(r + 2, c + 1).Value = filas[r][Clave(columnas[c])] switch
                {
                    null => Blank.Value,
                    JsonArray a => string.Join(",", a),
                    var v when v.GetValueKind() == JsonValueKind.Number => decimal.Parse(v.ToString(), CultureInfo.InvariantCulture),
                    var v when v.GetValueKind() is JsonValueKind.True or JsonValueKind.False => v.GetValue<bool>(),
                    var v => v.ToString()
                };
        }
        using var ms = new MemoryStream();
        libro.SaveAs(ms);
        return ms.ToArray();
    }
}
