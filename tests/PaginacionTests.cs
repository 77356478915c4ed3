/*
 * Checks Paginacion, which is built from an item count, a page size and an optional starting page.
 * The page count rounds up, the current page stays between 1 and that count, and moving or jumping
 * never leaves it.
 */
using Xunit;

public class PaginacionTests
{
    [Fact]
    public void CuentaLasPaginasYAjustaLaPaginaDePartida()
    {
        // 21 items at 10 per page is 2.1, rounded up to 3 pages; 20 gives exactly 2, and 0 gives
        // 0.
        Assert.Equal(3, new Paginacion(21, 10).TotalPaginas);
        Assert.Equal(2, new Paginacion(20, 10).TotalPaginas);
        Assert.Equal(0, new Paginacion(0, 10).TotalPaginas);
        // A starting page of 9 is lowered to the last page (3), and 0 is raised to 1. With no
        // pages at all, the page is still 1.
        Assert.Equal(3, new Paginacion(21, 10, 9).PaginaActual);
        Assert.Equal(1, new Paginacion(21, 10, 0).PaginaActual);
        Assert.Equal(2, new Paginacion(21, 10, 2).PaginaActual);
        Assert.Equal(1, new Paginacion(0, 10, 5).PaginaActual);
    }

    [Fact]
    public void RecorreLasPaginasSinSalirseDeLosBordes()
    {
        var p = new Paginacion(25, 10);
        Assert.True(p.EsPrimeraPagina());
        Assert.False(p.EsUltimaPagina());
        // On the first page, going back does nothing; indices run from 0 to 10, with the end
        // excluded.
        p.PaginaAnterior();
        Assert.Equal((1, 0, 10), (p.PaginaActual, p.ObtenerIndiceInicio(), p.ObtenerIndiceFinal()));
        p.SiguientePagina();
        p.SiguientePagina();
        p.SiguientePagina();
        // The third move forward stops at page 3, and the end index is the item count, 25, not 30.
        Assert.Equal((3, 20, 25), (p.PaginaActual, p.ObtenerIndiceInicio(), p.ObtenerIndiceFinal()));
        Assert.True(p.EsUltimaPagina());
        Assert.False(p.EsPrimeraPagina());
        // Out-of-range jumps return false and leave the current page as it was.
        Assert.False(p.IrAPagina(4));
        Assert.False(p.IrAPagina(0));
        Assert.Equal(3, p.PaginaActual);
        Assert.True(p.IrAPagina(2));
        Assert.Equal((2, 10, 20), (p.PaginaActual, p.ObtenerIndiceInicio(), p.ObtenerIndiceFinal()));
        Assert.True(new Paginacion(0, 10).EsUltimaPagina());
    }
}
