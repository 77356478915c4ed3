/*
 * Lets a cashier spend part of the queried customer's credit line. On enable it clears the form,
 * reads the credit from DataManager and shows the available balance. UsarCupo validates the reason
 * and amount before sending the request through ApiController. ValidarUsarCupo fills the reused
 * CupoAUtilizar request and builds the warning text that UsarCupo shows in the modal when
 * validation fails.
 */
using System;
using System.Data;
using System.Globalization;
using TMPro;
using UnityEngine;

public class UsarCreditoCliente : MonoBehaviour
{
    [Header("Datos del Cliente")]
    [Space]
    [SerializeField] TMP_Text SaldoTotal;

    /// <summary>
    /// Reused across submissions: each validation overwrites its fields instead of starting from a
    /// fresh object.
    /// </summary>
    private UsarCupoCreditoViewModel CupoAUtilizar = new UsarCupoCreditoViewModel();
    [SerializeField] Campo Comentario_field;
    [SerializeField] Campo Monto_field;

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
        // Must be read before PopulateData, which needs it to compute the balance.
        creditoCliente = DataManager.Instance.CreditoClienteConsultado;
        PopulateData();
    }

    public void UsarCupo()
    {
        if (ValidarUsarCupo())
        {
            ApiController.Instance.UsarCupoCredito(CupoAUtilizar);
        }
        else
        {
            // Each message ends in a comma or a comma and space, so trimming both and appending a
            // period turns the list into one sentence.
            warning = warning.TrimEnd(' ', ',') + ".";
            Modal.Raise(warning);
        }
    }

    public void PopulateData()
    {
        decimal cupoTotal = creditoCliente.Cupo;
        decimal cupoUtilizado = creditoCliente.CupoUtilizado;
        decimal cupoDisponible = cupoTotal - cupoUtilizado;
        // Example: Cupo 500000 and CupoUtilizado 120000 leave 380000, shown as "380.000" with
        // es-CL grouping.
        SaldoTotal.text = Math.Round(cupoDisponible).ToString("N0", cultura);
    }

    public bool ValidarUsarCupo()
    {
        bool isValid = true;
        warning = "Revisar los siguientes valores : ";


        string Comentario = Comentario_field.GetInput();
        string Monto = Monto_field.GetValue();


        if (Comentario != "")
        {
            CupoAUtilizar.Comentario = Comentario;
        }
        else
        {
            warning = warning + " Debe ingresar el motivo,";
            isValid = false;
        }
        if (Monto != "")
        {
            // This value is provisional. An empty amount also fails the check below, so it adds
            // two amount messages.
            CupoAUtilizar.Monto = decimal.TryParse(Monto, out decimal valor) ? valor : 0;
        }
        else
        {
            warning = warning + "El monto del cupo no es valido,";
            isValid = false;
        }

        if (!string.IsNullOrWhiteSpace(Monto) && decimal.TryParse(Monto, out decimal monto))
        {
            decimal cupoTotal = creditoCliente.Cupo;
            decimal cupoUtilizado = creditoCliente.CupoUtilizado;
            decimal cupoDisponible = cupoTotal - cupoUtilizado;

            if (monto > cupoDisponible)
            {
                // The interpolated N0 uses the current thread culture, not the cultura field.
                warning = warning + $"El monto no puede superar el cupo disponible ${cupoDisponible:N0}, ";
                isValid = false;
            }
            else if (monto <= 0)
            {
                warning = warning + "El monto a utilizar debe ser mayor que cero, ";
                isValid = false;
            }
            else
            {
                CupoAUtilizar.Monto = monto;
            }
        }
        else
        {
            warning = warning + "El monto del cupo no es válido, ";
            isValid = false;
        }


        // The identifiers are set even when validation fails, but UsarCupo sends the request only
        // when it passes.
        CupoAUtilizar.IdCredito = creditoCliente.IdCredito;
        CupoAUtilizar.IdCajero = DataManager.Instance.Credenciales.id;
        CupoAUtilizar.IdSucursal = DataManager.Instance.sucursalActual.id;

        return isValid;
    }

    public void LimpiarFormulario()
    {
        foreach (Campo campo in Campos)
        {
            campo.LimpiarInput();
        }
    }
}
