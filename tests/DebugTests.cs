/*
 * Checks two debug outputs through a Host with DebugLogging on: the in-zone mismatch warning
 * between the local zone check and the server's ready buff, logged once per continuous
 * disagreement, and the F8 dump of the stage-start spawner's prefab, which logs nothing without
 * DebugLogging.
 */
using System.Linq;
using RoR2;
using UnityEngine;
using Xunit;

namespace ReincarnationDisplay.Tests
{
	/// <summary>
	/// The buff mismatch warning and the zone dump.
	/// </summary>
	public class DebugTests
	{
		private const string Config = "[Debug]\nDebugLogging = true\n";

		[Fact]
		public void TheMismatchWarningComesOncePerContinuousMismatchAndAgainAfterTheyAgreed()
		{
			using Host host = new Host(Config);
			// The buff with no zone nearby is a disagreement, and the position in the warning is
			// the body's, as Host places it.
			BuffDef ready = DLC4Content.Buffs.CursedBookReadyForSacrifice;
			host.Body.AddBuff(ready);
			host.Frames(2f);
			Assert.Single(host.Log, l => l.Contains("In-zone mismatch: local check says False, server buff says True at (100.00, 1.00, 100.00)"));
			host.Zone<VerticalTubeZone>(host.Body.corePosition);
			host.Frames(1f);
			host.Body.RemoveBuff(ready);
			// After a second of agreement inside the tube, removing the buff starts a new
			// disagreement: not yet warned at 0.45 s, warned by 0.55 s.
			host.Frames(0.45f);
			Assert.Single(host.Log, l => l.Contains("mismatch"));
			host.Frames(0.1f);
			Assert.Equal(2, host.Log.Count(l => l.Contains("mismatch")));

			host.Body.AddBuff(ready);
			host.Frames();
			// With the page disabled, the renewed disagreement brings no third warning.
			host.Body.inventory.SetDisabledCount(DLC4Content.Items.PageDie, 1);
			host.Frames(0.6f);
			Assert.Equal(2, host.Log.Count(l => l.Contains("mismatch")));
		}

		[Fact]
		public void TheDumpNamesTheSpawnerPrefabOrItsAbsenceAndNeedsDebugLogging()
		{
			using (Host host = new Host(Config))
			{
				Input.Press(KeyCode.F8);
				host.Frames();
				Assert.Contains("[Info:ReincarnationDisplay] No DLC4SacrificeZoneSpawner in this scene.", host.Log);
				GameObject prefab = new GameObject("StartZone");
				prefab.AddComponent<SphereZone>().radius = 5f;
				new GameObject("Spawner").AddComponent<DLC4SacrificeZoneSpawner>().reincarnateCard = new SpawnCard { prefab = prefab };
				Input.Press(KeyCode.F8);
				host.Frames();
				Assert.Contains("[Info:ReincarnationDisplay] Stage-start spawn card prefab 'StartZone':\n  [StartZone] UnityEngine.Transform\n  [StartZone] RoR2.SphereZone\n      radius=5\n      isInverted=False\n", host.Log);
			}
			using (Host host = new Host())
			{
				Input.Press(KeyCode.F8);
				host.Frames();
				Assert.Empty(host.Log);
			}
		}
	}
}
