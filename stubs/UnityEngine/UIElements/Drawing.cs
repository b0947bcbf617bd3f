// Stand-in for UnityEngine.UIElements (Unity UI Toolkit): vector drawing (Painter2D, keeps its settings, draws nothing) and the StyleSheet/VectorImage assets.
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

    public class StyleSheet : ScriptableObject { }
    public sealed class VectorImage : ScriptableObject { }
}
