/*
 * Lets the user create a service category or rename an existing one. On enable the dropdown is
 * filled from DataManager's service types and listens for selection changes, which copy the chosen
 * category's name into the edit field. Two panels switch between the create and modify forms. Each
 * form's validator builds a fresh request and a warning list. Both submit actions send the request
 * through ApiController.AltaTipoServicio, and only the modify path sets an Id.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
public class VistaCategoriaServicios : MonoBehaviour
{

    private AltaModificarTipoServicioViewModel AltaCatServicio = new AltaModificarTipoServicioViewModel();

    [SerializeField] DropdownControllerWithSearch CategoriaDropdown;

    [SerializeField] Campo NombreModificaCategoria_field;
    [SerializeField] Campo NombreCategoriaNueva_field;

    [SerializeField] private Campo[] Campos;
    [SerializeField] private TMP_Text OutConsultaText;

    public GameEventStringSO Modal;
    private string warning;

    public GameObject ModificarCategoriaServicoPanel;
    public GameObject CrearCategoriaServicioPanel;

    private void OnEnable()
    {
        PopulateDropdownTipoServicio();
        LimpiarFormulario();
        // The listener is attached after SetOptions, so any change event raised while the options
        // load does not reach the handler.
        CategoriaDropdown.OnValueChanged.AddListener(OnCategoriaDropdownValueChanged);
    }
    private void OnDisable()
    {
        CategoriaDropdown.OnValueChanged.RemoveListener(OnCategoriaDropdownValueChanged);
    }
    public void LimpiarFormulario()
    {
        foreach (Campo campo in Campos)
        {
            campo.LimpiarInput();
        }
    }

    private void PopulateDropdownTipoServicio()
    {
        List<DropdownOption> options = new List<DropdownOption>();

        var tiposServicios = DataManager.Instance.tiposServicios;

        // A null or empty list shows a message, and the dropdown still receives the option list
        // built below, possibly empty.
        if(tiposServicios == null || tiposServicios.Count <= 0)
        {
           OutConsultaText.text = "No hay Categorias disponibles";
        }
        else
        {
            OutConsultaText.text = "";
        }

        if (tiposServicios != null)
        {
            foreach (var item in tiposServicios)
            {
                // Each option pairs the category name with its Id, and the change handler looks
                // categories up by that Id.
                DropdownOption opcion = new DropdownOption(item.TipoServicioNombre, item.Id);
                options.Add(opcion);
            }
        }

        CategoriaDropdown.SetOptions(options);
    }

    /// <summary>
    /// A cleared selection, or an Id not found in the list, empties the name field instead of
    /// leaving the last name.
    /// </summary>
    private void OnCategoriaDropdownValueChanged(int? selectedId)
    {
        if (selectedId.HasValue)
        {
            TipoServicio categoriaServicio = DataManager.Instance.tiposServicios.Find(m => m.Id == selectedId);

            if (categoriaServicio != null)
            {
                NombreModificaCategoria_field.SetInput(categoriaServicio.TipoServicioNombre);
            }
            else
            {
                NombreModificaCategoria_field.SetInput("");
            }
        }
        else
        {
            NombreModificaCategoria_field.SetInput("");
        }
    }

    public void FormularioAltaCategoriaServicio()
    {
        // The dropdown is closed and the target field cleared before the panels are swapped.
        CategoriaDropdown.CerrarDropdown();
        NombreCategoriaNueva_field.LimpiarInput();
        ModificarCategoriaServicoPanel.SetActive(false);
        CrearCategoriaServicioPanel.SetActive(true);
    }

    public void FormularioModificarCategoriaServicio()
    {
        CategoriaDropdown.CerrarDropdown();
        NombreModificaCategoria_field.LimpiarInput();
        CrearCategoriaServicioPanel.SetActive(false);
        ModificarCategoriaServicoPanel.SetActive(true);
    }

    public void AgregarCatServicio()
    {
        if (ValidarAltaCategoriaServicio())
        {
            ApiController.Instance.AltaTipoServicio(AltaCatServicio);
        }
        else
        {
            // Each failing check ends in a comma, which is replaced by the closing period.
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
        }
    }

    private bool ValidarAltaCategoriaServicio()
    {
        bool isValid = true;
        // A new request each time keeps an Id or name from an earlier modify attempt out of a new
        // category.
        AltaCatServicio = new AltaModificarTipoServicioViewModel();
        warning = "Revisar los siguientes valores : ";
        string Nombre = NombreCategoriaNueva_field.GetInput();

        AltaCatServicio.Id = null;

        if (Nombre != "")
        {
            AltaCatServicio.TipoServicioNombre = Nombre;
        }
        else
        {
            warning = warning + " Nombre Categoria,";
            isValid = false;
        }

        return isValid;
    }
    private bool ValidarModificarCategoria()
    {
        bool isValid = true;
        AltaCatServicio = new AltaModificarTipoServicioViewModel();
        warning = "Revisar los siguientes valores : ";
        string NombreNuevo = NombreModificaCategoria_field.GetInput();

        AltaCatServicio.Id = null ;

        // An Id of -1 is treated the same as no selection.
        if (CategoriaDropdown.SelectedId == null || CategoriaDropdown.SelectedId == -1)
        {
            warning = warning + " Debe seleccionar la Categoria a modificar,";
            isValid = false;
        }
        else
        {
            AltaCatServicio.Id = CategoriaDropdown.SelectedId.Value;
        }

        if (NombreNuevo != "")
        {
            AltaCatServicio.TipoServicioNombre = NombreNuevo;
        }
        else
        {
            warning = warning + " Nombre Categoria,";
            isValid = false;
        }

        return isValid;
    }

    public void ModificarCatServicio()
    {
        if (ValidarModificarCategoria())
        {
            // The modify path uses the same API call as creation, and the Id set above is what it
            // carries in addition.
            ApiController.Instance.AltaTipoServicio(AltaCatServicio);
        }
        else
        {
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
        }
    }
}
