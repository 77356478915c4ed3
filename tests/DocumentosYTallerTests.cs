/*
 * Sends host orders through Entorno and reads each result from the DataManager field the call
 * fills, plus the modal and event lines it prints. Every query of a kind overwrites the same
 * field, so each assertion must follow its own call. Orden, Producto and the inherited Documento
 * chain several calls, feeding ids read back from DataManager into the next request. All tests
 * share one server and its data, so lookups filter by unique plates, codes, names or new branches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DatosWeb.Entidades;
using ExcelDataReader;
using Xunit;

/// <summary>Las llamadas de documentos, pagos, facturas, listas, taller, catálogo, descuentos y diagnóstico.</summary>
public class DocumentosYTallerTests : Prueba
{
    /// <summary>
    /// xUnit gives every test in the Pos collection the same Entorno, and the base constructor
    /// restores the cashier, branch and register it logged in with, so a branch or register switch
    /// lasts only for that test.
    /// </summary>
    public DocumentosYTallerTests(Entorno e) : base(e) { }

    /// <summary>
    /// Read once when the class is first used, then compared with the dates the server stamps on
    /// records made during the run.
    /// </summary>
    static readonly DateTime Hoy = DateTime.Today;

    /// <summary>Una orden de trabajo de un cliente y vehículo nuevos con un servicio de 25.000 en su carro; queda en ordenConsultada.</summary>
    OrdenDeTrabajo Orden(string patente, string rut, int supervisor)
    {
        // Each step reads the id the previous call left in DataManager, so the client, vehicle,
        // service and item list must exist before the order refers to them.
        Api("AltaClienteParticular", new ClienteParticular { id_rut = rut, nombre = "Dueño " + patente, direccion = "Calle 3", comuna = "Centro", ciudad = "Santiago" });
        Api("ConsultarCliente", rut);
        int cliente = Dm.clienteConsultado.id;
        Api("AltaVehiculo", new Vehiculo { Patente = patente, Marca = "Toyota", Modelo = "Yaris", Year = 2019, Kilometraje = 45000 });
        Api("ObtenerVehiculoPorPatente", patente);
        int vehiculo = Dm.VehiculoConsultado.Id;
        Api("AltaServicio", new AltaModificarServicioViewModel { Nombre = "Cambio de aceite " + patente, Descripcion = "Aceite y filtro", Precio = 25000, IdSucursal = E.IdSucursal, Minutos = 30 });
        Api("ObtenerServicios", E.IdSucursal);
        // The plate is put into the service name and list comment so Single finds this order's
        // rows in a branch other tests also write to; two calls with one plate would make Single
        // throw.
        int servicio = Dm.servicios.Single(s => s.Nombre == "Cambio de aceite " + patente).Id;
        Api("CrearOModificarListaItem", new ListaItem
        {
            IdSucursal = E.IdSucursal, Comentario = "Carro " + patente,
            Items = new List<Item> { new Item { Codigo = servicio, CodigoInterno = "SRV-" + servicio, Descripcion = "Cambio de aceite", Cantidad = 1, PrecioUnitario = 25000, ValorTotal = 25000, IdTipoItem = 1 } }
        });
        Api("ObtenerListasPorSucursal", E.IdSucursal);
        Api("CrearOModificarOrdenDeTrabajo", new AltaOrdenDeTrabajoViewModel
        {
            IdCliente = cliente, IdVehiculo = vehiculo, IdListaItem = Dm.listas.Single(l => l.Comentario == "Carro " + patente).IdListaItem, IdSupervisor = supervisor,
            IdSucursal = E.IdSucursal, IdEstadoOT = 1, Comentario = "Ruido al frenar", FechaEntrada = DateTime.Now, Kilometraje = 45000, Solicitante = "Dueño " + patente
        });
        // Returns what CrearOModificarOrdenDeTrabajo left in ordenConsultada; callers read its Id,
        // NumeroOrden and cart.
        return Dm.ordenConsultada;
    }

    /// <summary>Un producto nuevo de la sucursal del entorno, con su id.</summary>
    int Producto(string codigo, string nombre)
    {
        Api("AltaOModificarProducto", new AltaOModificacionProductoViewModel { CodigoInterno = codigo, NombreCorto = nombre, DescripcionProducto = nombre, Estado = true, Medida = "unidad" });
        Api("ListarTodosLosProductos");
        // Single over every product requires the code to be unique across the whole run.
        return Dm.productos.Single(p => p.CodigoInterno == codigo).Id;
    }

    /// <summary>Corre la descarga con el diálogo de guardar apuntando a una carpeta temporal y devuelve las filas del libro guardado.</summary>
    List<string> Descargar(string metodo, string archivo, string modal)
    {
        // A fresh folder per call keeps an earlier download from being read by mistake.
        string carpeta = Path.Combine(Path.GetTempPath(), "pos-pruebas-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(carpeta);
        Environment.SetEnvironmentVariable("SFB_SAVE_DIR", carpeta);
        try
        {
            string ruta = Path.Combine(carpeta, archivo);
            // The success modal must quote the exact path, so the file name passed in must match
            // the one the code saves.
            Tiene(Api(metodo), $"modal: {modal} {ruta}");
            using (var lector = ExcelReaderFactory.CreateReader(File.OpenRead(ruta)))
            {
                var filas = new List<string>();
                while (lector.Read()) filas.Add(string.Join("|", Enumerable.Range(0, lector.FieldCount).Select(lector.GetValue)));
                return filas;
            }
        }
        finally
        {
            // Runs even when the reader or the modal check fails, so the variable never points at
            // the folder once it is deleted with its contents.
            Environment.SetEnvironmentVariable("SFB_SAVE_DIR", null);
            Directory.Delete(carpeta, true);
        }
    }

    [Fact]
    public void Documentos_SeConsultanDeVariasManerasYSeAsignanAUnaOrden()
    {
        // Values follow from the prices: 5000 + 7000 = 12000, and the base helper sets Neto to
        // Math.Round(12000 / 1.19) = 10084 and Iva to the remaining 1916.
        var a = Documento(2, "Sara Documento", "19191919-9", 5000, 7000);
        var b = Documento(1, "Sara Documento", "19191919-9", 9000);
        Assert.Equal((12000m, "Sara Documento"), (a.Total, a.NombreReceptor));
        Assert.Equal(new[] { 5000m, 7000m }, a.ListaItem.Items.Select(i => i.ValorTotal));

        Tiene(Api("ObtenerDocumentoConListaItems", a.Id), "evento: DocumentoRecibido");
        Assert.Equal((a.Id, a.NumeroDocumento, 2), (Dm.documentoConsultado.Id, Dm.documentoConsultado.NumeroDocumento, Dm.documentoConsultado.ListaItem.Items.Count));
        // Other tests may share the number, so this only requires a to be present and every result
        // to carry that number.
        Tiene(Api("ObtenerDocumentosPorNumero", E.IdSucursal, a.NumeroDocumento), "evento: DocumentosRecibidos");
        Assert.Contains(Dm.documentos, d => d.Id == a.Id);
        Assert.All(Dm.documentos, d => Assert.Equal(a.NumeroDocumento, d.NumeroDocumento));
        Tiene(Api("ObtenerDocumentosPorTipos", E.IdSucursal, new List<int> { 1 }), "evento: DocumentosRecibidos");
        Assert.Contains(Dm.documentos, d => d.Id == b.Id);
        Assert.DoesNotContain(Dm.documentos, d => d.Id == a.Id);
        // Assert.Subset checks that the returned ids include both documents made today, allowing
        // extra documents from other tests.
        foreach (var metodo in new[] { "ObtenerDocumentosDiaActual", "ObtenerDocumentosSemanaActual", "ObtenerDocumentosConListaItems" })
        {
            Tiene(Api(metodo, E.IdSucursal), "evento: DocumentosRecibidos");
            Assert.Subset(new HashSet<int?>(Dm.documentos.Select(d => d.Id)), new HashSet<int?> { a.Id, b.Id });
        }

        // The cashier supervises this order, keeping it out of the admin's operator queries, which
        // the work-order test expects to hold exactly one order.
        var orden = Orden("DOCS11", "24242424-4", E.IdCajero);
        // The modal is expected to quote b's document number and the order's number, not their
        // ids.
        Tiene(Api("AsignarDocumentoAOrden", orden.Id, b.Id.Value), $"modal: Documento {b.NumeroDocumento} asignado a la orden {orden.NumeroOrden}");
        Api("ObtenerOTPorId", orden.Id);
        Assert.Equal(b.NumeroDocumento, Dm.ordenConsultada.NumeroDocumento);
    }

    [Fact]
    public void PagosYRecaudacion_TotalesPorDiaYCajaPagosItemsYAnulacion()
    {
        // A branch and register of its own make the daily and per-register totals hold only this
        // test's payments, which lets the checks use Single and exact sums.
        int s = SucursalPropia("Sucursal Recaudación");
        Api("ActualizarCaja", new CajaViewModel { NombreCaja = "Caja Recaudación", IdSucursal = s });
        Api("TraerCajasPorSucursal", s);
        int caja = Dm.cajasConsultadas.Single().Id;
        // Pagar takes the register from Dm.CajaActual, so this click must come before the payments
        // for pagoConsultado.IdCaja to equal caja.
        Clic("DataManager.AsignarCaja", caja);
        var uno = Documento(2, "Ana Uno", "21212121-1", 10000);
        var dos = Documento(2, "Beto Dos", "23232323-3", 8000, 2000);

        // uno totals 10000 but is paid 12000 in type 1; Pagar sends the document total as
        // TotalPagado, and the checks expect 10000 paid and 10000 cash.
        Tiene(Pagar(uno, Importe(1, 12000)), "modal: Pago registrado y documento actualizado con éxito.", "evento: PagoExitoso");
        // dos totals 10000, split 6000 in type 2 and 4000 in type 4, each with a voucher number.
        Pagar(dos, Importe(2, 6000, "DEB-1"), Importe(4, 4000, "TR-9"));
        Tiene(Api("ObtenerPagoPorIdDocumento", uno.Id), "modal: Pago obtenido con éxito.");
        Assert.Equal((10000m, caja, 2), (Dm.pagoConsultado.TotalPagado, Dm.pagoConsultado.IdCaja, Dm.pagoConsultado.IdEstadoPago));

        Tiene(Api("ObtenerTotalesRecaudadosPorDia", s, Hoy.Month, Hoy.Year), "evento: listaRecaudacionesDelMesRecibida");
        var dia = Dm.importesDelMesPorDia.Single();
        // Both payments fall today: 10000 + 10000 = 20000, with 10000 cash, 6000 debit card and
        // 4000 bank transfer.
        Assert.Equal((Hoy, 20000m, 10000m, 6000m, 4000m), (dia.Fecha, dia.TotalRecaudado, dia.Efectivo, dia.TarjetaDebito, dia.TransferenciaBancaria));
        Api("ObtenerTotalesRecaudadosPorDiaYCaja", s, Hoy.Month, Hoy.Year, caja);
        Assert.Equal(20000m, Dm.importesDelMesPorDia.Single().TotalRecaudado);
        // The environment's register received none of these payments, so its totals for this
        // branch are empty.
        Api("ObtenerTotalesRecaudadosPorDiaYCaja", s, Hoy.Month, Hoy.Year, E.IdCaja);
        Assert.Empty(Dm.importesDelMesPorDia);
        Tiene(Api("ObtenerPagosPorCajaYDia", caja, Hoy), "evento: ListaRecaudacionDiariaRecibida");
        // Voucher numbers are joined with a comma and a space; a payment without vouchers shows an
        // empty string.
        Assert.Equal(new[] { ("Ana Uno", 10000m, 10000m, 0m, ""), ("Beto Dos", 10000m, 0m, 6000m, "DEB-1, TR-9") },
            Dm.importesDelDia.Select(p => (p.NombreReceptor, p.TotalPagado, p.Efectivo, p.TarjetaDebito, p.NumerosComprobante)));

        Tiene(Api("ObtenerItemsVendidos", Hoy, Hoy, s), "evento: ItemsVendidosRecibidos");
        // One row per sold item: uno's 10000 item, then dos's 8000 and 2000 items.
        Assert.Equal(new[] { (uno.Id.Value, 10000m), (dos.Id.Value, 8000m), (dos.Id.Value, 2000m) }, Dm.itemsVendidos.Select(i => (i.IdDocumento, i.ValorTotal)));
        Tiene(Api("ObtenerItemsVendidosConTotales", Hoy, Hoy, s), "evento: ItemsVendidosConTotalesRecibidos");
        // The sold total sums item values to 20000, while the net total must equal both Neto
        // values, each Math.Round(10000 / 1.19) = 8403, so 16806.
        Assert.Equal((3, 20000m, uno.Neto + dos.Neto), (Dm.itemsVendidos.Count, Dm.totalesPeriodo.TotalVendidoPeriodo, Dm.totalesPeriodo.TotalNetoPeriodo));

        // Voiding goes by document number, not id, after which the day's total drops to uno's
        // 10000.
        Tiene(Api("AnularPago", dos.NumeroDocumento, "Pago duplicado"), "modal: Pago anulado con éxito.", "evento: AnulacionExitosa");
        Api("ObtenerTotalesRecaudadosPorDia", s, Hoy.Month, Hoy.Year);
        Assert.Equal(10000m, Dm.importesDelMesPorDia.Single().TotalRecaudado);
    }

    [Fact]
    public void FacturasDeCompra_SeRegistranSubenElStockYSeBuscanPorProducto()
    {
        int p = Producto("FIL-900", "Filtro de aceite 900");
        // Buys 10 units at location 1, net 50000 plus 9500 tax; on success documentoConsultado
        // holds the saved invoice.
        Tiene(Api("CrearOModificarFacturaCompra", new FacturaCompraViewModel
        {
            NumeroDocumento = 4501, RutEmisor = "76111222-3", NombreEmisor = "Repuestos del Sur", Neto = 50000, Iva = 9500, Total = 59500, FechaEmision = Hoy,
            IdTipoDocumento = 7, IdSucursal = E.IdSucursal,
            ListaItem = new ListaItem { Items = new List<Item> { new Item { Codigo = p, Descripcion = "Filtro de aceite 900", Cantidad = 10, PrecioUnitario = 5000, ValorTotal = 50000, IdUbicacionStock = 1 } } }
        }), "evento: FacturaCompraAltaExitosa");
        int factura = Dm.documentoConsultado.Id.Value;
        Assert.Equal((4501, "Repuestos del Sur", 59500m), (Dm.documentoConsultado.NumeroDocumento, Dm.documentoConsultado.NombreEmisor, Dm.documentoConsultado.Total));

        // Stock is raised by a separate call after saving; the listing then shows the 10 units
        // under the location named Bodega.
        Tiene(Api("AumentarStockPorDocumento", factura), "evento: StockDocumentoActualizadoConExito");
        Api("ListarProductosNegocio", E.IdSucursal);
        Assert.Equal(((int?)10, "Bodega"), (Dm.productosVenta.Single(x => x.Id == p).TotalStock, Dm.productosVenta.Single(x => x.Id == p).NombreUbicacion));
        var venta = NuevoDocumento(2, "Cliente Filtro", "25252525-5", 15000);
        (venta.ListaItem.Items[0].Codigo, venta.ListaItem.Items[0].Cantidad, venta.ListaItem.Items[0].IdUbicacionStock) = (p, 3, 1);
        Api("CrearOModificarDocumento", venta);
        // The sale's id comes from documentoConsultado, and 10 - 3 leaves 7 in stock.
        Tiene(Api("ActualizarStockPorDocumento", Dm.documentoConsultado.Id), "evento: StockDocumentoActualizadoConExito");
        Api("ListarProductosNegocio", E.IdSucursal);
        Assert.Equal(7, Dm.productosVenta.Single(x => x.Id == p).TotalStock);

        // All four invoice queries overwrite factrurasIngresadas, so each assertion checks only
        // the call just before it.
        Tiene(Api("ObtenerDocumentosConListaItemsTipo7", E.IdSucursal), "evento: DocumentosFactura7Recibidos");
        Assert.Contains(Dm.factrurasIngresadas, d => d.Id == factura);
        Tiene(Api("ObtenerDocumentosConListaItemsTipo8", E.IdSucursal), "evento: DocumentosFactura8Recibidos");
        Assert.DoesNotContain(Dm.factrurasIngresadas, d => d.Id == factura);
        // The product is new, so both product queries must return exactly this invoice.
        Tiene(Api("ObtenerFacturasPorProductoYSucursal", E.IdSucursal, p), "evento: FacturasPorProductoYSucursalRecibidas");
        Assert.Equal(new int?[] { factura }, Dm.factrurasIngresadas.Select(d => d.Id));
        Tiene(Api("ObtenerFacturasPorProductoYPlaza", E.IdPlaza, p), "evento: FacturasPorProductoYPlazaRecibidas");
        Assert.Equal(new int?[] { factura }, Dm.factrurasIngresadas.Select(d => d.Id));
    }

    [Fact]
    public void ListasDeItems_SeCreanModificanYConsultan()
    {
        var lista = new ListaItem
        {
            IdSucursal = E.IdSucursal, Comentario = "Presupuesto frenos",
            Items = new List<Item> { new Item { Codigo = 31, Descripcion = "Pastillas", Cantidad = 2, PrecioUnitario = 18000, ValorTotal = 36000 }, new Item { Codigo = 32, Descripcion = "Discos", Cantidad = 2, PrecioUnitario = 30000, ValorTotal = 60000 } }
        };
        Tiene(Api("CrearOModificarListaItem", lista), "modal: Lista Actualizada de manera exitosa.", "evento: ListaItemModificacionOAltaExitoso");
        Tiene(Api("ObtenerListasPorSucursal", E.IdSucursal), "evento: ListasRecibidas");
        var guardada = Dm.listas.Single(l => l.Comentario == "Presupuesto frenos");
        Assert.Equal(new[] { ("Pastillas", 36000m), ("Discos", 60000m) }, guardada.Items.Select(i => (i.Descripcion, i.ValorTotal)));

        (lista.IdListaItem, lista.Items) = (guardada.IdListaItem, lista.Items.Skip(1).ToList());
        Api("CrearOModificarListaItem", lista);
        Tiene(Api("ObtenerListaPorId", guardada.IdListaItem), "evento: ListaRecibida", "evento: OffCargaScreen");
        Assert.Equal(new[] { ("Discos", 2, 60000m) }, Dm.listaConsultada.Items.Select(i => (i.Descripcion, i.Cantidad, i.ValorTotal)));
        // An unknown id yields the error modal and leaves listaConsultada null, with
        // OffCargaScreen emitted as on success.
        Tiene(Api("ObtenerListaPorId", 999999), "modal: Error: El objetoGenerico no es un JSONObject.", "evento: OffCargaScreen");
        Assert.Null(Dm.listaConsultada);
    }

    [Fact]
    public void OrdenesDeTrabajo_SeGuardanYSeConsultanConSusServicios()
    {
        var orden = Orden("ORDN22", "26262626-6", E.IdAdmin);
        // The order carries the plate, client RUT and make it was built from, and its cart holds
        // the one 25000 service.
        Assert.Equal(("ORDN22", "26262626-6", "Toyota", 25000m), (orden.Patente, orden.RutCliente, orden.Marca, orden.Carro.Items.Single().ValorTotal));

        Tiene(Api("ObtenerOTPorId", orden.Id), "modal: Orden de Trabajo obtenida exitosamente.", "evento: OrdenRecibida");
        Assert.Equal((orden.NumeroOrden, "Ruido al frenar"), (Dm.ordenConsultada.NumeroOrden, Dm.ordenConsultada.Comentario));
        foreach (var metodo in new[] { "ObtenerOrdenesDiaActual", "ObtenerOrdenesSemanaActual", "ObtenerTodasLasOrdenes" })
        {
            Tiene(Api(metodo, E.IdSucursal), "evento: OrdenesRecibidas");
            Assert.Contains(Dm.ordenesConsultadas, o => o.Id == orden.Id);
        }
        Tiene(Api("ObtenerOperadoresPorOrdenDeTrabajo", orden.Id), "evento: OperadoresRecibidos");
        // The admin was passed as supervisor and comes back as operator of the order's only
        // service.
        Assert.Equal(new[] { ("Cambio de aceite ORDN22", 25000m, E.IdAdmin) }, Dm.operadoresConsultados.Select(o => (o.NombreServicio, o.ValorServicio, o.IdOperador)));
        Tiene(Api("ObtenerServiciosPorOperador", E.IdAdmin), "evento: ServiciosOperadorRecibidos");
        // The same field is reused; exactly this order is expected because the other Orden call in
        // this class uses the cashier as supervisor.
        Assert.Equal(new[] { orden.Id }, Dm.operadoresConsultados.Select(o => o.IdOT));
        Tiene(Api("ObtenerServiciosRealizadosPorOperadorYSucursal", E.IdAdmin, E.IdSucursal), "evento: ServiciosOperadorRecibidos");
        var hecho = Dm.serviciosRealizadosConsultados.Single();
        Assert.Equal((25000m, (int?)30, "Aceite y filtro"), (hecho.Precio, hecho.Minutos, hecho.Descripcion));

        // Sending the existing Id modifies the order instead of adding one, so its number stays
        // while state and comment change.
        Tiene(Api("CrearOModificarOrdenDeTrabajo", new AltaOrdenDeTrabajoViewModel
        {
            Id = orden.Id, IdCliente = orden.IdCliente, IdVehiculo = orden.IdVehiculo, IdListaItem = orden.IdListaItem, IdSupervisor = E.IdAdmin, IdSucursal = E.IdSucursal,
            IdEstadoOT = 2, Comentario = "Frenos revisados", FechaEntrada = orden.FechaEntrada, Kilometraje = 45000
        }), "modal: Orden de trabajo Guardada.", "evento: OrdenModificacionOAltaExitoso");
        Assert.Equal((orden.Id, orden.NumeroOrden, "Frenos revisados"), (Dm.ordenConsultada.Id, Dm.ordenConsultada.NumeroOrden, Dm.ordenConsultada.Comentario));
        // A work-order id with no operators produces this modal.
        Tiene(Api("ObtenerOperadoresPorOrdenDeTrabajo", 999999), "modal: Sin Operadores ingresado en esta OT");
    }

    [Fact]
    public void Vehiculos_SeDanDeAltaYSeBuscanPorPatenteEId()
    {
        Tiene(Api("AltaVehiculo", new Vehiculo { Patente = "KLJH22", Marca = "Kia", Modelo = "Rio", Year = 2018, Kilometraje = 80000, Color = "Rojo", ProximoServicio = 90000 }),
            "modal: Vehículo guardado", "evento: VehiculoModificacionOAltaExitoso");
        // A found plate emits both the received event and a reply event with a found message.
        Tiene(Api("ObtenerVehiculoPorPatente", "KLJH22"), "evento: VehiculoRecibido", "evento: RespuestaConsultaPatente Vehículo encontrado");
        var v = Dm.VehiculoConsultado;
        Assert.Equal(("Kia", "Rio", (short?)2018, (int?)80000, (int?)90000), (v.Marca, v.Modelo, v.Year, v.Kilometraje, v.ProximoServicio));
        // Cleared so the lookup by id must set it again; otherwise the next check could pass on
        // the value left by the plate lookup.
        Dm.VehiculoConsultado = null;
        Tiene(Api("ObtenerVehiculoPorId", v.Id), "evento: VehiculoRecibido");
        Assert.Equal("KLJH22", Dm.VehiculoConsultado.Patente);

        // A missing plate gives a not-registered reply and must not emit VehiculoRecibido.
        var falta = Api("ObtenerVehiculoPorPatente", "ZZZZ99");
        Tiene(falta, "modal: Patente no encontrada", "evento: RespuestaConsultaPatente Patente no registrada");
        NoTiene(falta, "evento: VehiculoRecibido");
        Tiene(Api("ObtenerVehiculoPorId", 999999), "modal: Vehículo no encontrado por ID");
    }

    [Fact]
    public void Servicios_AltaListadoTiposPlantillaYCargaMasiva()
    {
        // A new branch that is not made current keeps its service list to the three made here, in
        // creation order.
        int s = E.NuevaSucursal("Sucursal Servicios");
        Api("AltaTipoServicio", new AltaModificarTipoServicioViewModel { TipoServicioNombre = "Neumáticos" });
        Tiene(Api("ObtenerTiposServicio"), "evento: TiposServiciosRecibidos");
        int tipo = Dm.tiposServicios.Single(t => t.TipoServicioNombre == "Neumáticos").Id;

        Tiene(Api("AltaServicio", new AltaModificarServicioViewModel { Nombre = "Rotación", Descripcion = "Rotación de neumáticos", Precio = 15000, IdSucursal = s, Minutos = 20, IdTipoServicio = tipo }),
            "modal: Servicio guardado", "evento: ServicioModificacionOAltaExitoso");
        // The bulk-loaded services give no minutes, so they list with null Minutos; Parche alone
        // sets a bonus percentage.
        Tiene(Api("CargaMasivaServicios", new List<Servicio>
        {
            new Servicio { Nombre = "Balanceo", Precio = 12000, IdSucursal = s, IdTipoServicio = tipo },
            new Servicio { Nombre = "Parche", Precio = 6000, IdSucursal = s, IdTipoServicio = tipo, BonificacionPorcentaje = 10 }
        }), "modal: Carga masiva de servicios exitosa.");
        Tiene(Api("ObtenerServicios", s), "evento: ServiciosRecibidos");
        Assert.Equal(new[] { ("Rotación", 15000m, (int?)20), ("Balanceo", 12000m, null), ("Parche", 6000m, null) }, Dm.servicios.Select(x => (x.Nombre, x.Precio, x.Minutos)));
        Assert.Equal((float?)10, Dm.servicios[2].BonificacionPorcentaje);

        // The template holds only the header row, one column per service field.
        Assert.Equal(new[] { "Nombre|Descripcion|Precio|IdSucursal|Minutos|IdTipoServicio|BonificacionPorcentaje|BonificacionValor|BonificacionTotal" },
            Descargar("DescargarPlantillaServicios", "PlantillaCargaMasivaServicios.xlsx", "Plantilla descargada exitosamente en:"));
    }

    [Fact]
    public void Productos_AltaListadosCargaMasivaYPlanillas()
    {
        Tiene(Api("AltaOModificarProducto", new AltaOModificacionProductoViewModel
        { CodigoInterno = "AMO-55", NombreCorto = "Amortiguador", DescripcionProducto = "Amortiguador delantero", IdOrigen = 2, Estado = true, Oems = new List<string> { "OEM-1", "OEM-2" } }),
            "modal: Producto guardado", "evento: ProductoModificacionOAltaExitoso");
        Tiene(Api("ListarTodosLosProductos"), "evento: ListaProductosRecibida");
        var p = Dm.productos.Single(x => x.CodigoInterno == "AMO-55");
        Assert.Equal(("Amortiguador", (int?)2, Hoy), (p.NombreCorto, p.IdOrigen, p.FechaAlta.Date));
        Assert.Equal(new[] { "OEM-1", "OEM-2" }, p.Oems);
        // The modification re-sends the Id and current Oems; the new name must appear on the same
        // product id.
        Api("AltaOModificarProducto", new AltaOModificacionProductoViewModel { Id = p.Id, CodigoInterno = "AMO-55", NombreCorto = "Amortiguador reforzado", Estado = true, Oems = p.Oems });
        Api("ListarTodosLosProductos");
        Assert.Equal("Amortiguador reforzado", Dm.productos.Single(x => x.Id == p.Id).NombreCorto);

        Tiene(Api("ListarProductosNegocio", E.IdSucursal), "evento: ListaProductosVentaRecibida");
        var venta = Dm.productosVenta.Single(x => x.Id == p.Id);
        // A new product starts with zero stock at Bodega in the environment's Sucursal Centro.
        Assert.Equal(((int?)0, "Bodega", "Sucursal Centro"), (venta.TotalStock, venta.NombreUbicacion, venta.NombreSucursal));
        // Product 1 already exists on the server at start, with a fixed price.
        Assert.Equal(12990m, Dm.productosVenta.Single(x => x.Id == 1).Precio);

        Tiene(Api("CargaMasivaProductos", new List<Producto> { new Producto { CodigoInterno = "BUJ-1", NombreCorto = "Bujía" }, new Producto { CodigoInterno = "BUJ-2", NombreCorto = "Bujía iridio" } }),
            "modal: 2 productos cargados");
        Api("ListarTodosLosProductos");
        // Exactly the two rows just loaded are expected to carry the BUJ- prefix.
        Assert.Equal(2, Dm.productos.Count(x => x.CodigoInterno.StartsWith("BUJ-")));
        Assert.Equal("CodigoInterno|CodigoProveedor|CodigoReferencia|NombreCorto|DescripcionProducto|IdMarca|IdOrigen|IdCategoria|IdSubcategoria|Medida|Oems|NumerosParte|Estado",
            Descargar("DescargarPlantillaProductos", "PlantillaCargaMasivaProductos.xlsx", "Plantilla descargada exitosamente en:").Single());
        // The export has one row per product, starting with id and internal code, with the Oems
        // joined by commas in one cell.
        Assert.Contains(Descargar("DescargarProductosExistentesExcel", "ProductosExistentes.xlsx", "Archivo de productos descargado exitosamente en:"),
            f => f.StartsWith($"{p.Id}|AMO-55|") && f.Contains("|OEM-1,OEM-2|"));
    }

    [Fact]
    public void Clasificacion_CategoriasSubcategoriasMarcasMedidasYOrigenes()
    {
        Tiene(Api("AltaOModificarCategoria", new AltaOModificacionCategoriaViewModel { Nombre = "Frenos" }), "modal: Categoría guardada", "evento: CategoriaModificacionOAltaExitoso");
        Api("ListarCategorias");
        int cat = Dm.categorias.Single(c => c.Nombre == "Frenos").Id;
        Tiene(Api("AltaOModificarSubcategoria", new AltaOModificacionSubcategoriaViewModel { Nombre = "Pastillas", IdCategoria = cat }), "evento: SubcategoriaModificacionOAltaExitoso");
        // A subcategory whose category id does not exist is refused, so only Pastillas ends up
        // under Frenos.
        Tiene(Api("AltaOModificarSubcategoria", new AltaOModificacionSubcategoriaViewModel { Nombre = "Sin padre", IdCategoria = 999999 }), "modal: La categoría no existe");
        Tiene(Api("ListarCategorias"), "evento: ListaCategoriasRecibida");
        Assert.Equal(new[] { ("Pastillas", cat) }, Dm.categorias.Single(c => c.Id == cat).Subcategorias.Select(s => (s.Nombre, s.IdCategoria)));

        Tiene(Api("AltaOModificarMarca", new AltaOModificacionMarcaViewModel { Nombre = "Bosch" }), "evento: MarcaModificacionOAltaExitoso");
        Tiene(Api("ListarMarcas"), "evento: ListaMarcasRecibida");
        Assert.Contains(Dm.marcas, m => m.Nombre == "Bosch");
        Tiene(Api("AltaOModificarMedida", new AltaOModificacionMedidaViewModel { UnidadMedida = "litro" }), "evento: MedidaModificacionOAltaExitoso");
        Tiene(Api("ListarMedidas"), "evento: ListaMedidasRecibida");
        Assert.Contains(Dm.medidas, m => m.UnidadMedida == "litro");
        Tiene(Api("ListarOrigenes"), "evento: ListaOrigenesRecibida");
        // Origins are not created here; both names and their order come from the server's starting
        // data.
        Assert.Equal(new[] { "Nacional", "Importado" }, Dm.origenes.Select(o => o.Nombre));
    }

    [Fact]
    public void Descuentos_DeLaSucursalDeServiciosYDeUnProductoOServicio()
    {
        // These figures come from the server's starting data; the branch list also includes an
        // inactive discount.
        Tiene(Api("ObtenerDescuentosActivosPorSucursal", E.IdSucursal), "evento: DescuentosSucursalRecibidos");
        Assert.Equal(new[] { ("Cliente frecuente", 5f, true), ("Convenio empresas", 15f, true), ("Liquidación de temporada", 20f, false) },
            Dm.descuentosSucursal.Select(d => (d.NombreDescuento, d.PorcentajeDescuento, d.Estado)));
        Tiene(Api("ObtenerDescuentosServiciosPorSucursalAPI", E.IdSucursal), "evento: DescuentosServiciosRecibidos");
        Assert.Equal(new[] { (1, 1, 5f), (2, 2, 15f) }, Dm.descuentosServicios.Select(d => (d.IdDescuento, d.IdServicio, d.PorcentajeDescuento)));
        Tiene(Api("ObtenerDescuentosActivosPorProductoYSucursal", 1, E.IdSucursal), "evento: DescuentosProductosParticularRecibidos");
        Assert.Equal(new[] { ("Cliente frecuente", 5f) }, Dm.descuentosProductosParticular.Select(d => (d.NombreDescuento, d.PorcentajeDescuento)));
        // The same product in the literal branch id 2 is expected to give a different discount.
        Api("ObtenerDescuentosActivosPorProductoYSucursal", 1, 2);
        Assert.Equal(new[] { ("Mes del neumático", 8f) }, Dm.descuentosProductosParticular.Select(d => (d.NombreDescuento, d.PorcentajeDescuento)));
        Tiene(Api("ObtenerDescuentosActivosPorServicioYSucursal", 1, E.IdSucursal), "evento: DescuentosServiciosParticularRecibidos");
        Assert.Equal(new[] { ("Cliente frecuente", 5f) }, Dm.descuentosServiciosParticular.Select(d => (d.NombreDescuento, d.PorcentajeDescuento)));
    }

    [Fact]
    public void Diagnostico_PrintResultYTestURIRegistranLaRespuesta()
    {
        // Swaps Console.Error for a StringWriter during one order and restores the previous writer
        // in finally, even when the order throws.
        string Registro(string orden)
        {
            var log = new StringWriter();
            var antes = Console.Error;
            Console.SetError(log);
            try { R(orden); }
            finally { Console.SetError(antes); }
            return log.ToString();
        }

        // The log must show the method name, a newline, Received: and the start of a JSON body
        // with success true.
        Assert.Contains("ObtenerHistorialCajaChicaPorSucursal:\nReceived: {\"success\":true", Registro($"api ObtenerHistorialCajaChica {E.IdSucursal}"));
        // TestURI requests the given path and logs the reply, which must contain Administrador and
        // no exception text.
        var prueba = Registro("api TestURI /api/Cargo/TraerCargos");
        Assert.Contains("Administrador", prueba);
        Assert.DoesNotContain("Exception", prueba);
    }
}
