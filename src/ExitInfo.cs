using UnityEngine;

namespace MimesisMap
{
    /// <summary>Where a ready level-exit point is, and whether you reach it outside the building.</summary>
    internal struct ExitInfo
    {
        /// <summary>
        /// A struct: edit a copy, then write it back.
        /// </summary>
        public Vector3 Pos;
        public bool ToIndoor;
        /// <summary>Map tile under the point, or -1.</summary>
        public int Tile;
    }
}
