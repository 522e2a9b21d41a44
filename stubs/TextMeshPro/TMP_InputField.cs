// Stand-in for TMPro.TMP_InputField: a plain stand-in, not Unity's code. No caret or typing: text is set by code.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        [SerializeField] private Graphic m_Placeholder;
        [SerializeField] private string m_Text = "";
        [SerializeField] private int m_CharacterLimit;
        [SerializeField] private SelectionEvent m_OnSelect = new SelectionEvent();

        public string text
        {
            get => m_Text;
            // Setting text here only stores it, cut to the limit; TextMeshPro's input field also
            // raises onValueChanged and updates its shown text.
            set => m_Text = value == null ? "" : m_CharacterLimit > 0 && value.Length > m_CharacterLimit ? value.Substring(0, m_CharacterLimit) : value;
        }

        public int characterLimit => m_CharacterLimit;

        public Graphic placeholder
        {
            get => m_Placeholder;
            set => m_Placeholder = value;
        }

        public SelectionEvent onSelect => m_OnSelect;

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            m_OnSelect.Invoke(m_Text);
        }

        [Serializable]
        public class SelectionEvent : UnityEvent<string>
        {
        }
    }
}
