/*
 * Checks how world rings follow the terrain, shrink for spheres, depend on distance from the body,
 * and are rebuilt or reused from a pool, read through Host.Lines.
 */
using System;
using System.Linq;
using RoR2;
using UnityEngine;
using Xunit;

namespace ReincarnationDisplay.Tests
{
	/// <summary>
	/// ZoneWorldRings: pieces on uneven ground, spheres, range, rebuilds and the pool.
	/// </summary>
	public class RingTests
	{
		private static Vector3[] Points(LineRenderer line) => Enumerable.Range(0, line.positionCount).Select(line.GetPosition).ToArray();

		[Fact]
		public void ARingAcrossACliffBreaksIntoOpenPiecesAndDropsShortOnes()
		{
			using Host host = new Host();
			// Radius 10 at x 30 spans x 20..40, half over the ledge (x 30..60, top 5): the ring
			// splits into open pieces 0.2 above each surface, keeping all 63 points.
			host.Zone<VerticalTubeZone>(new Vector3(30f, 0f, -100f));
			host.Frames(2f / 60f);
			LineRenderer[] pieces = host.Lines;
			Assert.Equal(2, pieces.Length);
			Assert.All(pieces, p => Assert.False(p.loop));
			Assert.Equal(63, pieces.Sum(p => p.positionCount));
			Assert.Equal(new[] { 0.2f, 5.2f }, pieces.Select(p => Points(p).Select(q => (float)Math.Round(q.y, 2)).Distinct().Single()).OrderBy(y => y));

			// The 0.5-wide pillar stands on the tube's edge at x −90; its piece is too short to
			// keep, leaving one open piece of 62 points at ground height.
			Host.Box("Pillar", new Vector3(-90f, 2f, -100f), new Vector3(0.5f, 4f, 0.5f));
			host.Zone<VerticalTubeZone>(new Vector3(-100f, 0f, -100f));
			host.Frames(2f / 60f);
			LineRenderer piece = host.Lines.Single(l => l.GetPosition(0).x < 0f);
			Assert.False(piece.loop);
			Assert.Equal(62, piece.positionCount);
			Assert.All(Points(piece), p => Assert.Equal(0.2f, p.y, 3));
		}

		[Fact]
		public void ASphereRingIsItsCrossSectionAtTheGroundAndNoneWhenTooSmall()
		{
			using Host host = new Host();
			// Radius 10 centred 6 up cuts the ground in a circle of √(100 − 36) = 8; centred 9.99
			// up the cut has radius about 0.45 and gets no ring.
			host.Zone<SphereZone>(new Vector3(0f, 6f, 0f));
			host.Zone<SphereZone>(new Vector3(-50f, 9.99f, 0f));
			host.Frames(2f / 60f);
			LineRenderer ring = host.Lines.Single();
			Assert.True(ring.loop);
			Assert.Equal(51, ring.positionCount);
			Assert.All(Points(ring), p => Assert.Equal(8f, new Vector2(p.x, p.z).magnitude, 3));
		}

		[Fact]
		public void RingsAreShownWithinRingMaxDistanceOfACircleOrBoxEdge()
		{
			using Host host = new Host();
			Host.Settings.RingMaxDistance.Value = 25f;
			// Distance runs from the body at (100, 100) to the nearest edge: tubes 24 and 26,
			// boxes 28 and 22, so within 25 only the first tube (min x 124) and second box (min x
			// 98).
			host.Zone<VerticalTubeZone>(new Vector3(134f, 0f, 100f));
			host.Zone<VerticalTubeZone>(new Vector3(100f, 0f, 136f));
			host.Zone<BoxZone>(new Vector3(130f, 0f, 100f)).transform.localScale = new Vector3(4f, 2f, 80f);
			host.Zone<BoxZone>(new Vector3(100f, 0f, 130f)).transform.localScale = new Vector3(4f, 2f, 16f);
			host.Frames(2f / 60f);
			Assert.Equal(new[] { 98f, 124f }, host.Lines.Select(l => Points(l).Min(p => p.x)).OrderBy(x => x).Select(x => (float)Math.Round(x)));
		}

		[Fact]
		public void ARingIsRebuiltOnlyBeyondTheToleranceAndReleasedToThePoolWhenItsZoneLeaves()
		{
			using Host host = new Host();
			CursedBookSacrificeZone zone = host.Zone<VerticalTubeZone>(new Vector3(100f, 0f, 80f));
			host.Frames(2f / 60f);
			LineRenderer line = host.Lines.Single();
			// A 0.04 move leaves the ring unchanged; 0.06 rebuilds it, so the tolerance lies
			// between.
			zone.transform.position = new Vector3(100.04f, 0f, 80f);
			host.Frames();
			Assert.Equal(110f, line.GetPosition(0).x, 3);
			zone.transform.position = new Vector3(100.06f, 0f, 80f);
			host.Frames();
			Assert.Equal(110.06f, line.GetPosition(0).x, 3);

			// A destroyed zone's ring returns to the pool, and the next zone reuses that same
			// LineRenderer.
			UnityEngine.Object.Destroy(zone.gameObject);
			host.Frames();
			Assert.Empty(host.Lines);
			host.Zone<VerticalTubeZone>(new Vector3(100f, 0f, 120f));
			host.Frames();
			Assert.Same(line, host.Lines.Single());
			Assert.Equal(120f, line.GetPosition(0).z, 3);
		}
	}
}
