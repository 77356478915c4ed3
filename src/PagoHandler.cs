/*
 * Collects a payment for the document held in DataManager as a set of instantiated FilaImporte
 * rows plus an optional dollar amount, totals them against the document total, and works out the
 * pending balance and the change. FormularioDePago resets state, destroys old rows, loads the
 * document, truncates its total and adds a first empty row. CalcularTotales rebuilds Importes from
 * the rows and the dollar entry, sets SaldoPendiente and Vuelto, and refreshes the texts; the
 * dollar-field listeners, RemoverImporte and ValidarPago all go through it. RegistrarPago runs
 * ValidarPago, which fills Pago, then either sends Pago through ApiController or raises Modal with
 * the collected warnings.
 */
using TMPro;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Globalization;
using UnityEngine.Events;
public class PagoHandler : MonoBehaviour
{
    [SerializeField] TMP_Text OutText;
    public VoucherHandler VoucherHandler;
    AltaOModificacionDocumentoViewModel documentoActual;
    [Header("Importes")]
    [Space]
    public TMP_InputField totalAPagarText;
    public TMP_InputField saldoPendienteText;
    public TMP_InputField pagoComentariosText;
    [SerializeField] TMP_Text totalAbonadoText;
    public Transform importesContent;
    public FilaImporte filaImporte;
    public Color oddColor;
    public Color evenColor;
    /// <summary>
    /// Rows added by AgregarImporte; RecogerImportes and the voucher check read only this list, so
    /// a row missing from it is neither counted nor validated.
    /// </summary>
    List<FilaImporte> ImportesUI = new();
    /// <summary>
    /// Rebuilt from scratch by every RecogerImportes; ValidarPago hands this same list instance to
    /// Pago.Importes.
    /// </summary>
    List<ImporteViewModel> Importes = new();
    PagoViewModel Pago = new();
    /// <summary>
    /// An empty instance (Monto 0) means there is no dollar payment; RecogerImportes appends it
    /// only when Monto &gt; 0.
    /// </summary>
    ImporteViewModel ImporteEnDolares = new();
    decimal TotalAPagar;
    decimal TotalAbonado;
    decimal SaldoPendiente;
    [Header("Eventos")]
    [Space]
    public GameEventStringSO Modal;
    /// <summary>
    /// Built up across ValidarPago as comma-terminated messages; RegistrarPago finishes it before
    /// showing it.
    /// </summary>
    string warning;
    public PosHandler PosHandler;
    [Header("Importe en Dolares")]
    [Space]
    public TMP_InputField CantidadDolares;
    public TMP_InputField ValorDolar;
    public TMP_Text ConversionDolarAPesos;

    /// <summary>
    /// Change to hand back; it stays 0 unless cash is present and the total is covered.
    /// </summary>
    decimal Vuelto;
    [SerializeField] TMP_Text vueltoText;
    public GameObject VueltoPanel; // opcional, si querés mostrar/ocultar

    /// <summary>
    /// Emptying the dollar fields also fires their onValueChanged listeners once OnEnable has
    /// attached them; the view model is then replaced and the totals recomputed.
    /// </summary>
    public void LimpiarImporteEnDolares()
    {
        // Clear UI
        CantidadDolares.text = "";
        ValorDolar.text = "";
        ConversionDolarAPesos.text = "";

        // Reset ViewModel
        ImporteEnDolares = new ImporteViewModel();

        // Recalcular totales
        CalcularTotales();
    }

    /// <summary>
    /// ResetValues runs before the listeners are attached, so its clearing of the dollar fields
    /// does not go through them here; afterwards each edit of either dollar field reconverts and
    /// recomputes the totals.
    /// </summary>
    private void OnEnable()
    {
        ResetValues();
        //Escucha de los cambios en  cada input
        CantidadDolares.onValueChanged.AddListener(_ =>
        {
            CalcularImporteDolares();
            CalcularTotales();
        });

        ValorDolar.onValueChanged.AddListener(_ =>
        {
            CalcularImporteDolares();
            CalcularTotales();
        });

    }
    /// <summary>
    /// LimpiarImporteEnDolares runs CalcularTotales on the just-cleared lists before the totals
    /// below are zeroed. Clearing ImportesUI does not destroy the row objects; FormularioDePago
    /// does that with LimpiarLista.
    /// </summary>
    public void ResetValues()
    {
        Importes.Clear();
        ImportesUI.Clear();
        LimpiarImporteEnDolares();
        ImportesUI = new();
        documentoActual = new();
        Importes = new();
        Pago = new();
        TotalAPagar = 0;
        TotalAbonado = 0;
        SaldoPendiente = 0;
        Vuelto = 0;
        if (vueltoText != null) vueltoText.text = "";
    }
 private bool HayEfectivo()
{
    foreach (var imp in Importes)
    {
        // IdTipoPago 1 counts as cash here, in EfectivoAbonado and in the voucher check; the
        // dollar entry uses 7, so it never counts as cash.
        if (imp.IdTipoPago == 1) // efectivo
            return true;
    }
    return false;
}

/// <summary>
/// Sums only the cash entries, e.g. cash 3000 plus card 5000 gives 3000.
/// </summary>
private decimal EfectivoAbonado()
{
    return Importes.Where(i => i.IdTipoPago == 1).Sum(i => i.Monto);
}

    /// <summary>
    /// Resetting first means that any empty or invalid input leaves Monto at 0, which keeps dollars
    /// out of the totals. Example: quantity 20 at a rate of "950,5" gives 20 × 950.5 = 19010.
    /// </summary>
    public void CalcularImporteDolares()
    {
        ImporteEnDolares = new ImporteViewModel();

        // Validar que ambos campos estén completos
        if (string.IsNullOrWhiteSpace(CantidadDolares.text) || string.IsNullOrWhiteSpace(ValorDolar.text))
        {
            ConversionDolarAPesos.text = "";
            // No agregues el importe aquí
            return;
        }

        // Intentar convertir a números
        if (!int.TryParse(CantidadDolares.text, out int cantidad) || cantidad <= 0)
        {
            ConversionDolarAPesos.text = "Cantidad inválida";
            // No agregues el importe aquí
            return;
        }

        // Replacing the comma lets "950,5" parse as 950.5 under the invariant culture.
        if (!decimal.TryParse(ValorDolar.text.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out decimal tipoCambio) || tipoCambio <= 0)
        {
            ConversionDolarAPesos.text = "Valor inválido";
            // No agregues el importe aquí
            return;
        }

        // Cálculo en pesos
        decimal totalEnPesos = cantidad * tipoCambio;

        // Built from the current ticks, so the voucher number changes every time the conversion
        // reruns.
        ImporteEnDolares = new ImporteViewModel()
        {
            IdTipoPago = 7, // ID específico para "Dólar"
            Cantidad = cantidad,
            Monto = totalEnPesos,
            NumeroComprobante = "USD-" + DateTime.Now.Ticks // Identificador único, opcional
        };
        ConversionDolarAPesos.text = FormatToThousands(totalEnPesos);
    }


    #region Pago
    /// <summary>
    /// The order matters: the reset and the row cleanup come first, then the document from
    /// DataManager replaces the empty one set by ResetValues, and its truncated total is shown
    /// before the first row is added.
    /// </summary>
    public void FormularioDePago()
    {
        ResetValues();
        LimpiarLista(importesContent);
        OutText.text = "";
        documentoActual = DataManager.Instance.documentoAEmitir;
        TotalAPagar = Math.Truncate(documentoActual.Total);
        UpdateTotalesText();
        AgregarImporte();
    }

    /// <summary>
    /// Starts at index 1, so the first child of content is kept; with 4 children, children 1 to 3
    /// are destroyed.
    /// </summary>
    public void LimpiarLista(Transform content)
    {
        for (int i = 1; i < content.childCount; i++)
        {
            Destroy(content.GetChild(i).gameObject);
        }
    }

    public void AgregarImporte()
    {
        // The row gets a reference to this handler, and the handler tracks the row in ImportesUI.
        FilaImporte newFila = Instantiate(filaImporte, importesContent);
        newFila.PagoHandler = this;
        ImportesUI.Add(newFila);
    }
/// <summary>
/// Example without cash: total 10000 with card 12000 shows the over-total message and a balance of
/// 0. Example with cash: total 10000 with cash 12000 and card 3000 gives abonado 15000 and change
/// min(5000, 12000) = 5000.
/// </summary>
public void CalcularTotales()
{
    RecogerImportes();

    // Ver si hay efectivo
    bool hayEfectivo = HayEfectivo();
    Vuelto = 0;

    if (hayEfectivo)
    {
        // Si hay efectivo, no puede ser menor que totalAPagar
        if (TotalAbonado < TotalAPagar)
        {
            // Queda remanente
            SaldoPendiente = TotalAPagar - TotalAbonado;

            // Mensaje de aviso
            OutText.text = "Los importes en efectivo no pueden ser menores que el Total a Pagar.";
            Vuelto = 0;
        }
        else
        {
            // Ya cubrió total
            SaldoPendiente = 0;
            OutText.text = "";

            // Vuelto = TotalAbonado - TotalAPagar, sin pasar del efectivo; los otros importes no pueden superar el Total a Pagar
            decimal efectivo = EfectivoAbonado();
            // The change is capped at the cash given, e.g. total 10000 with card 8000 and cash
            // 5000 gives min(3000, 5000) = 3000.
            Vuelto = Math.Min(TotalAbonado - TotalAPagar, efectivo);
            // The non-cash part alone exceeding the total is reported, but the change computed
            // above is kept.
            if (TotalAbonado - efectivo > TotalAPagar)
                OutText.text = "Los importes no pueden superar el Total a Pagar (sin efectivo).";
        }
    }
    else
    {
        // Sin efectivo => no se permite superar o ser menor que totalAPagar
        SaldoPendiente = TotalAPagar - TotalAbonado; // Podría ser negativo si me pasé

        // In the overpaid case the balance computed above would be negative, so it is forced to 0.
        if (TotalAbonado > TotalAPagar)
        {
            // 1) Mensaje de error
            OutText.text = "Los importes no pueden superar el Total a Pagar (sin efectivo).";

            // 2) Dejar el saldo en 0
            SaldoPendiente = 0;
        }
        else if (TotalAbonado < TotalAPagar)
        {
            OutText.text = "Los importes no puden ser menores que el Total a Pagar.";
        }
        else
        {
            SaldoPendiente = 0;
            OutText.text = "";
        }
    }

    // Truncar
    Vuelto = Math.Truncate(Vuelto);
    SaldoPendiente = Math.Truncate(SaldoPendiente);
    TotalAbonado = Math.Truncate(TotalAbonado);
    TotalAPagar = Math.Truncate(TotalAPagar);

    UpdateTotalesText();
}

    /// <summary>
    /// Reads type, amount and voucher from each row into new view models; the dollar entry is
    /// appended as the same instance, not as a copy.
    /// </summary>
    public void RecogerImportes()
    {
        decimal TotalCalculado = 0;
        TotalAbonado = 0;
        SaldoPendiente = 0;
        Importes.Clear();

        foreach (FilaImporte fila in ImportesUI)
        {
            int tipoPago = fila.GetTipoPago();
            decimal monto = fila.GetAbono();
            string comprobante = fila.GetComprobante();

            ImporteViewModel imp = new ImporteViewModel()
            {
                IdTipoPago = tipoPago,
                Monto = monto,
                NumeroComprobante = comprobante
            };
            Importes.Add(imp);
            TotalCalculado += monto;
        }

        // Agregar los importes en dólares, si corresponde
        if (ImporteEnDolares.Monto > 0)
        {
            Importes.Add(ImporteEnDolares);
            TotalCalculado += ImporteEnDolares.Monto;
        }

        TotalAbonado = TotalCalculado;
    }

    public void UpdateTotalesText()
    {
        UpdateTotalCopiable();
        UpdateRemanenteCopiable();

        totalAbonadoText.text = FormatToThousands(TotalAbonado);
        UpdateVueltoText();
    }
    /// <summary>
    /// The panel is shown only when cash is present; the log fires only when the displayed change
    /// actually differs.
    /// </summary>
    private void UpdateVueltoText()
    {
        if (VueltoPanel == null || vueltoText == null)
        {
            // Evitamos NullReference si no configuraste el panel en el Inspector
            return;
        }

        bool hayEfectivo = HayEfectivo();
        // Mostrar u ocultar el panel si querés
        VueltoPanel.SetActive(hayEfectivo);

        if (!hayEfectivo)
        {
            vueltoText.text = "";
            return;
        }

        string vueltoStr = FormatToThousands(Vuelto);
        if (vueltoText.text != vueltoStr)
        {
            Debug.Log($"[PagoHandler] Vuelto actualizado => {vueltoStr} (Abonado={TotalAbonado}, APagar={TotalAPagar})");
        }
        vueltoText.text = vueltoStr;
    }

    public void UpdateTotalCopiable()
    {
        // The field is made writable just long enough to set its text and is then locked again.
        totalAPagarText.readOnly = false;
        totalAPagarText.text = FormatToThousands(TotalAPagar);
        totalAPagarText.readOnly = true;
    }

    public void UpdateRemanenteCopiable()
    {
        saldoPendienteText.readOnly = false;
        saldoPendienteText.text = FormatToThousands(SaldoPendiente);
        saldoPendienteText.readOnly = true;
    }

    // remueve un importe de la lista y de la UI
    public void RemoverImporte(FilaImporte fila)
    {
        // CalcularTotales runs even when the row is not tracked.
        if (ImportesUI.Contains(fila))
        {
            ImportesUI.Remove(fila);
            Destroy(fila.gameObject);
        }
        CalcularTotales();
    }
    /// <summary>
    /// Recomputes first so every check uses the current row values. Pago is filled as a side effect
    /// even when the result is false, and the method returns early when there are no amounts or no
    /// cash register.
    /// </summary>
    public bool ValidarPago()
{
    CalcularTotales(); // Actualiza TotalAbonado, SaldoPendiente, Vuelto
    bool valido = true;
    warning = "Revisar los siguientes valores : ";

    // Comentario obligatorio si es Factura
    if (VoucherHandler.GetTipoDocumento() == 1 && string.IsNullOrEmpty(pagoComentariosText.text))
    {
        warning += " Debe ingresar el numero de Factura en comentario,";
        valido = false;
    }
    else if (VoucherHandler.GetTipoDocumento() == 1 && !string.IsNullOrEmpty(pagoComentariosText.text))
    {
        // Truncar si supera 50 caracteres
        string comentario = pagoComentariosText.text.Length > 50 
            ? pagoComentariosText.text.Substring(0, 50) 
            : pagoComentariosText.text;
        Pago.PagoComentarios = comentario;
    }

    // Debe haber al menos un importe en UI o el importe en dólares
    if (!(ImportesUI.Count > 0 || ImporteEnDolares.Monto > 0))
    {
        warning += "Debe agregar y completar al menos un importe,";
        valido = false;
        return valido;
    }

    // Validación en dólares incompleta
    bool cantidadDolaresLleno = !string.IsNullOrWhiteSpace(CantidadDolares.text);
    bool valorDolarLleno = !string.IsNullOrWhiteSpace(ValorDolar.text);

    // XOR is true only when exactly one of the two dollar fields is filled.
    if (cantidadDolaresLleno ^ valorDolarLleno)
    {
        warning += " El ingreso en dólares está incompleto. Debe ingresar ambos campos: cantidad y valor del dólar,";
        valido = false;
        ImporteEnDolares = new ImporteViewModel(); // Reset para evitar guardar parcial
    }

    // Chequear si hay efectivo
    var hayEfectivo = HayEfectivo();
    // Convertimos totalDocumento a decimal entero (o parcial) para la comparación
    decimal totalDocumento = Math.Truncate(documentoActual.Total);

    // Example: total 10000 with cash 4000 and card 6000 passes; cash 3000 with card 11000 fails
    // because the non-cash 11000 is above 10000.
    if (hayEfectivo)
    {
        // Con efectivo => no permitimos menos que total
        if (TotalAbonado < totalDocumento)
        {
            warning += " El efectivo ingresado es menor al total requerido,";
            valido = false;
        }
        else if (TotalAbonado - EfectivoAbonado() > totalDocumento)
        {
            warning += " Los importes sin efectivo no pueden superar el Total a Pagar,";
            valido = false;
        }
        else
        {
            Pago.TotalPagado = totalDocumento;
        }
    }
    else
    {
        // Sin efectivo => No se permite sobrepago ni menos
        if (TotalAbonado != totalDocumento)
        {
            warning += " El Total abonado y el Total a Pagar deben coincidir,";
            valido = false;
        }
        else
        {
            Pago.TotalPagado = totalDocumento;
        }
    }

    // Revisar comprobantes para cada importe
    if (Importes.Count == 0)
    {
        warning += "Debe agregar y completar al menos un importe,";
        valido = false;
    }
    else
    {
        // Only UI rows are checked, so the dollar entry needs no voucher; the loop stops at the
        // first missing voucher, so the message is added only once.
        foreach (FilaImporte filaImp in ImportesUI)
        {
            int tipoPago = filaImp.GetTipoPago();
            string comprobante = filaImp.GetComprobante();

            if (tipoPago != 1 && string.IsNullOrEmpty(comprobante))
            {
                warning += "Debe ingresar comprobante para el importe (excepto efectivo),";
                valido = false;
                break;
            }
        }
    }

    Pago.Importes = Importes;

    // Datos varios de Pago
    Pago.IdCaja = DataManager.Instance.CajaActual.Id;
    // A cash register Id of 0 is rejected before any document data is copied.
    if (Pago.IdCaja == 0)
    {
        warning += " Debe seleccionar una Caja para operar,";
        valido = false;
        return valido;
    }
    Pago.IdColaborador = DataManager.Instance.Credenciales.id;
    Pago.IdEstadoPago = 2;

    // Copiamos datos de emisor/receptor desde el DocumentoViewModel
    Pago.IdDocumento = documentoActual.Id.Value;
    Pago.RutEmisor = documentoActual.RutEmisor;
    Pago.NombreEmisor = documentoActual.NombreEmisor;
    Pago.RutReceptor = documentoActual.RutReceptor;
    Pago.NombreReceptor = documentoActual.NombreReceptor;
    Pago.GiroEmisor = documentoActual.GiroEmisor;
    Pago.GiroReceptor = documentoActual.GiroReceptor;
    Pago.ComunaEmisor = documentoActual.ComunaEmisor;
    Pago.ComunaReceptor = documentoActual.ComunaReceptor;
    Pago.CiudadEmisor = documentoActual.CiudadEmisor;
    Pago.CiudadReceptor = documentoActual.CiudadReceptor;
    Pago.DireccionEmisor = documentoActual.DireccionEmisor;
    Pago.DireccionReceptor = documentoActual.DireccionReceptor;
    Pago.EmailEmisor = documentoActual.EmailEmisor;
    Pago.EmailReceptor = documentoActual.EmailReceptor;
    Pago.TelefonoEmisor = documentoActual.TelefonoEmisor;
    Pago.TelefonoReceptor = documentoActual.TelefonoReceptor;
    Pago.IdVendedor = documentoActual.IdVendedor;
    Pago.NombreVendedor = documentoActual.NombreVendedor;
    Pago.Comentarios = documentoActual.Comentarios;
    Pago.Neto = documentoActual.Neto;
    Pago.IVA = documentoActual.Iva;
    Pago.Total = documentoActual.Total;
    Pago.FechaVencimiento = documentoActual.FechaVencimiento;
    Pago.IdSucursal = documentoActual.IdSucursal;
    Pago.TotalDescuentos = documentoActual.TotalDescuentos;

    // Ajustes de tipo de documento / afecto
    Pago.IdTipoDocumento = VoucherHandler.GetTipoDocumento();

    if (PosHandler.Afecto())
    {
        // 9 = Boleta Electronica   1 = Factura Electronica
        if (VoucherHandler.GetTipoDocumento() == 2)
            Pago.IdTipoAfecto = 9; // boleta
        else if (VoucherHandler.GetTipoDocumento() == 1)
            Pago.IdTipoAfecto = 1; // factura
    }
    else
    {
        // 8 = Boleta Exenta  2 = Factura Exenta
        if (VoucherHandler.GetTipoDocumento() == 2)
            Pago.IdTipoAfecto = 8;
        else if (VoucherHandler.GetTipoDocumento() == 1)
            Pago.IdTipoAfecto = 2;
    }

    // Overwrites the value set above, so the final IdTipoDocumento comes from the idTipoDocumento
    // field.
    Pago.IdTipoDocumento = VoucherHandler.idTipoDocumento;
    return valido;
}
    public void RegistrarPago()
    {
        if (ValidarPago())
        {
            ApiController.Instance.RegistrarPagoYActualizarDocumento(Pago);
        }
        else
        {
            // "…importe,Debe ingresar…," becomes "…importe,Debe ingresar…." once the trailing
            // comma is replaced by a period.
            warning = warning.TrimEnd(',') + ".";
            Modal.Raise(warning);
        }
    }
    #endregion

    #region Utilities
    /// <summary>
    /// Leaves both total fields writable and does not reset the numeric totals.
    /// </summary>
    public void LimpiarTotales()
    {
        totalAPagarText.readOnly = false;
        saldoPendienteText.readOnly = false;
        totalAPagarText.text = "";
        totalAbonadoText.text = "";
        saldoPendienteText.text = "";
        pagoComentariosText.text = "";
    }

    private string FormatToThousands(decimal value)
    {
        // N0 under es-CL shows no decimals and groups with periods, e.g. 1234567 becomes
        // "1.234.567".
        return value.ToString("N0", new CultureInfo("es-CL"));
    }
    #endregion
}
