// Part of the server stand-in: personas, sucursales, crédito, caja chica, costos y depósitos.
using System.Text.Json.Nodes;
using static Api;

public static class PersonasYSucursales
{
    static string Iso(DateTime d) => d.ToString("yyyy-MM-ddTHH:mm:ss");
    static JsonObject Fila(string tabla, int id, string idKey = "id") => Db.Find(tabla, idKey, id);
    static string NombreSucursal(int id) => Str(Fila("sucursales", id) ?? new(), "nombre");
    static string NombreCaja(int id) => Str(Fila("cajas", id) ?? new(), "nombreCaja");
    static string NombreColaborador(int id) =>
        Db.Find("personas", "rut_persona", Fila("colaboradores", id)?["rut_persona"])?["nombre_completo"]?.ToString() ?? "";

    /// <summary>Alta o modificación guardada tal como llega.</summary>
    static object Alta(string tabla, JsonObject b) { Db.Save(tabla, b); return Ok(Copy(b)); }

    /// <summary>Keys of a request in the snake spelling that the client reads back (idSucursal -> id_sucursal).</summary>
    static JsonObject Snake(JsonObject b, Dictionary<string, string> otros) => new(b.Select(p => KeyValuePair.Create(
        otros.GetValueOrDefault(p.Key) ?? string.Concat(p.Key.Select(c => char.IsUpper(c) ? "_" + char.ToLower(c) : c.ToString())),
        Copy(p.Value))));

    static JsonObject Modificado(JsonObject r) { r["fecha_modificacion"] = Iso(DateTime.Now); return r; }

    static bool EnRango(DateTime d, JsonObject b, string ini, string fin) =>
        (b[ini] == null || d.Date >= Date(b, ini).Date) && (b[fin] == null || d.Date <= Date(b, fin).Date);

    public static void Map()
    {
        // Login y colaboradores
        Post("/api/Login/ColaboradorLogin", b =>
        {
            var c = Login(b);
            if (c == null) return Denegado("", "Rut o contraseña incorrectos.");
            var r = Credenciales(c);
            r["Token"] = Guid.NewGuid().ToString("N");
            return Ok(r, "Login exitoso.");
        });
        Post("/api/Login/ValidarAdministrador", b =>
        {
            var c = Login(b);
            if (c == null) return Denegado("Autorización denegada:", "Rut o contraseña incorrectos.");
            if (!Str(Fila("cargos", Int(c, "id_cargo")) ?? new(), "cargo").StartsWith("Administrador", StringComparison.OrdinalIgnoreCase))
                return Denegado("Autorización denegada:", "El usuario no tiene cargo de administrador.");
            return Ok(Credenciales(c));
        });
        Get("/api/Cargo/TraerCargos", () => Ok(Array(Db.T("cargos"))));
        Post("/api/Colaborador/AltaOModificarColaborador", b =>
        {
            if (b["persona"] is JsonObject p)
            {
                p["rut_persona"] ??= Copy(b["rut_persona"]);
                GuardarPersona((JsonObject)Copy(p));
                b.Remove("persona");
            }
            b["fecha_alta"] = Copy(Fila("colaboradores", Int(b, "id"))?["fecha_alta"]) ?? Iso(DateTime.Now);
            Db.Save("colaboradores", b);
            return Ok(null, "Colaborador guardado.");
        });
        Get("/api/Colaborador/TraerColaboradores", () => Ok(new JsonArray(Db.T("colaboradores").Select(c =>
        {
            var r = (JsonObject)Copy(c);
            r["persona"] = Copy(Db.Find("personas", "rut_persona", c["rut_persona"]));
            r["cargo"] = Copy(Fila("cargos", Int(c, "id_cargo")));
            r["sucursal"] = Copy(Fila("sucursales", Int(c, "id_sucursal")));
            return (JsonNode)r;
        }).ToArray())));

        // Plazas, sucursales, cajas y retiros
        Post("/api/Plaza/AltaOModificacionPlaza", b => Alta("plazas", b));
        Get("/api/Plaza/ListarPlazas", () => Ok(Array(Db.T("plazas"))));
        Post("/api/Sucursal/ActualizarSucursal", b =>
            Fila("plazas", Int(b, "idPlaza")) == null ? Fail("La plaza no existe.") : Alta("sucursales", b));
        Get("/api/Sucursal/TraerSucursales", () => Ok(new JsonArray(Db.T("sucursales").Select(s =>
        {
            var r = (JsonObject)Copy(s);
            r["plaza"] = Copy(Fila("plazas", Int(s, "idPlaza")));
            return (JsonNode)r;
        }).ToArray())));
        Post("/api/Sucursal/ActualizarCaja", b =>
            Fila("sucursales", Int(b, "idSucursal")) == null ? Fail("La sucursal no existe.") : Alta("cajas", b));
        Post("/api/Sucursal/TraerCajasPorSucursal", b =>
            Ok(Array(Db.T("cajas").Where(c => Int(c, "idSucursal") == Int(b, "idSucursal")))));
        Post("/api/Sucursal/IngresarRetiro", b =>
        {
            if (Fila("cajas", Int(b, "idCaja")) == null) return Fail("La caja no existe.");
            var nombres = new[] { "nombreAdministrador", "nombreCajero", "nombreCaja", "nombreSucursal" }.ToDictionary(k => k);
            nombres["id"] = "Id";
            return Ok(Snake(Retiro(GuardarRetiro(b)), nombres), "Retiro ingresado.");
        });
        Post("/api/Sucursal/TraerRetirosPorCajaYDia", b => Retiros(r =>
            Int(r, "idCaja") == Int(b, "idCaja") && Date(r, "fecha").Date == Date(b, "fecha").Date));
        Post("/api/Sucursal/TraerRetirosPorMes", b => Retiros(r =>
            Int(r, "idSucursal") == Int(b, "idSucursal") && EnMes(Date(r, "fecha"), b)));
        Post("/api/Sucursal/TraerRetirosPorMesYCaja", b => Retiros(r =>
            Int(r, "idSucursal") == Int(b, "idSucursal") && Int(r, "idCaja") == Int(b, "idCaja") && EnMes(Date(r, "fecha"), b)));

        // Clientes y personas
        Post("/api/Cliente/ActualizaClientePersona", b =>
        {
            GuardarPersona(new JsonObject
            {
                ["rut_persona"] = Copy(b["id_rut"]), ["nombre_completo"] = Copy(b["nombre"]), ["fecha_nacimiento"] = Copy(b["fecha_nacimiento"]),
                ["direccion"] = new JsonObject { ["direccion"] = Copy(b["direccion"]), ["comuna"] = Copy(b["comuna"]), ["ciudad"] = Copy(b["ciudad"]) },
                ["contacto"] = new JsonObject { ["telefono_principal"] = Copy(b["telefono_principal"]), ["telefono_secundario"] = Copy(b["telefono_secundario"]), ["email"] = Copy(b["email"]) }
            });
            GuardarCliente(b, Str(b, "nombre"), 1);
            return Ok(null, "Cliente guardado.");
        });
        Post("/api/Cliente/ActualizaClienteEmpresa", b =>
        {
            Db.T("empresas").RemoveAll(e => Str(e, "id_rut") == Str(b, "id_rut"));
            Db.T("empresas").Add((JsonObject)Copy(b));
            GuardarCliente(b, Str(b, "razon_social"), 2);
            return Ok(null, "Cliente guardado.");
        });
        Get("/api/Cliente/TraerClientes", () => Ok(Array(Db.T("clientes"))));
        Post("/api/Cliente/ConsultaCliente", b =>
            Db.Find("clientes", "id_rut", b["rut"]) is { } c ? Ok(Copy(c), "Cliente encontrado.") : Fail("Cliente no encontrado."));
        Post("/api/Persona/ConsultaPersona", b =>
            Db.Find("personas", "rut_persona", b["rut"]) is { } p ? Ok(Copy(p), "Persona encontrada.") : Fail("Persona no encontrada."));
        Post("/api/Cliente/ObtenerDatosPersona", b =>
        {
            var p = Db.Find("personas", "rut_persona", b["rut"]);
            if (p == null) return Fail("Persona no encontrada.");
            var r = new JsonObject { ["id_rut"] = Copy(p["rut_persona"]), ["nombre"] = Copy(p["nombre_completo"]), ["fecha_nacimiento"] = Copy(p["fecha_nacimiento"]) };
            foreach (var k in new[] { "direccion", "contacto" })
                foreach (var (key, v) in p[k]?.AsObject() ?? new JsonObject()) r[key] = Copy(v);
            return Ok(r, "Persona encontrada.");
        });
        Post("/api/Cliente/ObtenerDatosEmpresa", b =>
            Db.Find("empresas", "id_rut", b["rut"]) is { } e ? Ok(Copy(e), "Empresa encontrada.") : Fail("Empresa no encontrada."));

        // Crédito
        Post("/api/Credito/ActualizarEstadoCreditoCliente", b =>
        {
            var c = Fila("clientes", Int(b, "idCliente"));
            if (c == null) return Fail("Cliente no encontrado.");
            c["posee_credito"] = b["poseeCredito"]?.GetValue<bool>() ?? false;
            if (Int(c, "id_credito") == 0 && (bool)c["posee_credito"])
                c["id_credito"] = Int(Db.Save("creditos", new JsonObject
                {
                    ["idCliente"] = Int(c, "id"), ["cupo"] = 0, ["cupoUtilizado"] = 0, ["vencimientoPeriodo"] = 30, ["diaPago"] = 1,
                    ["creditoFechaAlta"] = Iso(DateTime.Now), ["creditoFechaModificacion"] = Iso(DateTime.Now)
                }, "idCredito"), "idCredito");
            return Ok(Copy(c), "Estado de crédito actualizado.");
        });
        Post("/api/Credito/ObtenerCreditoClientePorRutPersona", b =>
        {
            var c = Db.Find("clientes", "id_rut", b["rutPersona"]);
            if (c == null) return Fail("Cliente no encontrado.");
            var cr = Fila("creditos", Int(c, "id_credito"), "idCredito");
            if (cr == null) return Fail("El cliente no posee crédito.");
            var r = (JsonObject)Copy(cr);
            r["rutPersona"] = Copy(c["id_rut"]); r["nombreCompleto"] = Copy(c["nombre"]); r["clienteFechaAlta"] = Copy(c["fecha_alta"]);
            r["clienteEstado"] = Copy(c["estado"]); r["clientePoseeCredito"] = Copy(c["posee_credito"]); r["clienteIdTipoCliente"] = Copy(c["id_tipoCliente"]);
            return Ok(r, "Crédito encontrado.");
        });
        Post("/api/Credito/ActualizarCupoCredito", b => MovimientoCredito(b, 3));
        Post("/api/Credito/UsarCupoCredito", b => MovimientoCredito(b, 1));
        Post("/api/Credito/AbonarCupoCredito", b => MovimientoCredito(b, 2));
        Post("/api/Credito/ObtenerHistorialCredito", b => Ok(new JsonArray(Db.T("movimientosCredito")
            .Where(m => Int(m, "idCredito") == Int(b, "idCredito")).Select(m =>
            {
                var r = (JsonObject)Copy(m);
                r["idsucursal"] = Int(m, "idSucursal");
                r.Remove("idSucursal");
                r["tipoMovimientoNombre"] = TiposCredito[Int(m, "idTipoMovimiento")];
                r["cajeroNombre"] = NombreColaborador(Int(m, "idCajero"));
                r["sucursalNombre"] = NombreSucursal(Int(m, "idSucursal"));
                return (JsonNode)r;
            }).ToArray())));
        Post("/api/Credito/ObtenerClientesConDeudaCreditoPorSucursal", b => Ok(new JsonArray(Db.T("creditos")
            .Where(cr => Dec(cr, "cupoUtilizado") > 0)
            .Select(cr => (cr, uso: Db.T("movimientosCredito").LastOrDefault(m => Int(m, "idCredito") == Int(cr, "idCredito") && Int(m, "idTipoMovimiento") == 1)))
            .Where(x => x.uso != null && Int(x.uso, "idSucursal") == Int(b, "idSucursal"))
            .Select(x =>
            {
                var c = Fila("clientes", Int(x.cr, "idCliente"));
                var fecha = Date(x.uso, "fecha");
                return (JsonNode)new JsonObject
                {
                    ["idCliente"] = Int(c, "id"), ["rutCliente"] = Copy(c["id_rut"]), ["nombreCliente"] = Copy(c["nombre"]),
                    ["idCredito"] = Int(x.cr, "idCredito"), ["cupoUtilizado"] = Dec(x.cr, "cupoUtilizado"),
                    ["fechaUltimoUso"] = Iso(fecha), ["montoUltimoUso"] = Dec(x.uso, "monto"), ["idDocumento"] = Int(x.uso, "idDocumento"),
                    ["idCajero"] = Int(x.uso, "idCajero"), ["nombreCajero"] = NombreColaborador(Int(x.uso, "idCajero")),
                    ["idSucursal"] = Int(x.uso, "idSucursal"), ["nombreSucursal"] = NombreSucursal(Int(x.uso, "idSucursal")),
                    ["diasDesdeUltimoUso"] = (DateTime.Now.Date - fecha.Date).Days
                };
            }).ToArray())));
        Post("/api/Credito/ObtenerAbonosCreditoPorDia", b => Abonos(b, d => d.Date == Date(b, "fechaDia").Date));
        Post("/api/Credito/ObtenerAbonosCreditoPorMes", b => Abonos(b, d => EnMes(d, b)));

        // Caja chica
        Post("/api/CajaChica/ObtenerHistorialCajaChicaPorSucursal", b =>
        {
            var cc = CajaChica(Int(b, "idSucursal"));
            return Ok(new JsonObject
            {
                ["movimientos"] = new JsonArray(Db.T("movimientosCajaChica").Where(m => Int(m, "idCajaChica") == Int(cc, "idCajaChica")
                    && EnRango(Date(m, "fechaMovimiento"), b, "fechaInicio", "fechaFin")).Select(m =>
                {
                    var r = (JsonObject)Copy(m);
                    r["nombreSucursal"] = NombreSucursal(Int(m, "idSucursal"));
                    r["tipoMovimiento"] = TiposCajaChica[Int(m, "idTipoMovimiento")];
                    r["nombreColaborador"] = NombreColaborador(Int(m, "idColaborador"));
                    return (JsonNode)r;
                }).ToArray()),
                ["saldo"] = Saldo(cc)
            });
        });
        Post("/api/CajaChica/RegistrarMovimientoCajaChica", b =>
        {
            int tipo = Int(b, "idTipoMovimiento");
            if (tipo is not (1 or 2)) return Fail("Tipo de movimiento no válido.");
            var cc = CajaChica(Int(b, "idSucursal"));
            string error = MoverCajaChica(cc, b, tipo);
            return error != null ? Fail(error) : Ok(new JsonObject { ["saldo"] = Saldo(cc) }, "Movimiento registrado.");
        });
        Post("/api/CajaChica/RetiroConReposicionCajaChica", b =>
        {
            if (Fila("cajas", Int(b, "idCaja")) == null) return Fail("La caja no existe.");
            var cc = CajaChica(Int(b, "idSucursal"));
            var retiro = (JsonObject)Copy(b);
            b["descripcion"] = Copy(b["comentario"]);
            b["idColaborador"] = Copy(b["idCajero"]);
            string error = MoverCajaChica(cc, b, 2);
            if (error != null) return Fail(error);
            Db.T("movimientosCajaChica")[^1]["idRetiro"] = Int(GuardarRetiro(retiro), "id");
            return Ok(new JsonObject { ["saldoCajaChica"] = Saldo(cc) }, "Retiro con reposición registrado.");
        });
        Post("/api/CajaChica/ModificarCupoCajaChica", b =>
        {
            var cc = CajaChica(Int(b, "idSucursal"));
            if (Dec(b, "nuevoCupo") < Dec(cc, "cupoUtilizado")) return Fail("El nuevo cupo no puede ser menor al monto utilizado.");
            b["monto"] = Dec(b, "nuevoCupo");
            MoverCajaChica(cc, b, 3);
            var s = Saldo(cc);
            s["cupoNuevo"] = Copy(s["cupo"]);
            return Ok(s, "Cupo actualizado.");
        });

        // Costos operacionales y depósitos
        Post("/api/CostoOperacional/GuardarCostoOperacional", b => Alta("costosOperacionales", Modificado(
            Snake(b, new() { ["descripcion"] = "descripccion", ["idEstadoPago"] = "id_estadoPago", ["idCategoriaCosto"] = "id_categoriaCosto" }))));
        Post("/api/CostoOperacional/ObtenerCostosPorSucursalYRango", b => Ok(Array(Db.T("costosOperacionales")
            .Where(c => Int(c, "id_sucursal") == Int(b, "idSucursal")
                && EnRango(Date(c, c["fecha_pago"] != null ? "fecha_pago" : "fecha_modificacion"), b, "fechaInicio", "fechaFin")))));
        Post("/api/Deposito/GuardarDeposito", b => Alta("depositos", Modificado(Snake(b, new()))));
        Post("/api/Deposito/ObtenerDepositosPorSucursalYRango", b => Ok(Array(Db.T("depositos")
            .Where(d => Int(d, "id_sucursal") == Int(b, "idSucursal") && EnRango(Date(d, "fecha_deposito"), b, "fechaInicio", "fechaFin")))));
    }

    static JsonObject Denegado(string mensaje, string error) { var r = Fail(error); r["mensaje"] = mensaje; return r; }

    static JsonObject Login(JsonObject b) => Db.T("colaboradores").FirstOrDefault(c =>
        Str(c, "rut_persona") == Str(b, "rut") && Str(c, "password") == Str(b, "password"));

    static JsonObject Credenciales(JsonObject c) => new()
    {
        ["id"] = Int(c, "id"), ["nombre"] = NombreColaborador(Int(c, "id")),
        ["cargo"] = Str(Fila("cargos", Int(c, "id_cargo")) ?? new(), "cargo"),
        ["sucursal"] = NombreSucursal(Int(c, "id_sucursal")), ["id_sucursal"] = Int(c, "id_sucursal")
    };

    static void GuardarPersona(JsonObject p)
    {
        var t = Db.T("personas");
        t.RemoveAll(x => Str(x, "rut_persona") == Str(p, "rut_persona"));
        t.Add(p);
    }

    /// <summary>Fila de cliente (tipo 1 persona, 2 empresa); una modificación conserva alta y crédito.</summary>
    static void GuardarCliente(JsonObject b, string nombre, int tipo)
    {
        var c = Db.Find("clientes", "id_rut", b["id_rut"]) ?? new JsonObject
        {
            ["id_rut"] = Copy(b["id_rut"]), ["fecha_alta"] = Iso(DateTime.Now), ["estado"] = true, ["posee_credito"] = false,
            ["id_credito"] = 0, ["id_tipoCliente"] = tipo, ["id_direccion"] = 0, ["id_contacto"] = 0
        };
        c["nombre"] = nombre;
        c["email"] = Copy(b["email"]);
        c["telefono_principal"] = Copy(b["telefono_principal"]);
        Db.Save("clientes", c);
    }

    static bool EnMes(DateTime d, JsonObject b) => d.Month == Int(b, "mes") && d.Year == Int(b, "anio");

    static JsonObject GuardarRetiro(JsonObject b)
    {
        b.Remove("id");
        b["fecha"] = Iso(DateTime.Now);
        return Db.Save("retiros", b);
    }

    static JsonObject Retiro(JsonObject r)
    {
        var x = (JsonObject)Copy(r);
        x["nombreAdministrador"] = NombreColaborador(Int(r, "idAdministrador"));
        x["nombreCajero"] = NombreColaborador(Int(r, "idCajero"));
        x["nombreCaja"] = NombreCaja(Int(r, "idCaja"));
        x["nombreSucursal"] = NombreSucursal(Int(r, "idSucursal"));
        return x;
    }

    static object Retiros(Func<JsonObject, bool> filtro) => Ok(new JsonArray(Db.T("retiros").Where(filtro).Select(r => (JsonNode)Retiro(r)).ToArray()));

    static readonly string[] TiposCredito = { "", "Uso de cupo", "Abono", "Actualización de cupo" };

    /// <summary>Uso (1), abono (2) o nuevo cupo (3) de un crédito, anotado en su historial.</summary>
    static object MovimientoCredito(JsonObject b, int tipo)
    {
        var cr = Fila("creditos", Int(b, "idCredito"), "idCredito");
        if (cr == null) return Fail("Crédito no encontrado.");
        decimal monto = Dec(b, "monto"), cupo = Dec(cr, "cupo"), usado = Dec(cr, "cupoUtilizado");
        if (tipo != 3 && monto <= 0) return Fail("El monto debe ser mayor que cero.");
        if (tipo == 1 && monto > cupo - usado) return Fail("El monto supera el cupo disponible.");
        if (tipo == 2 && monto > usado) return Fail("El abono no puede superar la deuda.");
        if (tipo == 3 && monto < usado) return Fail("El nuevo cupo no puede ser menor al cupo utilizado.");
        if (tipo == 3) cr["cupo"] = monto; else cr["cupoUtilizado"] = tipo == 1 ? usado + monto : usado - monto;
        cr["creditoFechaModificacion"] = Iso(DateTime.Now);
        var m = new JsonObject { ["fecha"] = Iso(DateTime.Now), ["monto"] = monto, ["idTipoMovimiento"] = tipo };
        foreach (var k in new[] { "idCredito", "idCajero", "idSucursal", "idDocumento", "comentario" }) m[k] = Copy(b[k]);
        Db.Save("movimientosCredito", m);
        return Ok(null, tipo == 3 ? "Cupo actualizado." : TiposCredito[tipo] + " registrado.");
    }

    static object Abonos(JsonObject b, Func<DateTime, bool> enFecha) => Ok(new JsonArray(Db.T("movimientosCredito")
        .Where(m => Int(m, "idTipoMovimiento") == 2 && enFecha(Date(m, "fecha")) && (b["idSucursal"] == null || Int(m, "idSucursal") == Int(b, "idSucursal")))
        .Select(m =>
        {
            var r = (JsonObject)Copy(m);
            var c = Fila("clientes", Int(Fila("creditos", Int(m, "idCredito"), "idCredito"), "idCliente"));
            r["nombreSucursal"] = NombreSucursal(Int(m, "idSucursal"));
            r["nombreCajero"] = NombreColaborador(Int(m, "idCajero"));
            r["rutCliente"] = Copy(c?["id_rut"]);
            r["nombreCliente"] = Copy(c?["nombre"]);
            return (JsonNode)r;
        }).ToArray()));

    static readonly string[] TiposCajaChica = { "", "Salida", "Entrada", "Cambio de cupo" };

    /// <summary>La caja chica de la sucursal; la primera consulta la abre con cupo 0.</summary>
    static JsonObject CajaChica(int idSucursal) => Db.Find("cajasChicas", "idSucursal", idSucursal)
        ?? Db.Save("cajasChicas", new JsonObject { ["idSucursal"] = idSucursal, ["cupo"] = 0m, ["cupoUtilizado"] = 0m }, "idCajaChica");

    static JsonObject Saldo(JsonObject cc) => new()
    {
        ["idCajaChica"] = Int(cc, "idCajaChica"), ["idSucursal"] = Int(cc, "idSucursal"), ["cupo"] = Dec(cc, "cupo"),
        ["cupoUtilizado"] = Dec(cc, "cupoUtilizado"), ["disponible"] = Dec(cc, "cupo") - Dec(cc, "cupoUtilizado")
    };

    /// <summary>Salida (1), entrada (2) o cambio de cupo (3); devuelve el error si los saldos no alcanzan.</summary>
    static string MoverCajaChica(JsonObject cc, JsonObject b, int tipo)
    {
        decimal monto = Dec(b, "monto"), cupo = Dec(cc, "cupo"), usado = Dec(cc, "cupoUtilizado");
        if (tipo != 3 && monto <= 0) return "El monto debe ser mayor que cero.";
        if (tipo == 1 && monto > cupo - usado) return "El monto supera el disponible de la caja chica.";
        if (tipo == 2 && monto > usado) return "El abono no puede superar la deuda de la caja chica.";
        var m = new JsonObject
        {
            ["idCajaChica"] = Int(cc, "idCajaChica"), ["idSucursal"] = Int(cc, "idSucursal"), ["idTipoMovimiento"] = tipo,
            ["monto"] = monto, ["descripcion"] = Copy(b["descripcion"]), ["fechaMovimiento"] = Iso(DateTime.Now),
            ["idColaborador"] = Int(b, "idColaborador")
        };
        if (tipo == 3) { m["cupoAnterior"] = cupo; m["cupoNuevo"] = monto; cc["cupo"] = monto; }
        else cc["cupoUtilizado"] = tipo == 1 ? usado + monto : usado - monto;
        Db.Save("movimientosCajaChica", m, "idMovimiento");
        return null;
    }
}
