// Stand-in for Unity's NavMesh (UnityEngine.AI): the triangles are the ones the level sets; SamplePosition finds
// the nearest point on them for real. CalculatePath, the engine's own path search, is not rebuilt: it finds no path.
namespace UnityEngine.AI
{
    public struct NavMeshTriangulation
    {
        public Vector3[] vertices;
        public int[] indices;
    }

    public struct NavMeshHit
    {
        public Vector3 position;
        public float distance;
    }

    public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }

    public sealed class NavMeshPath
    {
        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
        public Vector3[] corners { get; internal set; } = new Vector3[0];
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        /// <summary>Host: the level's walkable triangles.</summary>
        public static NavMeshTriangulation Triangulation = new() { vertices = new Vector3[0], indices = new int[0] };

        public static NavMeshTriangulation CalculateTriangulation() => Triangulation;

        /// <summary>
        /// areaMask is ignored here; Unity samples only the areas in the mask.
        /// </summary>
        public static bool SamplePosition(Vector3 source, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { distance = float.PositiveInfinity };
            Vector3[] v = Triangulation.vertices;
            int[] idx = Triangulation.indices;
            for (int i = 0; i + 2 < idx.Length; i += 3)
            {
                Vector3 p = Closest(source, v[idx[i]], v[idx[i + 1]], v[idx[i + 2]]);
                float d = Vector3.Distance(source, p);
                if (d <= maxDistance && d < hit.distance) hit = new NavMeshHit { position = p, distance = d };
            }
            return hit.distance <= maxDistance;
        }

        public static bool CalculatePath(Vector3 source, Vector3 target, int areaMask, NavMeshPath path)
        {
            path.status = NavMeshPathStatus.PathInvalid;
            path.corners = new Vector3[0];
            return false;
        }

        /// <summary>The closest point on triangle abc to p, by its Voronoi regions.</summary>
        private static Vector3 Closest(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 ab = b - a, ac = c - a, ap = p - a;
            float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap);
            if (d1 <= 0f && d2 <= 0f) return a;
            Vector3 bp = p - b;
            float d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp);
            if (d3 >= 0f && d4 <= d3) return b;
            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0f && d1 >= 0f && d3 <= 0f) return a + ab * (d1 / (d1 - d3));
            Vector3 cp = p - c;
            float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0f && d5 <= d6) return c;
            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0f && d2 >= 0f && d6 <= 0f) return a + ac * (d2 / (d2 - d6));
            float va = d3 * d6 - d5 * d4;
            if (va <= 0f && d4 - d3 >= 0f && d5 - d6 >= 0f) return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
            float den = 1f / (va + vb + vc);
            return a + ab * (vb * den) + ac * (vc * den);
        }
    }
}
