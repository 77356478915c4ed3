using TMPro;
using UnityEngine;

/// <summary>
/// Campo de formulario sobre un TMP_InputField.
/// </summary>
public class Campo : MonoBehaviour
{
    public TMP_InputField InputField;

    public string GetInput()
    {
        return InputField.text;
    }

    /// <summary>
    /// El texto sin espacios a los lados, listo para decimal.Parse o para compararlo con "".
    /// </summary>
    public string GetValue()
    {
        return InputField.text.Trim();
    }

    public void SetInput(string _text)
    {
        InputField.text = _text;
    }

    public void LimpiarInput()
    {
        InputField.text = "";
    }
}
