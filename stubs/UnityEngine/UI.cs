// Stand-in for Unity's UI and event system: only the members the scripts and the host call.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        WorldSpace = 2
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is dropped and no pointer data is kept. In Unity, these
        /// objects carry the event system, pointer position and pressed object.
        /// </summary>
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem)
            : base(eventSystem)
        {
        }
    }

    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        private void OnEnable()
        {
            current = this;
        }

        private void OnDisable()
        {
            if (current == this)
            {
                current = null;
            }
        }
    }

    public abstract class BaseInputModule : UIBehaviour
    {
    }

    public class StandaloneInputModule : BaseInputModule
    {
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        private Color graphicColor = Color.white;

        public virtual Color color
        {
            get => graphicColor;
            set => graphicColor = value;
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        private string content = "";

        public virtual string text
        {
            get => content;
            set => content = value ?? "";
        }
    }

    public class Image : MaskableGraphic
    {
        private float fill = 1f;
        public Sprite sprite;

        public float fillAmount
        {
            get => fill;
            set => fill = Mathf.Clamp01(value);
        }
    }

    public class RawImage : MaskableGraphic
    {
    }

    public class Selectable : UIBehaviour
    {
        private bool isInteractable = true;

        public bool interactable
        {
            get => isInteractable;
            set => isInteractable = value;
        }

        public virtual bool IsInteractable()
        {
            return isInteractable;
        }
    }

    public class Button : Selectable
    {
        /// <summary>
        /// Nothing here raises this event from a click, unlike Unity's Button, which invokes it
        /// when the pointer clicks the button.
        /// </summary>
        public UnityEvent onClick = new UnityEvent();
    }

    public class Slider : Selectable
    {
        private float min;
        private float max = 1f;
        private float current;

        public float minValue
        {
            get => min;
            set
            {
                min = value;
                current = ClampValue(current);
            }
        }

        public float maxValue
        {
            get => max;
            set
            {
                max = value;
                current = ClampValue(current);
            }
        }

        /// <summary>
        /// Clamps like Unity, but this stub has no onValueChanged event and no whole-number
        /// rounding, both of which Unity's Slider applies when the value is set.
        /// </summary>
        public float value
        {
            get => current;
            set => current = ClampValue(value);
        }

        private float ClampValue(float v)
        {
            return Mathf.Clamp(v, min, max);
        }
    }

    public class InputField : Selectable
    {
        private string content = "";
        public Text textComponent;
        public UnityEvent<string> onValueChanged = new UnityEvent<string>();

        public string text
        {
            get => content;
            set
            {
                string next = value ?? "";
                if (next == content)
                {
                    return;
                }
                content = next;
                if (textComponent)
                {
                    textComponent.text = content;
                }
                onValueChanged.Invoke(content);
            }
        }
    }
}
