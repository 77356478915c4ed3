/*
 * Lets the user choose a plaza, then a branch within it. It assigns that branch, asks
 * ApiController for the branch's cash registers, clears the current register and raises a success
 * event. Plazas are loaded into the first dropdown on enable. The branch dropdown is filled only
 * when the plaza selection changes to a non-null id.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CambioDeSucursal : MonoBehaviour
{
    [SerializeField]
    DropdownControllerWithSearch SucursalDropdown;
    [SerializeField] DropdownControllerWithSearch PlazasDropdown;
    [SerializeField]
    GameEventSO CambioDeSucursalExitoso;

    public GameEventStringSO Modal;

    private void OnEnable()
    {
       PopulateDropdownPlazas();
       // Added on enable and removed on disable, so the handler is never attached twice.
       PlazasDropdown.OnValueChanged.AddListener(OnPlazaDropdownValueChanged);
       OutText.text = "";
    }

    private void OnDisable()
    {
        PlazasDropdown.OnValueChanged.RemoveListener(OnPlazaDropdownValueChanged);
    }



    public void CambiarSucursal()
    {
        if (ValidarCambioDeSucursal())
        {
            // AsignarSucursal must come first, because the next call reads sucursalActual.id to
            // choose which registers to request.
            DataManager.Instance.AsignarSucursal(SucursalDropdown.SelectedId.Value);
            ApiController.Instance.TraerCajasPorSucursal(DataManager.Instance.sucursalActual.id);
            DataManager.Instance.ResetearCaja();
            CambioDeSucursalExitoso.Raise();
        }
        else
        {
            // The trailing period is replaced by a period, so the text stays the same, and the
            // buffer is cleared after display.
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
            warning = "";
        }
    }

    string warning = "";
    private bool ValidarCambioDeSucursal()
    {
        bool rta = true;
        if (SucursalDropdown.SelectedId == null || SucursalDropdown.SelectedId == -1)
        {
            warning += "Debe seleccionar una Sucursal para operar.";
            rta = false;
        }
        return rta;
    }
    public void PopulateDropdownPlazas()
    {
        List<DropdownOption> PlazaDropOptions = new List<DropdownOption>();
        foreach (Plaza p in DataManager.Instance.Plazas)
        {
            DropdownOption plazaOption = new DropdownOption(p.NombrePlaza, p.Id);
            PlazaDropOptions.Add(plazaOption);
        }
        PlazasDropdown.SetOptions(PlazaDropOptions);
    }

    [SerializeField]
    TMPro.TMP_Text OutText;

    public void PopulateDropdownSucursales()
    {
        List<DropdownOption> SucursalDropOptions = new List<DropdownOption>();
        // Requires a selected plaza, since .Value on a null SelectedId throws; the value-changed
        // handler calls this only after checking for null.
        int selectedPlazaId = PlazasDropdown.SelectedId.Value;
        var sucursales = DataManager.Instance.ObtenerSucursalesPorPlaza(selectedPlazaId);

        // An empty result shows this message and sets an empty option list, which clears the
        // previous plaza's branches.
        if (sucursales == null || sucursales.Count == 0)
        {
            OutText.text = "No hay sucursales disponibles para la plaza seleccionada";
        }
        else
        OutText.text = "";
        

        foreach (Sucursal s in sucursales)
        {
            DropdownOption SucursalOption = new DropdownOption(s.Nombre, s.id);
            SucursalDropOptions.Add(SucursalOption);
        }
       
        SucursalDropdown.SetOptions(SucursalDropOptions);   
    }

    private void OnPlazaDropdownValueChanged(int? selectedId)
    {
        if (selectedId != null) // Verificar si selectedId no es null antes de llamar a PopulateDropdownSucursales()
        {
            PopulateDropdownSucursales();
        }
    }
}
