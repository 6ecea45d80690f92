// Stand-in for the Unity engine (UnityEngine, Unity 4 API): immediate-mode GUI (GUI, GUILayout, GUISkin, GUIStyle, GUIContent); nothing is drawn, and a GUI.Button is clicked only where a test sets GUI.click.
using System;

namespace UnityEngine
{
	public class GUIContent
	{
		public string text = "";

		public GUIContent() { }
		public GUIContent(string text) { this.text = text ?? ""; }
	}

	public class RectOffset
	{
		public int left;
		public int right;
		public int top;
		public int bottom;

		public RectOffset() { }

		public int horizontal { get { return left + right; } }
		public int vertical { get { return top + bottom; } }
	}

	public class GUIStyle
	{
		const int c_defaultFontSize = 12;

		public string name = "";
		public int fontSize;
		public float fixedWidth;
		public float fixedHeight;
		public RectOffset padding = new RectOffset();

		public GUIStyle() { }
		public GUIStyle(string name) { this.name = name; }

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
	}

	public sealed class GUILayoutOption
	{
		internal GUILayoutOption() { }
	}

	public class GUI
	{
		static GUISkin s_skin;
		static GUISkin s_defaultSkin;
		static Color s_color = new Color(1f, 1f, 1f, 1f);
		static Matrix4x4 s_matrix = Matrix4x4.identity;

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
		public static Matrix4x4 matrix { get { return s_matrix; } set { s_matrix = value; } }

		public static void Label(Rect position, string text, GUIStyle style) { }
		public static void Label(Rect position, GUIContent content, GUIStyle style) { }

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

		public static bool Button(Rect position, string text, GUIStyle style) { return Clicked(position); }
		public static bool Button(Rect position, GUIContent content, GUIStyle style) { return Clicked(position); }

		public static bool Toggle(Rect position, bool value, string text) { return value; }

		public static int SelectionGrid(Rect position, int selected, GUIContent[] content, int xCount) { return selected; }
	}

	public class GUILayout
	{
		public static void Label(string text, params GUILayoutOption[] options) { }
		public static void Label(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { }

		public static bool Button(string text, params GUILayoutOption[] options) { return false; }

		public static string TextField(string text, params GUILayoutOption[] options) { return text; }

		public static void Space(float pixels) { }
		public static void FlexibleSpace() { }

		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void EndVertical() { }

		public static GUILayoutOption MinWidth(float minWidth) { return new GUILayoutOption(); }
	}
}
