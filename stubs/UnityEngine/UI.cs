// Stand-in for UnityEngine.UI: the components hold their state and raise their events when
// the device stand-in presses a button, flips a toggle or types into a field. Nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
    }

    public class BaseEventData
    {
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem)
        {
        }

        public Vector2 position;
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject(GameObject selected)
        {
            currentSelectedGameObject = selected;
        }

        // Nothing is laid out on a screen here, so a screen point hits no UI.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
        }

        void OnEnable()
        {
            current = this;
        }
    }

    public class StandaloneInputModule : UIBehaviour
    {
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public Material material { get; set; }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

    }

    public class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
        public int fontSize { get; set; } = 14;
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }

        public Sprite sprite { get; set; }
        public Type type { get; set; }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
        public Color pressedColor;
        public Color selectedColor;
        public Color disabledColor;
        public float colorMultiplier;
        public float fadeDuration;

        public static ColorBlock defaultColorBlock
        {
            get { return new ColorBlock { normalColor = Color.white, highlightedColor = Color.white, pressedColor = Color.gray, selectedColor = Color.white, disabledColor = Color.gray, colorMultiplier = 1f, fadeDuration = 0.1f }; }
        }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        public Graphic targetGraphic { get; set; }
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public Image image { get { return targetGraphic as Image; } set { targetGraphic = value; } }

        public virtual void Select()
        {
            EventSystem.current?.SetSelectedGameObject(gameObject);
        }

        public bool IsInteractable()
        {
            // Only the interactable flag and the enabled state count here; Unity also gives false
            // when an enclosing CanvasGroup disallows interaction.
            return interactable && isActiveAndEnabled;
        }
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
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        bool on;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
        public Graphic graphic { get; set; }

        public bool isOn
        {
            get { return on; }
            set
            {
                if (on == value)
                    return;
                on = value;
                onValueChanged.Invoke(value);
            }
        }

    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        float current;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        /// <summary>
        /// Changing minValue or maxValue leaves the current value unclamped here, while Unity
        /// clamps the value again when either bound changes.
        /// </summary>
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
        public bool wholeNumbers { get; set; }

        public float value
        {
            get { return current; }
            set
            {
                float v = Mathf.Clamp(wholeNumbers ? Mathf.Round(value) : value, minValue, maxValue);
                if (v == current)
                    return;
                current = v;
                onValueChanged.Invoke(v);
            }
        }

        public float normalizedValue
        {
            get { return Mathf.InverseLerp(minValue, maxValue, current); }
            set { this.value = Mathf.Lerp(minValue, maxValue, value); }
        }

    }

    public class InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        public class SubmitEvent : UnityEvent<string>
        {
        }

        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }

        string value = "";

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public ContentType contentType { get; set; }
        public int characterLimit { get; set; }
        public Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public int caretPosition { get; set; }

        public string text
        {
            get { return value; }
            // Neither characterLimit nor contentType is applied to the new text here, though Unity
            // truncates and validates it in this setter.
            set
            {
                string v = value ?? "";
                if (v == this.value)
                    return;
                this.value = v;
                onValueChanged.Invoke(v);
            }
        }

        public void SetTextWithoutNotify(string input)
        {
            value = input ?? "";
        }

        /// <summary>
        /// Empty here; in Unity this focuses the field so that it takes typing.
        /// </summary>
        public void ActivateInputField()
        {
        }

        /// <summary>
        /// Empty here; in Unity this ends editing of the field.
        /// </summary>
        public void DeactivateInputField()
        {
        }
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public OptionData()
            {
            }

            public OptionData(string text)
            {
                this.text = text;
            }

            public string text { get; set; }
        }

        public class DropdownEvent : UnityEvent<int>
        {
        }

        int current;

        public List<OptionData> options { get; set; } = new List<OptionData>();
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        public int value
        {
            get { return current; }
            // The new value is not clamped to the range of options here, whereas Unity clamps it
            // to the indices of the options list.
            set
            {
                if (value == current)
                    return;
                current = value;
                onValueChanged.Invoke(value);
            }
        }

        public void AddOptions(List<string> texts)
        {
            foreach (string t in texts)
                options.Add(new OptionData(t));
        }

        public void ClearOptions()
        {
            options.Clear();
            current = 0;
        }
    }
}

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Canvas : Behaviour
    {
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
    }
}
