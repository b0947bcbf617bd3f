// Stand-in for Unity's player input on UI Toolkit: the player's commands (click, set, screen) over the enabled UIDocuments.
// UnityEngine.StandIn.UI is plumbing for stubs/Player, not part of Unity's API.
using System.Collections.Generic;
using System.Text;
using UnityEngine.UIElements;

namespace UnityEngine.StandIn
{
    public static class UI
    {
        // Fires the click of the first displayed, enabled element whose name or text is text: an element with a click of
        // its own (Button.clicked, a Toggle, ClickEvent or MouseUpEvent callbacks) first, else one inside such an element.
        public static bool Click(string text)
        {
            var found = new List<VisualElement>();
            foreach (VisualElement e in displayed())
                if (e.enabledInHierarchy && (e.name == text || textOf(e) == text || e is BaseBoolField t && t.text == text)) found.Add(e);
            VisualElement target = found.Find(hasClick);
            if (target == null)
                target = found.Find(e => { for (VisualElement a = e.hierarchyParent; a != null; a = a.hierarchyParent) if (hasClick(a)) return true; return false; });
            if (target == null) return false;
            EventDispatch.send(target, PointerDownEvent.GetPooled());
            EventDispatch.send(target, MouseUpEvent.GetPooled());
            EventDispatch.send(target, ClickEvent.GetPooled());
            return true;
        }

        // Sets the value of the first displayed, enabled field whose name or label is name, parsed to the field's type
        // (a dropdown takes one of its choices); the change callbacks fire. False if there is none or value doesn't parse.
        public static bool Set(string name, string value)
        {
            foreach (VisualElement e in displayed())
                if (e is IStandInField f && e.enabledInHierarchy && (e.name == name || f.fieldLabel == name || e is BaseBoolField t && t.text == name))
                    return f.setFromText(value);
            return false;
        }

        // One line per displayed element with a name or text, and per field: TypeName #name "text" = value,
        // indented two spaces for each such element above it.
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
            if (!string.IsNullOrEmpty(e.name) || !string.IsNullOrEmpty(text) || e is IStandInField)
            {
                sb.Append(' ', depth * 2).Append(e.GetType().Name);
                if (!string.IsNullOrEmpty(e.name)) sb.Append(" #").Append(e.name);
                if (!string.IsNullOrEmpty(text)) sb.Append(" \"").Append(oneLine(text)).Append('"');
                if (e is IStandInField f) sb.Append(" = ").Append(oneLine(f.valueText));
                if (!e.enabledInHierarchy) sb.Append(" (disabled)");
                sb.Append('\n');
                depth++;
            }
            foreach (VisualElement c in e.children) describe(c, depth, sb);
        }

        static string textOf(VisualElement e) => e switch
        {
            TextElement t => t.text,
            BaseBoolField b => string.IsNullOrEmpty(b.label) ? b.text : b.label,
            IStandInField f => f.fieldLabel,
            _ => null,
        };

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
