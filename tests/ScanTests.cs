/*
 * Calls ZoneScanner directly on a Host: Scan's filtering, shapes, stage-start window and returned
 * index, DescribeOutcome's wording and stage-count flag, GetCollectionCandidates and SceneName.
 * Tests change zone fields, page count, NetworkServer.active and settings between scans.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2;
using RoR2.EntityLogic;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace ReincarnationDisplay.Tests
{
	/// <summary>
	/// ZoneScanner: which zones count, their shapes, the stage-start window and the outcome wording.
	/// </summary>
	public class ScanTests
	{
		[Fact]
		public void EachReasonAZoneDoesNotCountSkipsIt()
		{
			using Host host = new Host();
			// Beach needs an expansion the run lacks, there is no next stage, and the body now
			// holds two pages; each case below relies on one of these.
			host.Beach.requiredExpansion = new ExpansionDef();
			host.Run.nextStageScene = null;
			host.Body.inventory.GiveItem(DLC4Content.Items.PageDie);
			var reasons = new (string, Action<CursedBookSacrificeZone>)[]
			{
				("inactive", z => z.gameObject.SetActive(false)),
				("disabled", z => z.isDisabled = true),
				("run flag false", z => z.runFlagConditionResult = false),
				("zone component destroyed", z => UnityEngine.Object.Destroy((UnityEngine.Object)z.zone)),
				("reroll with no other stage", z => z.useRerollSceneInstead = true),
				("next with no next stage", z => z.useNextSceneInstead = true),
				("collection of no pickable stage", z => { z.useExplicitSceneInstead = false; z.sceneCollection = new SceneCollection { sceneEntries = new[] { new SceneCollection.SceneEntry { sceneDef = host.Beach } } }; }),
				("explicit stage of a disabled expansion", z => z.explicitScene = host.Beach),
				("two pages for ChampionRush", z => z.pageRequirement = CursedBookSacrificeZone.PageRequirements.ChampionRush),
			};
			// Each zone counts on its own before its change and not after, then is destroyed so
			// the next case scans alone.
			foreach ((string reason, Action<CursedBookSacrificeZone> spoil) in reasons)
			{
				CursedBookSacrificeZone zone = host.Zone<VerticalTubeZone>(Vector3.zero);
				Assert.Single(host.Scan(out _));
				spoil(zone);
				Assert.True(host.Scan(out _).Count == 0, reason);
				UnityEngine.Object.Destroy(zone.gameObject);
			}

			// Three pages count a ChampionRush zone but not a Providence one; six count both.
			host.Body.inventory.GiveItem(DLC4Content.Items.PageDie);
			host.Zone<VerticalTubeZone>(Vector3.zero).pageRequirement = CursedBookSacrificeZone.PageRequirements.ChampionRush;
			host.Zone<VerticalTubeZone>(Vector3.zero).pageRequirement = CursedBookSacrificeZone.PageRequirements.Providence;
			Assert.Single(host.Scan(out _));
			host.Body.inventory.GiveItem(DLC4Content.Items.PageDie, 3);
			Assert.Equal(2, host.Scan(out _).Count);

			// A next-stage zone with no next stage is skipped while NetworkServer is active and
			// counted when it is not.
			host.Zone<VerticalTubeZone>(Vector3.zero).useNextSceneInstead = true;
			Assert.Equal(2, host.Scan(out _).Count);
			NetworkServer.active = false;
			Assert.Equal(3, host.Scan(out _).Count);
		}

		[Fact]
		public void HugeOrInvertedZonesCoverTheWholeStage()
		{
			using Host host = new Host();
			// A radius of 10000 or an inverted sphere or box is reported as Everywhere and holds
			// the body.
			host.Zone<VerticalTubeZone>(Vector3.zero, 10000f);
			host.Zone<SphereZone>(Vector3.zero, 10000f);
			((SphereZone)host.Zone<SphereZone>(Vector3.zero).zone).isInverted = true;
			((BoxZone)host.Zone<BoxZone>(Vector3.zero).zone).isInverted = true;
			List<ZoneInfo> zones = host.Scan(out int inside);
			Assert.All(zones, z => Assert.Equal(ZoneShape.Everywhere, z.Shape));
			Assert.Equal(new[] { true, true, true, true }, zones.Select(z => z.PlayerInside));
		}

		[Fact]
		public void StageStartWindowFromTimerFallbackAndClientCap()
		{
			using Host host = new Host();
			GameObject prefab = new GameObject("StartZone");
			prefab.SetActive(false);
			// The spawner's card prefab is named StartZone, so a zone named "StartZone(Clone)"
			// counts as stage-start with no reroll flag or timer.
			new GameObject("Spawner").AddComponent<DLC4SacrificeZoneSpawner>().reincarnateCard = new SpawnCard { prefab = prefab };
			CursedBookSacrificeZone untimed = host.Zone<SphereZone>(Vector3.zero);
			untimed.gameObject.name = "StartZone(Clone)";
			CursedBookSacrificeZone timed = host.Zone<SphereZone>(Vector3.zero);
			timed.useRerollSceneInstead = true;
			Timer timer = timed.gameObject.AddComponent<Timer>();
			timer.duration = 20f;
			timer.timerRunning = true;
			host.Frames(12f);
			Host.Settings.StageStartWindowSeconds.Value = 15f;
			// The untimed zone uses the setting: 15 − 12 elapsed = 3; the timed one reports 20 −
			// 12 = 8.
			Assert.Equal(new[] { 3f, 8f }, host.Scan(out _).Select(z => (float)Math.Round(z.WindowRemaining, 2)));

			// Rewinding the stopwatch to 4 gives 20 − 4 = 16 on the server, while off the server
			// the value stays 8.
			timer.stopwatch = 4f;
			NetworkServer.active = false;
			Assert.Equal(8f, host.Scan(out _)[1].WindowRemaining, 2);
			NetworkServer.active = true;
			Assert.Equal(16f, host.Scan(out _)[1].WindowRemaining, 2);

			// At 16 s both windows have run out and the zones are hidden; with hiding off the
			// untimed zone reads 15 − 16 = −1 and the stopped timer 0.
			timer.timerRunning = false;
			host.Frames(4f);
			Assert.Empty(host.Scan(out _));
			Host.Settings.HideStageStartZoneAfterWindow.Value = false;
			Assert.Equal(new[] { -1f, 0f }, host.Scan(out _).Select(z => (float)Math.Round(z.WindowRemaining, 2)));
		}

		[Fact]
		public void TheIndexOfTheFirstZoneHoldingThePlayerCountsEarlierResults()
		{
			using Host host = new Host();
			host.Zone<VerticalTubeZone>(Vector3.zero);
			host.Zone<BoxZone>(host.Body.corePosition);
			host.Zone<SphereZone>(host.Body.corePosition);
			// Scan appends after the existing entry, and the returned index counts it: tube 1, box
			// 2, sphere 3, so the first zone holding the body is 2.
			List<ZoneInfo> results = new List<ZoneInfo> { new ZoneInfo() };
			Assert.Equal(2, ZoneScanner.Scan(host.Body, results));
			Assert.Equal(new[] { false, false, true, true }, results.Select(z => z.PlayerInside));
			host.Body.transform.position = new Vector3(-50f, 0f, -50f);
			Assert.Equal(-1, ZoneScanner.Scan(host.Body, results));
		}

		[Fact]
		public void OutcomeWordingAndStageCount()
		{
			using Host host = new Host();
			// Two cleared stages make the reroll line "Reroll stage 3".
			host.Run.stageClearCount = 2;
			SceneCollection Collection(string name, params SceneDef[] scenes) => new SceneCollection { name = name, sceneEntries = scenes.Select(s => new SceneCollection.SceneEntry { sceneDef = s }).ToArray() };
			// A collection named TrialScenes reads as a Winnowing trial, other mixed collections
			// as a random stage, and one repeating a single stage as that destination.
			var cases = new (Action<CursedBookSacrificeZone>, string, bool)[]
			{
				(z => z.behaviour = CursedBookSacrificeZone.Behaviour.EnableArtifactWorld, "Opens the Veil of Memory", false),
				(z => z.useRerollSceneInstead = true, "Reroll stage 3", false),
				(z => z.useNextSceneInstead = true, "Continues to the next stage", true),
				(z => { z.useExplicitSceneInstead = false; z.sceneCollection = Collection("Pair", host.Lake, host.Lake); }, "Destination: Old Aqueduct", true),
				(z => { z.useExplicitSceneInstead = false; z.sceneTierCollection = new SceneTierCollection { tiers = new[] { Collection("Tier", host.Beach, host.Lake) } }; }, "Continues to the next stage", true),
				(z => { z.useExplicitSceneInstead = false; z.sceneCollection = Collection("TrialScenes", host.Beach, host.Lake); }, "Enters a random Winnowing trial", true),
				(z => { z.useExplicitSceneInstead = false; z.sceneCollection = Collection("Any", host.Beach, host.Lake); }, "Continues to a random stage", true),
				(z => { }, "Destination: Old Aqueduct", true),
				(z => z.explicitScene = null, "Unknown destination", true),
			};
			foreach ((Action<CursedBookSacrificeZone> setup, string wording, bool keeps) in cases)
			{
				// Every zone asks not to raise the stage count; only the artifact and reroll
				// outcomes still report keepsStageCount false.
				CursedBookSacrificeZone zone = host.Zone<VerticalTubeZone>(Vector3.zero);
				zone.doNotIncrementStageNumber = true;
				setup(zone);
				Assert.Equal((wording, keeps), (ZoneScanner.DescribeOutcome(zone, out bool keepsStageCount), keepsStageCount));
			}
		}

		[Fact]
		public void CollectionCandidatesTakeFallbacksLoopedVariantsTheTierOfTheStageAndNoDuplicates()
		{
			using Host host = new Host();
			host.Beach.requiredExpansion = new ExpansionDef();
			SceneDef loopedPlains = new SceneDef { cachedName = "plains2" };
			host.Plains.loopedSceneDef = loopedPlains;
			SceneCollection first = new SceneCollection { sceneEntries = new[] { new SceneCollection.SceneEntry { sceneDef = host.Plains } } };
			SceneCollection second = new SceneCollection
			{
				sceneEntries = new[]
				{
					new SceneCollection.SceneEntry { sceneDef = host.Beach, fallbackSceneDef = host.Lake },
					new SceneCollection.SceneEntry { sceneDef = host.Plains },
					new SceneCollection.SceneEntry { sceneDef = host.Lake },
				}
			};
			CursedBookSacrificeZone zone = host.Zone<VerticalTubeZone>(Vector3.zero);
			zone.sceneTierCollection = new SceneTierCollection { tiers = new[] { first, second } };
			List<SceneDef> candidates = new List<SceneDef>();
			host.Run.stageClearCount = 1;
			// At one cleared stage the second tier is used: Beach lacks its expansion so its
			// fallback Lake is taken, Plains follows, and the repeated Lake is dropped.
			ZoneScanner.GetCollectionCandidates(zone, candidates);
			Assert.Equal(new[] { host.Lake, host.Plains }, candidates);
			host.Run.stageClearCount = 6;
			// At six cleared stages the second tier still applies and Plains becomes its looped
			// scene; the list is refilled, not appended to.
			ZoneScanner.GetCollectionCandidates(zone, candidates);
			Assert.Equal(new[] { host.Lake, loopedPlains }, candidates);
		}

		[Fact]
		public void SceneNameFallsBackToTheCatalogName()
		{
			using Host host = new Host();
			Assert.Equal("Windy Plains", ZoneScanner.SceneName(host.Plains));
			// Beach has no language string, so its catalog name is used; an empty string falls
			// back the same way.
			Assert.Equal("beach", ZoneScanner.SceneName(host.Beach));
			Language.strings["MAP_BEACH"] = "";
			Assert.Equal("beach", ZoneScanner.SceneName(host.Beach));
			// Restores the language table for later tests.
			Language.strings.Remove("MAP_BEACH");
		}
	}
}
