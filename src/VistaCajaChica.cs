/*
 * Shows the branch's petty-cash balance and a paged history of its movements.
 * SolicitarHistorialCajaChica raises the loading event and asks ApiController for the branch
 * history. HistorialCajaChicaRecibido then takes the movements and balance from DataManager,
 * rebuilds the Paginacion object for the new count and draws the page. ActualizarPagina redraws
 * the rows for the current page and runs again from the next and previous buttons, whose listeners
 * exist only while the component is enabled.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VistaCajaChica : MonoBehaviour
{

    [Header("Datos de Caja Chica")]
    [Space]
    [SerializeField] TMP_Text CupoTotal;
    [SerializeField] TMP_Text CupoDisponible;
    [SerializeField] TMP_Text MontoUtilizado;
    [SerializeField] TMP_Text Sucursal;

    public GameEventSO OnCargaScreen;


    public Transform ColumnTransform;

    /// <summary>
    /// Replaced whenever a new history arrives or the view is cleared.
    /// </summary>
    private Paginacion paginacion;

    public Color oddColor;

    public Color evenColor;

    private CajaChicaSaldoViewModel SaldoCajaChica = new CajaChicaSaldoViewModel();
    private CultureInfo cultura = new CultureInfo("es-CL");
    [HeaderAttribute("Paginacion Historial Credio")]
    [SpaceAttribute]
    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosText;
    [SerializeField] private Button botonPaginaSiguiente;
    [SerializeField] private Button botonPaginaAnterior;
    [SerializeField] private FilaHistorialCajaChica filaHistorialCredito;
    [SerializeField] private int elementosPorPagina = 10;
    [SerializeField] private TMP_Text HistorialCajaChica_OutText;

    private List<CajaChicaMovimiento> historialCajaChicaResults = new List<CajaChicaMovimiento>();
    private void OnEnable()
    {
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
    }

    private void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }

    public void SiguientePagina()
    {
        paginacion.SiguientePagina();
        ActualizarPagina();
    }

    public void PaginaAnterior()
    {
        paginacion.PaginaAnterior();
        ActualizarPagina();
    }

    public void InicializarPaginacion(int total)
    {
        paginacion = new Paginacion(total, elementosPorPagina, 1);
        totalElementosText.text = total.ToString();
    }

    public void ActualizarPagina()
    {
        // Old rows are removed first so a page never shows rows left over from the previous one.
        LimpiarLista(ColumnTransform);
        if (historialCajaChicaResults.Count == 0)
        {
            LimpiarFormulatio();
            return;
        }

        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        // Mathf.Min keeps the last page from indexing past the list when it holds fewer than
        // elementosPorPagina rows.
        for (int i = paginacion.ObtenerIndiceInicio(); i < Mathf.Min(paginacion.ObtenerIndiceFinal(), historialCajaChicaResults.Count); i++)
        {
            CajaChicaMovimiento h = historialCajaChicaResults[i];
            FilaHistorialCajaChica fila = Instantiate(filaHistorialCredito, ColumnTransform);
            // Numbers are positions in the whole history, not on the page: index 12 is shown as
            // 13.
            int pos = i + 1;
            PopulateDatosHistorial(pos, fila, h);

            // The colour alternates by overall index, so the first movement, at index 0, gets
            // evenColor.
            fila.Background.color = (i % 2 == 0) ? evenColor : oddColor;
        }

        ActualizarTextoPaginacion();
    }

    private void ActualizarTextoPaginacion()
    {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }

    public void SolicitarHistorialCajaChica()
    {
        OnCargaScreen.Raise();
        ApiController.Instance.ObtenerHistorialCajaChica(DataManager.Instance.sucursalActual.id);
    }

    public void HistorialCajaChicaRecibido()
    {
        LimpiarFormulatio();
        if (DataManager.Instance.CajaChicaMovimientos.Count == 0)
        {
            HistorialCajaChica_OutText.text = "No hay movimientos de Credito.";
        }
        else
        {
            HistorialCajaChica_OutText.text = "";
        }
        // This holds a reference to DataManager's list, not a copy. LimpiarFormulatio assigns a
        // new list instead of clearing it, so DataManager's list is left intact.
        historialCajaChicaResults = DataManager.Instance.CajaChicaMovimientos;
        SaldoCajaChica = DataManager.Instance.CajaChicaSaldo;
        // With no balance, the totals keep their previous text.
        if (SaldoCajaChica != null)
        {
            PopulateSaldo();
        }

        // Pagination must be rebuilt before ActualizarPagina, which reads its indices and page
        // state.
        InicializarPaginacion(historialCajaChicaResults.Count);
        ActualizarPagina();
    }

    private void PopulateSaldo()
    {
   
        CupoTotal.text = Math.Round(SaldoCajaChica.Cupo).ToString("N0", cultura);
        CupoDisponible.text = Math.Round(SaldoCajaChica.Disponible).ToString("N0", cultura);
        MontoUtilizado.text = Math.Round(SaldoCajaChica.CupoUtilizado).ToString("N0", cultura);
        Sucursal.text = DataManager.Instance.NombreSucursalActual();
    }

    private void PopulateDatosHistorial(int pos, FilaHistorialCajaChica f, CajaChicaMovimiento h)
    {
        f.Numero.text = pos.ToString();
        // Two-digit day and month with a four-digit year, joined by hyphens.
        f.Fecha.text = h.FechaMovimiento.ToString("dd-MM-yyyy");
        f.Comentario.text = h.Descripcion;
        f.Colaborador.text = h.NombreColaborador;
        f.TipoMovimento.text = h.TipoMovimiento;
        f.Monto.text = Math.Round(h.Monto).ToString("N0", cultura);
    }

    public void LimpiarFormulatio()
    {
        LimpiarLista(ColumnTransform);
        historialCajaChicaResults = new List<CajaChicaMovimiento>();
        LimpiarDatosPaginacion();
    }

    public void LimpiarLista(Transform content)
    {
        // Child 0 is kept, and only the rows after it are removed.
        if (content.childCount > 1)
        {
            for (int i = 1; i < content.childCount; i++)
            {
                // Destroy is deferred until the end of the frame, so childCount stays the same
                // while the loop runs.
                Destroy(content.GetChild(i).gameObject);
            }
        }
    }

    public void LimpiarDatosPaginacion()
    {
        // A zero-item Paginacion keeps the field usable while the text shows zero and both buttons
        // are disabled.
        paginacion = new Paginacion(0, elementosPorPagina, 1);

        paginaActualText.text = "0";
        TotalPaginasText.text = "0";
        totalElementosText.text = "0";

        botonPaginaSiguiente.interactable = false;
        botonPaginaAnterior.interactable = false;
    }
}
