/*
 * Serializable shapes for discounts: the discount itself with a float percentage, its assignment
 * to a service or product over a date range, and the product-or-service plus branch pairs used to
 * ask for them.
 */
using System;

[Serializable]
public class Descuento
{
    public int Id { get; set; }
    public string NombreDescuento { get; set; }
    public float PorcentajeDescuento { get; set; }
    public bool Estado { get; set; }
}

/// <summary>
/// Unlike the two Activo models below, this one has no SinTermino flag or FechaModificacion.
/// </summary>
[Serializable]
public class DescuentoServicioViewModel
{
    public int IdDescuentoServicio { get; set; }
    public int IdDescuento { get; set; }
    public string NombreDescuento { get; set; }
    public float PorcentajeDescuento { get; set; }
    public DateTime FechaInicio { get; set; }
    public DateTime FechaTermino { get; set; }
    public int IdServicio { get; set; }
    public string NombreServicio { get; set; }
    public string DescripcionServicio { get; set; }
}

[Serializable]
public class DescuentoActivoProductoViewModel
{
    public int IdDescuentoProducto { get; set; }
    public int IdDescuento { get; set; }
    public string NombreDescuento { get; set; }
    public float PorcentajeDescuento { get; set; }
    public DateTime FechaInicio { get; set; }
    public DateTime FechaTermino { get; set; }
    /// <summary>
    /// FechaTermino is a non-nullable DateTime, so it still holds a value, DateTime.MinValue if
    /// unset, when SinTermino is true.
    /// </summary>
    public bool SinTermino { get; set; }
    public DateTime FechaModificacion { get; set; }
}

/// <summary>
/// Mirrors DescuentoActivoProductoViewModel field for field except for the name of its Id.
/// </summary>
[Serializable]
public class DescuentoActivoServicioViewModel
{
    public int IdDescuentoServicio { get; set; }
    public int IdDescuento { get; set; }
    public string NombreDescuento { get; set; }
    public float PorcentajeDescuento { get; set; }
    public DateTime FechaInicio { get; set; }
    public DateTime FechaTermino { get; set; }
    public bool SinTermino { get; set; }
    public DateTime FechaModificacion { get; set; }
}

[Serializable]
public class DescuentoProductoSucursalViewModel
{
    public int IdProducto { get; set; }
    public int IdSucursal { get; set; }
}

[Serializable]
public class DescuentoServicioSucursalViewModel
{
    public int IdServicio { get; set; }
    public int IdSucursal { get; set; }
}
