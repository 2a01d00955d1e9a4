// Stand-in for TextMeshPro: text components and the input field, holding their text and
// raising their events. Nothing is drawn.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{

    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, Strikethrough = 64 }

    public class TMP_Text : MaskableGraphic
    {
        string value = "";

        public virtual string text
        {
            get { return value; }
            set { this.value = value ?? ""; }
        }

        public float fontSize { get; set; } = 36f;
        public FontStyles fontStyle { get; set; }
        public float alpha { get { return color.a; } set { color = new Color(color.r, color.g, color.b, value); } }

        public void SetText(string sourceText)
        {
            text = sourceText;
        }

    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        public class SubmitEvent : UnityEvent<string>
        {
        }

        public class SelectionEvent : UnityEvent<string>
        {
        }

        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }

        public enum InputType { Standard, AutoCorrect, Password }

        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }

        string value = "";

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public SelectionEvent onSelect { get; set; } = new SelectionEvent();
        public ContentType contentType { get; set; }
        public int characterLimit { get; set; }
        public TMP_Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public int caretPosition { get; set; }

        public string text
        {
            get { return value; }
            // Unlike TMP_InputField, which trims text to characterLimit and checks it against
            // contentType, this stub stores the text as given.
            set
            {
                string v = value ?? "";
                if (v == this.value)
                    return;
                this.value = v;
                if (textComponent != null)
                    textComponent.text = v;
                onValueChanged.Invoke(v);
            }
        }

        public void SetTextWithoutNotify(string input)
        {
            value = input ?? "";
            if (textComponent != null)
                textComponent.text = value;
        }

        /// <summary>
        /// Empty in this stub; in TextMeshPro it gives the field focus and shows the caret.
        /// </summary>
        public void ActivateInputField()
        {
        }

        public void DeactivateInputField(bool clearSelection = false)
        {
        }

        public override void Select()
        {
            base.Select();
            onSelect.Invoke(value);
        }

    }

    public class TMP_Dropdown : Selectable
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
            // Unlike TMP_Dropdown, which clamps the index to the options, this stub stores any
            // value, even one past the end of options.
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
