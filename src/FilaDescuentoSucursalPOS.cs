/*
 * One row of a branch discount list. Its texts are filled in from outside, and pressing it raises
 * SendId with the discount id set earlier by SetIdDescuento.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaDescuentoSucursalPOS : MonoBehaviour
{
    public Image Background;
    public TMP_Text Numero;
    public TMP_Text NombreDescuento;
    public TMP_Text Porcentaje;
    public TMP_Text PrecioConDescuento;
    int idDescuento;
    public GameEventIntSO SendId;

    public void SetIdDescuento(int _id)
    {
        idDescuento = _id;
    }

    public void OnButtonPressed()
    {
        SendId.Raise(idDescuento);
    }
}
