// Stand-in for DunGen, the dungeon generator: the generated dungeon, its tiles and their doorways, as data the
// level sets.
using System.Collections.Generic;
using UnityEngine;

namespace DunGen
{
    public sealed class Doorway : MonoBehaviour { }

    public sealed class Tile : MonoBehaviour
    {
        /// <summary>World-space bounds.</summary>
        public Bounds Bounds;
        public List<Doorway> UsedDoorways = new();
        public List<Doorway> UnusedDoorways = new();
    }

    public sealed class Dungeon : MonoBehaviour
    {
        public List<Tile> AllTiles = new();
    }

    public sealed class DungeonGenerator
    {
        public Dungeon CurrentDungeon;
    }

    public sealed class RuntimeDungeon : MonoBehaviour
    {
        public DungeonGenerator Generator = new();
    }
}
