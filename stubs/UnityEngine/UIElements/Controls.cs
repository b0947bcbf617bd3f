// Stand-in for UnityEngine.UIElements (Unity UI Toolkit): controls (Label, Button, fields, sliders, dropdowns, scroll views) holding their text and values.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine.UIElements
{
    public enum ScrollViewMode { Vertical, Horizontal, VerticalAndHorizontal }
    public enum ScrollerVisibility { Auto, AlwaysVisible, Hidden }

    public class TextElement : VisualElement
    {
        public virtual string text { get; set; } = "";
        public bool enableRichText { get; set; } = true;
    }

    public class Label : TextElement
    {
        public Label() { }
        public Label(string text) { this.text = text; }
    }

    public class Button : TextElement
    {
        public event Action clicked;

        public Button() { focusable = true; }
        public Button(Action clickEvent) : this() { clicked += clickEvent; }

        internal bool hasClicked => clicked != null;

        // A click reaching the button fires clicked, as Unity's Clickable does on pointer up.
        internal override void defaultAction(EventBase evt)
        {
            if (!(evt is MouseUpEvent) || clicked == null || !enabledInHierarchy) return;
            try { clicked(); }
            catch (Exception ex) { Debug.LogException(ex); }
        }
    }

    public interface INotifyValueChanged<T>
    {
        T value { get; set; }
        void SetValueWithoutNotify(T newValue);
    }

    public static class INotifyValueChangedExtensions
    {
        public static bool RegisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            if (!(control is CallbackEventHandler handler)) return false;
            handler.RegisterCallback(callback);
            return true;
        }
    }

    // What the player's UI helper needs from any field, whatever its value type.
    interface IStandInField
    {
        string fieldLabel { get; }
        string valueText { get; }
        bool setFromText(string text);
    }

    public abstract class BaseField<TValueType> : VisualElement, INotifyValueChanged<TValueType>, IStandInField
    {
        TValueType rawValue;

        protected BaseField(string label) { this.label = label; focusable = true; }

        public string label { get; set; }

        // Setting a different value fires ChangeEvent<T> (inside a panel, as in Unity); the same value fires nothing.
        public virtual TValueType value
        {
            get => rawValue;
            set
            {
                TValueType previous = rawValue;
                SetValueWithoutNotify(value);
                if (EqualityComparer<TValueType>.Default.Equals(previous, rawValue)) return;
                EventDispatch.send(this, ChangeEvent<TValueType>.GetPooled(previous, rawValue));
            }
        }

        public virtual void SetValueWithoutNotify(TValueType newValue) { rawValue = newValue; }

        internal abstract bool tryParse(string text, out TValueType v);
        string IStandInField.fieldLabel => label;
        string IStandInField.valueText => rawValue is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : rawValue is bool b ? (b ? "true" : "false") : rawValue?.ToString() ?? "";
        bool IStandInField.setFromText(string text)
        {
            if (!tryParse(text, out TValueType v)) return false;
            value = v;
            return true;
        }
    }

    public class TextField : BaseField<string>
    {
        public TextField() : base(null) { SetValueWithoutNotify(""); }
        internal override bool tryParse(string text, out string v) { v = text; return true; }
    }

    public class IntegerField : BaseField<int>
    {
        public IntegerField() : base(null) { }
        internal override bool tryParse(string text, out int v) => int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out v);
    }

    public abstract class BaseBoolField : BaseField<bool>
    {
        protected BaseBoolField(string label) : base(label) { }
        public string text { get; set; }
        internal override bool tryParse(string text, out bool v) => bool.TryParse(text, out v);

        // A click reaching the toggle flips its value (and so fires its change callbacks).
        internal override void defaultAction(EventBase evt)
        {
            if (evt is MouseUpEvent && enabledInHierarchy) value = !value;
        }
    }

    public class Toggle : BaseBoolField
    {
        public Toggle() : base(null) { }
    }

    public abstract class BaseSlider<TValueType> : BaseField<TValueType> where TValueType : IComparable<TValueType>
    {
        protected BaseSlider(string label) : base(label) { }
        public TValueType lowValue { get; set; }
        public TValueType highValue { get; set; }

        // The value stays within [lowValue, highValue], as Unity's slider clamps it.
        public override void SetValueWithoutNotify(TValueType newValue)
        {
            TValueType lo = lowValue, hi = highValue;
            if (lo.CompareTo(hi) > 0) (lo, hi) = (hi, lo);
            if (newValue.CompareTo(lo) < 0) newValue = lo;
            else if (newValue.CompareTo(hi) > 0) newValue = hi;
            base.SetValueWithoutNotify(newValue);
        }
    }

    public class Slider : BaseSlider<float>
    {
        public Slider() : base(null) { lowValue = 0f; highValue = 10f; }
        internal override bool tryParse(string text, out float v) => float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out v);
    }

    public abstract class BasePopupField<TValueType, TValueChoice> : BaseField<TValueType>
    {
        protected BasePopupField(string label) : base(label) { }
        public virtual List<TValueChoice> choices { get; set; } = new List<TValueChoice>();
    }

    public class PopupField<T> : BasePopupField<T, T>
    {
        int selectedIndex = -1;

        public PopupField() : base(null) { }

        public int index
        {
            get => selectedIndex;
            set
            {
                if (value == selectedIndex) return;
                selectedIndex = value;
                this.value = value >= 0 && value < choices.Count ? choices[value] : default;
            }
        }

        public override void SetValueWithoutNotify(T newValue)
        {
            base.SetValueWithoutNotify(newValue);
            if (selectedIndex < 0 || selectedIndex >= choices.Count || !EqualityComparer<T>.Default.Equals(choices[selectedIndex], newValue))
                selectedIndex = choices.IndexOf(newValue);
        }

        internal override bool tryParse(string text, out T v)
        {
            foreach (T c in choices)
                if (string.Equals(c?.ToString(), text, StringComparison.Ordinal)) { v = c; return true; }
            v = default;
            return false;
        }
    }

    public class DropdownField : PopupField<string>
    {
        public DropdownField() { }
    }

    public class Scroller : VisualElement
    {
        float current;
        public event Action<float> valueChanged;
        public float highValue { get; set; }
        /// <summary>
        /// Unity's Scroller passes its value to a slider that keeps it between lowValue and
        /// highValue, but here any value is kept as given and highValue is only stored.
        /// </summary>
        public float value
        {
            get => current;
            set
            {
                if (current == value) return;
                current = value;
                valueChanged?.Invoke(value);
            }
        }
    }

    // The viewport and scrollers are in its hierarchy; Add puts children into contentContainer. Nothing is measured,
    // so the scroll offset keeps what it is given and ScrollTo moves nothing.
    public class ScrollView : VisualElement
    {
        readonly VisualElement content;

        public ScrollView() : this(ScrollViewMode.Vertical) { }
        public ScrollView(ScrollViewMode scrollViewMode)
        {
            contentViewport = new VisualElement();
            content = new VisualElement();
            horizontalScroller = new Scroller();
            verticalScroller = new Scroller();
            insertChild(0, contentViewport);
            contentViewport.insertChild(0, content);
            insertChild(1, horizontalScroller);
            insertChild(2, verticalScroller);
        }

        public VisualElement contentViewport { get; }
        public override VisualElement contentContainer => content;
        public Scroller horizontalScroller { get; }
        public Scroller verticalScroller { get; }
        public ScrollerVisibility horizontalScrollerVisibility { get; set; }
        public ScrollerVisibility verticalScrollerVisibility { get; set; }

        public Vector2 scrollOffset
        {
            get => new Vector2(horizontalScroller.value, verticalScroller.value);
            set
            {
                horizontalScroller.value = value.x;
                verticalScroller.value = value.y;
            }
        }

        public void ScrollTo(VisualElement child) { }
    }
}
