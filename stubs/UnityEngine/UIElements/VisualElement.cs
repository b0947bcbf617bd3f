// Stand-in for UnityEngine.UIElements (Unity UI Toolkit): the element tree (VisualElement, Focusable, hierarchy, class lists, enabled state, panel and focus, UXML factory bases).
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    /// <summary>
    /// Keeps an element tree in which each element knows only its parent, and panel membership
    /// comes from the root: panel walks up hierarchyParent to the topmost element and returns its
    /// rootPanel, so attaching or detaching a root moves its whole subtree. Child changes go
    /// through contentContainer and end in insertChild, which rejects null, the element itself and
    /// its ancestors, and detaches the child from its old parent first. Focus is recorded in the
    /// panel's FocusController only for focusable elements enabled up the chain, and reading it
    /// gives null once the element leaves that panel.
    /// </summary>
    public abstract class Focusable : CallbackEventHandler
    {
        public virtual bool focusable { get; set; }
        public int tabIndex { get; set; }
        public virtual void Focus() { }
    }

    public interface IPanel
    {
        FocusController focusController { get; }
    }

    public class FocusController
    {
        readonly IPanel owner;
        Focusable focused;
        internal FocusController(IPanel owner) { this.owner = owner; }
        // An element that has left the panel no longer holds the focus.
        public Focusable focusedElement
        {
            get => focused is VisualElement ve && ve.panel != owner ? null : focused;
            internal set => focused = value;
        }
    }

    // The panel the UIDocuments' roots are attached to (one for all documents, as with one PanelSettings).
    sealed class Panel : IPanel
    {
        internal static readonly Panel main = new Panel();
        Panel() { focusController = new FocusController(this); }
        public FocusController focusController { get; }
    }

    public struct VisualElementStyleSheetSet
    {
        readonly VisualElement element;
        internal VisualElementStyleSheetSet(VisualElement e) { element = e; }
        public void Add(StyleSheet styleSheet)
        {
            if (styleSheet == null) throw new ArgumentNullException(nameof(styleSheet));
            if (!element.sheets.Contains(styleSheet)) element.sheets.Add(styleSheet);
        }
        public void Clear() => element.sheets.Clear();
    }

    public abstract class UxmlTraits { }

    public class UxmlFactory<TCreatedType, TTraits> where TCreatedType : VisualElement, new() where TTraits : UxmlTraits, new()
    {
        public virtual VisualElement Create() => new TCreatedType();
    }

    public class UxmlFactory<TCreatedType> : UxmlFactory<TCreatedType, VisualElement.UxmlTraits> where TCreatedType : VisualElement, new() { }

    public class VisualElement : Focusable
    {
        public class UxmlFactory : UxmlFactory<VisualElement, UxmlTraits> { }
        public class UxmlTraits : UnityEngine.UIElements.UxmlTraits { }

        public struct Hierarchy
        {
            readonly VisualElement owner;
            internal Hierarchy(VisualElement owner) { this.owner = owner; }
            public IEnumerable<VisualElement> Children() => owner.children;
        }

        internal readonly List<VisualElement> children = new List<VisualElement>();
        internal VisualElement hierarchyParent;
        internal IPanel rootPanel;   // set on a UIDocument's root while the document is enabled
        internal readonly List<string> classes = new List<string>();
        internal readonly List<StyleSheet> sheets = new List<StyleSheet>();
        readonly InlineStyle inlineStyle = new InlineStyle();
        ResolvedStyle resolved;
        Scheduler scheduler;
        bool enabled = true;

        public string name { get; set; }
        public string tooltip { get; set; }
        public PickingMode pickingMode { get; set; }
        public Action<MeshGenerationContext> generateVisualContent { get; set; }

        public IStyle style => inlineStyle;
        public IResolvedStyle resolvedStyle => resolved ??= new ResolvedStyle(inlineStyle);
        public VisualElementStyleSheetSet styleSheets => new VisualElementStyleSheetSet(this);
        public IVisualElementScheduler schedule => scheduler ??= new Scheduler(this);
        public Hierarchy hierarchy => new Hierarchy(this);
        public virtual VisualElement contentContainer => this;

        public IPanel panel
        {
            get
            {
                VisualElement e = this;
                while (e.hierarchyParent != null) e = e.hierarchyParent;
                return e.rootPanel;
            }
        }

        // visible is the visibility style, as in Unity.
        public bool visible
        {
            get => !(inlineStyle.visibility.keyword == StyleKeyword.Undefined && inlineStyle.visibility.value == Visibility.Hidden);
            set => inlineStyle.visibility = value ? Visibility.Visible : Visibility.Hidden;
        }

        public bool enabledSelf => enabled;
        public bool enabledInHierarchy
        {
            get
            {
                for (VisualElement e = this; e != null; e = e.hierarchyParent) if (!e.enabled) return false;
                return true;
            }
        }
        public void SetEnabled(bool value) { enabled = value; }

        public override void Focus()
        {
            if (panel is IPanel p && focusable && enabledInHierarchy) p.focusController.focusedElement = this;
        }

        /// <summary>
        /// Does nothing in this stub; in Unity it marks the element for repaint so that
        /// generateVisualContent runs again.
        /// </summary>
        public void MarkDirtyRepaint() { }

        // ---- class list
        public void AddToClassList(string className)
        {
            if (string.IsNullOrEmpty(className)) return;
            if (!classes.Contains(className)) classes.Add(className);
        }
        public void RemoveFromClassList(string className) { classes.Remove(className); }
        internal bool hasClass(string className) => classes.Contains(className);
        public void EnableInClassList(string className, bool enable)
        {
            if (enable) AddToClassList(className); else RemoveFromClassList(className);
        }

        // ---- children (through contentContainer, as in Unity)
        public void Add(VisualElement child)
        {
            VisualElement c = contentContainer;
            if (c == this) insertChild(children.Count, child); else c.Add(child);
        }
        public void Insert(int index, VisualElement element)
        {
            VisualElement c = contentContainer;
            if (c == this) insertChild(index, element); else c.Insert(index, element);
        }
        public void Remove(VisualElement element)
        {
            VisualElement c = contentContainer;
            if (c != this) { c.Remove(element); return; }
            if (element == null) throw new ArgumentNullException(nameof(element));
            if (element.hierarchyParent != this) throw new ArgumentException("This VisualElement is not my child");
            children.Remove(element);
            element.hierarchyParent = null;
        }
        public void RemoveAt(int index)
        {
            VisualElement c = contentContainer;
            if (c != this) { c.RemoveAt(index); return; }
            VisualElement e = children[index];
            children.RemoveAt(index);
            e.hierarchyParent = null;
        }
        public void Clear()
        {
            VisualElement c = contentContainer;
            if (c != this) { c.Clear(); return; }
            foreach (VisualElement e in children) e.hierarchyParent = null;
            children.Clear();
        }
        public IEnumerable<VisualElement> Children() => contentContainer.children;
        public int childCount => contentContainer.children.Count;
        public VisualElement this[int key] => contentContainer.children[key];

        internal void insertChild(int index, VisualElement child)
        {
            if (child == null) throw new ArgumentException("Cannot add null child");
            if (child == this) throw new ArgumentException("Cannot insert element as its own child");
            for (VisualElement e = this; e != null; e = e.hierarchyParent)
                if (e == child) throw new ArgumentException("Cannot insert an ancestor as a child");
            if (child.hierarchyParent == this && children.IndexOf(child) < index) index--;
            child.hierarchyParent?.removeChild(child);
            children.Insert(index, child);
            child.hierarchyParent = this;
        }
        void removeChild(VisualElement child)
        {
            children.Remove(child);
            child.hierarchyParent = null;
        }
    }
}
