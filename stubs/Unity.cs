// Stand-in for the game's engine (namespace UnityEngine): the value types
// and GUI colour the mod's gizmo uses. Written from the mod's calls; no engine code.
namespace UnityEngine
{
    public struct Vector2 { public float x, y; public Vector2(float x, float y) { this.x = x; this.y = y; } }
    public struct Vector3 { public float x, y, z; public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; } }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        /// <summary>
        /// Prints (x, y, widthxheight); Unity's own Rect names each field.
        /// </summary>
        public override string ToString() => $"({x}, {y}, {width}x{height})";
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1f, 1f, 1f);

        public static Color Lerp(Color from, Color to, float t)
        {
            t = System.Math.Clamp(t, 0f, 1f);
            return new Color(from.r + (to.r - from.r) * t, from.g + (to.g - from.g) * t, from.b + (to.b - from.b) * t, from.a + (to.a - from.a) * t);
        }

        public override string ToString() => $"RGBA({r:0.00}, {g:0.00}, {b:0.00}, {a:0.00})";
    }

    public static class GUI { public static Color color = Color.white; }
}
