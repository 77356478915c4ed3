/*
 * Changes the total petty-cash quota. On enable it clears the form, reads the petty-cash balance
 * from DataManager and shows its current quota. ActualizarCupo runs the validator, which requires
 * a reason and a positive decimal amount. The validator fills the reusable request with these
 * values plus the user and branch ids. Valid requests go to ApiController; otherwise the warning
 * is shown through Modal.
 */
using System;
using System.Globalization;
using TMPro;
using UnityEngine;

public class ActualizarCupoCajaChica : MonoBehaviour
{
    [Header("Datos del Cliente")]
    [Space]
    [SerializeField] TMP_Text CupoTotal;
    [SerializeField] Campo Comentario_field;
    [SerializeField] Campo NuevoCupo_field;
    [SerializeField] Campo[] Campos;

    /// <summary>
    /// Replaced by the DataManager balance each time the component is enabled.
    /// </summary>
    private CajaChicaSaldoViewModel cajaChicaActual = new CajaChicaSaldoViewModel();
    private ModificarCupoCajaChicaRequestVM NuevoCupo = new ModificarCupoCajaChicaRequestVM();
    private CultureInfo cultura = new CultureInfo("es-CL");

    [Header("Eventos")]
    [Space]
    public GameEventStringSO Modal;

    string warning;

    private void OnEnable()
    {
        LimpiarFormulario();
        cajaChicaActual = DataManager.Instance.CajaChicaSaldo;
        PopulateData();
    }

    public void ActualizarCupo()
    {
        if (ValidarActualizarCredito())
        {
            ApiController.Instance.ModificarCupoCajaChica(NuevoCupo);
        }
        else
        {
            // Every message added here ends in a comma, so dropping the last character and adding
            // a period closes the list.
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
        }
    }

    public bool ValidarActualizarCredito()
    {
        bool validacion = true;
        warning = "Revisar los siguientes valores : ";

        string comentario = Comentario_field.GetInput();
        string monto = NuevoCupo_field.GetValue();

        if (comentario != "")
        {
            NuevoCupo.Descripcion = comentario;
        }
        else
        {
            warning += " Debe ingresar el motivo del cambio en el cupo,";
            validacion = false;
        }

        // Unlike the payment forms there is no upper limit. Empty or non-numeric text fails
        // TryParse, and 0 or negative values are rejected.
        if (decimal.TryParse(monto, out decimal valor) && valor > 0)
        {
            NuevoCupo.NuevoCupo = valor;
        }
        else
        {
            warning += "El monto del cupo no es valido,";
            validacion = false;
        }

        NuevoCupo.IdColaborador = DataManager.Instance.Credenciales.id;
        NuevoCupo.IdSucursal = DataManager.Instance.sucursalActual.id;

        return validacion;
    }

    public void PopulateData()
    {
        // Shows the total quota, not the used part the payment forms display.
        decimal deuda = cajaChicaActual.Cupo;
        CupoTotal.text = Math.Round(deuda).ToString("N0", cultura);
    }

    public void LimpiarFormulario()
    {

        foreach (Campo campo in Campos)
        {
            campo.LimpiarInput();
        }
    }
}
