/*
 * Defines zone shapes and a value-type snapshot of one zone's shape, geometry and player state.
 */
using RoR2;
using UnityEngine;

namespace ReincarnationDisplay
{
    internal enum ZoneShape { Tube, Sphere, Box, Everywhere, Unknown }

    internal struct ZoneInfo
    {
        public CursedBookSacrificeZone Zone;
        public ZoneShape Shape;
        public Vector3 Center;
        public float Radius;
        /// <summary>
        /// Box zones use these half-sizes instead of Radius.
        /// </summary>
        public Vector3 HalfExtents;
        public bool PlayerInside;
        public bool IsStageStart;
        public float WindowRemaining;
    }
}
