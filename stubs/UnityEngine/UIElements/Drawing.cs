// Stand-in for UnityEngine.UIElements (Unity UI Toolkit): vector drawing (Painter2D, keeps its settings, draws nothing) and the StyleSheet/VectorImage assets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace UnityEngine.UIElements
{
    public enum ArcDirection { Clockwise, CounterClockwise }
    public enum LineCap { Butt, Round }

    public struct Angle
    {
        readonly float degrees;
        public Angle(float value) { degrees = value; }
        public static Angle Degrees(float value) => new Angle(value);
        public static implicit operator Angle(float value) => new Angle(value);
    }

    public class Painter2D
    {
        public float lineWidth { get; set; }
        public Color strokeColor { get; set; }
        public Color fillColor { get; set; }
        public LineCap lineCap { get; set; }
        public void BeginPath() { }
        public void MoveTo(Vector2 pos) { }
        public void LineTo(Vector2 pos) { }
        public void Arc(Vector2 center, float radius, Angle startAngle, Angle endAngle, ArcDirection direction = ArcDirection.Clockwise) { }
        public void ClosePath() { }
        public void Stroke() { }
        public void Fill() { }
    }

    public class MeshGenerationContext
    {
        public Painter2D painter2D { get; } = new Painter2D();
    }

    // Of a USS file only the `display` rules of class selectors (.a, .a.b) are kept: what shows or hides an element.
    public class StyleSheet : ScriptableObject
    {
        internal readonly List<(string[] classes, DisplayStyle display)> displayRules = new List<(string[], DisplayStyle)>();

        public StyleSheet() { }

        // path is relative to the program's folder, e.g. "UI/Menu.uss".
        public StyleSheet(string path)
        {
            string text = Regex.Replace(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, path)), @"/\*.*?\*/", "", RegexOptions.Singleline);
            foreach (Match rule in Regex.Matches(text, @"([^{}]+)\{([^}]*)\}"))
            {
                Match d = Regex.Match(rule.Groups[2].Value, @"display\s*:\s*(none|flex)");
                if (!d.Success) continue;
                foreach (string selector in rule.Groups[1].Value.Split(','))
                    if (Regex.IsMatch(selector.Trim(), @"^(\.[\w-]+)+$"))
                        displayRules.Add((selector.Trim().Substring(1).Split('.'), d.Groups[1].Value == "none" ? DisplayStyle.None : DisplayStyle.Flex));
            }
            name = Path.GetFileNameWithoutExtension(path);
        }
    }
    public sealed class VectorImage : ScriptableObject { }
}
