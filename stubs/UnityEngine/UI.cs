// Stand-in for the Unity UI package (UnityEngine.UI): widgets as state with their events, no drawing or layout.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        public virtual Color color { get => m_Color; set => m_Color = value; }
    }

    public class Text : Graphic
    {
        [SerializeField] string m_Text = "";
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
    }

    public class Image : Graphic
    {
        [SerializeField] Sprite m_Sprite;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
    }

    public class Selectable : UIBehaviour
    {
        [SerializeField] bool m_Interactable = true;
        public Graphic targetGraphic;
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }

        public virtual bool IsInteractable() => m_Interactable;

        public virtual void Select() => EventSystem.current?.SetSelectedGameObject(gameObject);
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // The event data is ignored, so any pointer button clicks; Unity's Button reacts only
            // to the left button.
            if (IsActive() && IsInteractable()) m_OnClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        [SerializeField] bool m_IsOn;
        [SerializeField] ToggleGroup m_Group;
        public ToggleEvent onValueChanged = new ToggleEvent();

        /// <summary>Setting it sends onValueChanged when it changes; in a group, the last toggle on stays on.</summary>
        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                if (m_Group != null && m_Group.isActiveAndEnabled && IsActive()
                    && (m_IsOn || !m_Group.AnyTogglesOn()))
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this);
                }
                onValueChanged.Invoke(m_IsOn);
            }
        }

        public ToggleGroup group
        {
            get => m_Group;
            set
            {
                m_Group?.UnregisterToggle(this);
                m_Group = value;
                if (value != null && IsActive()) { value.RegisterToggle(this); if (m_IsOn) value.NotifyToggleOn(this); }
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // As in Button, any pointer button flips the toggle here, where Unity reacts only to
            // the left one.
            if (IsActive() && IsInteractable()) isOn = !isOn;
        }

        protected virtual void OnEnable() => m_Group?.RegisterToggle(this);
        protected virtual void OnDisable() => m_Group?.UnregisterToggle(this);
    }

    /// <summary>
    /// There is no allowSwitchOff here; the group always acts as Unity's does with that option at
    /// its default of false.
    /// </summary>
    public class ToggleGroup : UIBehaviour
    {
        readonly List<Toggle> _toggles = new List<Toggle>();

        public void RegisterToggle(Toggle toggle) { if (!_toggles.Contains(toggle)) _toggles.Add(toggle); }
        public void UnregisterToggle(Toggle toggle) => _toggles.Remove(toggle);
        public bool AnyTogglesOn() => _toggles.Any(t => t.isOn);

        /// <summary>Turns every other toggle of the group off.</summary>
        public void NotifyToggleOn(Toggle toggle)
        {
            // A toggle that was never registered is accepted here; Unity throws an
            // ArgumentException for it.
            foreach (Toggle t in _toggles.ToList()) if (t != toggle) t.isOn = false;
        }
    }

    public class InputField : Selectable
    {
        /// <summary>
        /// Unity's LineType also has MultiLineSubmit between these two, so MultiLineNewline is 1
        /// here rather than 2.
        /// </summary>
        public enum LineType { SingleLine, MultiLineNewline }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] string m_Text = "";
        public LineType lineType;
        public OnChangeEvent onValueChanged = new OnChangeEvent();

        /// <summary>Setting the text keeps a single line on one line and sends onValueChanged when it changes.</summary>
        public string text
        {
            get => m_Text;
            set
            {
                string v = value ?? "";
                if (lineType == LineType.SingleLine) v = v.Replace("\n", "").Replace("\r", "");
                if (v == m_Text) return;
                m_Text = v;
                onValueChanged.Invoke(v);
            }
        }

        public void ActivateInputField() => Select();
    }

    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] string m_Text;
            [SerializeField] Sprite m_Image;
            public OptionData() { }
            public OptionData(string text) { m_Text = text; }
            public OptionData(string text, Sprite image) { m_Text = text; m_Image = image; }
            public string text { get => m_Text; set => m_Text = value; }
            public Sprite image { get => m_Image; set => m_Image = value; }
        }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] int m_Value;
        public DropdownEvent onValueChanged = new DropdownEvent();

        public List<OptionData> options { get => m_Options; set => m_Options = value; }

        /// <summary>Setting the value clamps it to the options and sends onValueChanged; with no options it stays.</summary>
        public int value
        {
            get => m_Value;
            set
            {
                if (value == m_Value || m_Options.Count == 0) return;
                m_Value = Mathf.Clamp(value, 0, m_Options.Count - 1);
                onValueChanged.Invoke(m_Value);
            }
        }

        public void AddOptions(List<OptionData> list) => m_Options.AddRange(list);
        public void AddOptions(List<string> list) => AddOptions(list.Select(s => new OptionData(s)).ToList());
        public void ClearOptions() { m_Options.Clear(); m_Value = 0; }
    }

    /// <summary>Only held in a field by the scripts.</summary>
    public class Slider : Selectable { }

    public class Scrollbar : Selectable
    {
        [SerializeField] float m_Value;

        /// <summary>
        /// No onValueChanged is sent on setting; Unity's Scrollbar has and sends that event.
        /// </summary>
        public float value { get => m_Value; set => m_Value = Mathf.Clamp01(value); }
    }

    public class LayoutElement : UIBehaviour
    {
        public float preferredHeight = -1;
    }

    /// <summary>There is no layout pass here: the rectangles keep what the scripts set.</summary>
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }

    public class AspectRatioFitter : UIBehaviour
    {
        public float aspectRatio = 1;
    }

    public class Shadow : UIBehaviour
    {
        public Color effectColor = new Color(0, 0, 0, 0.5f);
    }

    public class Outline : Shadow { }

    public class GraphicRaycaster : UIBehaviour { }
}
