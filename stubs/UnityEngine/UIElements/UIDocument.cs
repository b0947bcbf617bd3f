// Stand-in for UnityEngine.UIElements (Unity UI Toolkit): UIDocument and VisualTreeAsset (a UXML view file read with System.Xml.Linq).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Linq;

namespace UnityEngine.UIElements
{
    public sealed class UIDocument : MonoBehaviour
    {
        public VisualTreeAsset visualTreeAsset;

        [NonSerialized] VisualElement root;
        [NonSerialized] VisualTreeAsset builtFrom;
        [NonSerialized] List<VisualElement> built;

        // The same root from the first use on; it holds the elements of the current visualTreeAsset and is in the
        // panel while the document is enabled.
        public VisualElement rootVisualElement
        {
            get
            {
                root ??= new VisualElement();
                if (!ReferenceEquals(builtFrom, visualTreeAsset))
                {
                    if (built != null) foreach (VisualElement e in built) if (e.hierarchyParent == root) root.Remove(e);
                    builtFrom = visualTreeAsset;
                    built = ReferenceEquals(visualTreeAsset, null) ? null : visualTreeAsset.cloneInto(root);
                }
                return root;
            }
        }

        void Awake() { _ = rootVisualElement; }
        void OnEnable() { rootVisualElement.rootPanel = Panel.main; }
        void OnDisable() { if (root != null) root.rootPanel = null; }
    }

    public class VisualTreeAsset : Object
    {
        readonly XElement uxml;

        // path is relative to the program's folder, e.g. "UI/GameHud.uxml".
        public VisualTreeAsset(string path)
        {
            uxml = XDocument.Load(Path.Combine(AppContext.BaseDirectory, path)).Root;
            name = Path.GetFileNameWithoutExtension(path);
        }

        // Adds a new copy of the file's elements to target and returns the top-level ones.
        internal List<VisualElement> cloneInto(VisualElement target)
        {
            var top = new List<VisualElement>();
            foreach (XElement x in uxml.Elements())
            {
                VisualElement e = create(x);
                if (e == null) continue;
                target.Add(e);
                top.Add(e);
            }
            return top;
        }

        // <VisualElement>, <Label>, <Button> or a VisualElement class of that name, with name, class and text attributes;
        // an unknown element is reported and left out, as Unity does.
        static VisualElement create(XElement x)
        {
            string tag = x.Name.LocalName;
            if (tag == "Style" || tag == "Template") return null;
            VisualElement e = tag switch
            {
                "VisualElement" => new VisualElement(),
                "Label" => new Label(),
                "Button" => new Button(),
                _ => elementOfType(tag),
            };
            if (e == null) return null;
            e.name = (string)x.Attribute("name");
            string cls = (string)x.Attribute("class");
            if (cls != null) foreach (string c in cls.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)) e.AddToClassList(c);
            string text = (string)x.Attribute("text");
            if (text != null && e is TextElement te) te.text = text;
            foreach (XElement cx in x.Elements())
            {
                VisualElement c = create(cx);
                if (c != null) e.Add(c);
            }
            return e;
        }

        static readonly Dictionary<string, Type> elementTypes = new Dictionary<string, Type>();

        static VisualElement elementOfType(string typeName)
        {
            if (!elementTypes.TryGetValue(typeName, out Type found))
            {
                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] types;
                    try { types = a.GetTypes(); } catch (ReflectionTypeLoadException ex) { types = ex.Types; }
                    foreach (Type t in types)
                        if (t != null && (t.Name == typeName || t.FullName == typeName) && !t.IsAbstract
                            && typeof(VisualElement).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null) { found = t; break; }
                    if (found != null) break;
                }
                elementTypes[typeName] = found;
            }
            if (found != null) return (VisualElement)Activator.CreateInstance(found);
            Debug.LogError("Element '" + typeName + "' has no registered factory method.");
            return null;
        }
    }
}
