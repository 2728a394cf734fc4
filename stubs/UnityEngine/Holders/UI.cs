// Stand-in for the Unity UI package (Canvas, UnityEngine.UI Text/RawImage/Button, UnityEngine.EventSystems): components that keep their values; nothing is drawn.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    /// <summary>
    /// A UI element's anchors. Kept as a component beside the element's transform (the core's GameObject always has a
    /// plain Transform), made on first use as the engine guarantees every UI element one.
    /// </summary>
    public class RectTransform : Component
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
    }

    public sealed class Canvas : Behaviour
    {
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
    }

    /// <summary>Routes pointer and key input to UI elements; there are none to route to here.</summary>
    public class EventSystem : UIBehaviour
    {
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);

        public RectTransform rectTransform
        {
            get
            {
                RectTransform rt = GetComponent<RectTransform>();
                return rt != null ? rt : gameObject.AddComponent<RectTransform>();
            }
        }
    }

    public class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        public string text { get; set; } = "";
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public class Selectable : UIBehaviour
    {
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }
}
