using UnityEngine;

namespace MimesisMap
{
    /// <summary>Painted blip in local map pixels: rotation is the way the marker points.</summary>
    internal struct Marker
    {
        /// <summary>
        /// A struct, so every assignment copies it; edits to a copy are lost.
        /// </summary>
        public Vector2 Pos;
        public float Rot;
        public float Size;
        public Color Color;
        public Shape Shape;
    }

    /// <summary>Glyph of a marker; Dot is the default circle.</summary>
    internal enum Shape
    {
        Dot,
        Arrow,
        Diamond,
        Square,
        Stairs,
        Ring,
    }
}
