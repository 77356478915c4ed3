using TMPro;
using UnityEngine;

/// <summary>
/// Una línea de pago del PagoHandler: tipo de pago, monto y comprobante.
/// </summary>
public class FilaImporte : MonoBehaviour
{
    public DropdownControllerWithSearch TipoPago;
    public TMP_InputField Monto;
    public TMP_InputField Comprobante;
    public PagoHandler PagoHandler;

    private void Awake()
    {
        // PagoHandler se asigna después de Instantiate, por eso se lee al momento del cambio.
        TipoPago.OnValueChanged.AddListener(_ => PagoHandler.CalcularTotales());
        Monto.onValueChanged.AddListener(_ => PagoHandler.CalcularTotales());
    }

    public int GetTipoPago()
    {
        return TipoPago.SelectedId.GetValueOrDefault();
    }

    /// <summary>
    /// Un monto vacío o que no es número cuenta como 0.
    /// </summary>
    public decimal GetAbono()
    {
        decimal.TryParse(Monto.text, out decimal monto);
        return monto;
    }

    public string GetComprobante()
    {
        return Comprobante.text;
    }

    public void Remover()
    {
        PagoHandler.RemoverImporte(this);
    }
}
