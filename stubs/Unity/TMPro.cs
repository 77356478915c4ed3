// Stand-in for the Unity engine's API: TextMeshPro widgets (TMP_Text, TMP_InputField).
using UnityEngine;
using UnityEngine.Events;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        public string text { get; set; } = "";
    }

    public class TMP_InputField : MonoBehaviour
    {
        string texto = "";
        public UnityEvent<string> onValueChanged = new UnityEvent<string>();
        public bool readOnly;

        public string text
        {
            get => texto;
            set
            {
                value = value ?? "";
                if (value == texto) return;
                texto = value;
                onValueChanged.Invoke(value);
            }
        }
    }
}
