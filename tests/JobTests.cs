/*
 * Runs each plugin job end to end on a Host: the written config file, the options menu, attaching
 * controller and panel to the HUD, page state, the zone scan, the in-zone panel and the outside
 * hint, world rings and debug logging. Each test changes settings, zones or the body, advances
 * frames and asserts on files, components, label text, alpha or log lines.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx.Bootstrap;
using RiskOfOptions;
using RiskOfOptions.Options;
using RoR2;
using RoR2.EntityLogic;
using RoR2.UI;
using UnityEngine;
using Xunit;
using static System.FormattableString;

namespace ReincarnationDisplay.Tests
{
	/// <summary>
	/// One test for each job in PROJECT.md, in its order.
	/// </summary>
	public class JobTests
	{
		[Fact]
		public void Load_BindsElevenSettingsInTheConfigFileAndHooksTheHudUntilDestroyed()
		{
			using Host host = new Host("[Debug]\nDebugLogging = true\n");
			string[] lines = File.ReadAllLines(host.ConfigPath);
			// Four sections in this order and eleven setting lines, each matched as a word key
			// followed by " = ".
			Assert.Equal(new[] { "[Panel]", "[World]", "[Timing]", "[Debug]" }, lines.Where(l => l.StartsWith("[")));
			Assert.Equal(11, lines.Count(l => Regex.IsMatch(l, @"^\w+ = ")));
			Assert.Contains("DumpZonesKey = F8", lines);
			Assert.Contains("PanelOffsetY = -6", lines);
			Assert.True(Host.Settings.DebugLogging.Value);
			host.Frames(2f / 60f);
			Assert.NotNull(host.Hud.GetComponent<ReincarnationDisplayController>());

			// Once the plugin object is destroyed, a new HUD given a body gets no controller, so
			// the hook ends with the plugin.
			Object.Destroy(Chainloader.PluginInfos["lanrizo.ReincarnationDisplay"].Instance);
			HUD other = new GameObject("OtherHud").AddComponent<HUD>();
			other.targetBodyObject = host.Body.gameObject;
			host.Frames(2f / 60f);
			Assert.Null(other.GetComponent<ReincarnationDisplayController>());
		}

		[Fact]
		public void OptionsMenu_GetsTheDescriptionIconAndTenOptionsOnlyWithRiskOfOptions()
		{
			using (new Host())
			{
				Assert.StartsWith("Shows the Reincarnation page's sacrifice zones", ModSettingsManager.Description);
				Assert.Equal(16, ModSettingsManager.Icon.texture.width);
				// Sliders render as Key[min..max/step format]; Invariant keeps "." as the decimal
				// point whatever the culture. DumpZonesKey, the eleventh setting, is not among the
				// ten options.
				string options = string.Join(" ", ModSettingsManager.Options.Select(o => o is StepSliderOption s
					? Invariant($"{o.Entry.Key}[{s.Config.min}..{s.Config.max}/{s.Config.increment} {s.Config.FormatString}]")
					: o.Entry.Key));
				Assert.Equal("ShowPanel ShowZoneIndicator PanelOffsetY[-50..200/1 {0:0}px] PanelScale[0.5..2/0.05 {0:0.00}x] ShowWorldRings "
					+ "RingMaxDistance[25..1000/25 {0:0}m] StageStartWindowSeconds[5..120/1 {0:0}s] HideStageStartZoneAfterWindow DebugLogging DebugAlwaysShow", options);
			}
			// With the display plugin alone, nothing is registered with the options menu.
			using (new Host(null, typeof(ReincarnationDisplayPlugin)))
			{
				Assert.Null(ModSettingsManager.Description);
				Assert.Empty(ModSettingsManager.Options);
			}
		}

		[Fact]
		public void HudAttach_OneControllerPerHudPanelOnceTheIconExistsRingsRemade()
		{
			using Host host = new Host();
			KeyItemIcon icon = host.Hud.keyItemIcon;
			host.Hud.keyItemIcon = null;
			host.Frames(2f / 60f);
			Assert.Null(host.Label);
			// Toggling the target body null, body, null still leaves one controller on the HUD.
			for (int i = 0; i < 3; i++)
			{
				host.Hud.targetBodyObject = i % 2 == 0 ? null : host.Body.gameObject;
				host.Frames();
			}
			Assert.Single(host.Hud.GetComponentsInChildren<ReincarnationDisplayController>());
			// Within three frames of the icon's return exactly one panel exists under it.
			host.Hud.keyItemIcon = icon;
			host.Frames(3f / 60f);
			Assert.Single(host.Icon.GetComponentsInChildren<ZoneHudPanel>(true));

			// The rings object is made again one frame after being destroyed.
			Object.Destroy(Object.FindObjectsOfType<ZoneWorldRings>().Single().gameObject);
			host.Frames();
			Assert.Single(Object.FindObjectsOfType<ZoneWorldRings>());
		}

		[Fact]
		public void PageState_NoneUsableDisabledFromTheBodyAndDebugAlwaysShow()
		{
			using Host host = new Host();
			Assert.Equal(PageState.Usable, ZoneScanner.GetPageState(host.Body));
			host.Body.inventory.SetDisabledCount(DLC4Content.Items.PageDie, 1);
			Assert.Equal(PageState.Disabled, ZoneScanner.GetPageState(host.Body));
			// Zero health gives None even with the page held.
			host.Body.healthComponent.health = 0f;
			Assert.Equal(PageState.None, ZoneScanner.GetPageState(host.Body));

			CharacterBody pageless = new GameObject("Pageless", typeof(HealthComponent), typeof(Inventory), typeof(CharacterBody)).GetComponent<CharacterBody>();
			Assert.Equal(PageState.None, ZoneScanner.GetPageState(pageless));
			// The pageless body sits at the origin, inside this tube; with no page the panel stays
			// hidden until DebugAlwaysShow forces it, reading ready.
			host.Zone<VerticalTubeZone>(Vector3.zero);
			host.Hud.targetBodyObject = pageless.gameObject;
			host.Frames(0.2f);
			Assert.Equal(0f, host.Alpha);
			Host.Settings.DebugAlwaysShow.Value = true;
			host.Frames(0.2f);
			Assert.Equal(1f, host.Alpha);
			Assert.Contains("REINCARNATION READY", host.Label.text);
		}

		[Fact]
		public void ZoneScan_CountsValidZonesWithShapeSizeWindowAndTheZoneHoldingThePlayer()
		{
			using Host host = new Host();
			// A disabled zone is left out, so the scan lists only the box and the sphere, in
			// creation order.
			host.Zone<VerticalTubeZone>(new Vector3(50f, 0f, 50f)).isDisabled = true;
			// A box of half side 3 around (100, 0, 100) holds the body at (100, 1, 100); the
			// sphere of radius 8 there holds it too, and inside is 0, the box.
			host.Zone<BoxZone>(new Vector3(100f, 0f, 100f), 3f);
			CursedBookSacrificeZone start = host.Zone<SphereZone>(new Vector3(100f, 0f, 100f), 8f);
			start.useRerollSceneInstead = true;
			// The reroll flag makes this the stage-start zone; its 30 s timer after 12 s leaves 18
			// s of window.
			Timer timer = start.gameObject.AddComponent<Timer>();
			timer.duration = 30f;
			timer.timerRunning = true;
			host.Frames(12f);

			var zones = host.Scan(out int inside);
			Assert.Equal(new[] { ZoneShape.Box, ZoneShape.Sphere }, zones.Select(z => z.Shape));
			Assert.Equal(new Vector3(3f, 3f, 3f), zones[0].HalfExtents);
			Assert.Equal(8f, zones[1].Radius);
			Assert.Equal(new[] { false, true }, zones.Select(z => z.IsStageStart));
			Assert.Equal(18f, zones[1].WindowRemaining, 2);
			Assert.Equal(0, inside);
			Assert.Equal(new[] { true, true }, zones.Select(z => z.PlayerInside));
		}

		[Fact]
		public void PanelInAZone_ShowsReadyDestinationAndStageCountThenFadesOut()
		{
			using Host host = new Host();
			host.Zone<VerticalTubeZone>(new Vector3(100f, 0f, 100f)).doNotIncrementStageNumber = true;
			Host.Settings.PanelScale.Value = 1.5f;
			// The panel fades in over 0.1 to 0.2 s: part-way at 0.1 s, full at 0.2 s.
			host.Frames(0.1f);
			Assert.InRange(host.Alpha, 0.1f, 0.9f);
			host.Frames(0.1f);
			Assert.Equal(1f, host.Alpha);
			Assert.Equal(new Vector3(1.5f, 1.5f, 1.5f), host.Panel.localScale);
			Assert.Equal("<color=#027AFF><b>REINCARNATION READY</b></color>\n<b>Destination: Old Aqueduct</b>\n"
				+ "<size=85%><color=#A0A0A0>Stage count unchanged</color></size>", host.Label.text);

			// The disabling reason names the RoamingItemDisable item through its language string.
			host.Body.inventory.GiveItem(DLC4Content.Items.RoamingItemDisable);
			host.Body.inventory.SetDisabledCount(DLC4Content.Items.PageDie, 1);
			host.Frames();
			Assert.StartsWith("<color=#FF5A5A><b>REINCARNATION DISABLED</b></color>\n<color=#FF5A5A>Disabled by Roaming Disabler</color>", host.Label.text);

			// Leaving the zone with the indicator off fades the panel out over the same span.
			Host.Settings.ShowZoneIndicator.Value = false;
			host.Body.transform.position = new Vector3(150f, 1f, 150f);
			host.Frames(0.1f);
			Assert.InRange(host.Alpha, 0.1f, 0.9f);
			host.Frames(0.1f);
			Assert.Equal(0f, host.Alpha);
		}

		[Fact]
		public void HintOutsideAZone_CountsWholeStageZonesAndHidesWhenOff()
		{
			using Host host = new Host();
			host.Zone<VerticalTubeZone>(Vector3.zero);
			host.Zone<BoxZone>(new Vector3(-50f, 0f, 0f)).useRerollSceneInstead = true;
			// The body at (100, 1, 100) is outside both zones, so the hint shows; the expected
			// text counts a single zone here although two were placed.
			host.Frames(0.2f);
			Assert.Equal("<size=90%><color=#027AFF>Sacrifice zone on this stage</color></size>", host.Label.text);
			host.Zone<SphereZone>(new Vector3(0f, 0f, 50f));
			// The plural wording appears at two zones, with a red note while the page is disabled.
			host.Body.inventory.SetDisabledCount(DLC4Content.Items.PageDie, 1);
			host.Frames();
			Assert.Equal("<size=90%><color=#027AFF>2 sacrifice zones on this stage</color> <color=#FF5A5A>(page disabled)</color></size>", host.Label.text);

			Host.Settings.ShowZoneIndicator.Value = false;
			host.Frames(0.2f);
			Assert.Equal(0f, host.Alpha);
			Host.Settings.ShowZoneIndicator.Value = true;
			// Standing inside the tube with ShowPanel off, the label still reads the stage hint.
			host.Body.transform.position = Vector3.zero;
			Host.Settings.ShowPanel.Value = false;
			host.Frames(0.2f);
			Assert.Contains("2 sacrifice zones", host.Label.text);
		}

		[Fact]
		public void WorldRings_ACircleForEachNearbyZoneBrighterInsideOffWithTheSetting()
		{
			using Host host = new Host();
			// The tube is centred on the body and the box lies 30 along z; the far sphere gets no
			// ring.
			host.Zone<VerticalTubeZone>(new Vector3(100f, 0f, 100f));
			host.Zone<BoxZone>(new Vector3(100f, 0f, 130f), 4f);
			host.Zone<SphereZone>(new Vector3(-100f, 0f, -200f));
			host.Frames(2f / 60f);
			LineRenderer[] lines = host.Lines.OrderBy(l => l.GetPosition(0).z).ToArray();
			Assert.Equal(2, lines.Length);
			Assert.All(lines, l => Assert.True(l.loop));
			// Point counts match perimeters rounded up: 2π·10 ≈ 62.8 gives 63 for the tube, 4·8 =
			// 32 for the box of half side 4.
			Assert.Equal(new[] { 63, 32 }, lines.Select(l => l.positionCount));
			Assert.All(Enumerable.Range(0, 63), i => Assert.Equal(0.2f, lines[0].GetPosition(i).y, 3));
			// The tube holds the body, so its ring is wider and more opaque; every tube point lies
			// 0.2 above the ground.
			Assert.Equal(new[] { 0.4f, 0.25f }, lines.Select(l => l.widthMultiplier));
			Assert.Equal(new[] { 0.95f, 0.45f }, lines.Select(l => l.startColor.a));

			Host.Settings.ShowWorldRings.Value = false;
			host.Frames();
			Assert.Empty(host.Lines);
		}

		[Fact]
		public void Debug_LogsNewZonesOnceWarnsOfABuffMismatchAndDumpsOnF8()
		{
			using Host host = new Host("[Debug]\nDebugLogging = true\n");
			// The new zone is logged once within 0.45 s; the mismatch warning comes only between
			// 0.45 and 0.55 s, with the body inside the tube but without the buff.
			host.Zone<VerticalTubeZone>(new Vector3(100f, 0f, 100f)).name = "Altar";
			host.Frames(0.45f);
			Assert.Single(host.Log, l => l.StartsWith("[Info:ReincarnationDisplay] New sacrifice zone 'Altar'"));
			Assert.DoesNotContain(host.Log, l => l.Contains("mismatch"));
			host.Frames(0.1f);
			Assert.Single(host.Log, l => l.StartsWith("[Warning:ReincarnationDisplay] In-zone mismatch: local check says True, server buff says False"));

			Input.Press(KeyCode.F8);
			host.Frames();
			// The dump header names the scene by its catalog name, and each zone by its object
			// name.
			Assert.Contains(host.Log, l => l.StartsWith("[Info:ReincarnationDisplay] === Sacrifice zone dump: scene=plains"));
			Assert.Contains(host.Log, l => l.StartsWith("[Info:ReincarnationDisplay] Sacrifice zone 'Altar'"));
		}
	}
}
