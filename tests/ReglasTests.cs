/*
 * Tests that check validation messages on the petty-cash, customer-credit and cancellation
 * screens, POS discount totals, payment-screen balances and dollar conversion, ApiController
 * responses, and how ApiController builds web requests. Each test drives screens or API calls
 * through helpers inherited from Prueba, then compares the emitted output lines or the values left
 * on the shared Dm state. Several tests change shared state, such as the current culture or the
 * voucher document type, and restore it in a finally block so later tests see the default again.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine.Networking;
using Xunit;

/// <summary>Las reglas en que descansan los trabajos: validaciones de pantallas, totales del POS y del pago, y ApiController.</summary>
public class ReglasTests : Prueba
{
    public ReglasTests(Entorno e) : base(e) { }

    [Fact]
    public void Validaciones_MontosVaciosEnCeroOQueNoSonNumerosYMensajesJuntos()
    {
        // Sets a known petty-cash balance and customer credit before any screen is opened, so the
        // amount checks below run against fixed values.
        Dm.CajaChicaSaldo = new CajaChicaSaldoViewModel { Cupo = 10000, CupoUtilizado = 4000, Disponible = 6000 };
        Dm.CreditoClienteConsultado = new CreditoCliente { Cupo = 10000, CupoUtilizado = 4000 };
        // When the first failed rule starts with a space, the expected text has two spaces after
        // the colon; the remaining failed rules follow, joined by commas.
        const string Revisar = "modal: Revisar los siguientes valores : ";

        R("abrir AbonoCajaChica");
        // With nothing entered, all three failures appear in one modal, and the two cupo messages
        // differ only by the accent.
        Tiene(R("clic AbonoCajaChica.Abonar"), Revisar + " Debe ingresar el comprobante y medio de pago,El monto del cupo no es valido,El monto del cupo no es válido.");
        Tiene(R("escribir AbonoCajaChica.Comentario_field Vale 3\nescribir AbonoCajaChica.Abono_field 0\nclic AbonoCajaChica.AbonarConEfectivoDelDia"),
            Revisar + "El monto debe ser mayor que cero.");
        // A non-numeric amount such as "diez" fails as an invalid amount rather than as a
        // non-positive one.
        Tiene(R("escribir AbonoCajaChica.Abono_field diez\nclic AbonoCajaChica.Abonar"), Revisar + "El monto del cupo no es válido.");
        Tiene(R("clic AbonoCajaChica.AbonarConEfectivoDelDia\ncerrar AbonoCajaChica"), Revisar + "El monto del cupo no es válido.");
        R("abrir UtilizarCajaChica\nescribir UtilizarCajaChica.Comentario_field Vale 4");
        Tiene(R("escribir UtilizarCajaChica.Abono_field 0\nclic UtilizarCajaChica.Retiro"), Revisar + "El monto debe ser mayor que cero.");
        Tiene(R("escribir UtilizarCajaChica.Abono_field diez\nclic UtilizarCajaChica.Retiro\ncerrar UtilizarCajaChica"), Revisar + "El monto no es válido.");
        R("abrir ActualizarCupoCajaChica");
        Tiene(R("clic ActualizarCupoCajaChica.ActualizarCupo"), Revisar + " Debe ingresar el motivo del cambio en el cupo,El monto del cupo no es valido.");
        Tiene(R("escribir ActualizarCupoCajaChica.Comentario_field Motivo\nescribir ActualizarCupoCajaChica.NuevoCupo_field diez\nclic ActualizarCupoCajaChica.ActualizarCupo"), Revisar + "El monto del cupo no es valido.");
        // A negative new cupo gets the same message as a non-numeric one on this screen, while the
        // credit payment screen below reports -5 as not greater than zero.
        Tiene(R("escribir ActualizarCupoCajaChica.NuevoCupo_field -5\nclic ActualizarCupoCajaChica.ActualizarCupo\ncerrar ActualizarCupoCajaChica"), Revisar + "El monto del cupo no es valido.");
        R("abrir AbonoCreditoCliente\nescribir AbonoCreditoCliente.Comentario_field Abono");
        Tiene(R("escribir AbonoCreditoCliente.Abono_field -5\nclic AbonoCreditoCliente.Abonar"), Revisar + "El monto debe ser mayor que cero.");
        Tiene(R("escribir AbonoCreditoCliente.Abono_field diez\nclic AbonoCreditoCliente.Abonar\ncerrar AbonoCreditoCliente"), Revisar + "El monto del cupo no es válido.");
        R("abrir UsarCreditoCliente");
        Tiene(R("clic UsarCreditoCliente.UsarCupo"), Revisar + " Debe ingresar el motivo,El monto del cupo no es valido,El monto del cupo no es válido.");
        Tiene(R("escribir UsarCreditoCliente.Comentario_field Uso\nescribir UsarCreditoCliente.Monto_field 0\nclic UsarCreditoCliente.UsarCupo"),
            Revisar + "El monto a utilizar debe ser mayor que cero.");
        Tiene(R("escribir UsarCreditoCliente.Monto_field diez\nclic UsarCreditoCliente.UsarCupo\ncerrar UsarCreditoCliente"), Revisar + "El monto del cupo no es válido.");
        R("abrir VistaActualizarCupo\nescribir VistaActualizarCupo.Comentario_field Motivo");
        Tiene(R("clic VistaActualizarCupo.ActualizarCupo"), Revisar + "El monto del cupo no es valido.");
        Tiene(R("escribir VistaActualizarCupo.NuevoCupo_field diez\nclic VistaActualizarCupo.ActualizarCupo\ncerrar VistaActualizarCupo"), Revisar + "El monto del cupo no es valido.");

        // Clearing the consulted document makes the cancellation screen ask for credentials
        // instead of loading anything.
        Dm.documentoConsultado = null;
        Tiene(R("abrir Anulacion\nclic Anulacion.PopularAnulacion\ncerrar Anulacion"), "modal: Debe contar con credenciales para solicitar anulacion.");
    }

    [Fact]
    public void Api_LeeLosMontosConPuntoDecimalAunqueElEquipoUseComa()
    {
        var cultura = CultureInfo.CurrentCulture;
        // es-CL uses a comma as decimal separator, so amounts like 1500.5 would be misread if the
        // API formatted or parsed them with the current culture.
        CultureInfo.CurrentCulture = new CultureInfo("es-CL");
        try
        {
            int s = SucursalPropia("Sucursal Coma Decimal");
            Api("ModificarCupoCajaChica", new ModificarCupoCajaChicaRequestVM { IdSucursal = s, NuevoCupo = 1500.5m, Descripcion = "Cupo", IdColaborador = E.IdCajero });
            Api("ObtenerHistorialCajaChica", s);
            // The cupo is read back from the history call, so 1500.5 must survive both sending and
            // receiving.
            Assert.Equal(1500.5m, Dm.CajaChicaSaldo.Cupo);
            Assert.Equal(2500.5m, Credito("21212121-2", "Olga Coma", 2500.5m).Cupo);
            Api("GuardarCostoOperacional", new GuardarCostoOperacionalViewModel { NombreProveedor = "Agua", TotalConIva = 1190.5m, IdEstadoPago = 1, FechaPago = DateTime.Today, IdSucursal = s });
            Api("ObtenerCostosOperacionalesPorSucursalYRango", new ObtenerCostosOperacionalesRangoViewModel { IdSucursal = s, FechaInicio = DateTime.Today.AddDays(-1), FechaFin = DateTime.Today });
            // Single also fails if the branch has more than one cost, so the range must return
            // just the one saved here.
            Assert.Equal(1190.5m, Dm.CostosOperacionales.Single().TotalConIva);
        }
        finally { CultureInfo.CurrentCulture = cultura; }
    }

    [Fact]
    public void Pos_ElTotalRestaElPorcentajeEnteroYLuegoElValor()
    {
        decimal Total() => (decimal)V("PosHandler.TOTAL");
        ListaItem Lista(params decimal[] valores) => new ListaItem { Items = valores.Select(v => new Item { ValorTotal = v }).ToList() };

        // Two items of 10000 and 5000 give a total of 15000.
        Clic("PosHandler.CargarListaCotizacion", Lista(10000, 5000));
        Assert.Equal(15000m, Total());
        Clic("PosHandler.AgregarDescuentoAdicional", 12.5f);
        // A 12.5 percent discount counts as 12 percent: 15000 minus 1800 is 13200.
        Assert.Equal(13200m, Total());
        Clic("PosHandler.AgregarDescuentoExtraEnValor", 700);
        // The value discount comes off after the percentage: 13200 minus 700 is 12500.
        Assert.Equal(12500m, Total());
        Clic("PosHandler.AgregarDescuentoAdicional", 10);
        // A new percentage replaces the old one and the 700 still applies: 15000 times 0.9 is
        // 13500, minus 700 is 12800.
        Assert.Equal(12800m, Total());
        Clic("PosHandler.CargarListaCotizacion", Lista(4000));
        // Loading another list drops both earlier discounts.
        Assert.Equal(4000m, Total());
        Clic("PosHandler.AgregarDescuentoAdicional", 50);
        Clic("PosHandler.AgregarDescuentoExtraEnValor", 100);
        Clic("PosHandler.QuitarDescuentoAdicional");
        // Removing the percentage also removes the 100 value discount; otherwise the total would
        // be 3900.
        Assert.Equal(4000m, Total());
    }

    [Fact]
    public void Pago_SaldoVueltoYConversionDeDolares()
    {
        // The total has cents, but the screen shows 11.900, so the pesos amount is cut down rather
        // than rounded up to 11.901.
        Dm.documentoAEmitir = new AltaOModificacionDocumentoViewModel { Id = 1, Total = 11900.75m };
        // The five values are pending balance, total paid, change, whether the change panel is
        // active, and the warning text.
        string[] Totales() => new[] { "saldoPendienteText", "totalAbonadoText", "vueltoText", "VueltoPanel", "OutText" }.Select(c => T("PagoHandler." + c)).ToArray();

        R("abrir PagoHandler\nclic PagoHandler.FormularioDePago");
        Assert.Equal("11.900", T("PagoHandler.totalAPagarText"));
        R("elegir PagoHandler.importesContent.1.TipoPago 2\nescribir PagoHandler.importesContent.1.Monto 12000");
        // A non-cash amount above the total leaves a pending balance of 0 and shows the over-total
        // warning.
        Assert.Equal(new[] { "0", "12.000", "", "inactivo", "Los importes no pueden superar el Total a Pagar (sin efectivo)." }, Totales());
        R("escribir PagoHandler.importesContent.1.Monto 10000");
        Assert.Equal(new[] { "1.900", "10.000", "", "inactivo", "Los importes no puden ser menores que el Total a Pagar." }, Totales());
        // Two dollars at 950,5 give 1901, and the next step shows that 950.5 with a dot gives the
        // same 1901.
        R("escribir PagoHandler.CantidadDolares 2\nescribir PagoHandler.ValorDolar 950,5");
        Assert.Equal("1.901", T("PagoHandler.ConversionDolarAPesos"));
        R("escribir PagoHandler.ValorDolar 950.5");
        Assert.Equal("1.901", T("PagoHandler.ConversionDolarAPesos"));
        // The dollars count toward the total paid: 10000 plus 1901 is 11901, which is above 11900.
        Assert.Equal(new[] { "0", "11.901", "", "inactivo", "Los importes no pueden superar el Total a Pagar (sin efectivo)." }, Totales());
        R("escribir PagoHandler.importesContent.1.Monto 9999");
        // 9999 plus 1901 equals 11900 exactly, so no warning remains.
        Assert.Equal(new[] { "0", "11.900", "", "inactivo", "" }, Totales());

        R("clic PagoHandler.AgregarImporte\nelegir PagoHandler.importesContent.2.TipoPago 1\nescribir PagoHandler.importesContent.2.Monto 1000");
        // A cash amount can go over the total: 11900 plus 1000 is 12900, and the 1000 extra shows
        // as change with the panel active.
        Assert.Equal(new[] { "0", "12.900", "1.000", "activo", "" }, Totales());
        R("escribir PagoHandler.importesContent.1.Monto 12000");
        // 12000 plus 1901 plus 1000 is 14901, yet change stays 1000, so only cash produces change.
        Assert.Equal(new[] { "0", "14.901", "1.000", "activo", "Los importes no pueden superar el Total a Pagar (sin efectivo)." }, Totales());
        Tiene(R("clic PagoHandler.RegistrarPago"), "modal: Revisar los siguientes valores :  Los importes sin efectivo no pueden superar el Total a Pagar,Debe ingresar comprobante para el importe (excepto efectivo).");
        R("escribir PagoHandler.importesContent.1.Monto 9999");
        R("escribir PagoHandler.CantidadDolares -1");
        Assert.Equal("Cantidad inválida", T("PagoHandler.ConversionDolarAPesos"));
        // An invalid dollar count drops the dollars from the sum: 9999 plus 1000 is 10999, pending
        // is 11900 minus 10999, which is 901, and change is 0.
        Assert.Equal(new[] { "901", "10.999", "0", "activo", "Los importes en efectivo no pueden ser menores que el Total a Pagar." }, Totales());
        R("escribir PagoHandler.CantidadDolares 2\nescribir PagoHandler.ValorDolar cero");
        Assert.Equal("Valor inválido", T("PagoHandler.ConversionDolarAPesos"));
        R("clic PagoHandler.importesContent.1.Remover\nclic PagoHandler.LimpiarImporteEnDolares\ncerrar PagoHandler");
        // Only the 1000 cash amount is left, so 10900 remains pending.
        Assert.Equal(new[] { "10.900", "1.000", "0", "activo", "Los importes en efectivo no pueden ser menores que el Total a Pagar." }, Totales());
    }

    [Fact]
    public void Pago_NoRegistraSinFacturaComprobanteCajaNiImportes()
    {
        Dm.documentoAEmitir = new AltaOModificacionDocumentoViewModel { Id = 1, Total = 5000 };
        var voucher = (VoucherHandler)E.Escena.Componentes["VoucherHandler"];
        // Document type 1 adds the rule that the comment must hold the invoice number; the finally
        // block puts type 2 back for other tests.
        voucher.idTipoDocumento = 1;
        const string Revisar = "modal: Revisar los siguientes valores : ";
        try
        {
            R("abrir PagoHandler\nclic PagoHandler.FormularioDePago\nelegir PagoHandler.importesContent.1.TipoPago 3\nescribir PagoHandler.importesContent.1.Monto 4000\nescribir PagoHandler.CantidadDolares 3");
            // A dollar count with no dollar value, 4000 against a 5000 total and no receipt all
            // fail together in one message.
            Tiene(R("clic PagoHandler.RegistrarPago"), Revisar + " Debe ingresar el numero de Factura en comentario, El ingreso en dólares está incompleto. " +
                "Debe ingresar ambos campos: cantidad y valor del dólar, El Total abonado y el Total a Pagar deben coincidir,Debe ingresar comprobante para el importe (excepto efectivo).");
            // An empty dollar count clears the incomplete-dollar error, and the other fields are
            // filled so that the only rule left is the missing cash register.
            var sinCaja = R("escribir PagoHandler.pagoComentariosText Factura 7781\nescribir PagoHandler.CantidadDolares \nescribir PagoHandler.importesContent.1.Monto 5000\n" +
                "escribir PagoHandler.importesContent.1.Comprobante TX-99\nclic DataManager.ResetearCaja\nclic PagoHandler.RegistrarPago");
            Tiene(sinCaja, Revisar + " Debe seleccionar una Caja para operar.");
            // With the single amount removed, registering fails because there is no amount at all.
            Tiene(R("clic PagoHandler.importesContent.1.Remover\nclic PagoHandler.RegistrarPago\nclic PagoHandler.LimpiarTotales\ncerrar PagoHandler"),
                Revisar + "Debe agregar y completar al menos un importe.");
        }
        finally { voucher.idTipoDocumento = 2; }
    }

    [Fact]
    public void Api_UnaRespuestaFallidaMuestraElErrorSinAvisarExito()
    {
        var caja = Api("ActualizarCaja", new CajaViewModel { NombreCaja = "Caja fantasma", IdSucursal = 9999 });
        Tiene(caja, "modal: La sucursal no existe.");
        NoTiene(caja, "evento: CajaModificacionOAltaExitoso");

        // A non-null credit is set first, so the null check below shows that the failed lookup
        // clears it.
        Dm.CreditoClienteConsultado = new CreditoCliente();
        var credito = Api("ConsultarCreditoPorRut", "98765432-1");
        Tiene(credito, "modal: Cliente no encontrado.");
        NoTiene(credito, "evento: RespuestaCreditoCliente");
        Assert.Null(Dm.CreditoClienteConsultado);

        var anular = Api("AnularPago", 987654, "Sin pago");
        Tiene(anular, "modal: El documento 987654 no tiene un pago vigente");
        NoTiene(anular, "evento: AnulacionExitosa");
        // Movement type 5 is rejected with its own message even for a valid branch and amount.
        Tiene(Api("RegistrarMovimientoCajaChica", new RegistrarMovimientoCajaChicaRequestVM { IdSucursal = E.IdSucursal, IdTipoMovimiento = 5, Monto = 1 }),
            "modal: Tipo de movimiento no válido.");
    }

    [Fact]
    public void Api_ElEventoDeUnDocumentoSigueASuTipo()
    {
        const string Registrado = "modal: Documento registrado con éxito";
        // Each document type maps to its own success event, and type 16 also adds a voided-voucher
        // message.
        foreach (var (tipo, esperado) in new[] { (4, new[] { Registrado, "evento: CotizacionRecibida" }), (15, new[] { Registrado, "evento: ReservaDeStockRecibida" }),
            (16, new[] { Registrado, "evento: VoucherAnulado", "modal: Voucher anulado exitosamente" }), (2, new[] { Registrado, "evento: DocumentoModificacionOAltaExitoso" }) })
        {
            var salida = Api("CrearOModificarDocumento", NuevoDocumento(tipo, "Tipo " + tipo, "20202020-2", 1000));
            Assert.Equal(tipo, Dm.documentoConsultado.IdTipoDocumento);
            // The loading-screen event is filtered out, so the comparison checks the remaining
            // lines and their order.
            Assert.Equal(esperado, salida.Where(l => l != "evento: OffCargaScreen"));
        }
        Tiene(Api("ObtenerDocumentosPorTipoYSucursal", E.IdSucursal, 4), "evento: CotizacionesRecibidas");
        var boletas = Api("ObtenerDocumentosPorTipoYSucursal", E.IdSucursal, 2);
        NoTiene(boletas, "evento: CotizacionesRecibidas");
        // Listing type 2 must leave only type 2 documents and must not raise the quotations event
        // kept for type 4.
        Assert.All(Dm.documentos, d => Assert.Equal(2, d.IdTipoDocumento));
    }

    [Fact]
    public void CreateRequestData_ArmaElPedidoSinLosCamposNulos()
    {
        // The method is private, so the test reaches it by reflection and calls it on the shared
        // instance.
        var crear = typeof(ApiController).GetMethod("CreateRequestData", BindingFlags.Instance | BindingFlags.NonPublic);
        var put = (UnityWebRequest)crear.Invoke(ApiController.Instance, new object[] { "https://servidor/api/Caja", ApiController.RequestType.PUT, new CajaViewModel { NombreCaja = "Caja 9", IdSucursal = 3 } });
        Assert.Equal(("https://servidor/api/Caja", "PUT"), (put.url, put.method));
        // The PUT body must be exactly this JSON with the two properties that were set.
        Assert.Equal("{\"NombreCaja\":\"Caja 9\",\"IdSucursal\":3}", Encoding.UTF8.GetString(put.uploadHandler.data));
        Assert.NotNull(put.downloadHandler);
        var get = (UnityWebRequest)crear.Invoke(ApiController.Instance, new object[] { "https://servidor/api/Cajas", ApiController.RequestType.GET, null });
        Assert.Equal("GET", get.method);
        // A GET with a null body gets no upload handler.
        Assert.Null(get.uploadHandler);
    }
}
