/*
 * Drives the point-of-sale screens through R, which runs newline-separated commands (abrir, ver,
 * elegir, escribir, clic, fila, cerrar) and returns output lines. T and V read a named control's
 * shown text and value. Data is set up with Api calls and Prueba helpers, the screen is used as a
 * cashier would, and results are checked both on screen and in DataManager after a follow-up
 * query. Validation errors come as a single modal line. Actions that need an administrator stop at
 * an admin request line until ValidarAdministrador is called. Amounts are shown with dot thousands
 * separators, so 50000 reads 50.000.
 */
using System;
using System.Linq;
using Xunit;

/// <summary>Las pantallas, usadas como las usa el cajero.</summary>
public class PantallasTests : Prueba
{
    public PantallasTests(Entorno e) : base(e) { }

    /// <summary>La caja chica de la sucursal con ese cupo y una salida de lo ya usado, leída en DataManager.</summary>
    void CajaChica(int sucursal, decimal cupo, decimal usado)
    {
        // The cashier is the colaborador, so history rows show the cashier's name.
        Api("ModificarCupoCajaChica", new ModificarCupoCajaChicaRequestVM { IdSucursal = sucursal, NuevoCupo = cupo, Descripcion = "Cupo inicial", IdColaborador = E.IdCajero });
        // A usado of 0 skips the outflow and leaves the whole cupo available.
        if (usado > 0) Api("RegistrarMovimientoCajaChica", new RegistrarMovimientoCajaChicaRequestVM
        { IdSucursal = sucursal, IdTipoMovimiento = 1, Monto = usado, Descripcion = "Compra de café", IdColaborador = E.IdCajero });
        // Runs last so Dm holds this sucursal's movements and saldo before a screen is opened.
        Api("ObtenerHistorialCajaChica", sucursal);
    }

    [Fact]
    public void CambioDeSucursal_EligeLaSucursalDeUnaPlazaYPideSusCajas()
    {
        Api("AltaOModificacionPlaza", new AltaOModificacionPlazaViewModel { NombrePlaza = "Plaza Norte" });
        Api("AltaOModificacionPlaza", new AltaOModificacionPlazaViewModel { NombrePlaza = "Plaza Vacía" });
        Api("ListarPlazas");
        // Plaza Vacía gets no sucursal, which lets the test reach the empty-plaza message.
        int norte = Dm.Plazas.Single(p => p.NombrePlaza == "Plaza Norte").Id, vacia = Dm.Plazas.Single(p => p.NombrePlaza == "Plaza Vacía").Id;
        int s = E.NuevaSucursal("Sucursal Norte", norte);
        Api("ActualizarCaja", new CajaViewModel { NombreCaja = "Caja Norte", IdSucursal = s });

        R("abrir CambioDeSucursal");
        // Dropdown lines read as id, a tab, then the name.
        Assert.Contains($"{norte}\tPlaza Norte", R("ver CambioDeSucursal.PlazasDropdown"));
        R($"elegir CambioDeSucursal.PlazasDropdown {vacia}");
        Assert.Equal("No hay sucursales disponibles para la plaza seleccionada", T("CambioDeSucursal.OutText"));
        // Clicking without a sucursal chosen only shows a modal.
        Tiene(R("clic CambioDeSucursal.CambiarSucursal"), "modal: Debe seleccionar una Sucursal para operar.");
        R($"elegir CambioDeSucursal.PlazasDropdown {norte}");
        // Only the sucursal of Plaza Norte is listed, and the trailing "elegido: " line is empty
        // because nothing is chosen yet.
        Assert.Equal(new[] { $"{s}\tSucursal Norte", "elegido: " }, R("ver CambioDeSucursal.SucursalDropdown"));
        // The empty-plaza message clears once the chosen plaza has sucursales.
        Assert.Equal("", T("CambioDeSucursal.OutText"));
        var salida = R($"elegir CambioDeSucursal.SucursalDropdown {s}\nclic CambioDeSucursal.CambiarSucursal\ncerrar CambioDeSucursal");

        Tiene(salida, "evento: CambioDeSucursalExitoso", "evento: ListaCajasRecibida");
        // After a sucursal change, no caja is chosen (Id 0) and the cajas of the new sucursal are
        // loaded.
        Assert.Equal(("Sucursal Norte", 0), (Dm.sucursalActual.Nombre, Dm.CajaActual.Id));
        Assert.Equal(new[] { "Caja Norte" }, Dm.cajasConsultadas.Select(c => c.NombreCaja));
    }

    [Fact]
    public void CambioDeCaja_EligeUnaDeLasCajasTraidas()
    {
        int s = E.NuevaSucursal("Sucursal Dos Cajas");
        Api("ActualizarCaja", new CajaViewModel { NombreCaja = "Caja A", IdSucursal = s });
        Api("ActualizarCaja", new CajaViewModel { NombreCaja = "Caja B", IdSucursal = s });
        Api("TraerCajasPorSucursal", s);
        // Cajas are keyed by name because their ids are assigned when they are stored.
        var cajas = Dm.cajasConsultadas.ToDictionary(c => c.NombreCaja, c => c.Id);

        R("abrir CambioDeCaja");
        // Both cajas are listed in the order they were created, with none chosen.
        Assert.Equal(new[] { $"{cajas["Caja A"]}\tCaja A", $"{cajas["Caja B"]}\tCaja B", "elegido: " }, R("ver CambioDeCaja.CajasDropdown"));
        // Clicking without a caja chosen only shows a modal.
        Tiene(R("clic CambioDeCaja.CambiarCaja"), "modal: Debe seleccionar una Caja para operar.");
        var salida = R($"elegir CambioDeCaja.CajasDropdown {cajas["Caja B"]}\nclic CambioDeCaja.CambiarCaja\ncerrar CambioDeCaja");

        Tiene(salida, "evento: CambioDeCajaExitoso");
        Assert.Equal((cajas["Caja B"], "Caja B"), (Dm.CajaActual.Id, Dm.CajaActual.NombreCaja));
    }

    [Fact]
    public void CajaChica_MuestraLosMovimientosLosSaldosYLasPaginas()
    {
        int s = SucursalPropia("Sucursal Caja Chica Vista");
        // A cupo of 50000 with 12000 used gives the first two rows.
        CajaChica(s, 50000, 12000);
        // n runs from 3 to 12, so each "Peaje n" description matches its row number; ten outflows
        // of 1000 each.
        for (int n = 3; n <= 12; n++) Api("RegistrarMovimientoCajaChica", new RegistrarMovimientoCajaChicaRequestVM
        { IdSucursal = s, IdTipoMovimiento = 1, Monto = 1000, Descripcion = "Peaje " + n, IdColaborador = E.IdCajero });
        // Built from DateTime.Now in the format the grid shows.
        string hoy = DateTime.Now.ToString("dd-MM-yyyy");
        // Takes the row number from each line, e.g. "1: 1\t..." gives a first column of "1: 1",
        // and the token after its space is 1.
        int[] Numeros() => R("ver VistaCajaChica.ColumnTransform").Select(f => int.Parse(f.Split('\t')[0].Split(' ')[1])).ToArray();

        var salida = R("abrir VistaCajaChica\nclic VistaCajaChica.SolicitarHistorialCajaChica");

        Tiene(salida, "evento: OnCargaScreen", "evento: RespuestaHistorialCajaChica");
        // Each row shows position, number, date, description, colaborador, movement type and
        // amount.
        Assert.Equal(new[] { $"1: 1\t{hoy}\tCupo inicial\tCarla Cajera\tCambio de cupo\t50.000", $"2: 2\t{hoy}\tCompra de café\tCarla Cajera\tSalida\t12.000" },
            R("ver VistaCajaChica.ColumnTransform").Take(2));
        Assert.Equal(Enumerable.Range(1, 10), Numeros());
        // 12 rows at 10 per page makes 2 pages. Used is 12000 + 10 × 1000 = 22000, so available is
        // 50000 − 22000 = 28000.
        Assert.Equal(new[] { "50.000", "28.000", "22.000", "Sucursal Caja Chica Vista", "12", "1", "2" },
            new[] { "CupoTotal", "CupoDisponible", "MontoUtilizado", "Sucursal", "totalElementosText", "paginaActualText", "TotalPaginasText" }.Select(c => T("VistaCajaChica." + c)));
        R("clic VistaCajaChica.SiguientePagina");
        // Page 2 holds rows 11 and 12, with positions starting again at 1.
        Assert.Equal(new[] { $"1: 11\t{hoy}\tPeaje 11\tCarla Cajera\tSalida\t1.000", $"2: 12\t{hoy}\tPeaje 12\tCarla Cajera\tSalida\t1.000" },
            R("ver VistaCajaChica.ColumnTransform"));
        Assert.Equal("2", T("VistaCajaChica.paginaActualText"));
        R("clic VistaCajaChica.PaginaAnterior");
        Assert.Equal(Enumerable.Range(1, 10), Numeros());
        R("cerrar VistaCajaChica");
    }

    [Fact]
    public void AbonoCajaChica_AbonaYRepone()
    {
        int s = SucursalPropia("Sucursal Caja Chica Abono");
        CajaChica(s, 30000, 10000);
        R("abrir AbonoCajaChica");
        // The debt shown is the 10000 already used.
        Assert.Equal("10.000", T("AbonoCajaChica.DeudaTotal"));

        // Without a comment, the abono is refused.
        Tiene(R("escribir AbonoCajaChica.Abono_field 4000\nclic AbonoCajaChica.Abonar"),
            "modal: Revisar los siguientes valores :  Debe ingresar el comprobante y medio de pago.");
        // The comment typed here stays in its field for the later clicks, which do not type it
        // again. Only the start of the error message is compared.
        Empieza(R("escribir AbonoCajaChica.Comentario_field Reintegro boleta 12\nescribir AbonoCajaChica.Abono_field 15000\nclic AbonoCajaChica.Abonar"),
            "modal: Revisar los siguientes valores : El abono no puede superar la deuda actual de $10");
        var abono = R("escribir AbonoCajaChica.Abono_field 4000\nclic AbonoCajaChica.Abonar");
        Tiene(abono, "evento: RespuestaRegistrarMovimientoCajaChica", "modal: Movimiento registrado.");
        // 10000 − 4000 = 6000 used, with the cupo unchanged.
        Assert.Equal((30000m, 6000m), (Dm.CajaChicaSaldo.Cupo, Dm.CajaChicaSaldo.CupoUtilizado));

        // 2500 paid with the day's cash lowers used to 6000 − 2500 = 3500 and creates a retiro
        // from E.IdCaja.
        var reposicion = R("escribir AbonoCajaChica.Abono_field 2500\nclic AbonoCajaChica.AbonarConEfectivoDelDia\ncerrar AbonoCajaChica");
        Tiene(reposicion, "evento: RespuestaRetiroConReposicionCajaChica", "modal: Retiro con reposición registrado.");
        Assert.Equal(3500m, Dm.CajaChicaSaldo.CupoUtilizado);
        Api("TraerRetirosPorCajaYDia", E.IdCaja, DateTime.Today);
        // The retiro carries the comment typed earlier, which is how it is found among the day's
        // retiros.
        var retiro = Dm.retirosDelDia.Single(r => r.Comentario == "Reintegro boleta 12");
        Assert.Equal((2500m, "Reintegro a Caja chica", s), (retiro.Monto, retiro.Receptor, retiro.IdSucursal));
    }

    [Fact]
    public void UsoDeCajaChica_RegistraUnaSalidaDentroDelDisponible()
    {
        int s = SucursalPropia("Sucursal Caja Chica Uso");
        // Nothing used, so all 20000 is available.
        CajaChica(s, 20000, 0);
        R("abrir UtilizarCajaChica");
        Assert.Equal("20.000", T("UtilizarCajaChica.SaldoDisponible"));

        // 25000 is more than the 20000 available, so the outflow is refused.
        Empieza(R("escribir UtilizarCajaChica.Comentario_field Compra de útiles\nescribir UtilizarCajaChica.Abono_field 25000\nclic UtilizarCajaChica.Retiro"),
            "modal: Revisar los siguientes valores : El monto no puede superar el cupo disponible$20");
        var salida = R("escribir UtilizarCajaChica.Abono_field 7500\nclic UtilizarCajaChica.Retiro\ncerrar UtilizarCajaChica");

        Tiene(salida, "evento: RespuestaRegistrarMovimientoCajaChica", "modal: Movimiento registrado.");
        // 7500 used leaves 20000 − 7500 = 12500 available.
        Assert.Equal((7500m, 12500m), (Dm.CajaChicaSaldo.CupoUtilizado, Dm.CajaChicaSaldo.Disponible));
    }

    [Fact]
    public void CupoDeCajaChica_FijaUnCupoNuevo()
    {
        int s = SucursalPropia("Sucursal Caja Chica Cupo");
        CajaChica(s, 15000, 5000);
        R("abrir ActualizarCupoCajaChica");
        Assert.Equal("15.000", T("ActualizarCupoCajaChica.CupoTotal"));

        // A new cupo without a reason for the change is refused.
        Tiene(R("escribir ActualizarCupoCajaChica.NuevoCupo_field 40000\nclic ActualizarCupoCajaChica.ActualizarCupo"),
            "modal: Revisar los siguientes valores :  Debe ingresar el motivo del cambio en el cupo.");
        var salida = R("escribir ActualizarCupoCajaChica.Comentario_field Aumento por temporada\nclic ActualizarCupoCajaChica.ActualizarCupo\ncerrar ActualizarCupoCajaChica");

        Tiene(salida, "evento: RespuestaModificarCupoCajaChica", "modal: Cupo actualizado.");
        // The amount used stays at 5000, so available becomes 40000 − 5000 = 35000.
        Assert.Equal((40000m, 5000m, 35000m), (Dm.CajaChicaSaldo.Cupo, Dm.CajaChicaSaldo.CupoUtilizado, Dm.CajaChicaSaldo.Disponible));
    }

    [Fact]
    public void AbonoACredito_BajaElCupoUtilizado()
    {
        // The client's credit has a cupo of 100000 with 30000 used, which the screen shows as the
        // debt.
        Credito("12345678-5", "Rosa Abona", 100000, 30000);
        R("abrir AbonoCreditoCliente");
        Assert.Equal("30.000", T("AbonoCreditoCliente.DeudaTotal"));

        Tiene(R("escribir AbonoCreditoCliente.Abono_field 10000\nclic AbonoCreditoCliente.Abonar"),
            "modal: Revisar los siguientes valores :  Debe ingresar el comprobante y medio de pago.");
        // 50000 is more than the 30000 debt, so the abono is refused.
        Empieza(R("escribir AbonoCreditoCliente.Comentario_field Abono en efectivo\nescribir AbonoCreditoCliente.Abono_field 50000\nclic AbonoCreditoCliente.Abonar"),
            "modal: Revisar los siguientes valores : El abono no puede superar la deuda actual de $30");
        var salida = R("escribir AbonoCreditoCliente.Abono_field 10000\nclic AbonoCreditoCliente.Abonar\ncerrar AbonoCreditoCliente");

        Tiene(salida, "modal: Abono registrado.", "evento: RespuestaAbonarCupoCredito");
        Api("ConsultarCreditoPorRut", "12345678-5");
        // 30000 − 10000 = 20000 used, and the cupo stays 100000.
        Assert.Equal((100000m, 20000m), (Dm.CreditoClienteConsultado.Cupo, Dm.CreditoClienteConsultado.CupoUtilizado));
    }

    [Fact]
    public void UsoDeCredito_SubeElCupoUtilizado()
    {
        Credito("23456789-6", "Tomás Usa", 50000, 5000);
        R("abrir UsarCreditoCliente");
        // Available is 50000 − 5000 = 45000.
        Assert.Equal("45.000", T("UsarCreditoCliente.SaldoTotal"));

        // 60000 is more than the 45000 available, so the use is refused.
        Empieza(R("escribir UsarCreditoCliente.Comentario_field Compra de repuestos\nescribir UsarCreditoCliente.Monto_field 60000\nclic UsarCreditoCliente.UsarCupo"),
            "modal: Revisar los siguientes valores : El monto no puede superar el cupo disponible $45");
        var salida = R("escribir UsarCreditoCliente.Monto_field 20000\nclic UsarCreditoCliente.UsarCupo\ncerrar UsarCreditoCliente");

        Tiene(salida, "modal: Uso de cupo registrado.", "evento: RespuestaUsarCupoCredito");
        Api("ConsultarCreditoPorRut", "23456789-6");
        // 5000 + 20000 = 25000 used.
        Assert.Equal(25000m, Dm.CreditoClienteConsultado.CupoUtilizado);
    }

    [Fact]
    public void CupoDeCredito_FijaUnCupoNuevo()
    {
        // Only a cupo is given, so nothing is used yet.
        Credito("34567890-7", "Inés Cupo", 10000);
        R("abrir VistaActualizarCupo");
        Assert.Equal("10.000", T("VistaActualizarCupo.CupoTotal"));

        Tiene(R("escribir VistaActualizarCupo.NuevoCupo_field 80000\nclic VistaActualizarCupo.ActualizarCupo"),
            "modal: Revisar los siguientes valores :  Debe ingresar el motivo del cambio en el cupo.");
        var salida = R("escribir VistaActualizarCupo.Comentario_field Buen historial de pago\nclic VistaActualizarCupo.ActualizarCupo\ncerrar VistaActualizarCupo");

        Tiene(salida, "modal: Cupo actualizado.", "evento: RespuestaActualizarCupoCredito");
        Api("ConsultarCreditoPorRut", "34567890-7");
        Assert.Equal(80000m, Dm.CreditoClienteConsultado.Cupo);
    }

    [Fact]
    public void Anulacion_AnulaElPagoConAutorizacionDelAdministrador()
    {
        // A type 2 document for 11900, paid in full with one importe of payment type 1.
        var d = Documento(2, "Luis Anula", "15151515-1", 11900);
        Pagar(d, Importe(1, 11900));
        // Loads the document into Dm so PopularAnulacion can fill the screen from it.
        Api("ObtenerDocumentoConListaItems", d.Id);
        R("abrir Anulacion\nclic Anulacion.PopularAnulacion");
        Assert.Equal(new[] { d.NumeroDocumento.ToString(), "Luis Anula", "Carla Cajera" }, new[] { "NDocumento", "Cliente", "NombreCajero" }.Select(c => T("Anulacion." + c)));

        Tiene(R("clic Anulacion.SolicitarAnulacion"), "modal: Revisar los siguientes valores :  Debe ingresar el motivo de la Anulacion.");
        // With a reason given, the screen asks for an administrator and does not cancel anything
        // yet.
        Tiene(R("escribir Anulacion.MotivoAnulacion_field Cobro duplicado\nclic Anulacion.SolicitarAnulacion"), "admin: se pide un administrador (Anulacion.ModalAdmin)");
        // Type 3 authorizes the anulación. The result lines come from this call, not from the
        // screen script.
        var salida = Api("ValidarAdministrador", Entorno.Login(Entorno.RutAdmin), 3);
        R("cerrar Anulacion");

        Tiene(salida, "evento: AdministradorAutorizaAnulacion", "modal: Pago anulado con éxito.", "evento: AnulacionExitosa");
        Api("ObtenerPagoPorIdDocumento", d.Id);
        // Payment state 3 after an anulación, compared with state 2 after a normal payment in the
        // Pago test.
        Assert.Equal(3, Dm.pagoConsultado.IdEstadoPago);
    }

    [Fact]
    public void DescuentoDeSucursal_AplicaYQuitaDescuentosDelTotal()
    {
        // Loads a two-item list worth 12000 + 8000 = 20000 into PosHandler, which sets the total
        // the discounts work from.
        Clic("PosHandler.CargarListaCotizacion", new ListaItem { Items = new[] { 12000m, 8000m }.Select(v => new Item { ValorTotal = v }).ToList() });
        decimal Total() => (decimal)V("PosHandler.TOTAL");

        Tiene(R("abrir AplicarDescuentoSucursal"), "evento: OnCargaScreen", "evento: DescuentosSucursalRecibidos");
        // The last column is the total with that discount: 5% of 20000 gives 19000, and 15% gives
        // 17000.
        Assert.Equal(new[] { "1: 1\tCliente frecuente\t5\t19.000", "2: 2\tConvenio empresas\t15\t17.000" }, R("ver AplicarDescuentoSucursal.ColumnTransform"));
        Assert.Equal("Total Actual : 20.000", T("AplicarDescuentoSucursal.TotalActual"));
        // The first discount is applied straight away, with no administrator.
        R("fila AplicarDescuentoSucursal.ColumnTransform 1");
        Assert.Equal(19000m, Total());
        // The second discount needs an administrator, so the total stays 19000 until
        // authorization.
        Tiene(R("fila AplicarDescuentoSucursal.ColumnTransform 2"), "admin: se pide un administrador (AplicarDescuentoSucursal.ModalAdmin)");
        Assert.Equal(19000m, Total());
        Tiene(Api("ValidarAdministrador", Entorno.Login(Entorno.RutAdmin)), "evento: AdministradorAutorizado");
        // 17000 is 15% off the 20000 base, not off 19000 (which would be 16150), so the new
        // percentage replaces the earlier one.
        Assert.Equal(17000m, Total());

        Tiene(R("escribir AplicarDescuentoSucursal.DescuentoValor mil\nclic AplicarDescuentoSucursal.ValidadDescuentoValorManual"),
            "modal: El valor ingresado no es un número válido.");
        // A fixed discount of 1500 also needs an administrator, this time authorized with type 2.
        Tiene(R("escribir AplicarDescuentoSucursal.DescuentoValor 1500\nclic AplicarDescuentoSucursal.ValidadDescuentoValorManual"),
            "admin: se pide un administrador (AplicarDescuentoSucursal.ModalAdminDescuentoValor)");
        Assert.Equal(17000m, Total());
        Api("ValidarAdministrador", Entorno.Login(Entorno.RutAdmin), 2);
        // 17000 − 1500 = 15500.
        Assert.Equal(15500m, Total());
        Tiene(R("clic AplicarDescuentoSucursal.QuitarDescuento"), "modal: Descuentos Removidos.");
        // Removing the discounts brings the total back to 20000.
        Assert.Equal(20000m, Total());

        // Ten more discounts with ids 3 to 12 are added straight to the Dm list, making 12.
        // ActualizarListaDescuentos re-reads the list so page 2 shows ids 11 and 12.
        Dm.descuentosSucursal.AddRange(Enumerable.Range(3, 10).Select(i => new Descuento { Id = i, NombreDescuento = "Descuento " + i, PorcentajeDescuento = 1, Estado = true }));
        var pagina2 = R("clic AplicarDescuentoSucursal.ActualizarListaDescuentos\nclic AplicarDescuentoSucursal.SiguientePagina\nver AplicarDescuentoSucursal.ColumnTransform\ncerrar AplicarDescuentoSucursal");
        // Only the first two columns are compared.
        Assert.Equal(new[] { "1: 11\tDescuento 11", "2: 12\tDescuento 12" }, pagina2.Select(l => string.Join("\t", l.Split('\t').Take(2))));
    }

    [Fact]
    public void Cotizaciones_ListaFiltraYCargaUnaEnElPos()
    {
        // Type 4 documents; a has items of 10000 and 5000, for a total of 15000.
        var a = Documento(4, "Marta Cotiza", "16161616-6", 10000, 5000);
        var b = Documento(4, "Pedro Cotiza", "17171717-7", 3000);
        // A row shows number, date and time, RUT, name, cashier name and total.
        string Fila(Documento d, string total) =>
            $"{d.NumeroDocumento}\t{d.FechaEmision:dd-MM-yyyy HH:mm}\t{d.RutReceptor}\t{d.NombreReceptor}\tCarla Cajera\t{total}";

        Tiene(R("abrir CotizacionesHandler\nclic CotizacionesHandler.SolicitarCotizaciones"), "evento: CotizacionesRecibidas");
        var todas = R("ver CotizacionesHandler.ColumnTransform");
        // The list has one row for every type 4 document in Dm, including ones created by other
        // tests.
        Assert.Equal(Dm.documentos.Count(d => d.IdTipoDocumento == 4), todas.Count);
        Assert.Contains(todas, l => l.EndsWith(Fila(b, "3.000")));
        // A lowercase name still matches, and only a remains.
        Assert.Equal(new[] { "1: " + Fila(a, "15.000") }, R("escribir CotizacionesHandler.searchNombre marta cotiza\nclic CotizacionesHandler.AplicarFiltrosVoucher\nver CotizacionesHandler.ColumnTransform"));
        R("clic CotizacionesHandler.LimpiarFiltrosVoucher");
        // Part of a RUT is enough to match.
        Assert.Equal(new[] { "1: " + Fila(b, "3.000") }, R("escribir CotizacionesHandler.searchNRut 17171717\nclic CotizacionesHandler.AplicarFiltrosVoucher\nver CotizacionesHandler.ColumnTransform"));
        // The number filter is checked with Contains and DoesNotContain rather than an exact list.
        var porNumero = R($"clic CotizacionesHandler.LimpiarFiltrosVoucher\nescribir CotizacionesHandler.searchNDocumento {a.NumeroDocumento}\nclic CotizacionesHandler.AplicarFiltrosVoucher\nver CotizacionesHandler.ColumnTransform");
        Assert.Contains(porNumero, l => l.EndsWith(Fila(a, "15.000")));
        Assert.DoesNotContain(porNumero, l => l.EndsWith(Fila(b, "3.000")));

        // Choosing the first filtered row sends a's id.
        Tiene(R("escribir CotizacionesHandler.searchNombre Marta\nclic CotizacionesHandler.AplicarFiltrosVoucher\nfila CotizacionesHandler.ColumnTransform 1"), $"evento: FilaVoucher.SendId {a.Id}");
        // The header shows a's data, and the voucher and cotización buttons change state.
        Assert.Equal(new[] { $"N. Documento : {a.NumeroDocumento}", "Rut : 16161616-6", "Cliente : Marta Cotiza", "activo", "inactivo" },
            new[] { "NumeroDocumentoText", "Rut_Text", "NombreCliente_Text", "BotonVoucher", "BotonCotizacion" }.Select(c => T("CotizacionesHandler." + c)));
        // Choosing the cotización loads its 15000 total into the POS.
        Assert.Equal(15000m, (decimal)V("PosHandler.TOTAL"));
        R("clic CotizacionesHandler.LimpiarFiltrosVoucher\ncerrar CotizacionesHandler");
    }

    [Fact]
    public void Pago_RegistraElPagoDelDocumentoConVuelto()
    {
        var d = Documento(2, "Camila Paga", "18181818-8", 11900);
        R("abrir PagoHandler\nclic PagoHandler.FormularioDePago");
        Assert.Equal("11.900", T("PagoHandler.totalAPagarText"));

        // Importe 1 is set to payment type 1 with 5000, leaving 11900 − 5000 = 6900 pending.
        R("elegir PagoHandler.importesContent.1.TipoPago 1\nescribir PagoHandler.importesContent.1.Monto 5000");
        Assert.Equal(("6.900", "Los importes en efectivo no pueden ser menores que el Total a Pagar."), (T("PagoHandler.saldoPendienteText"), T("PagoHandler.OutText")));
        Tiene(R("clic PagoHandler.RegistrarPago"), "modal: Revisar los siguientes valores :  El efectivo ingresado es menor al total requerido.");
        // 20000 covers the total: 0 pending, 20000 paid in, and 20000 − 11900 = 8100 change.
        R("escribir PagoHandler.importesContent.1.Monto 20000");
        Assert.Equal(new[] { "0", "20.000", "8.100" }, new[] { "saldoPendienteText", "totalAbonadoText", "vueltoText" }.Select(c => T("PagoHandler." + c)));
        var salida = R("clic PagoHandler.RegistrarPago\ncerrar PagoHandler");

        Tiene(salida, "modal: Pago registrado y documento actualizado con éxito.", "evento: PagoExitoso");
        // The document now records payment type 1.
        Assert.Equal((d.Id, 1), (Dm.documentoConsultado.Id, Dm.documentoConsultado.IdTipoPago));
        Api("ObtenerPagoPorIdDocumento", d.Id);
        // TotalPagado is the document total, 11900, not the 20000 handed over.
        Assert.Equal((11900m, 2, E.IdCaja), (Dm.pagoConsultado.TotalPagado, Dm.pagoConsultado.IdEstadoPago, Dm.pagoConsultado.IdCaja));
    }

    [Fact]
    public void CategoriasDeServicio_CreaYRenombra()
    {
        R("abrir VistaCategoriaServicios\nclic VistaCategoriaServicios.FormularioAltaCategoriaServicio");
        // An empty name is refused.
        Tiene(R("clic VistaCategoriaServicios.AgregarCatServicio"), "modal: Revisar los siguientes valores :  Nombre Categoria.");
        var alta = R("escribir VistaCategoriaServicios.NombreCategoriaNueva_field Alineación\nclic VistaCategoriaServicios.AgregarCatServicio\ncerrar VistaCategoriaServicios");
        Tiene(alta, "evento: TipoServicioModificacionOAltaExitoso");
        Api("ObtenerTiposServicio");
        int id = Dm.tiposServicios.Single(t => t.TipoServicioNombre == "Alineación").Id;

        R("abrir VistaCategoriaServicios\nclic VistaCategoriaServicios.FormularioModificarCategoriaServicio");
        // With neither a category nor a name chosen, both problems are listed in one modal.
        Tiene(R("clic VistaCategoriaServicios.ModificarCatServicio"),
            "modal: Revisar los siguientes valores :  Debe seleccionar la Categoria a modificar, Nombre Categoria.");
        // Choosing a category fills the name field with its current name.
        Assert.Equal("Alineación", string.Join("", R($"elegir VistaCategoriaServicios.CategoriaDropdown {id}\nver VistaCategoriaServicios.NombreModificaCategoria_field")));
        Tiene(R("escribir VistaCategoriaServicios.NombreModificaCategoria_field Alineación y balanceo\nclic VistaCategoriaServicios.ModificarCatServicio\ncerrar VistaCategoriaServicios"),
            "evento: TipoServicioModificacionOAltaExitoso");
        Api("ObtenerTiposServicio");
        Assert.Equal("Alineación y balanceo", Dm.tiposServicios.Single(t => t.Id == id).TipoServicioNombre);
    }

    [Fact]
    public void BotonIdYPanelCategoria_EnvianSuIdYMuestranSuTexto()
    {
        // Without SetId, the button sends id 0.
        Tiene(R("clic BotonId.OnButtonPressed"), "evento: SendId 0");
        // SetId and SetText change what the button sends and what it shows.
        Tiene(R("clic BotonId.SetId 42\nclic BotonId.SetText Frenos\nclic BotonId.OnButtonPressed"), "evento: SendId 42");
        Assert.Equal("Frenos", T("BotonId.Nombre"));
        R("clic PanelCategoria.SetText Suspensión");
        Assert.Equal("Suspensión", T("PanelCategoria.Nombre"));
    }
}
