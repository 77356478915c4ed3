/*
 * Registers a withdrawal from the branch's petty cash. On enable it clears the form and shows the
 * available petty-cash balance from DataManager. Retiro validates the description and amount
 * against that balance before sending the movement through ApiController. ValidarRetiroDeCajaChica
 * fills the reused Abono request and builds the warning that Retiro shows in the modal when it
 * fails.
 */
using System;
using System.Data;
using System.Globalization;
using TMPro;
using UnityEngine;

public class UtilizarCajaChica : MonoBehaviour
{
    [Header("Datos del Cliente")]
    [Space]
    [SerializeField] TMP_Text SaldoDisponible;

    private RegistrarMovimientoCajaChicaRequestVM Abono = new RegistrarMovimientoCajaChicaRequestVM();
    [SerializeField] Campo Comentario_field;
    [SerializeField] Campo Abono_field;

    private CultureInfo cultura = new CultureInfo("es-CL");
    /// <summary>
    /// Taken from DataManager on enable and used both for the displayed balance and as the upper
    /// limit in validation.
    /// </summary>
    private CajaChicaSaldoViewModel SaldoCajaChica;

    [SerializeField] private Campo[] Campos;

    [Header("Eventos")]
    [SpaceAttribute]
    public GameEventStringSO Modal;
    private string warning;

    private void OnEnable()
    {
        LimpiarFormulario();
        SaldoCajaChica = DataManager.Instance.CajaChicaSaldo;
        PopulateData();
    }

    public void PopulateData()
    {
        decimal saldoDisponible = SaldoCajaChica.Disponible;
        SaldoDisponible.text = Math.Round(saldoDisponible).ToString("N0", cultura);
    }

    public void Retiro()
    {
        if (ValidarRetiroDeCajaChica())
        {
            ApiController.Instance.RegistrarMovimientoCajaChica(Abono);
        }
        else
        {
            // Trailing commas and spaces are stripped so the accumulated messages end with a
            // single period.
            warning = warning.TrimEnd(' ', ',') + ".";
            Modal.Raise(warning);
        }
    }

    public bool ValidarRetiroDeCajaChica()
    {
        bool isValid = true;
        warning = "Revisar los siguientes valores : ";


        string Comentario = Comentario_field.GetInput();
        string Monto = Abono_field.GetValue();


        if (Comentario != "")
        {
            Abono.Descripcion = Comentario;
        }
        else
        {
            warning = warning + " Debe ingresar el comprobante y medio de pago,";
            isValid = false;
        }
        if (Monto != "")
        {
            // This value is provisional. An empty amount fails both this check and the one below,
            // giving two amount messages.
            Abono.Monto = decimal.TryParse(Monto, out decimal valor) ? valor : 0;
        }
        else
        {
            warning = warning + "El monto del cupo no es valido,";
            isValid = false;
        }

        if (!string.IsNullOrWhiteSpace(Monto) && decimal.TryParse(Monto, out decimal monto))
        {
            // An amount equal to the balance passes: with 50000 available, 50000 is accepted and
            // 50001 is not.
            if (monto > SaldoCajaChica.Disponible)
            {
                warning = warning + $"El monto no puede superar el cupo disponible${SaldoCajaChica.Disponible:N0}, ";
                isValid = false;
            }
            else if (monto <= 0)
            {
                warning = warning + "El monto debe ser mayor que cero, ";
                isValid = false;
            }
            else
            {
                Abono.Monto = monto;
            }
        }
        else
        {
            warning = warning + "El monto no es válido, ";
            isValid = false;
        }

        // Every request from this form is sent with movement type 1, whatever the input.
        Abono.IdTipoMovimiento = 1;
        Abono.IdColaborador = DataManager.Instance.Credenciales.id;
        Abono.IdSucursal = DataManager.Instance.sucursalActual.id;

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
