// Stand-in for the A* Pathfinding Project: AstarPath.active holds the walkable nodes the level adds and their
// links; GetNearest finds the nearest node and Seeker.StartPath runs a real A* search over them. FunnelModifier
// is plain.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public struct NNInfo
    {
        public Vector3 position;
        public int node;
    }

    public sealed class AstarPath : MonoBehaviour
    {
        public static AstarPath active;
        internal readonly List<Vector3> Nodes = new();
        internal readonly List<List<int>> Links = new();

        /// <summary>Host: adds a walkable node and returns its number.</summary>
        public int AddNode(Vector3 p)
        {
            Nodes.Add(p);
            Links.Add(new List<int>());
            return Nodes.Count - 1;
        }

        /// <summary>Host: links two nodes both ways.</summary>
        public void Link(int a, int b) { Links[a].Add(b); Links[b].Add(a); }

        public NNInfo GetNearest(Vector3 p)
        {
            var best = new NNInfo { node = -1, position = p };
            float bd = float.MaxValue;
            for (int i = 0; i < Nodes.Count; i++)
            {
                float d = Vector3.Distance(p, Nodes[i]);
                if (d < bd) { bd = d; best = new NNInfo { node = i, position = Nodes[i] }; }
            }
            return best;
        }
    }

    public sealed class Path
    {
        public List<Vector3> vectorPath = new();
        public bool error;
        /// <summary>
        /// This is empty because StartPath has already finished here; in the A* Pathfinding Project
        /// paths are calculated asynchronously.
        /// </summary>
        public void BlockUntilCalculated() { }
    }

    public sealed class FunnelModifier : MonoBehaviour { }

    public sealed class Seeker : MonoBehaviour
    {
        /// <summary>
        /// The search runs at once and applies no modifiers, so a FunnelModifier on the object has
        /// no effect here.
        /// </summary>
        public Path StartPath(Vector3 start, Vector3 end)
        {
            var path = new Path();
            AstarPath g = AstarPath.active;
            int s = g != null ? g.GetNearest(start).node : -1, e = g != null ? g.GetNearest(end).node : -1;
            path.error = s < 0 || e < 0;
            if (path.error) return path;
            // A* with the straight-line distance as the heuristic.
            int n = g.Nodes.Count;
            var cost = new float[n];
            var prev = new int[n];
            var closed = new bool[n];
            for (int i = 0; i < n; i++) { cost[i] = float.MaxValue; prev[i] = -1; }
            cost[s] = 0f;
            var open = new List<int> { s };
            while (open.Count > 0)
            {
                int u = open[0];
                foreach (int c in open)
                    if (cost[c] + Vector3.Distance(g.Nodes[c], g.Nodes[e]) < cost[u] + Vector3.Distance(g.Nodes[u], g.Nodes[e])) u = c;
                if (u == e) break;
                open.Remove(u);
                closed[u] = true;
                foreach (int v in g.Links[u])
                {
                    float c = cost[u] + Vector3.Distance(g.Nodes[u], g.Nodes[v]);
                    if (closed[v] || c >= cost[v]) continue;
                    cost[v] = c;
                    prev[v] = u;
                    if (!open.Contains(v)) open.Add(v);
                }
            }
            path.error = cost[e] == float.MaxValue;
            for (int v = e; !path.error && v >= 0; v = prev[v]) path.vectorPath.Insert(0, g.Nodes[v]);
            return path;
        }
    }
}
