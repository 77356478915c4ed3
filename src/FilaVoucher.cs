/*
 * A voucher list row. SetId stores the record's id and the button handler raises SendId with it,
 * so SetId must run before the press.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaVoucher : MonoBehaviour
{
    public Image Background;
    public TMP_Text Numero;
    public TMP_Text Fecha;
    public TMP_Text RutCliente;
    public TMP_Text NombreCliente;
    public TMP_Text Vendedor;
    public TMP_Text Total;
    int id;
    public GameEventIntSO SendId;

    public void SetId(int _id)
    {
        id = _id;
    }

    public void OnButtonPressed()
    {
        SendId.Raise(id);
    }
}
