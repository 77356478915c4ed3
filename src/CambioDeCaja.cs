/*
 * Lets the user pick a cash register from those DataManager has loaded, then assigns it and raises
 * a success event. The dropdown is rebuilt from DataManager.Instance.cajasConsultadas on every
 * enable. A missing choice builds a warning that is shown in the modal and then cleared.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CambioDeCaja : MonoBehaviour
{
    [SerializeField]
    DropdownControllerWithSearch CajasDropdown;
    [SerializeField]
    GameEventSO CambioDeCajaExitoso;
    [SerializeField]
    TMPro.TMP_Text OutText;

    public GameEventStringSO Modal;
    private void OnEnable()
    {
        PopulateDropdownCajas();
        OutText.text = "";
    }

    public void PopulateDropdownCajas()
    {
        List<DropdownOption> CajasDropOptions = new List<DropdownOption>    ();
        foreach (Caja c in DataManager.Instance.cajasConsultadas) 
        {
            DropdownOption cajaOption = new DropdownOption(c.NombreCaja, c.Id);
            CajasDropOptions.Add(cajaOption);
        }
        CajasDropdown.SetOptions(CajasDropOptions);
    }

    string warning = "";
    private bool ValidarCambioDeCaja()
    {
        bool rta = true;
        // A null or -1 SelectedId means nothing is chosen, and either one blocks the change.
        if (CajasDropdown.SelectedId == null || CajasDropdown.SelectedId == -1)
        {
            warning += "Debe seleccionar una Caja para operar.";
            rta = false;
        }
        return rta;
    }
    public void CambiarCaja()
    {
        if (ValidarCambioDeCaja())
        {
            DataManager.Instance.AsignarCaja(CajasDropdown.SelectedId.Value);
            CambioDeCajaExitoso.Raise();
        }
        else
        {
            // The last character is replaced by a period, so "...para operar." keeps the same
            // text. The buffer is cleared after display so messages do not pile up across
            // attempts.
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
            warning = "";
        }
    }
}
