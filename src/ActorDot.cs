using System.Collections.Generic;
using UnityEngine;

namespace MimesisMap
{
    /// <summary>One actor for the minimap: position, facing, and whether it's inside the building.</summary>
    internal struct ActorDot
    {
        public Vector3 Pos;
        public float Yaw;
        /// <summary>
        /// In a default ActorDot, Name is null.
        /// </summary>
        public string Name;
        public bool Indoor;
    }

    /// <summary>One loose loot item: position, price, whether it's inside, and its map tile or -1.</summary>
    internal struct LootDot
    {
        public Vector3 Pos;
        public int Price;
        public bool Indoor;
        public int Tile;
    }

    /// <summary>What a map view draws this frame around the focus.</summary>
    internal struct FrameCtx
    {
        public bool Indoor;
        /// <summary>Map tile the focus stands in, or -1.</summary>
        public int CurTile;
        public Vector3 FocusPos;
        public float Yaw;
        public List<LootDot> Loot;
        /// <summary>Highest price among Loot.</summary>
        public int MaxPrice;
        public List<ActorDot> Monsters;
        public List<ActorDot> Mates;
    }
}
