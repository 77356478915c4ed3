using UnityEngine;
public class Paginacion
{
    // Productos que se muestran por página (por ejemplo 20)
    public int ProductosPorPagina { get; set; }

    // Página actual (empieza en 1)
    public int PaginaActual { get; private set; }

    // Total de productos en la lista
    public int TotalProductos { get; private set; }

    // Cuántas páginas tenemos en total
    // Calcula cuántas páginas hay en total con base en el total de productos y productos por página
    public int TotalPaginas => Mathf.CeilToInt((float)TotalProductos / ProductosPorPagina);

    // Constructor para inicializar totalProductos y productosPorPagina
    public Paginacion(int totalProductos, int productosPorPagina, int paginaActual = 1)
    {
        TotalProductos = totalProductos;
        ProductosPorPagina = productosPorPagina;
        PaginaActual = Mathf.Clamp(paginaActual, 1, Mathf.Max(1, TotalPaginas));
    }

    public void SiguientePagina()
    {
        if (PaginaActual < TotalPaginas) PaginaActual++;
    }

    public void PaginaAnterior()
    {
        if (PaginaActual > 1) PaginaActual--;
    }

    public int ObtenerIndiceInicio() => (PaginaActual - 1) * ProductosPorPagina;
    public int ObtenerIndiceFinal() => Mathf.Min(PaginaActual * ProductosPorPagina, TotalProductos);
    public bool EsPrimeraPagina() => PaginaActual == 1;
    public bool EsUltimaPagina() => PaginaActual >= TotalPaginas;

    public bool IrAPagina(int pagina)
    {
        if (pagina >= 1 && pagina <= TotalPaginas)
        {
            PaginaActual = pagina;
            return true;
        }
        return false;
    }
}
