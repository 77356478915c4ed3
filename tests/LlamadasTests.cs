/*
 * Calls ApiController operations by name through Api, with a view model or plain arguments, and
 * checks two things: the output lines each call emits and the state it leaves in DataManager (Dm).
 * Most tests store something, then issue the matching list or query call so Dm holds fresh
 * results, then compare selected fields as tuples. Date-range and id-filtered queries are repeated
 * with values that should match nothing, which shows each query replaces its Dm list rather than
 * appending to it. Shared ids come from E, and some tests create their own sucursal so counts and
 * sums start from zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

/// <summary>Las llamadas públicas de ApiController y lo que dejan en DataManager.</summary>
public class LlamadasTests : Prueba
{
    public LlamadasTests(Entorno e) : base(e) { }

    /// <summary>
    /// Captured once when the class is initialized, so every date in these tests is relative to the
    /// same day.
    /// </summary>
    static readonly DateTime Hoy = DateTime.Today;

    [Fact]
    public void CostosOperacionales_SeGuardanYSeConsultanPorRango()
    {
        // FechaPago is today, so the query range that follows (yesterday to today) includes this
        // cost, and IdSucursal matches the sucursal that query filters on.
        Tiene(Api("GuardarCostoOperacional", new GuardarCostoOperacionalViewModel
        {
            RutProveedor = "76543210-3", NombreProveedor = "Luz del Sur", NumeroFactura = 8812, Descripcion = "Electricidad de marzo", Tipo = "Servicios básicos",
            FormaDePago = "Transferencia", Iva = 19000, TotalNeto = 100000, TotalConIva = 119000, IdEstadoPago = 2, FechaPago = Hoy, IdSucursal = E.IdSucursal
        }), "evento: RespuestaGuardarCostoOperacional");

        Tiene(Api("ObtenerCostosOperacionalesPorSucursalYRango", new ObtenerCostosOperacionalesRangoViewModel { IdSucursal = E.IdSucursal, FechaInicio = Hoy.AddDays(-1), FechaFin = Hoy }),
            "evento: RespuestaObtenerCostosOperacionales");
        // Single needs exactly one match, so the test fails if the cost is missing or appears
        // twice.
        var c = Dm.CostosOperacionales.Single(x => x.NombreProveedor == "Luz del Sur");
        // The nullable casts make the expected tuple's element types match the model, where
        // TotalNeto, NumeroFactura and FechaPago are nullable and TotalConIva is not; without them
        // Assert.Equal would compare tuples of different types.
        Assert.Equal((119000m, (decimal?)100000m, (int?)8812, "Electricidad de marzo", (DateTime?)Hoy), (c.TotalConIva, c.TotalNeto, c.NumeroFactura, c.Descripcion, c.FechaPago));
        // A range that starts tomorrow excludes a cost paid today, and the next assertion expects
        // the cost to be gone, so the query must overwrite Dm.CostosOperacionales rather than add
        // to it.
        Api("ObtenerCostosOperacionalesPorSucursalYRango", new ObtenerCostosOperacionalesRangoViewModel { IdSucursal = E.IdSucursal, FechaInicio = Hoy.AddDays(1), FechaFin = Hoy.AddDays(2) });
        Assert.DoesNotContain(Dm.CostosOperacionales, x => x.NombreProveedor == "Luz del Sur");
    }

    [Fact]
    public void Colaboradores_AltaListadoLoginYAutorizaciones()
    {
        // Cargo id 3 turns out to be the Vendedor cargo, as the check on c.Cargo.cargo confirms.
        Tiene(Api("DarAltaOModificarColaborador", Entorno.Colaborador("44444444-4", "Víctor Vendedor", 3, E.IdSucursal)), "evento: ColaboradorModificacionOAltaExitoso");
        Tiene(Api("ListarColaboradores"), "evento: ListaColaboradoresRecibida");
        // ListarColaboradores fills Dm.colaboradores with Persona, Cargo and Sucursal already
        // resolved, which the next line reads.
        var c = Dm.colaboradores.Single(x => x.rut_persona == "44444444-4");
        Assert.Equal(("Víctor Vendedor", "Vendedor", "Sucursal Centro"), (c.Persona.nombre_completo, c.Cargo.cargo, c.Sucursal.Nombre));

        // A good login fills Dm.Credenciales with the colaborador's id, name, cargo name, sucursal
        // and a non-empty token.
        Tiene(Api("LoginColaborador", Entorno.Login("44444444-4")), "evento: LoginSuccessful", "modal: Login exitoso.");
        Assert.Equal((c.id, "Víctor Vendedor", "Vendedor", E.IdSucursal), (Dm.Credenciales.id, Dm.Credenciales.nombre, Dm.Credenciales.cargo, Dm.Credenciales.id_sucursal));
        Assert.False(string.IsNullOrEmpty(Dm.Credenciales.Token));
        // With a wrong password, the call shows only an error modal.
        Tiene(Api("LoginColaborador", Entorno.Login("44444444-4", "otra")), "modal: Rut o contraseña incorrectos.");
        // Credenciales still hold the earlier login, so a failed attempt does not clear the
        // session.
        Assert.Equal(c.id, Dm.Credenciales.id);
        // A colaborador whose cargo is Vendedor is refused admin validation.
        Tiene(Api("ValidarAdministrador", Entorno.Login("44444444-4")), "modal: Autorización denegada: El usuario no tiene cargo de administrador.");

        // Each authorization type number maps to one event name. Type 3 is the one the Anulacion
        // screen test later sends to confirm a cancellation.
        foreach (var (tipo, evento) in new[] { (1, "AdministradorAutorizaRetiro"), (2, "AdministradorAutorizaDescuentoValor"), (3, "AdministradorAutorizaAnulacion"),
            (4, "AdministradorAutorizaAltaCredito"), (5, "AdministradorAutorizaActualizarCupoCredito"), (10, "AdministradorAutorizado") })
        {
            var salida = Api("ValidarAdministrador", Entorno.Login(Entorno.RutAdmin), tipo);
            Tiene(salida, "modal: Autorización exitosa: El usuario tiene permisos.", "evento: " + evento);
            // Exactly one line starting with "evento: Administrador" per call, so no type fires a
            // second authorization event.
            Assert.Single(salida, l => l.StartsWith("evento: Administrador"));
        }
        // The admin ends up in CredencialesAdmin while Credenciales still holds the vendedor, so
        // validating an admin does not replace the logged-in user.
        Assert.Equal((E.IdAdmin, c.id), (Dm.CredencialesAdmin.id, Dm.Credenciales.id));
    }

    [Fact]
    public void SucursalesCajasPlazasYCargos_SeDanDeAltaSeModificanYSeListan()
    {
        // With no Id set, the call creates a new plaza.
        Tiene(Api("AltaOModificacionPlaza", new AltaOModificacionPlazaViewModel { NombrePlaza = "Plaza Sur" }), "evento: PlazaModificacionOAltaExitoso");
        Tiene(Api("ListarPlazas"), "evento: ListaPlazasRecibida");
        // The new plaza's Id is read back from the list, because the next call needs it to modify
        // that plaza.
        int plaza = Dm.Plazas.Single(p => p.NombrePlaza == "Plaza Sur").Id;
        // Setting Id turns the same call into a rename of that plaza. The list is fetched again so
        // Dm.Plazas shows the change.
        Api("AltaOModificacionPlaza", new AltaOModificacionPlazaViewModel { Id = plaza, NombrePlaza = "Plaza Sur Austral" });
        Api("ListarPlazas");
        Assert.Equal("Plaza Sur Austral", Dm.Plazas.Single(p => p.Id == plaza).NombrePlaza);

        // The sucursal points to its plaza by id and carries its address and contact as nested
        // objects.
        var sucursal = new SucursalView
        {
            Nombre = "Sucursal Sur", IdPlaza = plaza, Direccion = new Direccion { direccion = "Colón 55", comuna = "Los Ángeles", ciudad = "Los Ángeles" },
            Contacto = new Contacto { telefono_principal = "432000000", email = "sur@taller.cl" }
        };
        Tiene(Api("ActualizarSucursal", sucursal), "evento: SucursalModificacionOAltaExitoso");
        Tiene(Api("ListarSucursales"), "evento: ListaSucursalesRecibida");
        var s = Dm.sucursales.Single(x => x.Nombre == "Sucursal Sur");
        // s.Plaza shows the renamed plaza name, so the sucursal's plaza is resolved from current
        // plaza data.
        Assert.Equal(("Plaza Sur Austral", "Colón 55", "sur@taller.cl"), (s.Plaza.NombrePlaza, s.Direccion.direccion, s.Contacto.email));
        (sucursal.id, sucursal.Nombre) = (s.id, "Sucursal Sur Centro");
        Api("ActualizarSucursal", sucursal);
        Api("ListarSucursales");
        Assert.Equal("Sucursal Sur Centro", Dm.sucursales.Single(x => x.id == s.id).Nombre);

        Tiene(Api("ActualizarCaja", new CajaViewModel { NombreCaja = "Caja Sur", IdSucursal = s.id }), "evento: CajaModificacionOAltaExitoso");
        Tiene(Api("TraerCajasPorSucursal", s.id), "evento: ListaCajasRecibida");
        // Dm.cajasConsultadas holds only the cajas of s, and the new sucursal has exactly this
        // one.
        Assert.Equal(new[] { ("Caja Sur", s.id) }, Dm.cajasConsultadas.Select(c => (c.NombreCaja, c.IdSucursal)));
        Tiene(Api("ListarCargos"), "evento: ListaCargosRecibida");
        // Both the order and the count are compared, so any extra cargo or a different order
        // fails.
        Assert.Equal(new[] { "Administrador", "Cajero", "Vendedor" }, Dm.Cargos.Select(c => c.cargo));
    }

    [Fact]
    public void Retiros_SeIngresanYSeConsultanPorCajaDiaYMes()
    {
        // A sucursal of its own keeps the monthly sums limited to the retiros made here.
        int s = E.NuevaSucursal("Sucursal Retiros");
        Api("ActualizarCaja", new CajaViewModel { NombreCaja = "Caja Retiros", IdSucursal = s });
        Api("TraerCajasPorSucursal", s);
        // Single works because the new sucursal has just this one caja.
        int caja = Dm.cajasConsultadas.Single().Id;
        // A local factory so that both retiros differ only in Monto.
        RetiroViewModel Retiro(decimal monto) => new RetiroViewModel
        { IdCaja = caja, IdCajero = E.IdCajero, IdSucursal = s, IdAdministrador = E.IdAdmin, Comentario = "Retiro de mediodía", Monto = monto, Receptor = "Tesorería" };

        Tiene(Api("IngresarRetiro", Retiro(80000)), "modal: Retiro ingresado exitosamente.", "evento: RetiroExitoso");
        var r = Dm.retiroIngresado;
        // The stored retiro comes back with names resolved from its ids: cajero, administrador,
        // caja and sucursal.
        Assert.Equal((80000m, "Carla Cajera", "Andrés Admin", "Caja Retiros", "Sucursal Retiros"), (r.Monto, r.NombreCajero, r.NombreAdministrador, r.NombreCaja, r.NombreSucursal));
        Api("IngresarRetiro", Retiro(20000));

        Tiene(Api("TraerRetirosPorCajaYDia", caja, Hoy), "evento: RetirosDiariosRecibidos");
        // Insertion order is expected: 80000 first, then 20000.
        Assert.Equal(new[] { 80000m, 20000m }, Dm.retirosDelDia.Select(x => x.Monto));
        // Yesterday has no retiros, and the list is replaced with an empty one.
        Api("TraerRetirosPorCajaYDia", caja, Hoy.AddDays(-1));
        Assert.Empty(Dm.retirosDelDia);
        Tiene(Api("TraerRetirosPorMes", s, Hoy.Month, Hoy.Year), "evento: RetirosMensualesRecibidos");
        // 80000 + 20000 = 100000 for the month in this sucursal.
        Assert.Equal(100000m, Dm.retirosDelMes.Sum(x => x.Monto));
        // No retiro was made in s with E.IdCaja, so filtering on both sucursal and caja yields
        // nothing.
        Api("TraerRetirosPorMesYCaja", s, E.IdCaja, Hoy.Month, Hoy.Year);
        Assert.Empty(Dm.retirosDelMes);
        Tiene(Api("TraerRetirosPorMesYCaja", s, caja, Hoy.Month, Hoy.Year), "evento: RetirosMensualesRecibidos");
        Assert.Equal(new[] { "Caja Retiros", "Caja Retiros" }, Dm.retirosDelMes.Select(x => x.NombreCaja));
    }

    [Fact]
    public void Depositos_SeGuardanYSeConsultanPorRango()
    {
        // The deposit date is today, so it falls inside the today-to-today range queried next.
        Tiene(Api("GuardarDeposito", new GuardarDepositoViewModel { Cuenta = "Banco Estado 123", NumeroDocumento = 5561, Monto = 250000, IdSucursal = E.IdSucursal, FechaDeposito = Hoy }),
            "evento: RespuestaGuardarDeposito");
        // A range whose start and end are the same day still includes deposits made on that day.
        Tiene(Api("ObtenerDepositosPorSucursalYRango", new ObtenerDepositosRangoViewModel { IdSucursal = E.IdSucursal, FechaInicio = Hoy, FechaFin = Hoy }),
            "evento: RespuestaObtenerDepositos");
        var d = Dm.Depositos.Single(x => x.NumeroDocumento == 5561);
        Assert.Equal((250000m, "Banco Estado 123", Hoy), (d.Monto, d.Cuenta, d.FechaDeposito));
        // A range ending yesterday excludes today's deposit, and the list is replaced.
        Api("ObtenerDepositosPorSucursalYRango", new ObtenerDepositosRangoViewModel { IdSucursal = E.IdSucursal, FechaInicio = Hoy.AddDays(-9), FechaFin = Hoy.AddDays(-1) });
        Assert.DoesNotContain(Dm.Depositos, x => x.NumeroDocumento == 5561);
    }

    [Fact]
    public void ClientesYPersonas_SeDanDeAltaYSeConsultanPorRut()
    {
        // Creating a client emits OffCargaScreen as well as the success event.
        Tiene(Api("AltaClienteParticular", new ClienteParticular
        { id_rut = "13131313-3", nombre = "Elena Particular", fecha_nacimiento = "1979-11-02", direccion = "Prat 10", comuna = "Centro", ciudad = "Talca", telefono_principal = "987654321", email = "elena@correo.cl" }),
            "evento: AltaClientesExitosa", "evento: OffCargaScreen");
        Tiene(Api("AltaClienteEmpresa", new ClienteEmpresa
        { id_rut = "77777777-7", razon_social = "Transportes Ruta Ltda.", giro = "Transporte de carga", direccion = "Ruta 5 km 20", comuna = "Maipú", ciudad = "Santiago", email = "ruta@empresa.cl" }),
            "evento: AltaClientesExitosa", "evento: OffCargaScreen");
        Tiene(Api("ListarClientes"), "evento: ListaClientesRecibida");
        // Particular and company clients share Dm.clientes; for a company, nombre holds its
        // razon_social.
        Assert.Contains(Dm.clientes, c => c.id_rut == "13131313-3" && c.nombre == "Elena Particular");
        Assert.Contains(Dm.clientes, c => c.id_rut == "77777777-7" && c.nombre == "Transportes Ruta Ltda.");

        // Nothing is asserted on the output; the result is read from Dm.clienteConsultado.
        Api("ConsultarCliente", "13131313-3");
        Assert.Equal(("Elena Particular", "elena@correo.cl"), (Dm.clienteConsultado.nombre, Dm.clienteConsultado.email));
        Tiene(Api("ConsultarDatosPersona", "13131313-3"), "evento: RespuestaDatosPersona");
        Assert.Equal(("Elena Particular", "Prat 10", "Talca"), (Dm.ParticularConsultado.nombre, Dm.ParticularConsultado.direccion, Dm.ParticularConsultado.ciudad));
        Tiene(Api("ConsultarDatosEmpresa", "77777777-7"), "evento: RespuestaDatosEmpresa");
        var e = Dm.EmpresaConsultada;
        Assert.Equal(("Transportes Ruta Ltda.", "Transporte de carga", "Maipú", "ruta@empresa.cl"), (e.razon_social, e.giro, e.direccion.comuna, e.contacto.email));
        // A person lookup emits two events and fills Dm.PersonaConsultada with its Direccion.
        Tiene(Api("ConsultarRutPersona", "13131313-3"), "evento: PersonaConsultadaRecibida", "evento: RespuestaConsultaPersona Persona encontrada");
        Assert.Equal(("Elena Particular", "Talca"), (Dm.PersonaConsultada.nombre_completo, Dm.PersonaConsultada.Direccion.ciudad));

        // An unknown RUT leaves clienteConsultado null, so an earlier result is not kept.
        Api("ConsultarCliente", "99999999-9");
        Assert.Null(Dm.clienteConsultado);
        // An unknown RUT gives a not-found modal, an event naming the person as not registered,
        // and a null PersonaConsultada.
        Tiene(Api("ConsultarRutPersona", "99999999-9"), "modal: Persona no encontrada", "evento: RespuestaConsultaPersona Persona no registrada");
        Assert.Null(Dm.PersonaConsultada);
    }

    [Fact]
    public void Credito_EstadoConsultaHistorialDeudoresYAbonos()
    {
        // The returned credit view shows a cupo of 60000 with 25000 already used, both set through
        // the Credito helper.
        var c = Credito("45678901-8", "Hugo Debe", 60000, 25000);
        Assert.Equal((true, 60000m, 25000m, "Hugo Debe"), (c.ClientePoseeCredito, c.Cupo, c.CupoUtilizado, c.NombreCompleto));
        Api("AbonarCupoCredito", new AbonarCupoCreditoViewModel { IdCredito = c.IdCredito, Monto = 5000, Comentario = "Abono parcial", IdCajero = E.IdCajero, IdSucursal = E.IdSucursal });

        Tiene(Api("ConsultarHistorialCredito", c.IdCredito), "evento: RespuestaHistorialCredito");
        // The history is in order: setting the cupo (type 3), then the use (type 1), then the
        // abono (type 2).
        Assert.Equal(new[] { (3, 60000m, "Actualización de cupo"), (1, 25000m, "Uso de cupo"), (2, 5000m, "Abono") },
            Dm.HistorialCredito.Select(h => (h.IdTipoMovimiento, h.Monto, h.TipoMovimientoNombre)));
        Assert.All(Dm.HistorialCredito, h => Assert.Equal(("Carla Cajera", E.IdSucursal), (h.CajeroNombre, h.IdSucursal)));
        Tiene(Api("ConsultarClientesConDeudaPorSucursal", E.IdSucursal), "evento: RespuestaClientesConDeuda");
        var deudor = Dm.ClientesConDeuda.Single(d => d.rutCliente == "45678901-8");
        // 25000 used minus the 5000 abono leaves 20000. The last use is still 25000, and zero days
        // have passed because everything happened today.
        Assert.Equal(("Hugo Debe", 20000m, 25000m, 0), (deudor.nombreCliente, deudor.cupoUtilizado, deudor.montoUltimoUso, deudor.diasDesdeUltimoUso));

        Tiene(Api("ObtenerAbonosCreditoPorDia", E.IdSucursal, Hoy), "evento: RespuestaAbonosCreditoDia");
        // The list covers the whole sucursal, so it is filtered by this client's RUT.
        Assert.Equal(new[] { 5000m }, Dm.AbonosCredito.Where(a => a.RutCliente == "45678901-8").Select(a => a.Monto));
        Api("ObtenerAbonosCreditoPorDia", E.IdSucursal, Hoy.AddDays(-1));
        Assert.DoesNotContain(Dm.AbonosCredito, a => a.RutCliente == "45678901-8");
        Tiene(Api("ObtenerAbonosCreditoPorMes", E.IdSucursal, Hoy.Month, Hoy.Year), "evento: RespuestaAbonosCreditoMes");
        Assert.Equal(new[] { "Hugo Debe" }, Dm.AbonosCredito.Where(a => a.RutCliente == "45678901-8").Select(a => a.NombreCliente));

        // Turning credit off for the client shows up in Dm.clienteConsultado.posee_credito.
        Tiene(Api("ActualizarEstadoCreditoClienteAPI", c.IdCliente, false, E.IdCajero, E.IdSucursal), "evento: RespuestaActualizarEstadoCreditoCliente");
        Assert.False(Dm.clienteConsultado.posee_credito);
    }

    [Fact]
    public void CajaChica_MovimientosReposicionCupoEHistorial()
    {
        // A new sucursal starts with no caja chica cupo, which the CupoAnterior of 0 checked below
        // relies on.
        int s = E.NuevaSucursal("Sucursal Caja Chica Llamadas");
        RegistrarMovimientoCajaChicaRequestVM Movimiento(int tipo, decimal monto, string descripcion) => new RegistrarMovimientoCajaChicaRequestVM
        { IdSucursal = s, IdTipoMovimiento = tipo, Monto = monto, Descripcion = descripcion, IdColaborador = E.IdCajero };

        Tiene(Api("ModificarCupoCajaChica", new ModificarCupoCajaChicaRequestVM { IdSucursal = s, NuevoCupo = 60000, Descripcion = "Cupo anual", IdColaborador = E.IdAdmin }),
            "evento: RespuestaModificarCupoCajaChica", "modal: Cupo actualizado.");
        // Type 1 is an outflow, and type 2 gives money back.
        Tiene(Api("RegistrarMovimientoCajaChica", Movimiento(1, 15000, "Artículos de aseo")), "evento: RespuestaRegistrarMovimientoCajaChica");
        Api("RegistrarMovimientoCajaChica", Movimiento(2, 5000, "Devolución de vuelto"));
        // This retiro comes from the main caja, E.IdCaja, and also records a movement in the caja
        // chica of s.
        Tiene(Api("RetiroConReposicionCajaChica", new RetiroConReposicionCajaChicaRequestVM
        { IdCaja = E.IdCaja, IdCajero = E.IdCajero, IdSucursal = s, IdAdministrador = E.IdAdmin, Monto = 4000, Comentario = "Reposición", Receptor = "Caja chica" }),
            "evento: RespuestaRetiroConReposicionCajaChica");
        // Used is 15000 − 5000 − 4000 = 6000, so available is 60000 − 6000 = 54000. The saldo is
        // already current before any history query.
        Assert.Equal((60000m, 6000m, 54000m), (Dm.CajaChicaSaldo.Cupo, Dm.CajaChicaSaldo.CupoUtilizado, Dm.CajaChicaSaldo.Disponible));

        Tiene(Api("ObtenerHistorialCajaChica", s), "evento: RespuestaHistorialCajaChica");
        // The reposición appears as a type 2 movement whose description is the retiro's
        // Comentario.
        Assert.Equal(new[] { (3, 60000m, "Cupo anual"), (1, 15000m, "Artículos de aseo"), (2, 5000m, "Devolución de vuelto"), (2, 4000m, "Reposición") },
            Dm.CajaChicaMovimientos.Select(m => (m.IdTipoMovimiento, m.Monto, m.Descripcion)));
        // The cupo movement records both the previous cupo (0) and the new one (60000).
        Assert.Equal(((decimal?)0m, (decimal?)60000m), (Dm.CajaChicaMovimientos[0].CupoAnterior, Dm.CajaChicaMovimientos[0].CupoNuevo));
        // The reposición movement is linked to the retiro it came from.
        Assert.NotNull(Dm.CajaChicaMovimientos[3].IdRetiro);
        // Querying the history does not change the saldo.
        Assert.Equal(6000m, Dm.CajaChicaSaldo.CupoUtilizado);
        // With the optional date range starting tomorrow, no movement matches and the list comes
        // back empty.
        Api("ObtenerHistorialCajaChica", s, Hoy.AddDays(1), Hoy.AddDays(2));
        Assert.Empty(Dm.CajaChicaMovimientos);
    }
}
