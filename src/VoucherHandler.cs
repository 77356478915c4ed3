using UnityEngine;

/// <summary>
/// Tipo de documento elegido para el pago: 1 factura, 2 boleta.
/// </summary>
public class VoucherHandler : MonoBehaviour
{
    public int idTipoDocumento = 2;

    public int GetTipoDocumento()
    {
        return idTipoDocumento;
    }
}
