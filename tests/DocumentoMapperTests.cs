/*
 * Checks DocumentoMapper.ConvertirADocumentoViewModel by comparing, through reflection, each
 * view-model property with the Documento property of the same name, then checks that a null
 * discount total maps to zero.
 */
using System;
using System.Linq;
using Xunit;

public class DocumentoMapperTests
{
    [Fact]
    public void LlevaCadaCampoDelDocumentoAlDelMismoNombre()
    {
        var d = new Documento
        {
            Id = 3, NumeroDocumento = 55, IdVendedor = 4, TotalDescuentos = 150m, Neto = 1000m, Iva = 190m, Total = 1040m,
            FechaVencimiento = new DateTime(2030, 1, 2), IdTipoDocumento = 2, IdSucursal = 6, IdTipoCliente = 7, ListaItem = new ListaItem()
        };
        // Each string property gets a value built from its own name, so two swapped fields fail
        // the comparison.
        foreach (var p in typeof(Documento).GetProperties().Where(p => p.PropertyType == typeof(string)))
            p.SetValue(d, p.Name + " del documento");

        var vm = DocumentoMapper.ConvertirADocumentoViewModel(d);

        foreach (var p in typeof(AltaOModificacionDocumentoViewModel).GetProperties())
            Assert.True(Equals(typeof(Documento).GetProperty(p.Name).GetValue(d), p.GetValue(vm)), p.Name);
        d.TotalDescuentos = null;
        Assert.Equal(0m, DocumentoMapper.ConvertirADocumentoViewModel(d).TotalDescuentos);
    }
}
