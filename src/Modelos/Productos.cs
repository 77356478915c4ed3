/*
 * Serializable shapes for the product catalog: the product, its create-or-update request, and a
 * search result that adds price, stock and location. The file also holds category, subcategory,
 * brand and Medida entities, each with a matching request whose nullable Id lets it be sent
 * without one. Products refer to brand, origin, category and subcategory only by nullable ids.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class Producto
{
    public int Id { get; set; }
    public string CodigoInterno { get; set; }
    public string CodigoProveedor { get; set; }
    public string CodigoReferencia { get; set; }
    public string NombreCorto { get; set; }
    public string DescripcionProducto { get; set; }
    public int? IdMarca { get; set; }
    public int? IdOrigen { get; set; }
    public int? IdCategoria { get; set; }
    public int? IdSubcategoria { get; set; }
    public DateTime FechaAlta { get; set; }
    public DateTime FechaModificacion { get; set; }
    public bool Estado { get; set; }
    /// <summary>
    /// A free string here, not a reference to the Medida class below.
    /// </summary>
    public string Medida { get; set; }
    /// <summary>
    /// Oems and NumerosParte are null until assigned, so code adding to them on a fresh object has
    /// to create the list first.
    /// </summary>
    public List<string> Oems { get; set; }
    public List<string> NumerosParte { get; set; }
}

[Serializable]
public class AltaOModificacionProductoViewModel
{
    public int? Id { get; set; }
    public string CodigoInterno { get; set; }
    public string CodigoProveedor { get; set; }
    public string CodigoReferencia { get; set; }
    public string NombreCorto { get; set; }
    public string DescripcionProducto { get; set; }
    public int? IdMarca { get; set; }
    public int? IdOrigen { get; set; }
    public int? IdCategoria { get; set; }
    public int? IdSubcategoria { get; set; }
    public bool Estado { get; set; }
    public string Medida { get; set; }
    public List<string> Oems { get; set; }
    public List<string> NumerosParte { get; set; }
}

[Serializable]
public class ProductoResultado
{
    public int Id { get; set; }
    public string CodigoInterno { get; set; }
    public string CodigoProveedor { get; set; }
    public string CodigoReferencia { get; set; }
    public string NombreCorto { get; set; }
    public string DescripcionProducto { get; set; }
    public int? IdMarca { get; set; }
    public int? IdOrigen { get; set; }
    public int? IdCategoria { get; set; }
    public int? IdSubcategoria { get; set; }
    /// <summary>
    /// Dates are nullable here although Producto's are not, so a result row can omit them.
    /// </summary>
    public DateTime? FechaAlta { get; set; }
    public DateTime? FechaModificacion { get; set; }
    public bool Estado { get; set; }
    public decimal Precio { get; set; }
    /// <summary>
    /// Nullable, so a missing stock count can be told apart from a count of 0.
    /// </summary>
    public int? TotalStock { get; set; }
    public string NombreUbicacion { get; set; }
    public int? IdUbicacionStock { get; set; }
    public string NombreSucursal { get; set; }
    public string Medida { get; set; }
    public List<string> Oems { get; set; }
    public List<string> NumerosParte { get; set; }
    /// <summary>
    /// Not present on Producto; it exists only on this result shape.
    /// </summary>
    public bool PermiteDescuentos { get; set; }
}

[Serializable]
public class TraerProductosNegocioViewModel
{
    public int IdSucursal { get; set; }
}

[Serializable]
public class Categoria
{
    public int Id { get; set; }
    public string Nombre { get; set; }
    /// <summary>
    /// Initialized to an empty list, so Add works on a new Categoria without a null check, unlike
    /// Producto's lists.
    /// </summary>
    public List<Subcategoria> Subcategorias { get; set; } = new List<Subcategoria>();
}

[Serializable]
public class AltaOModificacionCategoriaViewModel
{
    public int? Id { get; set; }
    public string Nombre { get; set; }
}

[Serializable]
public class Subcategoria
{
    public int Id { get; set; }
    public string Nombre { get; set; }
    /// <summary>
    /// Subcategoria points back through IdCategoria while Categoria holds the list, and nothing
    /// keeps the two directions in step.
    /// </summary>
    public int IdCategoria { get; set; }
}

[Serializable]
public class AltaOModificacionSubcategoriaViewModel
{
    public int? Id { get; set; }
    public string Nombre { get; set; }
    public int IdCategoria { get; set; }
}

[Serializable]
public class Marca
{
    public int Id { get; set; }
    public string Nombre { get; set; }
}

[Serializable]
public class AltaOModificacionMarcaViewModel
{
    public int? Id { get; set; }
    public string Nombre { get; set; }
}

[Serializable]
public class Medida
{
    public int Id { get; set; }
    public string UnidadMedida { get; set; }
}

[Serializable]
public class AltaOModificacionMedidaViewModel
{
    public int? Id { get; set; }
    public string UnidadMedida { get; set; }
}
