// Stand-in for Unity's UI (UnityEngine.UI), UnityEvent (UnityEngine.Events) and the pointer
// interfaces (UnityEngine.EventSystems). The widgets keep their state and draw nothing; only
// Button.onClick calls listeners. The scene's other bindings are the scripts' On… handlers,
// which the host calls itself.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray()) call();
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
    }

    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IEndDragHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public Material material { get; set; } = new Material(null);
        public RectTransform rectTransform { get { return (RectTransform)transform; } }
    }

    public class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
        public bool preserveAspect { get; set; }
        public float alphaHitTestMinimumThreshold { get; set; }
    }

    public class Text : MaskableGraphic
    {
        public string text { get; set; } = "";
    }

    public struct ColorBlock
    {
        public Color normalColor;
    }

    public class Selectable : MonoBehaviour
    {
        public ColorBlock colors { get; set; } = new ColorBlock { normalColor = Color.white };
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        /// <summary>
        /// Setting isOn calls no listeners here, so it does the same as SetIsOnWithoutNotify; in
        /// Unity, setting isOn fires onValueChanged.
        /// </summary>
        public bool isOn { get; set; }

        public void SetIsOnWithoutNotify(bool value)
        {
            isOn = value;
        }
    }

    public class Slider : Selectable
    {
        /// <summary>
        /// Stored as given: Unity clamps a slider's value to its minValue..maxValue range and fires
        /// onValueChanged, and this stub does neither.
        /// </summary>
        public float value { get; set; }

        public void SetValueWithoutNotify(float input)
        {
            value = input;
        }
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public string text { get; set; }

            public OptionData(string text)
            {
                this.text = text;
            }
        }

        public int value { get; set; }
        public List<OptionData> options { get; set; } = new List<OptionData>();

        public void SetValueWithoutNotify(int input)
        {
            value = input;
        }
    }

    public class InputField : Selectable
    {
        public string text { get; set; } = "";

        public void SetTextWithoutNotify(string input)
        {
            text = input;
        }
    }
}
