// Stand-in for the Unity engine (UnityEngine, Unity 4 API): immediate-mode GUI (GUI, GUILayout, GUISkin, GUIStyle, GUIContent); nothing is drawn, and a GUI.Button is clicked only where a test sets GUI.click.
using System;

namespace UnityEngine
{
	public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }

	public class GUIContent
	{
		public static readonly GUIContent none = new GUIContent("");

		public string text = "";
		public string tooltip = "";
		public Texture image;

		public GUIContent() { }
		public GUIContent(string text) { this.text = text ?? ""; }
		public GUIContent(string text, string tooltip) { this.text = text ?? ""; this.tooltip = tooltip ?? ""; }
		public GUIContent(Texture image) { this.image = image; }
		public GUIContent(string text, Texture image) { this.text = text ?? ""; this.image = image; }
		public GUIContent(GUIContent src) { text = src.text; tooltip = src.tooltip; image = src.image; }
	}

	public class GUIStyleState
	{
		public Color textColor = new Color(0f, 0f, 0f, 1f);
		public Texture2D background;
	}

	public class RectOffset
	{
		public int left;
		public int right;
		public int top;
		public int bottom;

		public RectOffset() { }
		public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }

		public int horizontal { get { return left + right; } }
		public int vertical { get { return top + bottom; } }
	}

	public class GUIStyle
	{
		const int c_defaultFontSize = 12;

		static GUIStyle s_none;

		public string name = "";
		public int fontSize;
		public TextAnchor alignment;
		public bool wordWrap;
		public bool richText = true;
		public float fixedWidth;
		public float fixedHeight;
		public bool stretchWidth = true;
		public bool stretchHeight;
		public Vector2 contentOffset;
		public GUIStyleState normal = new GUIStyleState();
		public GUIStyleState hover = new GUIStyleState();
		public GUIStyleState active = new GUIStyleState();
		public GUIStyleState focused = new GUIStyleState();
		public GUIStyleState onNormal = new GUIStyleState();
		public GUIStyleState onHover = new GUIStyleState();
		public GUIStyleState onActive = new GUIStyleState();
		public GUIStyleState onFocused = new GUIStyleState();
		public RectOffset border = new RectOffset();
		public RectOffset margin = new RectOffset();
		public RectOffset padding = new RectOffset();
		public RectOffset overflow = new RectOffset();

		public GUIStyle() { }
		public GUIStyle(string name) { this.name = name; }

		public GUIStyle(GUIStyle other)
		{
			name = other.name;
			fontSize = other.fontSize;
			alignment = other.alignment;
			wordWrap = other.wordWrap;
			richText = other.richText;
			fixedWidth = other.fixedWidth;
			fixedHeight = other.fixedHeight;
			stretchWidth = other.stretchWidth;
			stretchHeight = other.stretchHeight;
			contentOffset = other.contentOffset;
			normal.textColor = other.normal.textColor;
			normal.background = other.normal.background;
			hover.textColor = other.hover.textColor;
			active.textColor = other.active.textColor;
			focused.textColor = other.focused.textColor;
			padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
			margin = new RectOffset(other.margin.left, other.margin.right, other.margin.top, other.margin.bottom);
		}

		public static GUIStyle none { get { return s_none ?? (s_none = new GUIStyle()); } }

		public float lineHeight { get { return Mathf.Round((fontSize > 0 ? fontSize : c_defaultFontSize) * 1.25f); } }

		// No font: an estimate of a fixed-pitch font of fontSize, plus padding.
		public Vector2 CalcSize(GUIContent content)
		{
			string text = content != null ? content.text : "";
			string[] lines = (text ?? "").Split('\n');
			int longest = 0;
			for (int i = 0; i < lines.Length; i++)
				longest = Math.Max(longest, lines[i].Length);
			float size = fontSize > 0 ? fontSize : c_defaultFontSize;
			float width = fixedWidth > 0f ? fixedWidth : Mathf.Ceil(longest * size * 0.6f) + padding.horizontal;
			float height = fixedHeight > 0f ? fixedHeight : lines.Length * lineHeight + padding.vertical;
			return new Vector2(width, height);
		}

		public float CalcHeight(GUIContent content, float width) { return CalcSize(content).y; }

		public void CalcMinMaxWidth(GUIContent content, out float minWidth, out float maxWidth)
		{
			minWidth = maxWidth = CalcSize(content).x;
		}

		public override string ToString() { return name; }
	}

	public sealed class GUISkin : ScriptableObject
	{
		public GUIStyle box = new GUIStyle("box");
		public GUIStyle button = new GUIStyle("button");
		public GUIStyle toggle = new GUIStyle("toggle");
		public GUIStyle label = new GUIStyle("label");
		public GUIStyle textField = new GUIStyle("textfield");
		public GUIStyle textArea = new GUIStyle("textarea");
		public GUIStyle window = new GUIStyle("window");
		public GUIStyle horizontalSlider = new GUIStyle("horizontalslider");
		public GUIStyle horizontalSliderThumb = new GUIStyle("horizontalsliderthumb");
		public GUIStyle verticalSlider = new GUIStyle("verticalslider");
		public GUIStyle verticalSliderThumb = new GUIStyle("verticalsliderthumb");
		public GUIStyle horizontalScrollbar = new GUIStyle("horizontalscrollbar");
		public GUIStyle verticalScrollbar = new GUIStyle("verticalscrollbar");
		public GUIStyle scrollView = new GUIStyle("scrollview");
		public GUIStyle[] customStyles = new GUIStyle[0];

		// Built-in and custom styles by name, ignoring case (as Unity does); null if none.
		public GUIStyle FindStyle(string styleName)
		{
			GUIStyle[] builtIn = { box, button, toggle, label, textField, textArea, window, horizontalSlider, horizontalSliderThumb, verticalSlider, verticalSliderThumb, horizontalScrollbar, verticalScrollbar, scrollView };
			for (int i = 0; i < builtIn.Length; i++)
			{
				if (builtIn[i] != null && string.Equals(builtIn[i].name, styleName, StringComparison.OrdinalIgnoreCase))
					return builtIn[i];
			}
			if (customStyles != null)
			{
				for (int i = 0; i < customStyles.Length; i++)
				{
					if (customStyles[i] != null && string.Equals(customStyles[i].name, styleName, StringComparison.OrdinalIgnoreCase))
						return customStyles[i];
				}
			}
			return null;
		}

		public GUIStyle GetStyle(string styleName)
		{
			GUIStyle style = FindStyle(styleName);
			if (style != null)
				return style;
			Debug.LogWarning("Unable to find style '" + styleName + "' in skin '" + name + "'");
			return GUIStyle.none;
		}
	}

	public sealed class GUILayoutOption
	{
		internal enum Type { fixedWidth, fixedHeight, minWidth, maxWidth, minHeight, maxHeight, stretchWidth, stretchHeight }

		internal readonly Type type;
		internal readonly object value;

		internal GUILayoutOption(Type type, object value) { this.type = type; this.value = value; }
	}

	public class GUI
	{
		public delegate void WindowFunction(int id);

		static GUISkin s_skin;
		static GUISkin s_defaultSkin;
		static Color s_color = new Color(1f, 1f, 1f, 1f);
		static Color s_backgroundColor = new Color(1f, 1f, 1f, 1f);
		static Color s_contentColor = new Color(1f, 1f, 1f, 1f);
		static Matrix4x4 s_matrix = Matrix4x4.identity;
		static bool s_enabled = true;

		public static GUISkin skin
		{
			get
			{
				if (s_skin != null)
					return s_skin;
				if (s_defaultSkin == null)
					s_defaultSkin = new GUISkin();
				return s_defaultSkin;
			}
			set { s_skin = value; }
		}

		public static Color color { get { return s_color; } set { s_color = value; } }
		public static Color backgroundColor { get { return s_backgroundColor; } set { s_backgroundColor = value; } }
		public static Color contentColor { get { return s_contentColor; } set { s_contentColor = value; } }
		public static Matrix4x4 matrix { get { return s_matrix; } set { s_matrix = value; } }
		public static bool enabled { get { return s_enabled; } set { s_enabled = value; } }
		public static int depth { get; set; }
		public static bool changed { get; set; }
		public static string tooltip { get; set; }

		public static void Label(Rect position, string text) { }
		public static void Label(Rect position, GUIContent content) { }
		public static void Label(Rect position, Texture image) { }
		public static void Label(Rect position, string text, GUIStyle style) { }
		public static void Label(Rect position, GUIContent content, GUIStyle style) { }
		public static void Label(Rect position, Texture image, GUIStyle style) { }

		public static void Box(Rect position, string text) { }
		public static void Box(Rect position, GUIContent content) { }
		public static void Box(Rect position, string text, GUIStyle style) { }
		public static void Box(Rect position, GUIContent content, GUIStyle style) { }

		public static void DrawTexture(Rect position, Texture image) { }

		// Stand-in only: where a test clicks, in the GUI's own coordinates (those the rects are given in); the next button
		// drawn over that point returns true, once.
		public static Vector2? click;

		static bool Clicked(Rect _position)
		{
			if (!click.HasValue || !_position.Contains(click.Value))
				return false;
			click = null;
			return true;
		}

		public static bool Button(Rect position, string text) { return Clicked(position); }
		public static bool Button(Rect position, GUIContent content) { return Clicked(position); }
		public static bool Button(Rect position, Texture image) { return Clicked(position); }
		public static bool Button(Rect position, string text, GUIStyle style) { return Clicked(position); }
		public static bool Button(Rect position, GUIContent content, GUIStyle style) { return Clicked(position); }
		public static bool Button(Rect position, Texture image, GUIStyle style) { return Clicked(position); }
		public static bool RepeatButton(Rect position, string text) { return false; }
		public static bool RepeatButton(Rect position, string text, GUIStyle style) { return false; }

		public static bool Toggle(Rect position, bool value, string text) { return value; }
		public static bool Toggle(Rect position, bool value, GUIContent content) { return value; }
		public static bool Toggle(Rect position, bool value, string text, GUIStyle style) { return value; }
		public static bool Toggle(Rect position, bool value, GUIContent content, GUIStyle style) { return value; }

		public static int Toolbar(Rect position, int selected, string[] texts) { return selected; }
		public static int Toolbar(Rect position, int selected, GUIContent[] content) { return selected; }
		public static int Toolbar(Rect position, int selected, GUIContent[] content, GUIStyle style) { return selected; }
		public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount) { return selected; }
		public static int SelectionGrid(Rect position, int selected, GUIContent[] content, int xCount) { return selected; }
		public static int SelectionGrid(Rect position, int selected, GUIContent[] content, int xCount, GUIStyle style) { return selected; }

		public static string TextField(Rect position, string text) { return text; }
		public static string TextField(Rect position, string text, int maxLength) { return text; }
		public static string TextField(Rect position, string text, GUIStyle style) { return text; }
		public static string TextField(Rect position, string text, int maxLength, GUIStyle style) { return text; }
		public static string TextArea(Rect position, string text) { return text; }
		public static string TextArea(Rect position, string text, GUIStyle style) { return text; }
		public static string PasswordField(Rect position, string password, char maskChar) { return password; }

		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) { return value; }
		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue, GUIStyle slider, GUIStyle thumb) { return value; }
		public static float VerticalSlider(Rect position, float value, float topValue, float bottomValue) { return value; }
		public static float VerticalSlider(Rect position, float value, float topValue, float bottomValue, GUIStyle slider, GUIStyle thumb) { return value; }
		public static float HorizontalScrollbar(Rect position, float value, float size, float leftValue, float rightValue) { return value; }
		public static float VerticalScrollbar(Rect position, float value, float size, float topValue, float bottomValue) { return value; }

		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text) { return clientRect; }
		public static Rect Window(int id, Rect clientRect, WindowFunction func, GUIContent content) { return clientRect; }
		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style) { return clientRect; }
		public static Rect Window(int id, Rect clientRect, WindowFunction func, GUIContent content, GUIStyle style) { return clientRect; }
		public static void DragWindow() { }
		public static void DragWindow(Rect position) { }
		public static void FocusWindow(int windowID) { }
		public static void BringWindowToFront(int windowID) { }

		public static void BeginGroup(Rect position) { }
		public static void BeginGroup(Rect position, string text) { }
		public static void BeginGroup(Rect position, GUIStyle style) { }
		public static void EndGroup() { }
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) { return scrollPosition; }
		public static void EndScrollView() { }

		public static void SetNextControlName(string name) { }
		public static string GetNameOfFocusedControl() { return ""; }
		public static void FocusControl(string name) { }
	}

	public class GUILayout
	{
		public static void Label(string text, params GUILayoutOption[] options) { }
		public static void Label(GUIContent content, params GUILayoutOption[] options) { }
		public static void Label(Texture image, params GUILayoutOption[] options) { }
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }
		public static void Label(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { }

		public static void Box(string text, params GUILayoutOption[] options) { }
		public static void Box(GUIContent content, params GUILayoutOption[] options) { }
		public static void Box(string text, GUIStyle style, params GUILayoutOption[] options) { }
		public static void Box(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { }

		public static bool Button(string text, params GUILayoutOption[] options) { return false; }
		public static bool Button(GUIContent content, params GUILayoutOption[] options) { return false; }
		public static bool Button(Texture image, params GUILayoutOption[] options) { return false; }
		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return false; }
		public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { return false; }
		public static bool RepeatButton(string text, params GUILayoutOption[] options) { return false; }

		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return value; }
		public static bool Toggle(bool value, GUIContent content, params GUILayoutOption[] options) { return value; }
		public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options) { return value; }
		public static bool Toggle(bool value, GUIContent content, GUIStyle style, params GUILayoutOption[] options) { return value; }

		public static int Toolbar(int selected, string[] texts, params GUILayoutOption[] options) { return selected; }
		public static int Toolbar(int selected, GUIContent[] content, params GUILayoutOption[] options) { return selected; }
		public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options) { return selected; }
		public static int SelectionGrid(int selected, GUIContent[] content, int xCount, params GUILayoutOption[] options) { return selected; }

		public static string TextField(string text, params GUILayoutOption[] options) { return text; }
		public static string TextField(string text, int maxLength, params GUILayoutOption[] options) { return text; }
		public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options) { return text; }
		public static string TextField(string text, int maxLength, GUIStyle style, params GUILayoutOption[] options) { return text; }
		public static string TextArea(string text, params GUILayoutOption[] options) { return text; }
		public static string TextArea(string text, GUIStyle style, params GUILayoutOption[] options) { return text; }

		public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) { return value; }
		public static float HorizontalSlider(float value, float leftValue, float rightValue, GUIStyle slider, GUIStyle thumb, params GUILayoutOption[] options) { return value; }
		public static float VerticalSlider(float value, float topValue, float bottomValue, params GUILayoutOption[] options) { return value; }

		public static void Space(float pixels) { }
		public static void FlexibleSpace() { }

		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
		public static void BeginHorizontal(string text, GUIStyle style, params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
		public static void BeginVertical(string text, GUIStyle style, params GUILayoutOption[] options) { }
		public static void EndVertical() { }

		public static void BeginArea(Rect screenRect) { }
		public static void BeginArea(Rect screenRect, string text) { }
		public static void BeginArea(Rect screenRect, GUIContent content) { }
		public static void BeginArea(Rect screenRect, GUIStyle style) { }
		public static void BeginArea(Rect screenRect, string text, GUIStyle style) { }
		public static void EndArea() { }

		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle style, params GUILayoutOption[] options) { return scrollPosition; }
		public static void EndScrollView() { }

		public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options) { return screenRect; }
		public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, GUIContent content, params GUILayoutOption[] options) { return screenRect; }

		public static GUILayoutOption Width(float width) { return new GUILayoutOption(GUILayoutOption.Type.fixedWidth, width); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption(GUILayoutOption.Type.fixedHeight, height); }
		public static GUILayoutOption MinWidth(float minWidth) { return new GUILayoutOption(GUILayoutOption.Type.minWidth, minWidth); }
		public static GUILayoutOption MaxWidth(float maxWidth) { return new GUILayoutOption(GUILayoutOption.Type.maxWidth, maxWidth); }
		public static GUILayoutOption MinHeight(float minHeight) { return new GUILayoutOption(GUILayoutOption.Type.minHeight, minHeight); }
		public static GUILayoutOption MaxHeight(float maxHeight) { return new GUILayoutOption(GUILayoutOption.Type.maxHeight, maxHeight); }
		public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption(GUILayoutOption.Type.stretchWidth, expand ? 1 : 0); }
		public static GUILayoutOption ExpandHeight(bool expand) { return new GUILayoutOption(GUILayoutOption.Type.stretchHeight, expand ? 1 : 0); }
	}
}
