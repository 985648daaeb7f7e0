// Stand-in for Unity's UI and TextMesh Pro (UnityEngine.UI, TMPro), not the real packages: data
// holders with no layout, drawing or text shaping. A text's character count comes from its text and
// its bounds from its rect.
using System.Text.RegularExpressions;
using UnityEngine;

namespace UnityEngine.UI
{
	public class Graphic : Behaviour
	{
		public Color color = Color.white;

		public bool raycastTarget = true;

		public RectTransform rectTransform => (RectTransform)transform;
	}

	public class Image : Graphic
	{
	}

	public sealed class LayoutElement : Behaviour
	{
		public bool ignoreLayout;
	}

	public sealed class VerticalLayoutGroup : Behaviour
	{
		public RectOffset padding = new RectOffset(0, 0, 0, 0);

		public bool childControlWidth;

		public bool childControlHeight;

		public bool childForceExpandWidth = true;

		public bool childForceExpandHeight = true;
	}

	public sealed class ContentSizeFitter : Behaviour
	{
		public enum FitMode { Unconstrained, MinSize, PreferredSize }

		public FitMode horizontalFit;

		public FitMode verticalFit;
	}

	public sealed class RectMask2D : Behaviour
	{
	}

	public sealed class Mask : Behaviour
	{
	}
}

namespace TMPro
{
	public enum TextAlignmentOptions { TopLeft, BottomLeft }

	public sealed class TMP_FontAsset : ScriptableObject
	{
	}

	public sealed class TMP_TextInfo
	{
		public int characterCount;
	}

	public class TMP_Text : UnityEngine.UI.Graphic
	{
		public string text;

		public TMP_FontAsset font;

		public float fontSize = 36f;

		public bool richText = true;

		public bool enableWordWrapping = true;

		public TextAlignmentOptions alignment;

		/// <summary>
		/// The characters of the text, rich-text tags left out.
		/// </summary>
		public TMP_TextInfo textInfo => new TMP_TextInfo { characterCount = richText ? Regex.Replace(text ?? "", "<[^>]*>", "").Length : (text ?? "").Length };

		/// <summary>
		/// The lines, fontSize high each, down from the rect's top, or up from its bottom when
		/// bottom-aligned, so text taller than its rect overflows it: nothing is shaped.
		/// </summary>
		public Bounds textBounds
		{
			get
			{
				Rect rect = rectTransform.rect;
				float height = fontSize * (text ?? "").Split('\n').Length;
				float top = alignment == TextAlignmentOptions.BottomLeft ? rect.yMin + height : rect.yMax;
				return new Bounds(new Vector3(rect.center.x, top - height / 2f), new Vector3(rect.width, height));
			}
		}
	}

	public class TextMeshProUGUI : TMP_Text
	{
	}
}
