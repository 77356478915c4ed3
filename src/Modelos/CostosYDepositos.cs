/*
 * Serializable data classes for operating costs and deposits: for each there is a stored record, a
 * save request and a per-branch date-range query. The save requests mirror the records, except
 * that their Id is nullable and they lack the record's FechaModificacion. Nothing here validates
 * or derives values, so TotalConIva, Iva, Descuento and TotalNeto are kept exactly as set.
 */
using System;

[Serializable]
public class CostoOperacional
{
    public int Id { get; set; }
    public DateTime? FechaModificacion { get; set; }
    public string RutProveedor { get; set; }
    public string NombreProveedor { get; set; }
    /// <summary>
    /// NumeroFactura and NumeroBoleta are both nullable, so a cost can carry either number, both or
    /// neither.
    /// </summary>
    public int? NumeroFactura { get; set; }
    public int? NumeroBoleta { get; set; }
    public string Descripcion { get; set; }
    public string Tipo { get; set; }
    public string FormaDePago { get; set; }
    public decimal? Iva { get; set; }
    public decimal? Descuento { get; set; }
    /// <summary>
    /// TotalConIva is the only required amount; Iva, Descuento and TotalNeto may be null.
    /// </summary>
    public decimal TotalConIva { get; set; }
    public decimal? TotalNeto { get; set; }
    public int IdEstadoPago { get; set; }
    public int? IdCategoriaCosto { get; set; }
    public DateTime? FechaVencimiento { get; set; }
    public int IdSucursal { get; set; }
    public DateTime? FechaPago { get; set; }
}

[Serializable]
public class GuardarCostoOperacionalViewModel
{
    /// <summary>
    /// A nullable Id lets the same request shape carry either a cost with no id or the id of an
    /// existing one.
    /// </summary>
    public int? Id { get; set; }
    public string RutProveedor { get; set; }
    public string NombreProveedor { get; set; }
    public int? NumeroFactura { get; set; }
    public int? NumeroBoleta { get; set; }
    public string Descripcion { get; set; }
    public string Tipo { get; set; }
    public string FormaDePago { get; set; }
    public decimal? Iva { get; set; }
    public decimal? Descuento { get; set; }
    public decimal TotalConIva { get; set; }
    public decimal? TotalNeto { get; set; }
    public int IdEstadoPago { get; set; }
    public int? IdCategoriaCosto { get; set; }
    public DateTime? FechaVencimiento { get; set; }
    public int IdSucursal { get; set; }
    public DateTime? FechaPago { get; set; }
}

[Serializable]
public class ObtenerCostosOperacionalesRangoViewModel
{
    public int IdSucursal { get; set; }
    /// <summary>
    /// Unlike the petty cash history request, both dates here are non-nullable, so the range always
    /// has a value at each end.
    /// </summary>
    public DateTime FechaInicio { get; set; }
    public DateTime FechaFin { get; set; }
}

[Serializable]
public class Deposito
{
    public int Id { get; set; }
    public string Cuenta { get; set; }
    public DateTime FechaModificacion { get; set; }
    public DateTime? FechaIni { get; set; }
    public DateTime? FechaTer { get; set; }
    public int NumeroDocumento { get; set; }
    public decimal Monto { get; set; }
    public int IdSucursal { get; set; }
    public DateTime FechaDeposito { get; set; }
}

[Serializable]
public class GuardarDepositoViewModel
{
    public int? Id { get; set; }
    public string Cuenta { get; set; }
    public DateTime? FechaIni { get; set; }
    public DateTime? FechaTer { get; set; }
    public int NumeroDocumento { get; set; }
    public decimal Monto { get; set; }
    public int IdSucursal { get; set; }
    public DateTime FechaDeposito { get; set; }
}

[Serializable]
public class ObtenerDepositosRangoViewModel
{
    public int IdSucursal { get; set; }
    public DateTime FechaInicio { get; set; }
    public DateTime FechaFin { get; set; }
}
