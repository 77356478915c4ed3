/*
 * Shows the branch's active discounts as paged rows, each with the POS total after that
 * percentage, and applies the chosen one to the POS. Enabling the component wires the page buttons
 * and asks ApiController for the branch discounts. ActualizarListaDescuentos then reads
 * DataManager's list, keeps entries whose Estado is true, resets paging to page 1 and renders.
 * Discounts of 10% or more, and any typed amount, go through an admin UnityEvent first; the value
 * is held in a field, so the confirming call must come after the selecting one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using SimpleJSON;
using System.Drawing;
using Color = UnityEngine.Color;
using System.Globalization;
using TMPro;

public class AplicarDescuentoSucursal : MonoBehaviour
{

    [SerializeField]
    private TMP_Text TotalActual;


    [Header("Paginacion Descuentos Productos")]
    [Space]
    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText;
    /// <summary>
    /// Rows per page, passed to Paginacion whenever the list is refreshed.
    /// </summary>
    [SerializeField] private int elementosPorPagina = 10;

    [SerializeField]
    private TMP_Text totalElementosText;
    [SerializeField]
    private Button botonPaginaSiguiente;
    [SerializeField]
    private Button botonPaginaAnterior;



    private Paginacion paginacion;
    public GameEventSO OnCargaScreen;
    public Color oddColor;
    public Color evenColor;

    public FilaDescuentoSucursalPOS descuentoPrefab;
    public Transform ColumnTransform;


    List<Descuento> DescuentosRegistrados = new List<Descuento>();
    List<Descuento> DescuentosActuales = new List<Descuento>();

    /// <summary>
    /// Holds the selection between AplicarDescuento and the admin confirmation in DescuentoValido.
    /// </summary>
    Descuento descuentoSucursalSeleccionado = new Descuento();

    public GameEventStringSO Modal;
    public Campo DescuentoValor;
    /// <summary>
    /// Set only when a parse succeeds and applied later by IngresarDescuentoValor. Until then it
    /// holds 0 or the last parsed value.
    /// </summary>
    private decimal _descuentoValor;

    public PosHandler POS;
    public UnityEvent ModalAdmin;
    public UnityEvent ModalAdminDescuentoValor;

    /// <summary>
    /// Each enable sends a new request. The listeners are removed in OnDisable, so re-enabling does
    /// not attach them twice.
    /// </summary>
    private void OnEnable()
    {
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
        SolicitarListaDescuentosSucursal();
    }

    private void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }

    public void SolicitarListaDescuentosSucursal()
    {
        // The loading screen raised here is closed by ApiController's finally block when the fetch
        // ends.
        OnCargaScreen.Raise();
        ApiController.Instance.ObtenerDescuentosActivosPorSucursal(DataManager.Instance.sucursalActual.id);
    }

    public void ActualizarListaDescuentos()
    {
        // This takes DataManager's list itself, not a copy; the filtered list below is a new list.
        DescuentosRegistrados = DataManager.Instance.descuentosSucursal;
        DescuentosActuales = DescuentosRegistrados.Where(d => d.Estado).ToList();
        // Inicializar paginación
        InicializarPaginacion(DescuentosActuales.Count);
        ActualizarPagina();
        PopulatePrecioTotal();
    }

    private void PopulatePrecioTotal()
    {
        TotalActual.text = $"Total Actual : {POS.TOTAL.ToString("N0", CultureInfo.GetCultureInfo("es-ES"))}";
    }

    public void ActualizarPagina()
    {
        // Limpiamos la lista de productos actual
        LimpiarLista();

        // Obtenemos los productos para la página actual
        if (DescuentosActuales.Count == 0)
        {
            // The rows are already cleared, so an empty result leaves only the first child and a
            // message. The page labels keep their old values.
            RespuestaConsulta("0 Descuentos en Productos encontrados.");
            // Returning here also leaves the paging buttons in the state set by the previous
            // render.
            return;
        }

        // Actualizar visibilidad de botones de paginación
        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        int indiceInicio = paginacion.ObtenerIndiceInicio();
        int indiceFinal = paginacion.ObtenerIndiceFinal();

        Debug.Log("Listar Colaboradores");

        for (int i = indiceInicio; i < indiceFinal; i++)
        {
            Descuento descuento = DescuentosActuales[i];
            FilaDescuentoSucursalPOS fila = Instantiate(descuentoPrefab, ColumnTransform);
            // Numbering uses the index in the whole filtered list, so it keeps counting across
            // pages. Row colors alternate by the same index, so i = 0 gets evenColor.
            int pos = i + 1;
            PopularDatosDescuento(pos, fila, descuento);

            // Alternar los colores
            if (i % 2 == 0)
            {
                fila.Background.color = evenColor;
            }
            else
            {
                fila.Background.color = oddColor;
            }
        }

        ActualizarTextoPaginacion();
    }

    private void PopularDatosDescuento(int pos, FilaDescuentoSucursalPOS f, Descuento d)
    {

        decimal precioOriginal = POS.TOTAL;
        // The percentage is truncated to an integer first. With a total of 100000 and 12.5%, 12 is
        // used, the discount is 12000 and the row shows 88.000 in es-ES format, while the
        // Porcentaje text still shows 12.5.
        decimal descuento = precioOriginal * ((decimal)(int)d.PorcentajeDescuento / 100);
        decimal precioConDescuento = precioOriginal - descuento;


        f.Numero.text = pos.ToString();
        f.NombreDescuento.text = $"{d.NombreDescuento}";
        f.Porcentaje.text = $"{d.PorcentajeDescuento}";
        f.PrecioConDescuento.text = precioConDescuento.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.SetIdDescuento(d.Id);
    }

    public void AplicarDescuento(int id)
    {
        // Guardamos el descuento
        descuentoSucursalSeleccionado = DataManager.Instance.ObtenerDescuentoSucursalPorId(id);

        // Validamos si su valor es mayor o igual que 10%
        if (descuentoSucursalSeleccionado.PorcentajeDescuento >= 10)
        {
            // Si es mayor o igual que 10%, solicitamos el modal para adminLogin
            ModalAdmin.Invoke();
            // Nothing is applied yet; the admin flow must call DescuentoValido, which reads the
            // stored selection.
            return;
        }
        //Si no presionamos directamente la funcion en la POS
        POS.AgregarDescuentoAdicional(descuentoSucursalSeleccionado.PorcentajeDescuento);
    }

    public void ValidadDescuentoValorManual()
    {
        decimal value;
        // decimal.TryParse uses the current culture, so the accepted decimal separator depends on
        // the device settings.
        if (decimal.TryParse(DescuentoValor.GetValue(), out value))
        {
            _descuentoValor = value;
            ModalAdminDescuentoValor.Invoke();
        }
        else
        {
            Modal.Raise("El valor ingresado no es un número válido.");
        }
    }
    public void IngresarDescuentoValor()
    {
        POS.AgregarDescuentoExtraEnValor(_descuentoValor);
    }

    public void DescuentoValido()
    {
        //Si no presionamos directamente la funcion en la POS
        POS.AgregarDescuentoAdicional(descuentoSucursalSeleccionado.PorcentajeDescuento);
    }

    public void QuitarDescuento()
    {
        Modal.Raise("Descuentos Removidos.");
        POS.QuitarDescuentoAdicional();
    }

    public void LimpiarLista()
    {
        // Iteramos sobre los objetos hijos del RowHolder y los destruimos
        // Siempre dejaremos al primer objeto
        if (ColumnTransform.childCount > 1)
        {
            // Destroy takes effect only at the end of the frame, so childCount does not shrink
            // during this loop. Rows added right after this call are not removed, and index 0 is
            // always kept.
            for (int j = 1; j < ColumnTransform.childCount; j++)
            {
                Destroy(ColumnTransform.GetChild(j).gameObject);
            }
        }
    }

    public void InicializarPaginacion(int total)
    {
        // Paging restarts at page 1 on every refresh.
        paginacion = new Paginacion(total, elementosPorPagina, 1);
        totalElementosText.text = total.ToString();
    }

    private void ActualizarTextoPaginacion()
    {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }

    /// <summary>
    /// Staying within the first and last page is left to Paginacion; the rows are rebuilt from
    /// scratch each time.
    /// </summary>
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

    public void RespuestaConsulta(string mensaje)
    {
        Debug.Log($"RespuestaConsulta {mensaje}");
        Modal.Raise(mensaje);
    }
}
