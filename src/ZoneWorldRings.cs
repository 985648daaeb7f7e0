using System.Collections.Generic;
using UnityEngine;
using RoR2;

namespace ReincarnationDisplay
{
    // Draws each nearby zone as a thin ring on the terrain, brighter and
    // wider while the player stands inside it.
    //
    // Each rim sample is dropped onto its own local ground, so a ring on
    // sloped ground follows the terrain around the curve instead of hanging
    // at a single height. Neighbouring samples are only joined when their
    // height difference stays within MaxStepHeight plus MaxSlope times their
    // horizontal gap, so a ring breaks at cliffs and ledges instead of being
    // stitched across them.
    internal sealed class ZoneWorldRings : MonoBehaviour
    {
        /// <summary>
        /// Base width, in world units, of a ring the player is outside; scaled in through
        /// widthMultiplier each update.
        /// </summary>
        private const float LineWidth = 0.25f;
        private const float InsideLineWidth = 0.4f;
        /// <summary>
        /// Lifts every sample above its hit point so the line is not hidden inside the ground it
        /// rests on.
        /// </summary>
        private const float GroundOffset = 0.2f;
        // Changes in a zone's centre, radius or half-extents below this keep
        // the existing ring rather than re-running all its ground raycasts.
        private const float RebuildTolerance = 0.05f;
        // Spacing between adjacent ground samples along the rim.
        private const float SampleSpacing = 1f;
        /// <summary>
        /// Lower bound on samples so small rings stay round; a radius-2 circle (perimeter about
        /// 12.6) still gets 32 samples.
        /// </summary>
        private const int MinSamples = 32;
        // Upper cap on per-ring sample count (~perimeter / SampleSpacing,
        // clamped to [MinSamples, MaxSamples]).
        private const int MaxSamples = 512;
        // Each sample's ray starts this far above the ring's floor level and
        // is cast straight down for RayAbove + RayBelow.
        private const float RayAbove = 15f;
        /// <summary>
        /// With RayAbove this gives a 45-unit downward cast starting 15 above the floor level, so
        /// ground up to 15 above or 30 below that level is found.
        /// </summary>
        private const float RayBelow = 30f;
        // Largest height difference between neighbouring samples accepted as
        // the same continuous ground, before the slope allowance below.
        private const float MaxStepHeight = 0.75f;
        // Extra height difference allowed per unit of horizontal gap between
        // two neighbouring samples.
        private const float MaxSlope = 1.2f;
        // A piece shorter than this is discarded.
        private const int MinPieceSamples = 3;
        /// <summary>
        /// Alpha 0.45 keeps rings for zones the player is outside translucent; the inside colour is
        /// nearly opaque.
        /// </summary>
        private static readonly Color RingColor = new Color(0.76f, 0.55f, 1f, 0.45f);
        private static readonly Color InsideRingColor = new Color(0.86f, 0.66f, 1f, 0.95f);

        /// <summary>
        /// Minimum depth searched below a zone's centre for its floor level.
        /// </summary>
        private const float FloorSearchReach = 20f;
        /// <summary>
        /// The first floor ray starts this far above the centre so ground level with the centre is
        /// still hit.
        /// </summary>
        private const float FloorSearchLift = 1f;
        /// <summary>
        /// A sphere whose ground cross-section radius is smaller than this draws no ring.
        /// </summary>
        private const float MinCrossSectionRadius = 0.5f;

        /// <summary>
        /// Keyed by zone, so a zone keeps its ring and line objects from update to update.
        /// </summary>
        private readonly Dictionary<CursedBookSacrificeZone, Ring> rings = new Dictionary<CursedBookSacrificeZone, Ring>();
        private readonly Stack<Ring> pool = new Stack<Ring>();
        /// <summary>
        /// Stale zones are gathered first because the dictionary can't be changed while it is being
        /// enumerated.
        /// </summary>
        private readonly List<CursedBookSacrificeZone> staleZones = new List<CursedBookSacrificeZone>();

        // Per-sample scratch for one Rebuild(): each angle's ground-level point,
        // and whether a valid floor was found there at all. Reused every
        // rebuild so a rebuild doesn't allocate.
        private readonly Vector3[] samples = new Vector3[MaxSamples];
        /// <summary>
        /// Same indexing as samples; a false entry means the ray missed, and that sample is never
        /// joined to a neighbour.
        /// </summary>
        private readonly bool[] sampleOnFloor = new bool[MaxSamples];

        // Scratch list reused by EmitPieces() for the piece currently being
        // built.
        private readonly List<Vector3> piece = new List<Vector3>();

        /// <summary>
        /// Stays null when no sprite material is found, which makes UpdateRings do nothing.
        /// </summary>
        private Material material;

        public static ZoneWorldRings Create()
        {
            var go = new GameObject("ReincarnationZoneRings");
            return go.AddComponent<ZoneWorldRings>();
        }

        private void Awake()
        {
            // Cloned from the default sprite material rather than built from
            // a shader name.
            var source = GetDefaultSpriteMaterial();
            if (!source)
            {
                ReincarnationDisplayPlugin.Log.LogError(
                    "No usable line material found; world rings are disabled.");
                return;
            }

            material = new Material(source);
        }

        private void OnDestroy()
        {
            if (material)
            {
                // The clone is owned by this component, so it is destroyed with it.
                Object.Destroy(material);
            }
        }

        // A plain sprite renderer always has a default material, which is all
        // a LineRenderer needs to borrow a usable shader.
        private static Material GetDefaultSpriteMaterial()
        {
            var probeObj = new GameObject("ReincarnationMaterialProbe");
            try
            {
                return probeObj.AddComponent<SpriteRenderer>().sharedMaterial;
            }
            finally
            {
                // DestroyImmediate removes the probe in the same frame; the returned
                // sharedMaterial is a shared asset and stays valid.
                Object.DestroyImmediate(probeObj);
            }
        }

        public void Clear()
        {
            if (rings.Count == 0)
            {
                return;
            }

            foreach (var ring in rings.Values)
            {
                Release(ring);
            }

            rings.Clear();
        }

        /// <summary>
        /// Rings are rebuilt only when a zone's shape or size changes, while colour and width are
        /// set every call. Any ring whose zone is missing from zones or out of range is returned to
        /// the pool.
        /// </summary>
        public void UpdateRings(List<ZoneInfo> zones, Vector3 viewer, float maxDistance)
        {
            if (!material)
            {
                return;
            }

            foreach (var info in rings.Values)
            {
                info.Seen = false;
            }

            foreach (var zone in zones)
            {
                // Everywhere and Unknown zones have no rim to draw.
                if (zone.Shape != ZoneShape.Tube && zone.Shape != ZoneShape.Sphere && zone.Shape != ZoneShape.Box)
                {
                    continue;
                }

                // Distance is measured to the zone's edge, not its centre, so a large zone is kept
                // while the viewer is near its rim.
                if (DistanceToEdge(zone, viewer) > maxDistance)
                {
                    continue;
                }

                if (!rings.TryGetValue(zone.Zone, out var ring))
                {
                    ring = Rent();
                    rings.Add(zone.Zone, ring);
                }

                ring.Seen = true;
                if (NeedsRebuild(ring, zone))
                {
                    // The viewer is passed only as a height fallback for non-sphere circles when
                    // no ground is found.
                    Rebuild(ring, zone, viewer);
                }

                var color = zone.PlayerInside ? InsideRingColor : RingColor;
                var width = zone.PlayerInside ? InsideLineWidth : LineWidth;
                for (var i = 0; i < ring.ActiveLines; i++)
                {
                    var line = ring.Lines[i];
                    line.startColor = color;
                    line.endColor = color;
                    line.widthMultiplier = width;
                }
            }

            foreach (var pair in rings)
            {
                if (!pair.Value.Seen)
                {
                    staleZones.Add(pair.Key);
                }
            }

            foreach (var zone in staleZones)
            {
                Release(rings[zone]);
                rings.Remove(zone);
            }

            staleZones.Clear();
        }

        private static float DistanceToEdge(ZoneInfo zone, Vector3 viewer)
        {
            // Horizontal only; height is ignored for both shapes.
            Vector2 offset = new Vector2(viewer.x - zone.Center.x, viewer.z - zone.Center.z);
            if (zone.Shape == ZoneShape.Box)
            {
                // Horizontal distance from a point to an axis-aligned box; zero inside it.
                var outside = new Vector2(Mathf.Max(0f, Mathf.Abs(offset.x) - zone.HalfExtents.x), Mathf.Max(0f, Mathf.Abs(offset.y) - zone.HalfExtents.z));
                return outside.magnitude;
            }
            // A circle's edge distance is the centre distance minus the radius, zero inside; e.g.
            // 12 from the centre of a radius-5 zone gives 7.
            return Mathf.Max(0f, offset.magnitude - zone.Radius);
        }

        private static bool NeedsRebuild(Ring ring, ZoneInfo zone)
        {
            // A ring from the pool has Built false, so it is always rebuilt on first use.
            if (ring.Built
                && ring.Shape == zone.Shape
                && (ring.Center - zone.Center).sqrMagnitude <= RebuildTolerance * RebuildTolerance
                && Mathf.Abs(ring.Radius - zone.Radius) <= RebuildTolerance
                && (ring.HalfExtents - zone.HalfExtents).sqrMagnitude <= RebuildTolerance * RebuildTolerance)
            {
                return false;
            }

            return true;
        }

        private void Rebuild(Ring ring, ZoneInfo zone, Vector3 viewer)
        {
            ring.Built = true;
            ring.Shape = zone.Shape;
            ring.Center = zone.Center;
            ring.Radius = zone.Radius;
            ring.HalfExtents = zone.HalfExtents;

            // Each sample sits on its own local ground rather than a common
            // level, so different parts of the same ring follow the terrain.
            int sampleCount = zone.Shape == ZoneShape.Box
                ? SampleBox(zone)
                : SampleCircle(zone, viewer);

            // Lines past ActiveLines after EmitPieces are left over from an earlier build and are
            // hidden below.
            ring.ActiveLines = 0;
            if (sampleCount > 0)
            {
                EmitPieces(ring, sampleCount);
            }

            for (var i = ring.ActiveLines; i < ring.Lines.Count; i++)
            {
                ring.Lines[i].gameObject.SetActive(false);
            }
        }

        // A Sphere zone's ring is its cross-section at the ground below its
        // centre (none if that cross-section is too small); other shapes use
        // the zone's radius at the ground found under the centre, or at the
        // viewer's height if no ground is found.
        private int SampleCircle(ZoneInfo zone, Vector3 viewer)
        {
            float r = zone.Radius;
            float floorY;
            if (zone.Shape == ZoneShape.Sphere)
            {
                floorY = TryGetGroundY(zone.Center, Mathf.Max(r, FloorSearchReach), out var groundY) ? groundY : zone.Center.y;
                // height is the centre's height above the floor; the cross-section radius is
                // sqrt(r² − height²), e.g. r 10 with the centre 6 above ground gives 8.
                float height = zone.Center.y - floorY;
                r = Mathf.Sqrt(Mathf.Max(0f, r * r - height * height));
                if (r < MinCrossSectionRadius)
                {
                    return 0;
                }
            }
            else
            {
                // Only non-sphere circles fall back to the viewer's height; a sphere falls back to
                // its centre.
                floorY = TryGetGroundY(zone.Center, FloorSearchReach, out var groundY) ? groundY : viewer.y;
            }

            // Roughly one sample per SampleSpacing of circumference; radius 10 gives ceil(62.8) =
            // 63 samples.
            int sampleCount = Mathf.Clamp(Mathf.CeilToInt(2f * Mathf.PI * r / SampleSpacing), MinSamples, MaxSamples);
            for (var i = 0; i < sampleCount; i++)
            {
                var ang = i * (2f * Mathf.PI / sampleCount);
                SampleAt(i, zone.Center.x + Mathf.Cos(ang) * r, zone.Center.z + Mathf.Sin(ang) * r, floorY);
            }

            return sampleCount;
        }

        private int SampleBox(ZoneInfo zone)
        {
            var ext = zone.HalfExtents;
            // Floor level under the box's centre, searched at least as far
            // down as its half-height.
            float floorY = TryGetGroundY(zone.Center, Mathf.Max(ext.y, FloorSearchReach), out var groundY) ? groundY : zone.Center.y;
            var corners = new[]
            {
                new Vector2(zone.Center.x - ext.x, zone.Center.z - ext.z),
                new Vector2(zone.Center.x + ext.x, zone.Center.z - ext.z),
                new Vector2(zone.Center.x + ext.x, zone.Center.z + ext.z),
                new Vector2(zone.Center.x - ext.x, zone.Center.z + ext.z),
            };
            // Full rectangle perimeter; half-extents 3 by 2 give 2 × (6 + 4) = 20.
            float perimeter = 2f * (2f * ext.x + 2f * ext.z);
            int sampleCount = Mathf.Clamp(Mathf.CeilToInt(perimeter / SampleSpacing), MinSamples, MaxSamples);

            int sampled = 0;
            for (var side = 0; side < 4; side++)
            {
                var start = corners[side];
                var end = corners[(side + 1) % 4];
                // Each of the first three sides gets its share of sampleCount
                // in proportion to its own length; the last side takes what
                // remains.
                int perSide = side < 3 ? Mathf.Max(1, Mathf.RoundToInt(sampleCount * (end - start).magnitude / perimeter)) : sampleCount - sampled;
                for (var step = 0; step < perSide && sampled < sampleCount; step++)
                {
                    // Step 0 is the side's start corner and the end corner is left to the next
                    // side, so no corner is sampled twice.
                    var rim = Vector2.Lerp(start, end, (float)step / perSide);
                    SampleAt(sampled++, rim.x, rim.y, floorY);
                }
            }

            return sampled;
        }

        private void SampleAt(int index, float x, float z, float floorY)
        {
            // Cast straight down at this rim point's own position; without a
            // hit the sample stays at the floor level and is marked off-floor.
            var origin = new Vector3(x, floorY + RayAbove, z);
            var direction = Vector3.down;
            float distance = RayAbove + RayBelow;
            bool onFloor = Physics.Raycast(origin, direction, out var hit, distance, LayerIndex.world.mask, QueryTriggerInteraction.Ignore);
            samples[index] = new Vector3(x, (onFloor ? hit.point.y : floorY) + GroundOffset, z);
            sampleOnFloor[index] = onFloor;
        }

        // Walks the ring's sample points once and starts a new line piece at
        // every point where adjacent samples stop being continuous ground
        // (Joined() = false), so two separate ground levels are never
        // connected. If every pair is joined, the whole ring is one closed
        // line.
        private void EmitPieces(Ring ring, int count)
        {
            // Starting the walk right after a break means no partial piece
            // is left unemitted at the end.
            int first = -1;
            for (var i = 0; i < count; i++)
            {
                // first is the index of the sample just before a break, so the walk starting at
                // first + 1 begins a piece.
                if (!Joined(i, (i + 1) % count))
                {
                    first = i;
                    break;
                }
            }

            if (first < 0)
            {
                piece.Clear();
                for (var i = 0; i < count; i++)
                {
                    piece.Add(samples[i]);
                }

                AddLine(ring, closed: true);
                return;
            }

            piece.Clear();
            for (var step = 1; step <= count; step++)
            {
                int i = (first + step) % count;
                // Samples off the floor are skipped, but a break is still checked from them, so
                // they always end a piece.
                if (sampleOnFloor[i])
                {
                    piece.Add(samples[i]);
                }

                if (!Joined(i, (i + 1) % count))
                {
                    // Fragments shorter than MinPieceSamples are dropped rather than drawn as a
                    // dot or stub.
                    if (piece.Count >= MinPieceSamples)
                    {
                        AddLine(ring, closed: false);
                    }

                    piece.Clear();
                }
            }
        }

        private bool Joined(int a, int b)
        {
            if (!sampleOnFloor[a] || !sampleOnFloor[b])
            {
                return false;
            }

            Vector3 pa = samples[a];
            Vector3 pb = samples[b];
            float horizontalGap = new Vector2(pb.x - pa.x, pb.z - pa.z).magnitude;
            // Neighbours 1 apart may differ by up to 0.75 + 1.2 = 1.95 in height.
            return Mathf.Abs(pb.y - pa.y) <= MaxStepHeight + horizontalGap * MaxSlope;
        }

        private void AddLine(Ring ring, bool closed)
        {
            LineRenderer line;
            if (ring.ActiveLines < ring.Lines.Count)
            {
                line = ring.Lines[ring.ActiveLines];
            }
            else
            {
                line = CreateLine(ring.Root.transform);
                ring.Lines.Add(line);
            }

            ring.ActiveLines++;
            line.gameObject.SetActive(true);
            line.loop = closed;
            line.positionCount = piece.Count;
            // ToArray allocates a copy on each call.
            line.SetPositions(piece.ToArray());
        }

        private static bool TryGetGroundY(Vector3 center, float reach, out float groundY)
        {
            var origin = center + Vector3.up * FloorSearchLift;
            var direction = Vector3.down;
            float distance = reach + FloorSearchLift;
            // If the ray from just above the centre finds nothing, a second ray is cast from reach
            // above the centre, for a centre that sits below the ground surface.
            if (Physics.Raycast(origin, direction, out var hit, distance, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)
                || Physics.Raycast(center + Vector3.up * reach, Vector3.down, out hit, reach - FloorSearchLift, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                groundY = hit.point.y;
                return true;
            }

            groundY = center.y;
            return false;
        }

        private Ring Rent()
        {
            if (pool.Count > 0)
            {
                var reuse = pool.Pop();
                // Built is cleared so a reused ring never keeps the geometry of the zone it last
                // drew.
                reuse.Built = false;
                reuse.Root.SetActive(true);
                return reuse;
            }

            var root = new GameObject("Ring");
            root.transform.SetParent(transform, false);
            return new Ring { Root = root };
        }

        private LineRenderer CreateLine(Transform parent)
        {
            var go = new GameObject("Piece");
            go.transform.SetParent(parent, false);
            var line = go.AddComponent<LineRenderer>();
            line.sharedMaterial = material;
            line.useWorldSpace = true;
            line.numCornerVertices = 2;
            line.numCapVertices = 2;
            // View alignment keeps the flat line turned toward the camera from every angle.
            line.alignment = LineAlignment.View;
            line.textureMode = LineTextureMode.Stretch;
            line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            line.receiveShadows = false;
            return line;
        }

        private void Release(Ring ring)
        {
            // The ring's line objects are kept for the next Rent rather than destroyed.
            ring.Root.SetActive(false);
            pool.Push(ring);
        }

        // One per drawn zone; its line pieces live under Root and are reused
        // when the ring is rebuilt or rented again from the pool.
        private sealed class Ring
        {
            public GameObject Root;
            public ZoneShape Shape;
            public Vector3 Center;
            public float Radius;
            public Vector3 HalfExtents;
            public bool Built;
            public bool Seen;
            public int ActiveLines;
            public readonly List<LineRenderer> Lines = new();
        }
    }
}
