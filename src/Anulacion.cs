/*
 * Handles voiding a document that was consulted earlier. PopularAnulacion fills in the document
 * number, client and cashier name from DataManager, or raises a warning when the till, credentials
 * or document is missing. SolicitarAnulacion checks that a reason was entered, stores it, appends
 * it to the document's comments and then fires ModalAdmin. AnularPago sends the document number
 * and the stored reason to ApiController.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class Anulacion : MonoBehaviour
{
    [Header("Eventos")]
    [Space]
    public GameEventStringSO Modal;

    string warning;
    public UnityEvent ModalAdmin;

    [SerializeField] TMP_Text NDocumento;
    [SerializeField] TMP_Text Cliente;
    [SerializeField] TMP_Text NombreCajero;

    [SerializeField] Campo MotivoAnulacion_field;

    /// <summary>
    /// Set by ValidarAnulacion and read by AnularPago, so a successful validation must come first
    /// for a reason to be sent; OnEnable resets it to empty.
    /// </summary>
    string motivo = "";

    private void OnEnable()
    {
        motivo = "";
        MotivoAnulacion_field.LimpiarInput();
    }

    public void PopularAnulacion()
    {
        if
            (DataManager.Instance.CajaActual != null &&
            DataManager.Instance.Credenciales != null &&
            DataManager.Instance.documentoConsultado != null)
        {

            NombreCajero.text = DataManager.Instance.Credenciales.nombre;
            Cliente.text = DataManager.Instance.documentoConsultado.NombreReceptor;
            NDocumento.text = (DataManager.Instance.documentoConsultado.NumeroDocumento).ToString();

        }
        else
        {
            Modal.Raise("Debe contar con credenciales para solicitar anulacion.");
        }
    }

    public void AnularPago()
    {
        ApiController.Instance.AnularPago(DataManager.Instance.documentoConsultado.NumeroDocumento, motivo);
    }

    public void SolicitarAnulacion()
    {
        if (ValidarAnulacion())
        {
            ModalAdmin.Invoke();
        }
        else
        {
            // The only message has no trailing comma, so the trim leaves it as is and the period
            // is appended.
            warning = warning.TrimEnd(',') + ".";
            Modal.Raise(warning);
        }
    }

    public bool ValidarAnulacion()
    {
        bool validacion = true;
        warning = "Revisar los siguientes valores : ";

        string _motivo = MotivoAnulacion_field.GetValue();
        if (_motivo != "")
        {
            motivo = _motivo;
            // Appended on every successful validation, so repeated requests add the reason again.
            DataManager.Instance.documentoConsultado.Comentarios += motivo;
        }
        else { validacion = false; warning += " Debe ingresar el motivo de la Anulacion"; }

        return validacion;
    }

}
