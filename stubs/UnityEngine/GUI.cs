// Stand-in for the Unity engine: immediate-mode GUI. Nothing is rendered; every call of a frame
// is recorded (kind, screen rect after GUI.matrix and groups, text, colour) so a host can print
// what the frame shows. Buttons, toggles and sliders answer from the host's mouse input.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum TextClipping { Overflow, Clip }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class GUIContent
    {
        public string text;
        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
    }

    public class GUIStyleState
    {
        public Color textColor = Color.white;
    }

    public class GUIStyle
    {
        public TextAnchor alignment;
        public TextClipping clipping;
        public Font font;
        public int fontSize;
        public FontStyle fontStyle;
        public GUIStyleState normal = new GUIStyleState();
        public bool richText, wordWrap;
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            alignment = other.alignment; clipping = other.clipping; font = other.font; fontSize = other.fontSize;
            fontStyle = other.fontStyle; normal = new GUIStyleState { textColor = other.normal.textColor };
            richText = other.richText; wordWrap = other.wordWrap;
        }
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle(), box = new GUIStyle { alignment = TextAnchor.UpperCenter }, button = new GUIStyle { alignment = TextAnchor.MiddleCenter };
    }

    /// <summary>Stand-in only: one recorded GUI call.</summary>
    public struct GUIItem
    {
        public string kind, text;
        public Rect rect;
        public Color color;
        public override string ToString() { return kind + " " + rect + " " + color + (text == null ? "" : " \"" + text.Replace("\n", "\\n") + "\""); }
    }

    public static class GUI
    {
        public static Color color = Color.white;
        public static Matrix4x4 matrix = Matrix4x4.identity;
        public static GUISkin skin = new GUISkin();
        /// <summary>Stand-in only: what the current frame drew, in order.</summary>
        public static readonly List<GUIItem> items = new List<GUIItem>();
        static readonly Stack<Rect> groups = new Stack<Rect>();

        internal static void BeginFrame()
        {
            items.Clear(); groups.Clear();
            color = Color.white; matrix = Matrix4x4.identity;
        }

        /// <summary>Group offset and clip applied, then the matrix; false when nothing is visible.</summary>
        static bool ToScreen(Rect rect, out Rect screen)
        {
            screen = rect;
            if (groups.Count > 0)
            {
                Rect clip = groups.Peek();
                float x0 = Mathf.Max(clip.x, clip.x + rect.x), y0 = Mathf.Max(clip.y, clip.y + rect.y);
                float x1 = Mathf.Min(clip.xMax, clip.x + rect.xMax), y1 = Mathf.Min(clip.yMax, clip.y + rect.yMax);
                if (x1 <= x0 || y1 <= y0) return false;
                screen = new Rect(x0, y0, x1 - x0, y1 - y0);
            }
            Vector3 a = matrix.MultiplyPoint3x4(new Vector3(screen.x, screen.y, 0f));
            Vector3 b = matrix.MultiplyPoint3x4(new Vector3(screen.xMax, screen.yMax, 0f));
            screen = new Rect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Abs(b.x - a.x), Mathf.Abs(b.y - a.y));
            return true;
        }

        static bool Record(string kind, Rect rect, string text, Color tint, out Rect screen)
        {
            if (!ToScreen(rect, out screen)) return false;
            items.Add(new GUIItem { kind = kind, rect = screen, text = text, color = tint });
            return true;
        }

        static bool Clicked(Rect screen)
        {
            Vector2 mouse = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
            // Any left-button release over the rect counts as a click here; Unity's button also
            // needs the press to have started on the same control.
            return Input.GetMouseButtonUp(0) && screen.Contains(mouse);
        }

        public static void BeginGroup(Rect position)
        {
            Rect parent = groups.Count > 0 ? groups.Peek() : new Rect(0f, 0f, float.MaxValue / 4, float.MaxValue / 4);
            Rect inner = new Rect(parent.x + position.x, parent.y + position.y, position.width, position.height);
            float x1 = Mathf.Min(inner.xMax, parent.xMax), y1 = Mathf.Min(inner.yMax, parent.yMax);
            groups.Push(new Rect(inner.x, inner.y, Mathf.Max(0f, x1 - inner.x), Mathf.Max(0f, y1 - inner.y)));
        }

        public static void EndGroup() { groups.Pop(); }

        public static void Box(Rect position, string text) { Record("Box", position, text, color, out _); }
        /// <summary>
        /// The style's text colour is recorded without GUI.color, which in Unity also tints labels;
        /// alignment, font and wrapping are ignored.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) { Record("Label", position, text, style.normal.textColor, out _); }
        public static void Label(Rect position, GUIContent content, GUIStyle style) { Label(position, content.text, style); }

        public static bool Button(Rect position, string text)
        {
            return Record("Button", position, text, color, out Rect screen) && Clicked(screen);
        }

        public static bool Toggle(Rect position, bool value, string text)
        {
            bool clicked = Record("Toggle", position, (value ? "[x] " : "[ ] ") + text, color, out Rect screen) && Clicked(screen);
            return clicked ? !value : value;
        }

        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
        {
            if (!Record("Slider", position, value.ToString("0.##"), color, out Rect screen)) return value;
            Vector2 mouse = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
            if (!Input.GetMouseButton(0) || !screen.Contains(mouse)) return value;
            // Holding the left button anywhere over the rect sets the value from the pointer's
            // fraction of its width, with no thumb to grab as in Unity.
            return Mathf.Lerp(leftValue, rightValue, (mouse.x - screen.x) / screen.width);
        }

        public static void DrawTexture(Rect position, Texture2D image) { DrawTexture(position, image, ScaleMode.StretchToFill); }
        public static void DrawTexture(Rect position, Texture2D image, ScaleMode scaleMode) { DrawTexture(position, image, scaleMode, true); }
        public static void DrawTexture(Rect position, Texture2D image, ScaleMode scaleMode, bool alphaBlend)
        {
            // Scale mode and blending are ignored, so a ScaleToFit texture is recorded over the
            // whole rect where Unity would letterbox it.
            Record("Texture", position, image == Texture2D.whiteTexture ? null : image.width + "x" + image.height, color, out _);
        }

        public static void DrawTextureWithTexCoords(Rect position, Texture2D image, Rect texCoords, bool alphaBlend)
        {
            Record("Texture", position, image.width + "x" + image.height + " uv" + texCoords, color, out _);
        }
    }

    public static class GUIUtility
    {
        /// <summary>Scales the GUI around a pivot, as the engine does: the new transform goes on top of GUI.matrix.</summary>
        public static void ScaleAroundPivot(Vector2 scale, Vector2 pivotPoint)
        {
            GUI.matrix = Matrix4x4.Translate(pivotPoint.x, pivotPoint.y) * Matrix4x4.Scale(new Vector3(scale.x, scale.y, 1f))
                * Matrix4x4.Translate(-pivotPoint.x, -pivotPoint.y) * GUI.matrix;
        }
    }
}
