using System.Collections.Generic;
using Pathfinding;
using UnityEngine;
using UnityEngine.AI;

namespace MimesisMap
{
    // Shortest route to the nearest confirmed ground exit, for the minimap and the big map.
    internal static class ExitPath
    {
        public static readonly List<Vector3> Path = new List<Vector3>();
        public static int TargetExit = -1;

        private static NavMeshPath _nav;
        /// <summary>
        /// This is a scratch route shared by the three search methods. Each method clears it first,
        /// and it is copied into Path only when its route beats the best so far.
        /// </summary>
        private static readonly List<Vector3> Tmp = new List<Vector3>();
        private static Seeker _seeker;
        private static bool _astarBroken;

        public static void Update(MapModel model, Vector3 from, int fromTile, bool full)
        {
            Path.Clear();
            TargetExit = -1;
            // There is no route for a flat model or when the player stands in no tile. In that
            // case Path stays empty and TargetExit stays -1.
            if (model == null || model.Flat || fromTile < 0)
            {
                return;
            }
            float best = float.MaxValue;
            // The player position is sampled once for all exits. When the player is more than 3 m
            // from the NavMesh, the NavMesh fallback is skipped.
            NavMeshHit fromHit; bool fromOnNav = NavMesh.SamplePosition(from, out fromHit, 3f, NavMesh.AllAreas);
            for (int i = 0; i < model.Exits.Count; i++)
            {
                ExitInfo e = model.Exits[i];
                if (e.ToIndoor || !Known(model, e.Tile, full))
                {
                    continue;
                }
                // A* over the level's own grid, then the NavMesh, then doors as the last resort.
                float len = AStar(model, from, e.Pos, full);
                if (len < 0f && fromOnNav)
                {
                    len = NavPath(model, fromHit.position, e.Pos, full);
                }
                if (len < 0f)
                {
                    len = DoorPath(model, from, fromTile, e, full);
                }
                // Only a strictly shorter route replaces the best, so on a tie the earlier exit is
                // kept.
                if (len < 0f || len >= best)
                {
                    continue;
                }
                best = len;
                TargetExit = i;
                Path.Clear();
                // The route is copied because the next exit's search overwrites Tmp.
                Path.AddRange(Tmp);
            }
        }

        // The level's own A* graph, searched with a seeker kept across scene loads.
        private static float AStar(MapModel model, Vector3 from, Vector3 to, bool full)
        {
            Tmp.Clear();
            // Once _astarBroken is set, it keeps A* off for the rest of the session.
            if (_astarBroken || AstarPath.active == null)
            {
                return -1f;
            }
            try
            {
                if (_seeker == null)
                {
                    GameObject go = new GameObject("MimesisMapSeeker");
                    // The seeker is kept across scene loads, so it is created only once.
                    Object.DontDestroyOnLoad(go);
                    _seeker = go.AddComponent<Seeker>();
                    // Collapses each grid path to straight segments.
                    go.AddComponent<FunnelModifier>();
                }
                // GetNearest - the point itself can sit on a node that isn't walkable, and a null path then.
                Vector3 s = AstarPath.active.GetNearest(from).position;
                Vector3 g = AstarPath.active.GetNearest(to).position;
                Path aPath = _seeker.StartPath(s, g);
                // The search is synchronous, so every candidate exit costs a full search on this
                // frame.
                aPath.BlockUntilCalculated();
                List<Vector3> vp = aPath.vectorPath;
                // An end point more than 1.5 m from the goal node marks a partial path, and that
                // path is rejected.
                if (aPath.error || vp == null || vp.Count < 2 || Vector3.Distance(vp[vp.Count - 1], g) > 1.5f)
                {
                    return -1f; // no complete route on the mesh - try the other methods
                }
                float len = 0f;
                for (int i = 0; i < vp.Count; i++)
                {
                    if (i > 0)
                    {
                        len += Vector3.Distance(vp[i - 1], vp[i]);
                        if (!full && !SegmentKnown(model, vp[i - 1], vp[i]))
                        {
                            Tmp.Clear();
                            return -1f; // in full mode the whole level is open; otherwise crossing the not-yet-seen
                        }               // map is not allowed
                    }
                    Tmp.Add(vp[i]);
                }
                return len;
            }
            catch (System.Exception e)
            {
                // Any failure - fall back to the other methods for good
                _astarBroken = true;
                MelonLoader.MelonLogger.Warning("[MimesisMap] A* path failed, using fallbacks: " + e.Message);
                Tmp.Clear();
                return -1f;
            }
        }

        private static bool Known(MapModel m, int tile, bool full)
        {
            // A tile index below zero counts as unknown unless the whole map is revealed.
            return full || (tile >= 0 && m.Tiles[tile].Revealed);
        }

        // Fallback when the A* graph gives no route: a complete NavMesh path to the exit.
        private static float NavPath(MapModel model, Vector3 from, Vector3 to, bool full)
        {
            Tmp.Clear();
            NavMeshHit hit;
            if (!NavMesh.SamplePosition(to, out hit, 3f, NavMesh.AllAreas))
            {
                return -1f;
            }
            if (_nav == null)
            {
                _nav = new NavMeshPath();
            }
            if (!NavMesh.CalculatePath(from, hit.position, NavMesh.AllAreas, _nav)
                || _nav.status != NavMeshPathStatus.PathComplete)
            {
                return -1f; // separate components: outside / another building
            }
            Vector3[] c = _nav.corners;
            if (c == null || c.Length < 2)
            {
                return -1f;
            }
            float len = 0f;
            for (int i = 0; i < c.Length; i++)
            {
                if (i > 0)
                {
                    len += Vector3.Distance(c[i - 1], c[i]);
                    if (!full && !SegmentKnown(model, c[i - 1], c[i]))
                    {
                        return -1f; // in full mode the whole level is open; otherwise crossing the not-yet-seen map
                    }               // is not allowed
                }
                Tmp.Add(c[i]);
            }
            return len;
        }

        private static bool SegmentKnown(MapModel model, Vector3 a, Vector3 b)
        {
            // There is one sample per 1.5 m or less, with both ends included. For example, a 4 m
            // segment gives ceil(2.67) = 3 steps and 4 samples. Samples that hit no tile count as
            // known.
            int steps = Mathf.Max(1, Mathf.CeilToInt(Vector3.Distance(a, b) / 1.5f));
            for (int i = 0; i <= steps; i++)
            {
                Vector3 p = Vector3.Lerp(a, b, (float)i / steps) + Vector3.up * 0.3f;
                int t = model.FindTile(p);
                if (t >= 0 && !model.Tiles[t].Revealed)
                {
                    return false;
                }
            }
            return true;
        }

        // Dijkstra over: player, exit and every door marker of the known rooms. Nodes of the same room are
        // linked directly; nodes of different rooms only when closer than 0.75 m - the same opening.
        private static float DoorPath(MapModel model, Vector3 from, int fromTile, ExitInfo exit, bool full)
        {
            Tmp.Clear();
            // 0: player, 1: exit, 2..: doors
            List<(Vector3, int)> nodes = new List<(Vector3, int)>
            {
                (from, fromTile),
                (exit.Pos, exit.Tile),
            };
            // Doors of unexplored rooms join the graph only in full mode.
            for (int t = 0; t < model.Tiles.Count; t++)
            {
                if (!full && !model.Tiles[t].Revealed)
                {
                    continue;
                }
                foreach (Vector3 door in model.Tiles[t].Doors)
                {
                    nodes.Add((door, t));
                }
            }
            int count = nodes.Count;
            float[] dist = new float[count];
            int[] prev = new int[count];
            bool[] done = new bool[count];
            for (int i = 0; i < count; i++)
            {
                dist[i] = float.MaxValue;
                prev[i] = -1;
            }
            dist[0] = 0f;
            for (int pass = 0; pass < count; pass++)
            {
                int u = -1;
                float best = float.MaxValue;
                for (int i = 0; i < count; i++)
                {
                    if (!done[i] && dist[i] < best)
                    {
                        best = dist[i];
                        u = i;
                    }
                }
                // u < 0 means every remaining node is unreachable. u == 1 means the exit's
                // distance is final, so the search stops there.
                if (u < 0 || u == 1)
                {
                    break;
                }
                done[u] = true;
                for (int v = 0; v < count; v++)
                {
                    if (done[v] || v == u)
                    {
                        continue;
                    }
                    float d = Vector3.Distance(nodes[u].Item1, nodes[v].Item1);
                    float w;
                    // Edges within one room are straight lines and ignore any walls inside the
                    // room.
                    if (nodes[u].Item2 == nodes[v].Item2)
                    {
                        w = d; // same room: direct segment
                    }
                    else if (d < 0.75f)
                    {
                        w = d; // same doorway, the room assignment just differs
                    }
                    else
                    {
                        continue;
                    }
                    if (dist[u] + w < dist[v])
                    {
                        dist[v] = dist[u] + w;
                        prev[v] = u;
                    }
                }
            }
            if (dist[1] == float.MaxValue)
            {
                return -1f; // no chain of rooms in between
            }
            // back up the chain, then reverse into walk-order
            int n = 1;
            while (n >= 0)
            {
                Tmp.Add(nodes[n].Item1);
                n = prev[n];
            }
            Tmp.Reverse();
            return dist[1]; // only doors and the two end points on the route
        }
    }
}
