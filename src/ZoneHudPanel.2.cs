using BepInEx;
using BepInEx.Configuration;
using RiskOfOptions;
using RiskOfOptions.Options;
using RiskOfOptions.OptionConfigs;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ReincarnationDisplay
{
    internal sealed class ZoneHudPanel : MonoBehaviour
    {
        private static readonly Color BackgroundColor = new Color(0.07f, 0.03f, 0.1f, 0.85f);
        private const float PanelWidth = 260f;
        private const float FontSize = 15f;
        private const float FadeDuration = 0.15f;
        private const float ScreenEdgeMargin = 4f;
        private const float ContentGap = 6f;
        private const string HeaderColor = "#C38BFF";
        private const string DisabledHeaderColor = "#FF5A5A";
        private const string NoteColor = "#A0A0A0";
        private const string WindowColor = "#E6D9FF";
        private const string WindowWarningColor = "#FFC24D";
        private const string WindowCriticalColor = "#FF5A5A";
        private RectTransform rectTransform;
        private RectTransform canvasRectTransform;
        private KeyItemIcon icon;
        private RectTransform iconRectTransform;
        private readonly Vector3[] corners = new Vector3[4];
        private readonly Vector3[] canvasCorners = new Vector3[4];
        private CanvasGroup canvasGroup;
        private ContentSizeFitter fitter;
        private TextMeshProUGUI label;
        private bool visible;
        private bool textDirty = true;
        private Mode mode;
        private int shownIndicatorCount;
        private bool shownIndicatorDisabled;
        /// <summary>
        /// int.MinValue can never equal a computed window value (which is -1 or at least 0), so the
        /// first Show always rebuilds the text.
        /// </summary>
        private int shownWindowTenths = int.MinValue;
        private CursedBookSacrificeZone describedZone;
        private string outcome;
        private bool keepsStageCount;
        private string shownDisabledCause;

        private enum Mode { Zone, Indicator }

        public static ZoneHudPanel Create(KeyItemIcon icon)
        {
            GameObject go = new GameObject("ReincarnationZonePanel",
                typeof(RectTransform));
            go.layer = icon.gameObject.layer;
            RectTransform panel = (RectTransform)go.transform;
            panel.SetParent(icon.transform, false);
            // The panel is anchored at the top centre of the icon and pivots at its own bottom
            // edge, so a positive anchored y lifts it above the icon.
            panel.anchorMin = panel.anchorMax = new Vector2(0.5f, 1f);
            panel.pivot = new Vector2(0.5f, 0f);
            panel.sizeDelta = new Vector2(PanelWidth, 0f);
            // ignoreLayout keeps any layout group on the icon from moving or resizing the panel;
            // its position is set in LateUpdate instead.
            go.AddComponent<LayoutElement>().ignoreLayout = true;

            Image background = go.AddComponent<Image>();
            background.color = BackgroundColor;
            background.raycastTarget = false;

            VerticalLayoutGroup layout = go.AddComponent<VerticalLayoutGroup>();
            layout.padding = new RectOffset(8, 8, 6, 6);
            layout.childControlWidth = true;
            layout.childControlHeight = true;
            layout.childForceExpandWidth = true;
            layout.childForceExpandHeight = false;

            ContentSizeFitter fitter =
                go.AddComponent<ContentSizeFitter>();
            fitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
            fitter.verticalFit =
                ContentSizeFitter.FitMode.PreferredSize;

            CanvasGroup canvasGroup = go.AddComponent<CanvasGroup>();
            canvasGroup.alpha = 0f;
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;

            GameObject textGo = new GameObject("Text",
                typeof(RectTransform))
            {
                layer = go.layer
            };
            textGo.transform.SetParent(panel, false);
            HGTextMeshProUGUI label = textGo.AddComponent<HGTextMeshProUGUI>();
            label.fontSize = FontSize;
            label.richText = true;
            label.enableWordWrapping = true;
            label.alignment = TextAlignmentOptions.TopLeft;
            label.color = Color.white;
            label.raycastTarget = false;

            ZoneHudPanel component = go.AddComponent<ZoneHudPanel>();
            component.rectTransform = panel;
            component.canvasGroup = canvasGroup;
            component.fitter = fitter;
            component.label = label;
            component.icon = icon;
            component.iconRectTransform = (RectTransform)icon.transform;
            Canvas canvas = icon.GetComponentInParent<Canvas>();
            // Screen clamping uses the root canvas. With no canvas, KeepOnScreen does nothing.
            component.canvasRectTransform =
                (bool)canvas
                    ? (RectTransform)canvas.rootCanvas.transform
                    : null;
            return component;
        }

        public void Hide()
        {
            visible = false;
        }

        public void Show(ZoneInfo zone, string disabledCause)
        {
            visible = true;
            SetMode(Mode.Zone);
            // The outcome text and the stage-count flag are computed only when the described zone
            // changes, because DescribeOutcome may walk scene collections.
            if (zone.Zone != describedZone)
            {
                describedZone = zone.Zone;
                outcome = ZoneScanner.DescribeOutcome(
                    zone.Zone, out keepsStageCount);
                textDirty = true;
            }
            // The countdown is tracked in tenths of a second so the label is rebuilt at most ten
            // times a second, not every frame. For example, 12.34 s left becomes 124 and shows as
            // "12.4s"; -1 means no window line at all.
            int windowTenths = zone.IsStageStart
                ? Mathf.Max(0, Mathf.CeilToInt(
                    zone.WindowRemaining * 10f))
                : -1;
            // The label is rewritten only when the zone, the window tenths or the disabled cause
            // changed, so an unchanged panel does not regenerate its text mesh each frame.
            if (textDirty || windowTenths != shownWindowTenths
                || disabledCause != shownDisabledCause)
            {
                textDirty = false;
                shownWindowTenths = windowTenths;
                shownDisabledCause = disabledCause;
                label.text = BuildText(windowTenths, disabledCause);
            }
        }

        public void ShowIndicator(int zoneCount, bool pageDisabled)
        {
            visible = true;
            SetMode(Mode.Indicator);
            // The indicator text depends only on the count and the disabled flag, so it is rebuilt
            // only when one of them or the mode changes.
            if (textDirty || zoneCount != shownIndicatorCount
                || pageDisabled != shownIndicatorDisabled)
            {
                textDirty = false;
                shownIndicatorCount = zoneCount;
                shownIndicatorDisabled = pageDisabled;
                string noun = zoneCount == 1
                    ? "Sacrifice zone on this stage"
                    : zoneCount + " sacrifice zones on this stage";
                label.text = "<size=90%><color=" + HeaderColor + ">"
                    + noun + "</color>"
                    + (pageDisabled
                        ? " <color=" + DisabledHeaderColor
                            + ">(page disabled)</color>"
                        : "")
                    + "</size>";
            }
        }

        private void SetMode(Mode newMode)
        {
            // Switching modes marks the text dirty, because both modes share one label and the
            // cached "shown" values belong to the other mode.
            if (newMode == mode)
            {
                return;
            }
            mode = newMode;
            textDirty = true;
            // Zone mode keeps a fixed width and wraps its text. Indicator mode lets the fitter
            // size the width to a single unwrapped line.
            if (mode == Mode.Zone)
            {
                fitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
                // The width is restored by hand because the PreferredSize fit from indicator mode
                // leaves the last fitted width in sizeDelta.
                rectTransform.sizeDelta = new Vector2(PanelWidth,
                    rectTransform.sizeDelta.y);
                label.enableWordWrapping = true;
            }
            else
            {
                fitter.horizontalFit =
                    ContentSizeFitter.FitMode.PreferredSize;
                label.enableWordWrapping = false;
            }
        }

        private string BuildText(int windowTenths, string disabledCause)
        {
            string text = disabledCause == null
                ? "<color=" + HeaderColor + "><b>REINCARNATION READY"
                    + "</b></color>"
                : "<color=" + DisabledHeaderColor + "><b>REINCARNATION"
                    + " DISABLED</b></color>\n<color=" + DisabledHeaderColor
                    + ">" + disabledCause + "</color>";
            text += "\n<b>" + outcome + "</b>";
            if (keepsStageCount)
            {
                text += "\n<size=85%><color=" + NoteColor
                    + ">Stage count unchanged</color></size>";
            }
            if (windowTenths >= 0)
            {
                float remaining = windowTenths / 10f;
                // The colour steps up as time runs out: 5 s or less is critical, 10 s or less is a
                // warning, and above that is the normal colour.
                string color = remaining <= 5f ? WindowCriticalColor
                    : remaining <= 10f ? WindowWarningColor : WindowColor;
                text += "\n<color=" + color + ">Window closes in "
                    + remaining.ToString("0.0") + "s</color>";
            }
            return text;
        }

        private void LateUpdate()
        {
            PluginConfig settings = ReincarnationDisplayPlugin.Settings;
            // Scale is reapplied every frame so a changed config value takes effect without
            // rebuilding the panel.
            rectTransform.localScale = Vector3.one * settings.PanelScale.Value;
            float target = visible ? 1f : 0f;
            // Position is still tracked while the panel fades out, so it does not freeze in place
            // while alpha is above zero.
            if (visible || canvasGroup.alpha > 0f)
            {
                float contentTop = GetContentTop(out bool selectorOnTop);
                // When the selector display is the topmost content, the configurable offset is
                // used so the panel can clear it; otherwise a small fixed gap is used.
                float gap = selectorOnTop
                    ? settings.PanelOffsetY.Value : ContentGap;
                // contentTop is in icon-local space and the anchor sits at rect.yMax, so
                // subtracting yMax turns it into an offset from the anchor.
                rectTransform.anchoredPosition = new Vector2(0f,
                    contentTop - iconRectTransform.rect.yMax + gap);
                KeepOnScreen();
            }
            // unscaledDeltaTime keeps the fade running while the game is paused or time is scaled.
            // A full fade takes FadeDuration seconds.
            canvasGroup.alpha = Mathf.MoveTowards(canvasGroup.alpha,
                target, Time.unscaledDeltaTime / FadeDuration);
        }

        /// <summary>
        /// This returns the highest visible point over the icon in icon-local y. The extra display
        /// holder is measured separately so the caller can tell whether that selector is the
        /// topmost thing.
        /// </summary>
        private float GetContentTop(out bool selectorOnTop)
        {
            Transform extras = icon
                ? icon.extraDisplayHolder : null;
            float artTop = iconRectTransform.rect.yMax;
            float textTop = float.NegativeInfinity;
            float selectorTop = float.NegativeInfinity;
            MeasureTop(iconRectTransform, extras, ref artTop, ref textTop);
            if (extras)
            {
                MeasureTop(extras, null, ref selectorTop, ref textTop);
            }
            float top = Mathf.Max(artTop, Mathf.Max(selectorTop, textTop));
            // The selector counts as on top only if it was found and nothing else reaches higher;
            // a tie goes to the selector.
            selectorOnTop = !float.IsNegativeInfinity(selectorTop)
                && selectorTop >= top;
            return top;
        }

        private void MeasureTop(Transform node, Transform skip,
            ref float artTop, ref float textTop)
        {
            // The panel itself is skipped, so its own height never pushes it upward. The skip node
            // is skipped because the caller measures it separately.
            if (node == rectTransform || node == skip
                || !node.gameObject.activeInHierarchy)
            {
                return;
            }
            if (node is RectTransform rect)
            {
                // A masking node clips its children, so its own rectangle stands for everything
                // below it and recursion stops there.
                bool masked = rect.GetComponent<RectMask2D>()
                    || rect.GetComponent<Mask>();
                Graphic graphic = rect.GetComponent<Graphic>();
                if (masked || (graphic && graphic.enabled))
                {
                    rect.GetWorldCorners(corners);
                    artTop = Mathf.Max(artTop, Mathf.Max(
                        iconRectTransform.InverseTransformPoint(
                            corners[1]).y,
                        iconRectTransform.InverseTransformPoint(
                            corners[2]).y));
                    // For text, the rendered glyph bounds are measured as well as the rect, since
                    // the text may extend past its RectTransform.
                    if (graphic is TMP_Text tmp && graphic.enabled
                        && tmp.textInfo != null
                        && tmp.textInfo.characterCount > 0)
                    {
                        Bounds text = tmp.textBounds;
                        textTop = Mathf.Max(textTop, Mathf.Max(
                            iconRectTransform.InverseTransformPoint(
                                rect.TransformPoint(new Vector3(
                                    text.min.x, text.max.y))).y,
                            iconRectTransform.InverseTransformPoint(
                                rect.TransformPoint(new Vector3(
                                    text.max.x, text.max.y))).y));
                    }
                }
                if (masked)
                {
                    return;
                }
            }
            for (int i = 0; i < node.childCount; i++)
            {
                MeasureTop(node.GetChild(i), skip, ref artTop, ref textTop);
            }
        }

        private void KeepOnScreen()
        {
            if (!canvasRectTransform)
            {
                return;
            }
            if (rectTransform.parent is not RectTransform self)
            {
                return;
            }
            rectTransform.GetWorldCorners(corners);
            canvasRectTransform.GetWorldCorners(canvasCorners);
            // The margin is given in canvas units and scaled into world units to match the
            // corners. Corners 0 and 2 are bottom-left and top-right.
            float margin = ScreenEdgeMargin * canvasRectTransform.lossyScale.x;
            float deltaX = 0f;
            // The right edge is checked first, so a panel wider than the canvas stays aligned to
            // the right edge.
            if (corners[2].x > canvasCorners[2].x - margin)
            {
                deltaX = canvasCorners[2].x - margin - corners[2].x;
            }
            else if (corners[0].x < canvasCorners[0].x + margin)
            {
                deltaX = canvasCorners[0].x + margin - corners[0].x;
            }
            // The world-space shift is divided by the parent's scale to become an
            // anchored-position offset; a zero scale would divide by zero.
            if (deltaX != 0f && self.lossyScale.x > 0f)
            {
                rectTransform.anchoredPosition += new Vector2(
                    deltaX / self.lossyScale.x, 0f);
            }
        }
    }
}
