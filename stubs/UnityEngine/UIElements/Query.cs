// Stand-in for UnityEngine.UIElements (Unity UI Toolkit): UQuery, finding elements by type, name and classes depth-first from (and including) an element.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    // Only the (name, params classes) overloads: with Unity's extra (name, className) pair, Q<T>("x", null) is ambiguous.
    public static class UQueryExtensions
    {
        public static T Q<T>(this VisualElement e, string name = null, params string[] classes) where T : VisualElement
            => e.Query<T>(name, classes).First();
        public static VisualElement Q(this VisualElement e, string name = null, params string[] classes)
            => e.Query<VisualElement>(name, classes).First();
        public static UQueryBuilder<T> Query<T>(this VisualElement e, string name = null, params string[] classes) where T : VisualElement
            => new UQueryBuilder<T>(e, name, classes, null);
    }

    public struct UQueryBuilder<T> where T : VisualElement
    {
        readonly VisualElement root;
        readonly string name;
        readonly string[] classes;
        readonly Func<T, bool> filter;

        internal UQueryBuilder(VisualElement root, string name, string[] classes, Func<T, bool> filter)
        {
            this.root = root; this.name = name; this.classes = classes; this.filter = filter;
        }

        public UQueryBuilder<T> Where(Func<T, bool> selectorPredicate)
        {
            Func<T, bool> prev = filter;
            return new UQueryBuilder<T>(root, name, classes, prev == null ? selectorPredicate : e => prev(e) && selectorPredicate(e));
        }

        public UQueryState<T> Build() => new UQueryState<T>(this);
        public T First() { foreach (T e in matches()) return e; return null; }
        public T AtIndex(int index) { foreach (T e in matches()) if (index-- == 0) return e; return null; }
        public List<T> ToList() => new List<T>(matches());

        internal IEnumerable<T> matches()
        {
            if (root == null) yield break;
            var stack = new Stack<VisualElement>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                VisualElement e = stack.Pop();
                if (e is T t && matches(t)) yield return t;
                for (int i = e.children.Count - 1; i >= 0; i--) stack.Push(e.children[i]);
            }
        }

        bool matches(T e)
        {
            if (!string.IsNullOrEmpty(name) && e.name != name) return false;
            if (classes != null)
                foreach (string c in classes)
                    if (!string.IsNullOrEmpty(c) && !e.hasClass(c)) return false;
            return filter == null || filter(e);
        }
    }

    public struct UQueryState<T> : IEnumerable<T> where T : VisualElement
    {
        readonly UQueryBuilder<T> query;
        internal UQueryState(UQueryBuilder<T> query) { this.query = query; }
        public IEnumerator<T> GetEnumerator() => query.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
