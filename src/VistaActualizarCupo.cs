/*
 * Changes the credit limit of the queried customer. On enable it clears the form and shows the
 * current total limit. ActualizarCupo validates the reason and new amount before sending the
 * update through ApiController, or shows the collected warnings in the modal.
 */
using System;
using System.Data;
using System.Globalization;
using TMPro;
using UnityEngine;

public class VistaActualizarCupo : MonoBehaviour
{
    [Header("Datos del Cliente")]
    [Space]
    [SerializeField] TMP_Text CupoTotal;

    private ActualizarCupoCreditoViewModel NuevoCupo = new ActualizarCupoCreditoViewModel();
    [SerializeField] Campo Comentario_field;
    [SerializeField] Campo NuevoCupo_field;

    private CultureInfo cultura = new CultureInfo("es-CL");
    private CreditoCliente creditoCliente;

    [SerializeField] private Campo[] Campos;

    [Header("Eventos")]
    [SpaceAttribute]
    public GameEventStringSO Modal;
    private string warning;

    private void OnEnable()
    {
        LimpiarFormulario();
        creditoCliente = DataManager.Instance.CreditoClienteConsultado;
        PopulateData();
    }

    public void ActualizarCupo()
    {
        if (ValidarActualizarCredito())
        {
            ApiController.Instance.ActualizarCupoCredito(NuevoCupo);
        }
        else
        {
            // Every failing check appends text ending in a comma, so dropping the last character
            // and adding a period closes the sentence.
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
        }
    }

    public bool ValidarActualizarCredito()
    {
        bool isValid = true;
        warning = "Revisar los siguientes valores : ";

   
        string Comentario = Comentario_field.GetInput();
        string Monto = NuevoCupo_field.GetValue();


        if (Comentario != "")
        {
            NuevoCupo.Comentario = Comentario;
        }
        else
        {
            warning = warning + " Debe ingresar el motivo del cambio en el cupo,";
            isValid = false;
        }
        // An empty or non-numeric entry fails TryParse. Any value it accepts becomes the new
        // limit, with no comparison to the current one.
        if (decimal.TryParse(Monto, out decimal valor))
        {
            NuevoCupo.Monto = valor;
        }
        else
        {
            warning = warning + "El monto del cupo no es valido,";
            isValid = false;
        }

        // No document is attached to a limit change made from this form.
        NuevoCupo.IdDocumento = null;
        NuevoCupo.IdCredito = creditoCliente.IdCredito;
        NuevoCupo.IdCajero = DataManager.Instance.Credenciales.id;
        NuevoCupo.IdSucursal = DataManager.Instance.sucursalActual.id;

        return isValid;
    }

    public void PopulateData()
    {
        decimal cupoTotal = creditoCliente.Cupo;
        // Shows the limit rounded to a whole number with es-CL grouping.
        CupoTotal.text = Math.Round(cupoTotal).ToString("N0", cultura);
    }

    public void LimpiarFormulario()
    {
        foreach (Campo campo in Campos)
        {
            campo.LimpiarInput();
        }
    }
}
