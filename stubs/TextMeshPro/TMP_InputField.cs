// Stand-in for TMPro.TMP_InputField (TextMesh Pro is not available here): an editable text with change and submit events.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [SerializeField] private string m_Text = "";

        public SubmitEvent onSubmit { get; } = new SubmitEvent();
        public OnChangeEvent onValueChanged { get; } = new OnChangeEvent();

        public string text
        {
            get => m_Text;
            set
            {
                // Unlike TextMesh Pro's input field, no character limit is applied to the text
                // set.
                value ??= "";
                if (m_Text == value)
                {
                    return;
                }
                m_Text = value;
                onValueChanged.Invoke(m_Text);
            }
        }
    }
}
