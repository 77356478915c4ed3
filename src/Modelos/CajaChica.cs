/*
 * Plain serializable classes for petty cash data: requests that name a branch by IdSucursal, a
 * movement record, and the balance of a branch's fund. None of them has logic or checks, and every
 * value is kept exactly as it is set.
 */
using System;

[Serializable]
public class CajaChicaHistorialRequestVM
{
    public int IdSucursal { get; set; }
    /// <summary>
    /// Both dates are nullable, so a request can leave either end of the range empty.
    /// </summary>
    public DateTime? FechaInicio { get; set; }
    public DateTime? FechaFin { get; set; }
}

[Serializable]
public class CajaChicaMovimiento
{
    public int IdMovimiento { get; set; }
    public int IdCajaChica { get; set; }
    public int IdSucursal { get; set; }
    public string NombreSucursal { get; set; }
    public int IdTipoMovimiento { get; set; }
    public string TipoMovimiento { get; set; }
    public decimal Monto { get; set; }
    public string Descripcion { get; set; }
    public DateTime FechaMovimiento { get; set; }
    public int IdColaborador { get; set; }
    public string NombreColaborador { get; set; }
    /// <summary>
    /// These three are nullable, so a movement can carry no withdrawal id and no previous or new
    /// limit.
    /// </summary>
    public int? IdRetiro { get; set; }
    public decimal? CupoAnterior { get; set; }
    public decimal? CupoNuevo { get; set; }
}

[Serializable]
public class CajaChicaSaldoViewModel
{
    public int IdCajaChica { get; set; }
    public int IdSucursal { get; set; }
    public decimal Cupo { get; set; }
    public decimal CupoUtilizado { get; set; }
    /// <summary>
    /// Disponible is stored as given; this class does not compute it from Cupo and CupoUtilizado.
    /// </summary>
    public decimal Disponible { get; set; }
}

[Serializable]
public class ModificarCupoCajaChicaRequestVM
{
    public int IdSucursal { get; set; }
    public decimal NuevoCupo { get; set; }
    public string Descripcion { get; set; }
    public int IdColaborador { get; set; }
}

[Serializable]
public class RegistrarMovimientoCajaChicaRequestVM
{
    public int IdSucursal { get; set; }
    public int IdTipoMovimiento { get; set; }
    public decimal Monto { get; set; }
    public string Descripcion { get; set; }
    public int IdColaborador { get; set; }
}

[Serializable]
public class RetiroConReposicionCajaChicaRequestVM
{
    public int IdCaja { get; set; }
    public int IdCajero { get; set; }
    public int IdSucursal { get; set; }
    public int IdAdministrador { get; set; }
    public decimal Monto { get; set; }
    public string Comentario { get; set; }
    public string Receptor { get; set; }
}
