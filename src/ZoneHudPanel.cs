/*
 * Builds and drives a dark text box that floats above a key item icon on the HUD, showing either a
 * full description of one sacrifice zone or a one-line count of zones on the stage. Create
 * assembles the box as a child of the icon and wires up the layout, fitter, fade group and label.
 * Each frame the caller picks Show, ShowIndicator or Hide. LateUpdate then places the box above
 * the highest content the icon draws, clamps it sideways to the canvas, lifts it clear of the
 * RiskUI plate and fades it in or out. The label text is only rebuilt when a shown value changes.
 */
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ReincarnationDisplay {
    // A detail box above the key item icon, on a plain dark background.
    // The HUD lays things out every frame, so it is positioned late, once the HUD's layout has
    // settled; and if RiskUI's context plate is over the spot, it moves clear of it.
    internal sealed class ZoneHudPanel : MonoBehaviour {
        private RectTransform rectTransform;
        private RectTransform canvasRectTransform;
        /// <summary>
        /// The RiskUI context plate. It stays null unless Create found a RiskUI HUD, and while null
        /// ClearObstacle does nothing.
        /// </summary>
        private RectTransform obstacle;
        private KeyItemIcon icon;
        private RectTransform iconRectTransform;
        private CanvasGroup canvasGroup;
        private ContentSizeFitter fitter;
        private TextMeshProUGUI label;

        private static readonly Color BackgroundColor = new Color(0.02f, 0.05f, 0.1f, 0.85f);
        private const float PanelWidth = 260f;
        private const float FontSize = 15f;
        /// <summary>
        /// Seconds for a full fade. Alpha moves by unscaledDeltaTime / 0.15 per frame, so going
        /// from 0 to 1 takes 0.15 s even when game time is slowed or paused.
        /// </summary>
        private const float FadeDuration = 0.15f;

        // Distance the detail box keeps from the screen edge.
        private const float ScreenEdgeMargin = 4f;

        // Gap kept between the icon's content and the box.
        private const float ContentGap = 6f;

        private const string HeaderColor = "#027AFF";
        private const string DisabledHeaderColor = "#FF5A5A";
        private const string NoteColor = "#A0A0A0";
        private const string WindowColor = "#D9E9FF";
        private const string WindowWarningColor = "#FFC24D";
        private const string WindowCriticalColor = "#FF5A5A";

        /// <summary>
        /// Scratch buffers that GetWorldCorners fills in place, reused so the per-frame calls don't
        /// allocate. MeasureTop, KeepOnScreen and ClearObstacle all share corners, and each one
        /// refills it before reading it.
        /// </summary>
        private readonly Vector3[] corners = new Vector3[4];
        private readonly Vector3[] canvasCorners = new Vector3[4];
        private readonly Vector3[] obstacleCorners = new Vector3[4];

        // Builds the box as a child of the icon, on the icon's layer.
        public static ZoneHudPanel Create(HUD hud, KeyItemIcon icon) {
            GameObject go = new GameObject("ReincarnationZonePanel", typeof(RectTransform)) {
                layer = icon.gameObject.layer
            };
            RectTransform rt = (RectTransform)go.transform;
            // Anchoring to the icon's top centre makes anchoredPosition.y an offset from the
            // icon's top edge. LateUpdate relies on this when it subtracts the icon's rect.yMax.
            rt.SetParent(icon.transform, false);
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 1f);
            rt.pivot = new Vector2(0.5f, 0f); // the box grows upward from its anchor
            // Height starts at 0; the ContentSizeFitter below sets it from the label's preferred
            // height.
            rt.sizeDelta = new Vector2(PanelWidth, 0f);

            // kept out of the icon's own layout
            LayoutElement ignore = go.AddComponent<LayoutElement>();
            ignore.ignoreLayout = true;

            Image background = go.AddComponent<Image>();
            background.color = BackgroundColor;
            background.raycastTarget = false;

            VerticalLayoutGroup layout = go.AddComponent<VerticalLayoutGroup>();
            layout.padding = new RectOffset(8, 8, 6, 6);
            layout.childControlWidth = true;
            layout.childControlHeight = true;
            layout.childForceExpandWidth = true;
            layout.childForceExpandHeight = false;

            ContentSizeFitter fitter = go.AddComponent<ContentSizeFitter>();
            fitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            CanvasGroup canvasGroup = go.AddComponent<CanvasGroup>();
            // Starts fully transparent; LateUpdate fades it in only after Show or ShowIndicator
            // marks the box visible.
            canvasGroup.alpha = 0f;
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;

            GameObject textObject = new GameObject("Text", typeof(RectTransform)) {
                layer = go.layer
            };
            textObject.transform.SetParent(rt, false);
            HGTextMeshProUGUI label = textObject.AddComponent<HGTextMeshProUGUI>();
            label.fontSize = FontSize;
            label.richText = true;
            label.enableWordWrapping = true;
            label.alignment = TextAlignmentOptions.TopLeft;
            label.color = Color.white;
            label.raycastTarget = false;

            ZoneHudPanel panel = go.AddComponent<ZoneHudPanel>();
            panel.rectTransform = rt;
            panel.canvasGroup = canvasGroup;
            panel.fitter = fitter;
            panel.label = label;
            panel.icon = icon;
            panel.iconRectTransform = (RectTransform)icon.transform;
            // The root canvas supplies the screen bounds for KeepOnScreen; when the icon has no
            // canvas above it, that clamp is skipped.
            Canvas sharedCanvas = icon.GetComponentInParent<Canvas>();
            panel.canvasRectTransform = sharedCanvas ? (RectTransform)sharedCanvas.rootCanvas.transform : null;

            if (RiskUICompat.IsRiskUIHud(hud)) {
                RiskUICompat.ApplyFont(hud, label);
                panel.obstacle = hud.contextManager ? (RectTransform)hud.contextManager.transform : null;
            }

            return panel;
        }

        private bool visible;
        private bool textDirty = true;
        private Mode mode;
        /// <summary>
        /// int.MinValue differs from every value Show can compute (-1, or 0 and up), so the first
        /// call always writes the text.
        /// </summary>
        private int shownWindowTenths = int.MinValue;
        private int shownIndicatorCount;
        private bool shownIndicatorDisabled;

        /// <summary>
        /// These three cache DescribeOutcome's result, so the destination lookup only runs when a
        /// different zone is shown.
        /// </summary>
        private CursedBookSacrificeZone describedZone;
        private string outcome;
        private bool keepsStageCount;

        private string shownDisabledCause;

        public void Hide() => this.visible = false;

        /// <summary>
        /// Meant to be called every frame the box describes a zone; it only reassigns label.text
        /// when the zone, the rounded window or the disabled cause changes.
        /// </summary>
        public void Show(ZoneInfo zone, string disabledCause) {
            this.visible = true;
            this.SetMode(Mode.Zone);

            if (zone.Zone != this.describedZone) {
                this.describedZone = zone.Zone;
                this.outcome = ZoneScanner.DescribeOutcome(zone.Zone, out this.keepsStageCount);
                textDirty = true;
            }

            // The window is rounded up to tenths and never goes below 0: 4.23 s gives 43, shown as
            // 4.3s, and an expired window gives 0. A zone that isn't a stage-start zone gets -1,
            // which makes BuildText leave out the window line. Because of the rounding, the text
            // is rebuilt about ten times a second while the countdown runs.
            int windowTenths = zone.IsStageStart ? Mathf.Max(0, Mathf.CeilToInt(zone.WindowRemaining * 10f)) : -1;
            if (textDirty || windowTenths != this.shownWindowTenths || disabledCause != this.shownDisabledCause) {
                textDirty = false;
                this.shownWindowTenths = windowTenths;
                this.shownDisabledCause = disabledCause;
                this.label.text = this.BuildText(windowTenths, disabledCause);
            }
        }

        // A single-line reminder that zones are on this stage, and whether the page is disabled.
        public void ShowIndicator(int zoneCount, bool pageDisabled) {
            this.visible = true;
            this.SetMode(Mode.Indicator);

            // textDirty is set by SetMode, so switching back from zone mode forces a rewrite even
            // when the count is unchanged.
            if (textDirty || zoneCount != this.shownIndicatorCount || pageDisabled != this.shownIndicatorDisabled) {
                textDirty = false;
                this.shownIndicatorCount = zoneCount;
                this.shownIndicatorDisabled = pageDisabled;
                string text = zoneCount == 1 ? "Sacrifice zone on this stage" : $"{zoneCount} sacrifice zones on this stage";
                this.label.text = $"<size=90%><color={HeaderColor}>{text}</color>{(pageDisabled ? $" <color={DisabledHeaderColor}>(page disabled)</color>" : "")}</size>";
            }
        }


        private enum Mode {
            Zone,
            Indicator,
        };

        // The zone view wraps at a fixed width; the indicator sizes itself to one unwrapped line.
        private void SetMode(Mode newMode) {
            // The field starts at Zone, which matches how Create configured the box, so the first
            // Show changes nothing here.
            if (newMode == this.mode) {
                return;
            }
            this.mode = newMode;
            textDirty = true;
            if (this.mode == Mode.Zone) {
                this.fitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
                // Restores the fixed 260 width, because PreferredSize fitting in indicator mode
                // will have resized it to the one-line text.
                this.rectTransform.sizeDelta = new Vector2(PanelWidth, this.rectTransform.sizeDelta.y);
                this.label.enableWordWrapping = true;
            } else {
                this.fitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
                this.label.enableWordWrapping = false;
            }
        }

        /// <summary>
        /// Builds rich text with a header, an optional cause line, the outcome, an optional
        /// stage-count note and an optional countdown. A null disabledCause means the page is
        /// ready.
        /// </summary>
        private string BuildText(int windowTenths, string disabledCause) {
            // The header shows whether the page is ready, and why it isn't when disabled.
            string text = disabledCause == null
                ? $"<color={HeaderColor}><b>REINCARNATION READY</b></color>"
                : $"<color={DisabledHeaderColor}><b>REINCARNATION DISABLED</b></color>\n<color={DisabledHeaderColor}>{disabledCause}</color>";

            text += $"\n<b>{this.outcome}</b>";
            if (this.keepsStageCount) {
                text += $"\n<size=85%><color={NoteColor}>Stage count unchanged</color></size>";
            }
            if (windowTenths >= 0) {
                // Orange, then red, as the window runs out.
                float seconds = windowTenths / 10f;
                // Thresholds use the rounded seconds: 12.0 stays the normal colour, 8.3 turns
                // orange, and 5.0 or below turns red.
                var color = seconds <= 5f ? WindowCriticalColor : (seconds <= 10f ? WindowWarningColor : WindowColor);
                text += $"\n<color={color}>Window closes in {seconds:0.0}s</color>";
            }
            return text;
        }

        private void LateUpdate() {
            var settings = ReincarnationDisplayPlugin.Settings;

            // Scale is reapplied every frame, so a changed PanelScale setting takes effect while
            // the box is up.
            this.rectTransform.localScale = Vector3.one * settings.PanelScale.Value;

            float targetAlpha = this.visible ? 1f : 0f;

            // Placement also runs while a hidden box is still fading out, so it stays attached to
            // the icon until alpha reaches 0.
            if (this.visible || this.canvasGroup.alpha > 0f) {
                // The content top is in icon space, so subtracting yMax turns it into an offset
                // from the anchor. For example, with yMax 32, content top 50 and no selector on
                // top, the result is 50 - 32 + 6 = 24. When the extra-display content is highest,
                // the configured PanelOffsetY is used instead of the gap.
                float target = this.GetContentTop(out bool onTop) - this.iconRectTransform.rect.yMax
                    + (onTop ? settings.PanelOffsetY.Value : ContentGap);
                this.rectTransform.anchoredPosition = new Vector2(0f, target);

                // The sideways clamp runs before the plate check, so the overlap test sees the box
                // at its final horizontal position.
                this.KeepOnScreen();
                this.ClearObstacle();
            }

            this.canvasGroup.alpha = Mathf.MoveTowards(this.canvasGroup.alpha, targetAlpha, Time.unscaledDeltaTime / FadeDuration);
        }

        // The highest of the icon's artwork, its text and its extra-display content, in the
        // icon's local space. Also reports whether the extra-display content is the highest.
        private float GetContentTop(out bool selectorOnTop) {
            Transform holder = this.icon ? this.icon.extraDisplayHolder : null;
            float artTop = this.iconRectTransform.rect.yMax;
            float iconTextTop = float.NegativeInfinity;
            float selectorTop = float.NegativeInfinity;
            // The holder is skipped in this pass so that its content can be measured on its own
            // into selectorTop.
            this.MeasureTop(this.iconRectTransform, holder, ref artTop, ref iconTextTop);
            if (holder) {
                // Passing selectorTop for both refs merges the holder's drawn rects and its text
                // bounds into one value.
                this.MeasureTop(holder, null, ref selectorTop, ref selectorTop);
            }
            // artTop starts at the icon's own top, so the result is never below the icon's top
            // edge.
            float top = Mathf.Max(artTop, Mathf.Max(selectorTop, iconTextTop));
            // selectorOnTop is only true when the holder drew something and it reaches at least as
            // high as everything else.
            selectorOnTop = !float.IsNegativeInfinity(selectorTop) && selectorTop >= top;
            return top;
        }

        // Walks the active hierarchy for drawn rects and text. A mask's rect bounds what it clips,
        // so its children are not walked.
        private void MeasureTop(Transform node, Transform skip, ref float artTop, ref float textTop) {
            // The panel is skipped so its own height never counts as icon content, which would
            // push it higher every frame. Inactive branches are skipped with all their children.
            if (node == this.rectTransform || node == skip || !node.gameObject.activeInHierarchy) {
                return;
            }
            var rt = node as RectTransform;
            if (rt is not null) {
                bool isMask = rt.GetComponent<RectMask2D>() || rt.GetComponent<Mask>();
                var graphic = rt.GetComponent<Graphic>();
                // A disabled graphic adds no height, but its children are still walked.
                bool drawsSomething = isMask || (graphic && graphic.enabled);
                if (drawsSomething) {
                    rt.GetWorldCorners(corners);
                    // local y, 1=upper left rt 2=upper right rt
                    artTop = Mathf.Max(artTop, Mathf.Max(iconRectTransform.InverseTransformPoint(corners[1]).y, iconRectTransform.InverseTransformPoint(corners[2]).y));
                    // Text bounds cover the laid-out characters, so text that overflows its rect
                    // upward still counts. Empty text is ignored.
                    if (graphic is TMP_Text tmp && graphic.enabled && tmp.textInfo is not null && tmp.textInfo.characterCount > 0) {
                        Bounds b = tmp.textBounds; // local space relative to rt
                        textTop = Mathf.Max(textTop, Mathf.Max(
                            iconRectTransform.InverseTransformPoint(rt.TransformPoint(new Vector3(b.min.x, b.max.y))).y,
                            iconRectTransform.InverseTransformPoint(rt.TransformPoint(new Vector3(b.max.x, b.max.y))).y));
                    }
                    if (isMask) {
                        return;
                    }
                }
            }
            for (int i = 0; i < node.childCount; i++) {
                MeasureTop(node.GetChild(i), skip, ref artTop, ref textTop);
            }
        }

        // With RiskUI, the HUD's context plate can sit where the box goes; move the box clear of
        // it whenever the two would touch.
        private void ClearObstacle() {
            if (!this.obstacle || !this.obstacle.gameObject.activeInHierarchy || this.rectTransform.parent is not RectTransform parent) {
                return;
            }

            this.rectTransform.GetWorldCorners(this.corners);
            this.obstacle.GetWorldCorners(this.obstacleCorners);

            // An axis-aligned test using bottom-left [0], top-left [1] and top-right [2]. The
            // comparisons are strict, so edges that only touch don't count as an overlap.
            bool overlaps = this.corners[0].x < this.obstacleCorners[2].x && this.obstacleCorners[0].x < this.corners[2].x
                && this.corners[0].y < this.obstacleCorners[1].y && this.obstacleCorners[0].y < this.corners[1].y;

            if (overlaps) {
                // Lift the box so its bottom edge sits just above the plate's top edge.
                float plateTop = parent.InverseTransformPoint(this.obstacleCorners[1]).y;
                float boxBottom = parent.InverseTransformPoint(this.corners[0]).y;
                // For example, a plate top at local y 40 and a box bottom at 35 lift the box by 5
                // + 6 = 11. The lift is vertical only.
                this.rectTransform.anchoredPosition += new Vector2(0f, (plateTop - boxBottom) + ContentGap);
            }
        }

        // Shifts the box sideways so it stays within the canvas's edges, less a margin.
        private void KeepOnScreen() {
            if (!this.canvasRectTransform || this.rectTransform.parent is not RectTransform parent) {
                return;
            }

            this.rectTransform.GetWorldCorners(this.corners);
            this.canvasRectTransform.GetWorldCorners(this.canvasCorners);
            // The margin is given in canvas units, so it is scaled into world units to compare
            // against world corners.
            float edgeMargin = ScreenEdgeMargin * this.canvasRectTransform.lossyScale.x;

            float delta = 0f;
            // The right edge is checked first. If the box is wider than the canvas, only the right
            // edge is brought in.
            if (this.corners[2].x > this.canvasCorners[2].x - edgeMargin) {
                delta = (this.canvasCorners[2].x - edgeMargin) - this.corners[2].x;
            } else if (this.corners[0].x < this.canvasCorners[0].x + edgeMargin) {
                delta = (this.canvasCorners[0].x + edgeMargin) - this.corners[0].x;
            }

            // The shift is measured in world units and divided by the parent's scale to get local
            // units. For example, a -14 world shift under a parent scale of 0.5 moves the box by
            // -28.
            if (delta != 0f && parent.lossyScale.x > 0f) {
                this.rectTransform.anchoredPosition += new Vector2(delta / parent.lossyScale.x, 0f);
            }
        }
    }
}
