/*
 * Registers a payment against a client's credit line that was consulted earlier. On enable it
 * clears the form, reads the consulted credit from DataManager and shows its used amount rounded
 * with es-CL grouping. Abonar validates the comment and the amount against that used amount. It
 * then stores the request in DataManager as the last registered payment and sends it to
 * ApiController. When validation fails, the collected warning is shown through the Modal event.
 */
using System;
using System.Globalization;
using TMPro;
using UnityEngine;

public class AbonoCreditoCliente : MonoBehaviour
{
    [Header("Datos del Cliente")]
    [Space]
    [SerializeField] TMP_Text DeudaTotal;
    [SerializeField] Campo Comentario_field;
    [SerializeField] Campo Abono_field;
    [SerializeField] Campo[] Campos;

    private AbonarCupoCreditoViewModel Abono = new AbonarCupoCreditoViewModel();
    /// <summary>
    /// Taken from DataManager in OnEnable; both the header amount and the upper limit for a payment
    /// come from it.
    /// </summary>
    private CreditoCliente creditoCliente;
    private CultureInfo cultura = new CultureInfo("es-CL");
    [Header("Eventos")]
    [Space]
    public GameEventStringSO Modal;

    string warning;
    private void OnEnable()
    {
        LimpiarFormulario();
        creditoCliente = DataManager.Instance.CreditoClienteConsultado;
        PopulateData();
    }

    public void PopulateData()
    {
        decimal deuda = creditoCliente.CupoUtilizado;
        DeudaTotal.text = Math.Round(deuda).ToString("N0", cultura);
    }

    public void Abonar()
    {
        if (ValidarAbonoCredito())
        {
            DataManager.Instance.UltimoAbonoRegistrado = Abono;
            ApiController.Instance.AbonarCupoCredito(Abono);
        }
        else
        {
            // Messages end in "," or ", ", so trimming both and adding a period ends the list
            // cleanly.
            warning = warning.TrimEnd(' ', ',') + ".";
            Modal.Raise(warning);
        }
    }

    public bool ValidarAbonoCredito()
    {
        bool validacion = true;
        warning = "Revisar los siguientes valores : ";

        string comentario = Comentario_field.GetInput();
        string monto = Abono_field.GetValue();

        if (comentario != "")
        {
            Abono.Comentario = comentario;
        }
        else
        {
            warning += " Debe ingresar el comprobante y medio de pago,";
            validacion = false;
        }

        if (monto != "")
        {
            Abono.Monto = decimal.TryParse(monto, out decimal valor) ? valor : 0;
        }
        else
        {
            warning += "El monto del cupo no es valido,";
            validacion = false;
        }


        // The cap is the client's used credit: with 30000 used, 30000 passes, 30001 fails and 0
        // fails as not above zero.
        if (!string.IsNullOrWhiteSpace(monto) &&
            decimal.TryParse(monto, out decimal montoValor))
        {
            if (montoValor > creditoCliente.CupoUtilizado)
            {
                warning += $"El abono no puede superar la deuda actual de ${creditoCliente.CupoUtilizado:N0}, ";
                validacion = false;
            }
            else if (montoValor <= 0)
            {
                warning += "El monto debe ser mayor que cero, ";
                validacion = false;
            }
            else
            {
                Abono.Monto = montoValor;
            }
        }
        else
        {
            warning += "El monto del cupo no es válido, ";
            validacion = false;
        }

        // The credit id comes from the consulted credit, so the payment applies to the same client
        // whose debt is shown.
        Abono.IdCredito = creditoCliente.IdCredito;
        Abono.IdCajero = DataManager.Instance.Credenciales.id;
        Abono.IdSucursal = DataManager.Instance.sucursalActual.id;

        return validacion;
    }


    public void LimpiarFormulario()
    {

        foreach (Campo campo in Campos)
        {
            campo.LimpiarInput();
        }
    }
}
