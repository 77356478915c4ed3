// Stand-in for the Unity engine's API: UnityEngine.UI widgets (Button, Image).
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public UnityEvent onClick = new UnityEvent();
        public bool interactable = true;
    }

    public class Image : MonoBehaviour
    {
        public Color color = new Color(1f, 1f, 1f);
    }
}
