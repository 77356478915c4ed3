using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Lista desplegable con búsqueda. SelectedId es null hasta que se elige una opción.
/// </summary>
public class DropdownControllerWithSearch : MonoBehaviour
{
    public List<DropdownOption> Options = new List<DropdownOption>();
    public int? SelectedId;
    public UnityEvent<int?> OnValueChanged = new UnityEvent<int?>();

    /// <summary>
    /// Las opciones nuevas reemplazan a las anteriores y quitan la selección.
    /// </summary>
    public void SetOptions(List<DropdownOption> options)
    {
        Options = options;
        SelectedId = null;
    }

    public void Seleccionar(int id)
    {
        SelectedId = id;
        OnValueChanged.Invoke(id);
    }

    // Este componente no despliega una lista propia, así que no hay nada que cerrar.
    public void CerrarDropdown()
    {
    }
}
