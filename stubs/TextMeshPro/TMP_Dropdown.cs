// Stand-in for TMPro.TMP_Dropdown (TextMesh Pro is not available here): a list of options, the chosen index and its change event.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public OptionData(string text)
            {
                this.text = text;
            }

            public string text { get; set; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField] private int m_Value;
        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();

        public DropdownEvent onValueChanged { get; } = new DropdownEvent();

        public List<OptionData> options
        {
            get => m_Options;
            set => m_Options = value;
        }

        public int value
        {
            get => m_Value;
            set
            {
                // With no options the value is kept and sent unclamped, whereas TextMesh Pro's
                // dropdown ignores it in play mode.
                if (m_Options.Count > 0)
                {
                    value = Mathf.Clamp(value, 0, m_Options.Count - 1);
                }
                if (m_Value == value)
                {
                    return;
                }
                m_Value = value;
                onValueChanged.Invoke(m_Value);
            }
        }

        public void AddOptions(List<string> options)
        {
            foreach (string option in options)
            {
                m_Options.Add(new OptionData(option));
            }
        }
    }
}
