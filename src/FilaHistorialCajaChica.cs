/*
 * Holds only the image and text references of one petty cash history row, for other code to fill
 * in.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaHistorialCajaChica : MonoBehaviour
{
    public Image Background;
    public TMP_Text Numero;
    public TMP_Text Fecha;
    public TMP_Text Comentario;
    public TMP_Text Colaborador;
    public TMP_Text TipoMovimento;
    public TMP_Text Monto;
}
