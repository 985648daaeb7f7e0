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
	public enum TextAlignmentOptions { TopLeft }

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
		/// The rect in the text's own space: nothing is shaped.
		/// </summary>
		public Bounds textBounds => new Bounds(rectTransform.rect.center, rectTransform.rect.size);
	}

	public class TextMeshProUGUI : TMP_Text
	{
	}
}
