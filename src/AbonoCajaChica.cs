/*
 * Lets a user pay down the used part of the petty-cash quota, either as a plain entry movement or
 * as a withdrawal from the current till that refills petty cash. On enable it clears the input
 * fields, takes the petty-cash balance from DataManager and shows the used amount. Each submit
 * method first runs its validator, which fills a reused request object and builds a warning
 * string. On success the request goes to ApiController; otherwise the trimmed warning is raised
 * through the Modal event. The validators read SaldoCajaChica, so OnEnable must have run before
 * any submit.
 */
using System;
using System.Globalization;
using TMPro;
using UnityEngine;

public class AbonoCajaChica : MonoBehaviour
{
    [Header("Datos del Cliente")]
    [Space]
    [SerializeField] TMP_Text DeudaTotal;
    [SerializeField] Campo Comentario_field;
    [SerializeField] Campo Abono_field;
    [SerializeField] Campo[] Campos;

    /// <summary>
    /// Both request objects are created once and reused across submits, so values set by an earlier
    /// attempt stay until they are overwritten.
    /// </summary>
    private RetiroConReposicionCajaChicaRequestVM AbonoConRetiro = new RetiroConReposicionCajaChicaRequestVM();

    private RegistrarMovimientoCajaChicaRequestVM Abono = new RegistrarMovimientoCajaChicaRequestVM();
    private CajaChicaSaldoViewModel SaldoCajaChica;
    /// <summary>
    /// es-CL groups thousands with a dot, so 1234567 is shown as 1.234.567.
    /// </summary>
    private CultureInfo cultura = new CultureInfo("es-CL");
    [Header("Eventos")]
    [Space]
    public GameEventStringSO Modal;

    /// <summary>
    /// Written by the validators and read by the submit methods; it holds the problems found by the
    /// last validation.
    /// </summary>
    string warning;

    private void OnEnable()
    {
        LimpiarFormulario();
        SaldoCajaChica = DataManager.Instance.CajaChicaSaldo;
        PopulateData();
    }

    public void PopulateData()
    {
        decimal deuda = SaldoCajaChica.CupoUtilizado;
        Debug.Log("CUPO UTILIZADO = " + deuda.ToString());
        // Math.Round on a decimal rounds halves to even, so 1500.5 becomes 1500, and N0 then
        // prints it with no decimals.
        DeudaTotal.text = Math.Round(deuda).ToString("N0", cultura);
    }

    public void Abonar()
    {
        if (ValidarAbonoCredito())
        {
            ApiController.Instance.RegistrarMovimientoCajaChica(Abono);
        }
        else
        {
            // The messages end in ", " or ",", so trimming spaces and commas from the end and
            // adding a period closes the list, turning "... mayor que cero, " into "... mayor que
            // cero.".
            warning = warning.TrimEnd(' ', ',') + ".";
            Modal.Raise(warning);
        }
    }

    public bool ValidarAbonoCredito()
    {
        bool validacion = true;
        // Reset on every call so messages from an earlier attempt are not shown again.
        warning = "Revisar los siguientes valores : ";

        string comentario = Comentario_field.GetInput();
        string monto = Abono_field.GetValue();

        if (comentario != "")
        {
            Abono.Descripcion = comentario;
        }
        else
        {
            warning += " Debe ingresar el comprobante y medio de pago,";
            validacion = false;
        }

        if (monto != "")
        {
            // Text that does not parse leaves Monto at 0 here; the block below decides validity
            // and overwrites Monto only with an accepted amount.
            Abono.Monto = decimal.TryParse(monto, out decimal valor) ? valor : 0;
        }
        else
        {
            warning += "El monto del cupo no es valido,";
            validacion = false;
        }


        // The amount must parse as a decimal (with the current culture), be above zero and not
        // exceed the used quota. With 50000 used, 60000 and 0 are rejected, while 20000 is kept.
        if (!string.IsNullOrWhiteSpace(monto) &&
            decimal.TryParse(monto, out decimal montoValor))
        {
            if (montoValor > SaldoCajaChica.CupoUtilizado)
            {
                warning += $"El abono no puede superar la deuda actual de ${SaldoCajaChica.CupoUtilizado:N0}, ";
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

        // The movement type and the ids of the logged-in user and current branch are set even when
        // validation fails.
        Abono.IdTipoMovimiento = 2; //entrada
        Abono.IdColaborador = DataManager.Instance.Credenciales.id;
        Abono.IdSucursal = DataManager.Instance.sucursalActual.id;

        return validacion;
    }

    public void AbonarConEfectivoDelDia()
    {
        if (ValidarAbonoConRetiro())
        {
            ApiController.Instance.RetiroConReposicionCajaChica(AbonoConRetiro);
        }
        else
        {
            warning = warning.TrimEnd(' ', ',') + ".";
            Modal.Raise(warning);
        }
    }

    public bool ValidarAbonoConRetiro()
    {
        bool validacion = true;
        warning = "Revisar los siguientes valores : ";

        string comentario = Comentario_field.GetInput();
        string monto = Abono_field.GetValue();

        if (comentario != "")
        {
            AbonoConRetiro.Comentario = comentario;
        }
        else
        {
            warning += " Debe ingresar el comprobante y medio de pago,";
            validacion = false;
        }

        if (monto != "")
        {
            AbonoConRetiro.Monto = decimal.TryParse(monto, out decimal valor) ? valor : 0;
        }
        else
        {
            warning += "El monto del cupo no es valido,";
            validacion = false;
        }


        if (!string.IsNullOrWhiteSpace(monto) &&
            decimal.TryParse(monto, out decimal montoValor))
        {
            if (montoValor > SaldoCajaChica.CupoUtilizado)
            {
                warning += $"El abono no puede superar la deuda actual de ${SaldoCajaChica.CupoUtilizado:N0}, ";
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

        // This path also needs a till selected in DataManager; without one, IdCaja keeps its
        // previous value and validation fails.
        if(DataManager.Instance.CajaActual != null)
        {
            AbonoConRetiro.IdCaja = DataManager.Instance.CajaActual.Id;
        }
        else
        {
            warning += "Debe seleccionar una caja para operar, ";
            validacion = false;
        }

        // The logged-in user's id fills both the cashier and the administrator fields, and the
        // receiver is a fixed label.
        AbonoConRetiro.IdCajero = DataManager.Instance.Credenciales.id;
        AbonoConRetiro.IdSucursal = DataManager.Instance.sucursalActual.id;
        AbonoConRetiro.Receptor = "Reintegro a Caja chica";
        AbonoConRetiro.IdAdministrador = DataManager.Instance.Credenciales.id;

        return validacion;
    }


    public void LimpiarFormulario()
    {

        // Only the fields listed in Campos are cleared, so Comentario_field and Abono_field are
        // reset only if they are in that array.
        foreach (Campo campo in Campos)
        {
            campo.LimpiarInput();
        }
    }
}
