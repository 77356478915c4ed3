/*
 * Serializable shapes for payments: a stored payment and a request that pays a document with one
 * or more amounts by payment type. The request also carries the document header data. The file
 * also holds a void request and day and month collection reports with one column per payment
 * means. Nothing here sums amounts or checks totals, and each total is a stored value.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Links a payment to its document, caja, collaborator, branch and item list by id only, with no
/// embedded objects.
/// </summary>
[Serializable]
public class Pago
{
    public int Id { get; set; }
    public int IdDocumento { get; set; }
    public int IdColaborador { get; set; }
    public int IdSucursal { get; set; }
    public int IdCaja { get; set; }
    public int IdListaItem { get; set; }
    public int IdEstadoPago { get; set; }
    public DateTime FechaModificacion { get; set; }
    public decimal TotalPagado { get; set; }
}

/// <summary>
/// One line per payment type; several lines can share an IdTipoPago, since nothing here groups
/// them.
/// </summary>
[Serializable]
public class ImporteViewModel
{
    public int IdTipoPago { get; set; }
    public int Cantidad { get; set; }
    public decimal Monto { get; set; }
    public string NumeroComprobante { get; set; }
}

[Serializable]
public class PagoViewModel
{
    public int IdDocumento { get; set; }
    public int IdCaja { get; set; }
    public int IdColaborador { get; set; }
    public int IdSucursal { get; set; }
    public int IdEstadoPago { get; set; }
    public decimal TotalPagado { get; set; }
    public string PagoComentarios { get; set; }
    /// <summary>
    /// Not checked against TotalPagado: Importes of 6000 and 4000 with TotalPagado 9000 still form
    /// a valid object.
    /// </summary>
    public List<ImporteViewModel> Importes { get; set; }
    public string RutEmisor { get; set; }
    public string NombreEmisor { get; set; }
    public string RutReceptor { get; set; }
    public string NombreReceptor { get; set; }
    public string GiroEmisor { get; set; }
    public string GiroReceptor { get; set; }
    public string ComunaEmisor { get; set; }
    public string ComunaReceptor { get; set; }
    public string CiudadEmisor { get; set; }
    public string CiudadReceptor { get; set; }
    public string DireccionEmisor { get; set; }
    public string DireccionReceptor { get; set; }
    public string EmailEmisor { get; set; }
    public string EmailReceptor { get; set; }
    public string TelefonoEmisor { get; set; }
    public string TelefonoReceptor { get; set; }
    public int IdVendedor { get; set; }
    public string NombreVendedor { get; set; }
    public string Comentarios { get; set; }
    public decimal Neto { get; set; }
    /// <summary>
    /// Named IVA here but Iva in Documento.
    /// </summary>
    public decimal IVA { get; set; }
    public decimal Total { get; set; }
    public decimal TotalDescuentos { get; set; }
    public DateTime? FechaVencimiento { get; set; }
    public int IdTipoDocumento { get; set; }
    public int IdTipoAfecto { get; set; }
}

[Serializable]
public class AnularPagoViewModel
{
    /// <summary>
    /// Identifies the payment by NumeroDocumento rather than by a payment or document Id.
    /// </summary>
    public int NumeroDocumento { get; set; }
    public string ComentarioAnulacion { get; set; }
}

[Serializable]
public class PagosPorCajaYDiaRequest
{
    public int IdCaja { get; set; }
    public DateTime Fecha { get; set; }
}

[Serializable]
public class PagosPorCajaYDiaViewModel
{
    public DateTime FechaHoraPago { get; set; }
    public decimal TotalPagado { get; set; }
    public int IdDocumento { get; set; }
    public int IdSucursal { get; set; }
    public int IdColaborador { get; set; }
    public string RutReceptor { get; set; }
    public string NombreReceptor { get; set; }
    public int IdTipoCliente { get; set; }
    public decimal Efectivo { get; set; }
    public decimal TarjetaCredito { get; set; }
    public decimal TarjetaDebito { get; set; }
    public decimal TransferenciaBancaria { get; set; }
    public decimal Cheque { get; set; }
    public decimal CuentaCorriente { get; set; }
    /// <summary>
    /// One string for all receipt numbers, unlike ImporteViewModel, which keeps one
    /// NumeroComprobante per line; how they are joined is not fixed here.
    /// </summary>
    public string NumerosComprobante { get; set; }
}

[Serializable]
public class TotalesRecaudadosPorMesRequest
{
    public int IdSucursal { get; set; }
    public int Mes { get; set; }
    public int Anio { get; set; }
}

[Serializable]
public class TotalesRecaudadosPorDiaYCajaRequest
{
    public int IdSucursal { get; set; }
    /// <summary>
    /// Mes, Anio and IdCaja are nullable here, while the month request above takes Mes and Anio as
    /// plain ints.
    /// </summary>
    public int? Mes { get; set; }
    public int? Anio { get; set; }
    public int? IdCaja { get; set; }
}

[Serializable]
public class TotalesRecaudadosPorDiaViewModel
{
    public DateTime Fecha { get; set; }
    public decimal TotalRecaudado { get; set; }
    public decimal Efectivo { get; set; }
    public decimal TarjetaCredito { get; set; }
    public decimal TarjetaDebito { get; set; }
    public decimal TransferenciaBancaria { get; set; }
    public decimal Cheque { get; set; }
    public decimal CuentaCorriente { get; set; }
}

[Serializable]
public class TotalesPeriodoViewModel
{
    /// <summary>
    /// Four period totals, each stored; TotalNetoPeriodo plus TotalIVAPeriodo is not checked
    /// against TotalVendidoPeriodo.
    /// </summary>
    public decimal TotalDescuentosPeriodo { get; set; }
    public decimal TotalVendidoPeriodo { get; set; }
    public decimal TotalNetoPeriodo { get; set; }
    public decimal TotalIVAPeriodo { get; set; }
}
