using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Carro del punto de venta: los ítems cargados y los descuentos que se aplican a su total.
/// </summary>
public class PosHandler : MonoBehaviour
{
    // Si la venta lleva IVA (afecta) o es exenta.
    public bool afecto = true;

    List<Item> items = new List<Item>();
    float descuentoAdicional;
    decimal descuentoExtraEnValor;

    /// <summary>
    /// Suma de los ítems, menos el porcentaje adicional (entero, como lo muestra
    /// AplicarDescuentoSucursal) y luego el descuento en valor.
    /// </summary>
    public decimal TOTAL
    {
        get
        {
            decimal subtotal = items.Sum(i => i.ValorTotal);
            return subtotal - subtotal * ((decimal)(int)descuentoAdicional / 100) - descuentoExtraEnValor;
        }
    }

    public bool Afecto()
    {
        return afecto;
    }

    public void CargarListaCotizacion(ListaItem lista)
    {
        items = lista.Items;
        descuentoAdicional = 0;
        descuentoExtraEnValor = 0;
    }

    public void AgregarDescuentoAdicional(float porcentaje)
    {
        descuentoAdicional = porcentaje;
    }

    public void AgregarDescuentoExtraEnValor(decimal valor)
    {
        descuentoExtraEnValor = valor;
    }

    public void QuitarDescuentoAdicional()
    {
        descuentoAdicional = 0;
        descuentoExtraEnValor = 0;
    }
}
