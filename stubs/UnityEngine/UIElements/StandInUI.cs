// Stand-in for Unity's player input on UI Toolkit: the player's commands (click, set, screen, arrow keys) over the enabled UIDocuments.
// UnityEngine.StandIn.UI is plumbing for stubs/Player, not part of Unity's API.
using System.Collections.Generic;
using System.Text;
using UnityEngine.UIElements;

namespace UnityEngine.StandIn
{
    public static class UI
    {
        // Fires the click of the first displayed, enabled element whose name, text or label is text (or that has the class
        // given as ".class"): an element with a click of its own (Button.clicked, a Toggle, ClickEvent or MouseUpEvent
        // callbacks) first, else one inside such an element.
        public static bool Click(string text)
        {
            var found = new List<VisualElement>();
            foreach (VisualElement e in displayed())
                if (e.enabledInHierarchy && named(e, text)) found.Add(e);
            VisualElement target = found.Find(hasClick);
            if (target == null)
                target = found.Find(e => { for (VisualElement a = e.hierarchyParent; a != null; a = a.hierarchyParent) if (hasClick(a)) return true; return false; });
            if (target == null) return false;
            EventDispatch.send(target, PointerDownEvent.GetPooled());
            EventDispatch.send(target, MouseUpEvent.GetPooled());
            EventDispatch.send(target, ClickEvent.GetPooled());
            return true;
        }

        // Sets the value of the first displayed, enabled field whose name or label is name (or that has the class given as
        // ".class"), parsed to the field's type (a dropdown takes one of its choices); the change callbacks fire. False if
        // there is none or value doesn't parse.
        public static bool Set(string name, string value)
        {
            foreach (VisualElement e in displayed())
                if (e is IStandInField f && e.enabledInHierarchy && named(e, name))
                    return f.setFromText(value);
            return false;
        }

        // An arrow key sends the navigation event to the focused element, as Unity's input does for the focused panel.
        public static void Navigate(KeyCode key)
        {
            var direction = key switch
            {
                KeyCode.UpArrow => NavigationMoveEvent.Direction.Up,
                KeyCode.DownArrow => NavigationMoveEvent.Direction.Down,
                KeyCode.LeftArrow => NavigationMoveEvent.Direction.Left,
                KeyCode.RightArrow => NavigationMoveEvent.Direction.Right,
                _ => NavigationMoveEvent.Direction.None,
            };
            if (direction == NavigationMoveEvent.Direction.None || !(Panel.main.focusController.focusedElement is VisualElement focused)) return;
            NavigationMoveEvent evt = NavigationMoveEvent.GetPooled();
            evt.direction = direction;
            EventDispatch.send(focused, evt);
        }

        static bool named(VisualElement e, string text) =>
            text.StartsWith(".") ? e.hasClass(text.Substring(1)) : e.name == text || textOf(e) == text || e is BaseBoolField t && t.text == text;

        // One line per displayed element with a name or text, per field and per clickable element: TypeName #name "text"
        // (or .classes when it has neither) = value, indented two spaces for each such element above it.
        public static string Screen()
        {
            var sb = new StringBuilder();
            foreach (UIDocument doc in documents())
                foreach (VisualElement c in doc.rootVisualElement.children) describe(c, 0, sb);
            return sb.ToString();
        }

        static void describe(VisualElement e, int depth, StringBuilder sb)
        {
            if (!displayedSelf(e)) return;
            string text = textOf(e);
            bool plain = string.IsNullOrEmpty(e.name) && string.IsNullOrEmpty(text);
            if (!plain || e is IStandInField || hasClick(e))
            {
                sb.Append(' ', depth * 2).Append(e.GetType().Name);
                if (!string.IsNullOrEmpty(e.name)) sb.Append(" #").Append(e.name);
                if (!string.IsNullOrEmpty(text)) sb.Append(" \"").Append(oneLine(text)).Append('"');
                if (plain) foreach (string c in e.classes) sb.Append(" .").Append(c);
                if (e is IStandInField f) sb.Append(" = ").Append(oneLine(f.valueText));
                if (!e.enabledInHierarchy) sb.Append(" (disabled)");
                if (e.panel?.focusController.focusedElement == e) sb.Append(" (focused)");
                sb.Append('\n');
                depth++;
            }
            foreach (VisualElement c in e.children) describe(c, depth, sb);
        }

        static string textOf(VisualElement e) => e switch
        {
            TextElement t => t.text,
            BaseBoolField b when !string.IsNullOrEmpty(b.label) || !string.IsNullOrEmpty(b.text) => string.IsNullOrEmpty(b.label) ? b.text : b.label,
            IStandInField f => string.IsNullOrEmpty(f.fieldLabel) ? rowLabel(e) : f.fieldLabel,
            _ => null,
        };

        // A field without a label of its own is labelled by the Label just before it in its row, else just before its row.
        static string rowLabel(VisualElement e)
        {
            for (int up = 0; up < 2 && e.hierarchyParent != null; up++, e = e.hierarchyParent)
            {
                List<VisualElement> row = e.hierarchyParent.children;
                int i = row.IndexOf(e) - 1;
                if (i >= 0 && row[i] is Label l && !string.IsNullOrEmpty(l.text)) return l.text;
            }
            return null;
        }

        static string oneLine(string s) => s.Replace("\r", "").Replace("\n", "\\n");

        static bool hasClick(VisualElement e) =>
            e is Button b && b.hasClicked || e is BaseBoolField || e.hasCallback(typeof(ClickEvent)) || e.hasCallback(typeof(MouseUpEvent));

        // Shown: display is not None and visible is not false. Without an inline display the style sheets attached to the
        // element or above it decide: of the rules whose classes the element all has, the one with the most classes, the
        // later on a tie.
        static bool displayedSelf(VisualElement e)
        {
            StyleEnum<DisplayStyle> d = e.style.display;
            DisplayStyle display = d.keyword == StyleKeyword.Undefined ? d.value : DisplayStyle.Flex;
            if (d.keyword != StyleKeyword.Undefined)
            {
                int best = 0;
                for (VisualElement a = e; a != null; a = a.hierarchyParent)
                    foreach (StyleSheet s in a.sheets)
                        foreach (var (classes, value) in s.displayRules)
                            if (classes.Length >= best && System.Array.TrueForAll(classes, e.hasClass)) { best = classes.Length; display = value; }
            }
            return display != DisplayStyle.None && e.visible;
        }

        static List<UIDocument> documents()
        {
            var l = new List<UIDocument>();
            foreach (UIDocument d in Object.FindObjectsByType<UIDocument>(FindObjectsSortMode.None))
                if (d.isActiveAndEnabled && displayedSelf(d.rootVisualElement)) l.Add(d);
            return l;
        }

        // The displayed elements of the enabled documents, depth first, documents in order.
        static IEnumerable<VisualElement> displayed()
        {
            foreach (UIDocument doc in documents())
            {
                var stack = new Stack<VisualElement>();
                List<VisualElement> top = doc.rootVisualElement.children;
                for (int i = top.Count - 1; i >= 0; i--) stack.Push(top[i]);
                while (stack.Count > 0)
                {
                    VisualElement e = stack.Pop();
                    if (!displayedSelf(e)) continue;
                    yield return e;
                    for (int i = e.children.Count - 1; i >= 0; i--) stack.Push(e.children[i]);
                }
            }
        }
    }
}
