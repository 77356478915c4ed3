/*
 * Serializable data shapes for plazas, sucursales, cajas and cash withdrawals (retiros). Sucursal
 * holds its Plaza as a whole object. The view models identify the record by a nullable id and
 * refer to related records by plain int ids. Caja compares by Id alone, and a null Caja counts as
 * Id 0.
 */
using System;

[Serializable]
public class Plaza
{
    public int Id { get; set; }
    public string NombrePlaza { get; set; }
}

[Serializable]
public class AltaOModificacionPlazaViewModel
{
    public int? Id { get; set; }
    public string NombrePlaza { get; set; }
}

[Serializable]
public class Sucursal
{
    public int id;
    public string Nombre;
    public Direccion Direccion;
    public Contacto Contacto;
    public Plaza Plaza;
}

// Alta o modificación de sucursal (sin id: alta).
[Serializable]
public class SucursalView
{
    public int? id;
    public string Nombre;
    public Direccion Direccion;
    public Contacto Contacto;
    /// <summary>
    /// Only the plaza's id is sent here, unlike Sucursal, which carries the whole Plaza.
    /// </summary>
    public int IdPlaza;
}

[Serializable]
public class IdSucursalViewModel
{
    public int IdSucursal { get; set; }
}

[Serializable]
public class Caja
{
    public int Id { get; set; }
    public string NombreCaja { get; set; }
    public int IdSucursal { get; set; }

    // Sin caja elegida, DataManager.CajaActual es una Caja vacía (Id 0): PagoHandler lee su Id 0 y las
    // pantallas que la comparan con null la ven igual a null.
    public static bool operator ==(Caja a, Caja b) => (a?.Id ?? 0) == (b?.Id ?? 0);
    public static bool operator !=(Caja a, Caja b) => !(a == b);
    /// <summary>
    /// Equals reuses the == operator, so it compares ids alone. A null argument fails the type test
    /// and gives false, even though an empty Caja (Id 0) compared with == against null gives true.
    /// </summary>
    public override bool Equals(object obj) => obj is Caja c && c == this;
    /// <summary>
    /// Hashing by Id matches the id-only equality, so equal cajas land in the same bucket of a set
    /// or dictionary.
    /// </summary>
    public override int GetHashCode() => Id;
}

[Serializable]
public class CajaViewModel
{
    public int? Id { get; set; }
    public string NombreCaja { get; set; }
    public int IdSucursal { get; set; }
}

[Serializable]
public class RetiroViewModel
{
    public int IdCaja { get; set; }
    public int IdCajero { get; set; }
    public int IdSucursal { get; set; }
    public int IdAdministrador { get; set; }
    public string Comentario { get; set; }
    public int Documento { get; set; }
    public decimal Monto { get; set; }
    public string Receptor { get; set; }
}

[Serializable]
public class RetiroResultViewModel
{
    /// <summary>
    /// Beyond the request fields, the result adds its own Id, the Fecha and display names for each
    /// id it carries.
    /// </summary>
    public int Id { get; set; }
    public int IdCaja { get; set; }
    public int IdCajero { get; set; }
    public int IdSucursal { get; set; }
    public int IdAdministrador { get; set; }
    public string Comentario { get; set; }
    public int Documento { get; set; }
    public DateTime Fecha { get; set; }
    public decimal Monto { get; set; }
    public string Receptor { get; set; }
    public string NombreAdministrador { get; set; }
    public string NombreCajero { get; set; }
    public string NombreCaja { get; set; }
    public string NombreSucursal { get; set; }
}

[Serializable]
public class RetirosPorMesYCajaRequest
{
    public int IdSucursal { get; set; }
    public int IdCaja { get; set; }
    public int Mes { get; set; }
    public int Anio { get; set; }
}
