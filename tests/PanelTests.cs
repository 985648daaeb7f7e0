/*
 * Checks the stage-start window line and where the panel sits above the key item icon: its height
 * over the icon's highest element, clamping at screen edges, and font and context plate handling
 * when RiskUIPlugin, an empty plugin, is loaded.
 */
using System.Linq;
using BepInEx;
using RiskOfOptions;
using RoR2;
using TMPro;
using UnityEngine;
using Xunit;

namespace ReincarnationDisplay.Tests
{
	[BepInPlugin("bubbet.riskui", "RiskUI", "1.0.0")]
	public class RiskUIPlugin : BaseUnityPlugin
	{
	}

	/// <summary>
	/// ZoneHudPanel: the window line, and where the panel sits. The icon's top is 24 above its centre,
	/// the page selector's top 38.
	/// </summary>
	public class PanelTests
	{
		[Fact]
		public void WindowLineRoundsTenthsUpAndTurnsOrangeThenRed()
		{
			using Host host = new Host();
			host.Zone<SphereZone>(host.Body.corePosition).useRerollSceneInstead = true;
			// The window is set so that after the one 1/60 frame exactly remaining seconds are
			// left; returns the panel's last line.
			string WindowLine(float remaining)
			{
				Host.Settings.StageStartWindowSeconds.Value = Time.time + 1f / 60f + remaining;
				host.Frames();
				return host.Label.text.Split('\n').Last();
			}
			host.Frames(3f / 60f);
			// Tenths round up: 10.05 shows 10.1, 5.01 shows 5.1, 4.23 shows 4.3. Colour follows
			// the unrounded value, so 9.95 is orange though shown as 10.0, and below 5 is red.
			Assert.Equal("<color=#D9E9FF>Window closes in 10.1s</color>", WindowLine(10.05f));
			Assert.Equal("<color=#FFC24D>Window closes in 10.0s</color>", WindowLine(9.95f));
			Assert.Equal("<color=#FFC24D>Window closes in 5.1s</color>", WindowLine(5.01f));
			Assert.Equal("<color=#FF5A5A>Window closes in 5.0s</color>", WindowLine(4.95f));
			Assert.Equal("<color=#FF5A5A>Window closes in 4.3s</color>", WindowLine(4.23f));
			Host.Settings.HideStageStartZoneAfterWindow.Value = false;
			Assert.Equal("<color=#FF5A5A>Window closes in 0.0s</color>", WindowLine(-3f));
		}

		[Fact]
		public void PanelOffsetYAppliesOnlyWhileThePageSelectorIsHighest()
		{
			using Host host = new Host();
			host.Zone<VerticalTubeZone>(Vector3.zero);
			host.Frames(3f / 60f);
			// The heights fit y = top − 24 + gap, where top is the highest element's top and gap
			// is PanelOffsetY while the selector is highest, else 6: 38 − 24 − 6 = 8, then 38 − 24
			// + 20 = 34.
			Assert.Equal(8f, host.Panel.anchoredPosition.y, 3);
			Host.Settings.PanelOffsetY.Value = 20f;
			host.Frames();
			Assert.Equal(34f, host.Panel.anchoredPosition.y, 3);

			RectTransform iconText = (RectTransform)new GameObject("Count", typeof(RectTransform), typeof(TextMeshProUGUI)).transform;
			iconText.SetParent(host.Icon, false);
			iconText.sizeDelta = new Vector2(20f, 20f);
			iconText.anchoredPosition = new Vector2(0f, 40f);
			iconText.GetComponent<TextMeshProUGUI>().text = "<b>3</b>";
			host.Frames();
			// The count text's top at 50 is highest, so 50 − 24 + 6 = 32; the two-line page text
			// then rises above it, the offset applies again, and the icon alone gives 24 − 24 + 6
			// = 6.
			Assert.Equal(32f, host.Panel.anchoredPosition.y, 3);
			TextMeshProUGUI pages = new GameObject("Pages", typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
			pages.transform.SetParent(host.Holder, false);
			pages.rectTransform.sizeDelta = new Vector2(40f, 12f);
			pages.fontSize = 15f;
			pages.alignment = TextAlignmentOptions.BottomLeft;
			pages.text = "1/3\n2/3";
			host.Frames();
			Assert.Equal(52f, host.Panel.anchoredPosition.y, 3);
			iconText.gameObject.SetActive(false);
			host.Holder.gameObject.SetActive(false);
			host.Frames();
			Assert.Equal(6f, host.Panel.anchoredPosition.y, 3);
		}

		[Fact]
		public void PanelIsKeptOnScreenAtEitherEdge()
		{
			using Host host = new Host();
			host.Zone<VerticalTubeZone>(Vector3.zero);
			host.Frames(3f / 60f);
			Assert.Equal(0f, host.Panel.anchoredPosition.x);
			host.Icon.anchoredPosition = new Vector2(930f, -340f);
			host.Frames();
			// An icon 30 from either edge moves the panel 104 inwards, symmetrically.
			Assert.Equal(-104f, host.Panel.anchoredPosition.x, 3);
			host.Icon.anchoredPosition = new Vector2(-930f, -340f);
			host.Frames();
			Assert.Equal(104f, host.Panel.anchoredPosition.x, 3);
		}

		[Fact]
		public void WithRiskUIThePanelTakesTheHudFontAndClearsTheContextPlateOnlyWhenTheyOverlap()
		{
			using (Host host = new Host(null, typeof(RiskOfOptionsPlugin), typeof(RiskUIPlugin), typeof(ReincarnationDisplayPlugin)))
			{
				host.Zone<VerticalTubeZone>(Vector3.zero);
				host.Frames(3f / 60f);
				Assert.Equal("HudFont", host.Label.font.name);
				Assert.Equal(8f, host.Panel.anchoredPosition.y, 3);
				host.Plate.anchoredPosition = new Vector2(0f, -300f);
				host.Frames();
				// With RiskUIPlugin, a plate moved to overlap the panel pushes it up; an inactive
				// plate lets it return.
				Assert.Equal(42f, host.Panel.anchoredPosition.y, 3);
				host.Plate.gameObject.SetActive(false);
				host.Frames();
				Assert.Equal(8f, host.Panel.anchoredPosition.y, 3);
			}
			using (Host host = new Host())
			{
				host.Zone<VerticalTubeZone>(Vector3.zero);
				host.Plate.anchoredPosition = new Vector2(0f, -300f);
				host.Frames(3f / 60f);
				// Without RiskUIPlugin the label has no font and the overlapping plate is ignored.
				Assert.Null(host.Label.font);
				Assert.Equal(8f, host.Panel.anchoredPosition.y, 3);
			}
		}
	}
}
