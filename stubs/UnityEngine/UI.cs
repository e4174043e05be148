// Stand-in for the engine's UI parts (UnityEngine.UI, UnityEngine.Events, TMPro): state, listeners and
// the shown text, which the start prints when it changes.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        readonly List<UnityAction> m_calls = new List<UnityAction>();
        /// <summary>
        /// This stub has no RemoveListener or RemoveAllListeners, which Unity's UnityEvent
        /// provides.
        /// </summary>
        public void AddListener(UnityAction call) => m_calls.Add(call);
        public void Invoke() { foreach (UnityAction c in m_calls.ToArray()) c(); }
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> m_calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => m_calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => m_calls.Remove(call);
        public void Invoke(T0 arg) { foreach (UnityAction<T0> c in m_calls.ToArray()) c(arg); }
    }
}

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
        public float scaleFactor { get; set; } = 1f;
    }

    public class CanvasGroup : Behaviour
    {
        [SerializeField] internal float m_alpha = 1f;
        public float alpha { get { return m_alpha; } set { m_alpha = Mathf.Clamp01(value); } }
        public bool interactable { get; set; } = true;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        [SerializeField] internal Color m_color = Color.white;
        public virtual Color color { get { return m_color; } set { m_color = value; } }
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        [SerializeField] internal Sprite m_sprite;
        [SerializeField] internal float m_fillAmount = 1f;
        public Sprite sprite { get { return m_sprite; } set { m_sprite = value; } }
        public float fillAmount { get { return m_fillAmount; } set { m_fillAmount = Mathf.Clamp01(value); } }
        public Type type { get; set; }
        public FillMethod fillMethod { get; set; }
    }

    public class Selectable : Behaviour
    {
        public bool interactable { get; set; } = true;
        public Graphic targetGraphic { get; set; }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    /// <summary>A slider's value kept within its range; a change fires onValueChanged.</summary>
    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        [SerializeField] internal float m_value;
        [SerializeField] internal float m_minValue;
        [SerializeField] internal float m_maxValue = 1f;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        /// <summary>
        /// Unlike Unity's Slider, changing minValue or maxValue here does not clamp the current
        /// value again and does not fire onValueChanged.
        /// </summary>
        public float minValue { get { return m_minValue; } set { m_minValue = value; } }
        public float maxValue { get { return m_maxValue; } set { m_maxValue = value; } }
        public bool wholeNumbers { get; set; }
        public float value
        {
            get { return m_value; }
            set
            {
                float v = Mathf.Clamp(value, m_minValue, m_maxValue);
                if (wholeNumbers) v = Mathf.Round(v);
                if (v == m_value) return;
                m_value = v;
                onValueChanged.Invoke(v);
            }
        }
        /// <summary>
        /// Unlike Unity, this ignores wholeNumbers, so a fractional value is not rounded. Like
        /// Unity, it fires no event.
        /// </summary>
        public void SetValueWithoutNotify(float v) => m_value = Mathf.Clamp(v, m_minValue, m_maxValue);
    }

    public class CanvasScaler : Behaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
        public float matchWidthOrHeight { get; set; }
        public float scaleFactor { get; set; } = 1f;
    }

}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.UI;

    public enum TextAlignmentOptions { Left = 513, Center = 514, Right = 516 }

    public class TMP_Text : MaskableGraphic
    {
        [SerializeField] internal string m_text = "";
        /// <summary>The shown text; each change is printed as <c>NAME: text</c>.</summary>
        public string text
        {
            get { return m_text; }
            set
            {
                value ??= "";
                if (value == m_text) return;
                m_text = value;
                Runtime.Output(name + ": " + value);
            }
        }
        public float fontSize { get; set; } = 36f;
        public float alpha { get { return color.a; } set { Color c = color; c.a = value; color = c; } }
        public TextAlignmentOptions alignment { get; set; }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
