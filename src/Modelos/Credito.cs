/*
 * Serializable data shapes for customer credit: a record joining client and credit columns, a
 * movement history row, a debtor summary row, and request bodies for reading a credit, setting a
 * client's credit flag, adjusting, paying into or using a limit, and listing abonos by day or
 * month. The types hold no logic and share no state. Every balance, date gap or name they carry is
 * set by whoever builds the object.
 */
using System;

[Serializable]
public class CreditoCliente
{
    public string RutPersona { get; set; }
    public string NombreCompleto { get; set; }
    public int IdCliente { get; set; }
    public DateTime ClienteFechaAlta { get; set; }
    public DateTime? ClienteFechaBaja { get; set; }
    public bool ClienteEstado { get; set; }
    public bool ClientePoseeCredito { get; set; }
    public int ClienteIdTipoCliente { get; set; }
    public int IdCredito { get; set; }
    public decimal Cupo { get; set; }
    /// <summary>
    /// Stored beside Cupo, not derived from it: with Cupo 500000 and CupoUtilizado 120000, the
    /// remaining 380000 appears nowhere in this type.
    /// </summary>
    public decimal CupoUtilizado { get; set; }
    public decimal VencimientoPeriodo { get; set; }
    public DateTime? CreditoFechaAlta { get; set; }
    public DateTime? CreditoFechaBaja { get; set; }
    public DateTime? CreditoFechaModificacion { get; set; }
    public int DiaPago { get; set; }
    public float? Interes { get; set; }
}

[Serializable]
public class HistorialCreditoResult
{
    public int Id { get; set; }
    public DateTime Fecha { get; set; }
    public decimal Monto { get; set; }
    public int IdTipoMovimiento { get; set; }
    public string TipoMovimientoNombre { get; set; }
    public int IdCredito { get; set; }
    public int IdCajero { get; set; }
    public string CajeroNombre { get; set; }
    public int IdSucursal { get; set; }
    public string SucursalNombre { get; set; }
    /// <summary>
    /// Nullable, so a movement can lack a document; ClienteDeudorCreditoViewModel.idDocumento is a
    /// plain int and reads 0 instead.
    /// </summary>
    public int? IdDocumento { get; set; }
    public string Comentario { get; set; }
    public string RutCliente { get; set; }
    public string NombreCliente { get; set; }
}

[Serializable]
public class ClienteDeudorCreditoViewModel
{
    public int idCliente { get; set; }
    public string rutCliente { get; set; }
    public string nombreCliente { get; set; }
    public int idCredito { get; set; }
    public decimal cupoUtilizado { get; set; }
    public DateTime fechaUltimoUso { get; set; }
    public decimal montoUltimoUso { get; set; }
    public int idDocumento { get; set; }
    public int idCajero { get; set; }
    public string nombreCajero { get; set; }
    public int idSucursal { get; set; }
    public string nombreSucursal { get; set; }
    /// <summary>
    /// Stored apart from fechaUltimoUso; nothing in the class keeps the two consistent.
    /// </summary>
    public int diasDesdeUltimoUso { get; set; }
}

[Serializable]
public class ObtenerCreditoPorRutViewModel
{
    public string RutPersona { get; set; }
}

[Serializable]
public class ActualizarEstadoCreditoClienteViewModel
{
    public int IdCliente { get; set; }
    public bool PoseeCredito { get; set; }
    public int IdCajero { get; set; }
    public int IdSucursal { get; set; }
}

/// <summary>
/// Same fields as the abono and uso requests below, plus an optional IdDocumento.
/// </summary>
[Serializable]
public class ActualizarCupoCreditoViewModel
{
    public int IdCredito { get; set; }
    public decimal Monto { get; set; }
    public string Comentario { get; set; }
    public int IdCajero { get; set; }
    public int IdSucursal { get; set; }
    public int? IdDocumento { get; set; }
}

[Serializable]
public class AbonarCupoCreditoViewModel
{
    public int IdCredito { get; set; }
    public decimal Monto { get; set; }
    public string Comentario { get; set; }
    public int IdCajero { get; set; }
    public int IdSucursal { get; set; }
}

[Serializable]
public class UsarCupoCreditoViewModel
{
    public int IdCredito { get; set; }
    public decimal Monto { get; set; }
    public string Comentario { get; set; }
    public int IdCajero { get; set; }
    public int IdSucursal { get; set; }
}

[Serializable]
public class ObtenerAbonosCreditoPorDiaViewModel
{
    /// <summary>
    /// Nullable, so the request may carry no branch; FechaDia is a full DateTime and keeps any time
    /// part.
    /// </summary>
    public int? IdSucursal { get; set; }
    public DateTime FechaDia { get; set; }
}

[Serializable]
public class ObtenerAbonosCreditoPorMesViewModel
{
    public int? IdSucursal { get; set; }
    /// <summary>
    /// Mes and Anio are plain ints, and the type accepts any value for them.
    /// </summary>
    public int Mes { get; set; }
    public int Anio { get; set; }
}
