/*
 * Lists quotation documents for the current branch in pages, filters them and loads one into the
 * point-of-sale view. SolicitarCotizaciones shows the loading screen and asks ApiController for
 * documents of type id 4; ActualizarListaCotizaciones then takes DataManager.documentos as the
 * working list. Listing builds a Paginacion over the working list, and ActualizarPagina
 * instantiates one FilaVoucher row per document on the current page. The filters narrow the list
 * taken from DataManager.documentos and rebuild the listing. CargarCotizacion publishes the chosen
 * document to DataManager, passes its items to PosHandler and switches which action buttons are
 * visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CotizacionesHandler : MonoBehaviour
{
    [SerializeField] TMP_Text TituloText;

    public GameEventSO OnCargaScreen;
    public Color oddColor;
    public Color evenColor;

    [Header("Textos Documento")]
    [Space]
    [SerializeField] TMP_Text NumeroDocumentoText;

    [Header("Campos Receptor")]
    [Space]
    [SerializeField] TMP_Text Rut_Text;
    [SerializeField] TMP_Text NombreCliente_Text;

    [Header("Paginacion Voucher")]
    [Space]
    [SerializeField] int elementosPorPagina = 50;
    [SerializeField] TMP_Text paginaActualText;
    [SerializeField] TMP_Text TotalPaginasText;
    [SerializeField] TMP_Text totalElementosText;

    [SerializeField] Button botonPaginaSiguiente;
    [SerializeField] Button botonPaginaAnterior;

    Paginacion paginacion;
    /// <summary>
    /// Working list behind the table: either the DataManager list itself or a filtered copy of it.
    /// </summary>
    List<Documento> documentosActuales = new List<Documento> { };
    public FilaVoucher filaVoucher;
    public Transform ColumnTransform;

    Documento documentoConsultado = new Documento();

    public PosHandler POS;

    [Header("Inputs Busqueda")]
    [Space]
    public TMP_InputField searchNombre;
    public TMP_InputField searchNDocumento;
    public TMP_InputField searchNRut;

    public GameObject BotonVoucher;
    public GameObject BotonModificarVoucher;
    public GameObject BotonCotizacion;
    public GameObject BotonAnularVoucher;

    void OnEnable()
    {
        // Listeners are added on enable and removed on disable, so a click calls each handler once
        // and never twice after re-enabling.
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
    }

    void OnDisable()
    {
        LimpiarTextos();
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }

    public void SolicitarCotizaciones()
    {
        OnCargaScreen.Raise();
        ApiController.Instance.ObtenerDocumentosPorTipoYSucursal(DataManager.Instance.sucursalActual.id, 4);
    }

    public void ActualizarListaCotizaciones()
    {
        // This is the same list instance DataManager holds, not a copy.
        documentosActuales = DataManager.Instance.documentos;
        ListarVotizaciones();
    }

    public void ListarVotizaciones()
    {
        LimpiarLista();
        if (documentosActuales.Count == 0)
        {
            TituloText.text = "0 Cotizaciones encontrados.";
            return;
        }

        // A new Paginacion is built on every rebuild, so listing, filtering and clearing filters
        // all return to page 1.
        InicializarPaginacion(documentosActuales.Count);
        ActualizarPagina();
    }

    public void ActualizarPagina()
    {
        LimpiarLista();

        if (documentosActuales.Count == 0)
        {
            TituloText.text = "0 Cotizaciones encontradas.";
            return;
        }
        TituloText.text = ".";
        // The navigation buttons follow the page state before the rows are built.
        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        int indiceInicio = paginacion.ObtenerIndiceInicio();
        int indiceFinal = paginacion.ObtenerIndiceFinal();

        Debug.Log("Listar Cotizaciones");

        // The end index is exclusive, so rows run from indiceInicio up to indiceFinal minus one.
        for (int i = indiceInicio; i < indiceFinal; i++)
        {
            Documento voucher = documentosActuales[i];
            FilaVoucher f = Instantiate(filaVoucher, ColumnTransform);
            int pos = i + 1;
            PopularDatosVoucher(pos, f, voucher);

            // Parity uses the index in the whole list, so the stripe pattern continues across
            // pages; with 50 per page, index 50 starts page 2 with evenColor.
            if (i % 2 == 0)
            {
                f.Background.color = evenColor;
            }
            else
            {
                f.Background.color = oddColor;
            }
        }
        ActualizarTextoPaginacion();
    }

    void PopularDatosVoucher(int pos, FilaVoucher f, Documento o)
    {
        DateTime fecha = (DateTime)o.FechaEmision;
        f.Numero.text = o.NumeroDocumento.ToString();
        f.Fecha.text = fecha.ToString("dd-MM-yyyy HH:mm");
        f.RutCliente.text = o.RutReceptor;
        f.NombreCliente.text = o.NombreReceptor;
        f.Vendedor.text = o.NombreVendedor;
        // The total uses es-ES number formatting with no decimals.
        f.Total.text = o.Total.ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("es-ES"));
        f.SetId(o.Id.Value);
    }

    private void ActualizarTextoPaginacion()
    {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }

    public void LimpiarLista()
    {
        // Child 0 is never removed. Destroy takes effect at the end of the frame, so childCount
        // does not change while the loop runs and every index from 1 up is reached.
        if (ColumnTransform.childCount > 1)
        {
            for (int i = 1; i < ColumnTransform.childCount; i++)
            {
                Destroy(ColumnTransform.GetChild(i).gameObject);
            }
        }

    }

    // Métodos para cambiar de página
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
        // Starts on page 1 with elementosPorPagina items per page.
        paginacion = new Paginacion(total, elementosPorPagina, 1);
        totalElementosText.text = total.ToString();
    }

    public void LimpiarTextos()
    {
        NumeroDocumentoText.text = "-";
        Rut_Text.text = "-";
        NombreCliente_Text.text = "-";

    }

    public void CargarCotizacion(int idVoucher)
    {
        documentoConsultado = DataManager.Instance.ObtenerDocumentoPorId(idVoucher);
        // The chosen document becomes both the consulted document and the one to print, so later
        // screens read it from DataManager.
        DataManager.Instance.documentoConsultado = documentoConsultado;
        DataManager.Instance.documentoParaImpresion = documentoConsultado;

        NumeroDocumentoText.text = "N. Documento : " + documentoConsultado.NumeroDocumento.ToString();
        Rut_Text.text = "Rut : " + documentoConsultado.RutReceptor;
        NombreCliente_Text.text = "Cliente : " + documentoConsultado.NombreReceptor;

        POS.CargarListaCotizacion(documentoConsultado.ListaItem);

        // Once a quotation is loaded, the voucher and modify actions are shown and the quotation
        // and void actions are hidden.
        BotonVoucher.SetActive(true);
        BotonCotizacion.SetActive(false);
        BotonModificarVoucher.SetActive(true);
        BotonAnularVoucher.SetActive(false);

    }

    public void AplicarFiltrosVoucher()
    {
        // Name and RUT filters compare lowercase text. The document-number filter matches a
        // substring of the number, so "12" matches 112 and 1205.
        string filtroNombre = searchNombre.text.Trim().ToLower();
        string filtroNDocumento = searchNDocumento.text.Trim();
        string filtroNRut = searchNRut.text.Trim().ToLower();

        // Filtering always starts from the full DataManager list, not the current one, and an
        // empty filter matches every document. The name and RUT filters accept a match on either
        // the emitter or the receiver.
        List<Documento> documentosFiltrados = DataManager.Instance.documentos.Where(doc =>
        (string.IsNullOrEmpty(filtroNombre) ||
         (!string.IsNullOrEmpty(doc.NombreEmisor) && doc.NombreEmisor.ToLower().Contains(filtroNombre)) ||
         (!string.IsNullOrEmpty(doc.NombreReceptor) && doc.NombreReceptor.ToLower().Contains(filtroNombre)))
        &&
        (string.IsNullOrEmpty(filtroNDocumento) ||
         doc.NumeroDocumento.ToString().Contains(filtroNDocumento))
        &&
        (string.IsNullOrEmpty(filtroNRut) ||
         (!string.IsNullOrEmpty(doc.RutEmisor) && doc.RutEmisor.ToLower().Contains(filtroNRut)) ||
         (!string.IsNullOrEmpty(doc.RutReceptor) && doc.RutReceptor.ToLower().Contains(filtroNRut)))
        ).ToList();

        documentosActuales = documentosFiltrados;
        ListarVotizaciones();
    }

    public void LimpiarFiltrosVoucher()
    {
        searchNombre.text = "";
        searchNDocumento.text = "";
        searchNRut.text = "";

        // Restores the full list and rebuilds the listing from page 1.
        documentosActuales = DataManager.Instance.documentos;
        ListarVotizaciones();
    }
}
