// Stand-in for TextMesh Pro's UI text, input field and dropdown: state and change events, no drawing.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : Graphic
    {
        [SerializeField] private string m_text = "";

        public virtual string text
        {
            get => m_text;
            set => m_text = value;
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        public enum ContentType
        {
            Standard,
            Password
        }

        public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] private string m_Text = "";

        public OnChangeEvent onValueChanged = new OnChangeEvent();

        public ContentType contentType { get; set; }

        public bool richText { get; set; } = true;

        /// <summary>Setting a different text calls onValueChanged, as typing does.</summary>
        public string text
        {
            get => m_Text;
            set
            {
                string text = value ?? "";
                if (m_Text == text) return;
                m_Text = text;
                onValueChanged.Invoke(text);
            }
        }
    }

    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public OptionData(string text) { this.text = text; }

            public string text { get; set; }
        }

        public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private int m_Value;

        public DropdownEvent onValueChanged = new DropdownEvent();

        public List<OptionData> options
        {
            get => m_Options;
            set => m_Options = value;
        }

        /// <summary>Clamped to the options; a change calls onValueChanged, as picking an option does.</summary>
        public int value
        {
            get => m_Value;
            set
            {
                int clamped = Mathf.Clamp(value, 0, Mathf.Max(0, m_Options.Count - 1));
                if (m_Value == clamped) return;
                m_Value = clamped;
                onValueChanged.Invoke(clamped);
            }
        }

        /// <summary>
        /// Does nothing, while TextMesh Pro updates the caption to show the option at value.
        /// </summary>
        public void RefreshShownValue() { }
    }
}
