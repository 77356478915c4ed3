/*
 * Serializable shapes for commercial documents and their item lists: the stored document, a
 * create-or-update request and its purchase-invoice variant, the item list with its items, small
 * id, branch and date-range request bodies, and a sold-item report row. A document points at its
 * item list both by IdListaItem and by an embedded ListaItem, which in turn holds a List of Item.
 * Every amount (Neto, Iva, Total, discounts, item values) is a stored value, and none of these
 * classes computes one from another.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class Documento
{
    /// <summary>
    /// Nullable, while NumeroDocumento below is a plain int, so a document can hold a number with
    /// no Id yet.
    /// </summary>
    public int? Id { get; set; }
    public int NumeroDocumento { get; set; }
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
    /// <summary>
    /// Nullable here but a plain decimal in AltaOModificacionDocumentoViewModel, where an unset
    /// value reads 0 rather than null.
    /// </summary>
    public decimal? TotalDescuentos { get; set; }
    public decimal Neto { get; set; }
    public decimal Iva { get; set; }
    public decimal Total { get; set; }
    public DateTime? FechaEmision { get; set; }
    public DateTime? FechaVencimiento { get; set; }
    public int IdListaItem { get; set; }
    public int IdTipoDocumento { get; set; }
    public int IdSucursal { get; set; }
    public int IdTipoCliente { get; set; }
    public int IdTipoAfecto { get; set; }
    public int IdTipoPago { get; set; }
    public int DiasCredito { get; set; }
    /// <summary>
    /// Nothing ties this object's IdListaItem to the IdListaItem field above; each is filled
    /// separately.
    /// </summary>
    public ListaItem ListaItem { get; set; }
}

/// <summary>
/// Omits NumeroDocumento, FechaEmision, IdTipoAfecto, IdTipoPago, DiasCredito and IdListaItem;
/// FacturaCompraViewModel adds back all of them except IdListaItem.
/// </summary>
[Serializable]
public class AltaOModificacionDocumentoViewModel
{
    public int? Id { get; set; }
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
    public decimal TotalDescuentos { get; set; }
    public decimal Neto { get; set; }
    public decimal Iva { get; set; }
    public decimal Total { get; set; }
    public DateTime? FechaVencimiento { get; set; }
    public int IdTipoDocumento { get; set; }
    public int IdSucursal { get; set; }
    public int IdTipoCliente { get; set; }
    public ListaItem ListaItem { get; set; }
}

// Alta o modificación de factura de compra (tipos 7 y 8), con sus ítems.
[Serializable]
public class FacturaCompraViewModel : AltaOModificacionDocumentoViewModel
{
    public int NumeroDocumento { get; set; }
    public DateTime? FechaEmision { get; set; }
    public int IdTipoAfecto { get; set; }
    public int IdTipoPago { get; set; }
    public int DiasCredito { get; set; }
}

[Serializable]
public class ListaItem
{
    public int IdListaItem { get; set; }
    public string Comentario { get; set; }
    public DateTime FechaModificacion { get; set; }
    public int IdSucursal { get; set; }
    public bool Estado { get; set; }
    /// <summary>
    /// Kept as raw bytes; no model here reads or compares it.
    /// </summary>
    public byte[] Version { get; set; }
    /// <summary>
    /// Not initialized, so it is null until assigned, unlike Categoria.Subcategorias, which starts
    /// as an empty list.
    /// </summary>
    public List<Item> Items { get; set; }
}

[Serializable]
public class Item
{
    public int Id { get; set; }
    public int IdTipoItem { get; set; }
    public int Codigo { get; set; }
    public string CodigoInterno { get; set; }
    public string Descripcion { get; set; }
    public int Cantidad { get; set; }
    public decimal PrecioUnitario { get; set; }
    public decimal DescuentoUnitario { get; set; }
    public decimal DescuentoTotal { get; set; }
    public float DescuentoPorcentaje { get; set; }
    /// <summary>
    /// No property derives this value: setting Cantidad 3 and PrecioUnitario 1000 leaves ValorTotal
    /// at 0 until it is assigned.
    /// </summary>
    public decimal ValorTotal { get; set; }
    public bool Estado { get; set; }
    public int IdUbicacionStock { get; set; }
}

[Serializable]
public class IdDocumentoViewModel
{
    public int IdDocumento { get; set; }
}

[Serializable]
public class IdListaItemViewModel
{
    public int IdListaItem { get; set; }
}

[Serializable]
public class ListaItemPorSucursalViewModel
{
    public int IdSucursal { get; set; }
}

[Serializable]
public class DocumentoPorNumeroViewModel
{
    public int IdSucursal { get; set; }
    public int NumeroDocumento { get; set; }
}

[Serializable]
public class DocumentoPorTipoViewModel
{
    public int IdSucursal { get; set; }
    public int IdTipoDocumento { get; set; }
}

[Serializable]
public class DocumentosPorTiposViewModel
{
    public int IdSucursal { get; set; }
    /// <summary>
    /// Null by default rather than an empty list.
    /// </summary>
    public List<int> IdsTipoDocumento { get; set; }
}

[Serializable]
public class AsignarDocumentoAOrdenViewModel
{
    public int IdOrdenTrabajo { get; set; }
    public int IdDocumento { get; set; }
}

[Serializable]
public class IdProductoPlazaViewModel
{
    public int IdPlaza { get; set; }
    public int IdProducto { get; set; }
}

[Serializable]
public class ItemsVendidosRequestViewModel
{
    /// <summary>
    /// Both bounds are DateTime values, and the type does not check that FechaInicio comes before
    /// FechaFin.
    /// </summary>
    public DateTime FechaInicio { get; set; }
    public DateTime FechaFin { get; set; }
    public int IdSucursal { get; set; }
}

[Serializable]
public class ItemVendidoViewModel
{
    /// <summary>
    /// Codigo and DescuentoTotal are nullable here though Item's are not, so a report row can lack
    /// them.
    /// </summary>
    public int? Codigo { get; set; }
    public string CodigoInterno { get; set; }
    public string CodigoProveedor { get; set; }
    public int Cantidad { get; set; }
    public decimal? DescuentoTotal { get; set; }
    public decimal ValorTotal { get; set; }
    public int TipoItem { get; set; }
    public int? Categoria { get; set; }
    public DateTime Fecha { get; set; }
    public int IdDocumento { get; set; }
}
