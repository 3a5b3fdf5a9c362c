using System.Collections.Generic;
using DunGen;
using UnityEngine;
using UnityEngine.AI;

namespace MimesisMap
{
    /// <summary>One DunGen tile (a room) on the map.</summary>
    internal sealed class TileInfo
    {
        /// <summary>Place in MapModel.Tiles; the number shared with other players.</summary>
        public int Index;
        public Bounds Bounds;
        /// <summary>The bounds' x/z extent in world metres: Rect x = world x, Rect y = world z.</summary>
        public Rect Rect;
        /// <summary>Walkable floor, white on clear, over Rect; null when the tile has none.</summary>
        public Texture2D Tex;
        /// <summary>Opaque cover over Rect for the Graphic style.</summary>
        public Texture2D Fog;
        /// <summary>Positions of the used doorways.</summary>
        public readonly List<Vector3> Doors = new List<Vector3>();
        public bool Revealed;
        /// <summary>The first tile of its dungeon: the entrance room.</summary>
        public bool IsStart;
        /// <summary>Its doors lie on different floors.</summary>
        public bool IsStairs;
        public Vector3 StairsAt;
    }

    /// <summary>
    /// The level's map: one TileInfo per DunGen tile, each with its walkable floor painted from the NavMesh at the
    /// Resolution setting, the building's exits, and the walkable ground outside every tile.
    /// </summary>
    internal sealed class MapModel
    {
        /// <summary>Doors closer than this are one opening, the rule ExitPath.DoorPath uses.</summary>
        private const float SameDoor = 0.75f;
        /// <summary>Doors further apart in height than this lie on different floors.</summary>
        private const float FloorRise = 2f;
        /// <summary>Height slack of SameFloor, and how far an exit point sits from its doorway.</summary>
        private const float Slack = 1f;
        /// <summary>A point on the NavMesh is lifted this much before its tile is looked up, as ExitPath does.</summary>
        private const float Lift = 0.3f;

        public readonly List<TileInfo> Tiles = new List<TileInfo>();
        public readonly List<ExitInfo> Exits = new List<ExitInfo>();
        /// <summary>Walkable ground in no tile, over OutdoorRect; null when there is none.</summary>
        public Texture2D OutdoorTex;
        public Rect OutdoorRect;
        /// <summary>Dungeon seed and tile count: equal on every client in the same level.</summary>
        public string Key;
        private List<int>[] _neighbours;

        /// <summary>No tiles: an open area whose layout is the outdoor texture.</summary>
        public bool Flat => Tiles.Count == 0;

        public int RevealedCount
        {
            get
            {
                int n = 0;
                foreach (TileInfo t in Tiles) if (t.Revealed) n++;
                return n;
            }
        }

        public static string KeyOf(int seed, List<Dungeon> dungeons)
        {
            int n = 0;
            foreach (Dungeon dg in dungeons) n += dg.AllTiles.Count;
            return seed + ":" + n;
        }

        public static MapModel Build(List<Dungeon> dungeons, int seed, float texelsPerMetre)
        {
            var m = new MapModel { Key = KeyOf(seed, dungeons) };
            foreach (Dungeon dg in dungeons)
            {
                for (int k = 0; k < dg.AllTiles.Count; k++)
                {
                    Tile tile = dg.AllTiles[k];
                    Bounds b = tile.Bounds;
                    var ti = new TileInfo
                    {
                        Index = m.Tiles.Count, Bounds = b, Rect = Rect.MinMaxRect(b.min.x, b.min.z, b.max.x, b.max.z),
                        IsStart = k == 0, StairsAt = b.center,
                    };
                    float low = float.MaxValue, high = float.MinValue;
                    foreach (Doorway d in tile.UsedDoorways)
                    {
                        Vector3 p = d.transform.position;
                        ti.Doors.Add(p);
                        low = Mathf.Min(low, p.y);
                        high = Mathf.Max(high, p.y);
                    }
                    ti.IsStairs = high - low > FloorRise;
                    m.Tiles.Add(ti);
                    if (k > 0) continue;
                    // The entrance room's open doorways are the building's exits: one point inside, one outside.
                    foreach (Doorway d in tile.UnusedDoorways)
                    {
                        Vector3 p = d.transform.position, f = d.transform.forward;
                        m.Exits.Add(new ExitInfo { Pos = p - f * Slack, ToIndoor = false, Tile = ti.Index });
                        m.Exits.Add(new ExitInfo { Pos = p + f * Slack, ToIndoor = true, Tile = -1 });
                    }
                }
            }

            m._neighbours = new List<int>[m.Tiles.Count];
            for (int i = 0; i < m.Tiles.Count; i++)
            {
                m._neighbours[i] = new List<int>();
                for (int j = 0; j < m.Tiles.Count; j++)
                    if (j != i && ShareDoor(m.Tiles[i], m.Tiles[j])) m._neighbours[i].Add(j);
            }

            NavMeshTriangulation nav = NavMesh.CalculateTriangulation();
            var fog = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            fog.SetPixels(new[] { Color.white, Color.white, Color.white, Color.white });
            fog.Apply();
            foreach (TileInfo ti in m.Tiles)
            {
                ti.Fog = fog;
                ti.Tex = m.Paint(nav, ti.Rect, texelsPerMetre, ti.Index);
            }
            if (nav.vertices.Length > 0)
            {
                float x0 = float.MaxValue, z0 = float.MaxValue, x1 = float.MinValue, z1 = float.MinValue;
                foreach (Vector3 p in nav.vertices)
                {
                    x0 = Mathf.Min(x0, p.x); z0 = Mathf.Min(z0, p.z);
                    x1 = Mathf.Max(x1, p.x); z1 = Mathf.Max(z1, p.z);
                }
                m.OutdoorRect = Rect.MinMaxRect(x0, z0, x1, z1);
                m.OutdoorTex = m.Paint(nav, m.OutdoorRect, texelsPerMetre, -1);
            }
            return m;
        }

        private static bool ShareDoor(TileInfo a, TileInfo b)
        {
            foreach (Vector3 p in a.Doors)
                foreach (Vector3 q in b.Doors)
                    if (Vector3.Distance(p, q) < SameDoor) return true;
            return false;
        }

        /// <summary>Tile i has a revealed neighbour.</summary>
        public bool IsHint(int i)
        {
            foreach (int j in _neighbours[i]) if (Tiles[j].Revealed) return true;
            return false;
        }

        /// <summary>The tile whose bounds contain p, else -1.</summary>
        public int FindTile(Vector3 p)
        {
            for (int i = 0; i < Tiles.Count; i++) if (Tiles[i].Bounds.Contains(p)) return i;
            return -1;
        }

        /// <summary>y lies within the tile's height range, from its floor with a little slack; stairs span floors.</summary>
        public static bool SameFloor(TileInfo ti, float y) => y > ti.Bounds.min.y - Slack && y < ti.Bounds.max.y - Slack;

        /// <summary>
        /// Paints white every texel of the area, at texelsPerMetre, whose centre lies on a NavMesh triangle at a point
        /// of the given tile (-1: of no tile). Null when no texel is walkable.
        /// </summary>
        private Texture2D Paint(NavMeshTriangulation nav, Rect area, float texelsPerMetre, int tile)
        {
            int w = Mathf.Max(1, Mathf.CeilToInt(area.width * texelsPerMetre)), h = Mathf.Max(1, Mathf.CeilToInt(area.height * texelsPerMetre));
            float sx = area.width / w, sz = area.height / h;
            var px = new Color32[w * h];
            bool any = false;
            Vector3[] v = nav.vertices;
            for (int t = 0; t + 2 < nav.indices.Length; t += 3)
            {
                Vector3 a = v[nav.indices[t]], b = v[nav.indices[t + 1]], c = v[nav.indices[t + 2]];
                // Only the texels under the triangle's x/z box can have their centres on it.
                int ix0 = Mathf.Max(0, Mathf.FloorToInt((Mathf.Min(a.x, Mathf.Min(b.x, c.x)) - area.x) / sx));
                int ix1 = Mathf.Min(w - 1, Mathf.FloorToInt((Mathf.Max(a.x, b.x, c.x) - area.x) / sx));
                int iz0 = Mathf.Max(0, Mathf.FloorToInt((Mathf.Min(a.z, Mathf.Min(b.z, c.z)) - area.y) / sz));
                int iz1 = Mathf.Min(h - 1, Mathf.FloorToInt((Mathf.Max(a.z, b.z, c.z) - area.y) / sz));
                for (int iz = iz0; iz <= iz1; iz++)
                    for (int ix = ix0; ix <= ix1; ix++)
                    {
                        float x = area.x + (ix + 0.5f) * sx, z = area.y + (iz + 0.5f) * sz;
                        if (!OnTriangle(x, z, a, b, c, out float y) || FindTile(new Vector3(x, y + Lift, z)) != tile) continue;
                        px[iz * w + ix] = new Color32(255, 255, 255, 255);
                        any = true;
                    }
            }
            if (!any) return null;
            var tex = new Texture2D(w, h, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Point };
            tex.SetPixels32(px);
            tex.Apply();
            return tex;
        }

        /// <summary>Whether (x, z) lies on the triangle seen from above, and the triangle's height there.</summary>
        private static bool OnTriangle(float x, float z, Vector3 a, Vector3 b, Vector3 c, out float y)
        {
            y = 0f;
            float d = (b.z - c.z) * (a.x - c.x) + (c.x - b.x) * (a.z - c.z);
            // A triangle standing on its edge covers no floor.
            if (Mathf.Abs(d) < 1e-6f) return false;
            float l1 = ((b.z - c.z) * (x - c.x) + (c.x - b.x) * (z - c.z)) / d;
            float l2 = ((c.z - a.z) * (x - c.x) + (a.x - c.x) * (z - c.z)) / d;
            float l3 = 1f - l1 - l2;
            y = l1 * a.y + l2 * b.y + l3 * c.y;
            return l1 >= 0f && l2 >= 0f && l3 >= 0f;
        }
    }
}
