using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MimesisMap
{
    /// <summary>
    /// Chevrons along the route: a small 4-vertex arrowhead pointing along each segment, repeated with a gap. With
    /// Time.unscaledTime they crawl toward the target while simulation is frozen on the big map (Time.timeScale = 0),
    /// so the route reads as moving — breaking the static-map illusion — without the cost of animating every node.
    /// </summary>
    internal sealed class MarkerGraphic : MaskableGraphic
    {
        private static readonly Color Outline = new Color(0f, 0f, 0f, 0.85f);

        /// <summary>
        /// Later vertices draw over earlier ones, so the route goes down first and markers sit on
        /// top of it.
        /// </summary>
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            if (Path.Count > 1)
            {
                // A layered path, wider than the marks it connects so every node reads as part of one thick route. Soft
                // under-pass first, then a dark casing for contrast against the terrain, then the bright green core on
                // top — the classic "thick line on the navigation map" read.
                Color glow = PathColor; glow.a = 0.16f; Line(vh, PathWidth + 9f, glow);
                Line(vh, PathWidth + 2.5f, new Color(0f, 0f, 0f, 0.6f));
                Color core = PathColor; core.a = 0.75f; Line(vh, PathWidth, core);
                Chevrons(vh);
            }
            foreach (Marker m in Markers)
            {
                // Drawn 2.5 px larger and before the coloured glyph, so only a dark rim stays
                // visible around it.
                Emit(vh, m, m.Size + 2.5f, Outline); // dark backing so the symbol reads on any terrain
                Emit(vh, m, m.Size, m.Color);        // per-marker colour
            }
        }

        /// <summary>
        /// Each segment becomes a quad of width w, offset by half the width on either side of the
        /// centreline.
        /// </summary>
        private void Line(VertexHelper vh, float w, Color c)
        {
            float half = w * 0.5f;
            for (int i = 0; i + 1 < Path.Count; i++)
            {
                Vector2 a = Path[i], b = Path[i + 1];
                Vector2 dir = b - a;
                // Segments shorter than 0.1 px are skipped, because normalising a near-zero
                // direction gives an unusable normal.
                if (dir.sqrMagnitude < 0.01f) continue;
                // Rotating the direction by 90° gives the perpendicular used to offset both edges.
                Vector2 n = new Vector2(-dir.y, dir.x).normalized * half;
                // A quad per segment. Joint gaps between neighbours are filled below, so the route reads as one
                // continuous line rather than a chain of rotated rectangles.
                int b0 = vh.currentVertCount;
                Add(vh, a + n, c); Add(vh, b + n, c); Add(vh, b - n, c); Add(vh, a - n, c);
                vh.AddTriangle(b0, b0 + 1, b0 + 2);
                vh.AddTriangle(b0, b0 + 2, b0 + 3);
            }
            // A circle stamped on each interior node hides the joins between neighbouring segment quads.
            for (int k = 1; k + 1 < Path.Count; k++)
                Circle(vh, Path[k], half, c);
        }

        /// <summary>
        /// Arrowheads sit every 26 px of distance along the whole route, not per segment. next and
        /// total carry across segments, so spacing stays even over joins.
        /// </summary>
        private void Chevrons(VertexHelper vh)
        {
            const float pitch = 26f;
            // When animated, the phase runs at 32 px/s and wraps within one pitch, giving 0 to 26
            // px. When static, the first head sits at 13 px.
            float off = Cfg.AnimatePath.Value ? Time.unscaledTime * 32f % pitch : pitch * 0.5f;
            // Head size follows stroke width. At the default 3.5 it is 3.5 * 1.35 + 1.5 ≈ 6.2 px.
            float s = PathWidth * 1.35f + 1.5f;
            Color head = new Color(0.85f, 1f, 0.88f, 0.95f);
            float next = off, total = 0f;
            for (int i = 0; i + 1 < Path.Count; i++)
            {
                Vector2 a = Path[i], b = Path[i + 1];
                float len = Vector2.Distance(a, b);
                if (len < 0.01f) continue;
                // The glyph is defined pointing along +y, so 90° is subtracted to turn it onto the
                // segment heading.
                float deg = Mathf.Atan2(b.y - a.y, b.x - a.x) * Mathf.Rad2Deg - 90f;
                Quaternion rot = Quaternion.Euler(0f, 0f, deg);
                for (; next <= total + len; next += pitch)
                {
                    // Converts route distance back into a fraction along this segment, between 0
                    // and 1.
                    Vector2 p = Vector2.Lerp(a, b, (next - total) / len);
                    Poly(vh, p, rot, head, new Vector2(0f, s), new Vector2(s * 0.9f, -s * 0.2f), new Vector2(0f, s * 0.25f), new Vector2(-s * 0.9f, -s * 0.2f));
                }
                total += len;
            }
        }

        public readonly List<Marker> Markers = new List<Marker>();
        public readonly List<Vector2> Path = new List<Vector2>();
        // Route stroke width.
        public float PathWidth = 3.5f;
        public Color PathColor = new Color(0.35f, 1f, 0.45f, 0.9f);

        /// <summary>
        /// Tessellates one marker into the screen mesh as its class glyph.
        /// The symbol is drawn in UI pixels constant on screen, so it stays legible at any map zoom.
        /// </summary>
        private static void Emit(VertexHelper vh, Marker m, float s, Color c)
        {
            // Only Arrow and Diamond use m.Rot. Square, Stairs, Ring and Circle ignore it.
            Quaternion rot = Quaternion.Euler(0f, 0f, m.Rot);
            switch (m.Shape)
            {
                case Shape.Arrow: // pointed glyph — clearly distinct from the filled diamond
                    Poly(vh, m.Pos, rot, c,
                        new Vector2(0f, s * 1.15f), new Vector2(s * 0.8f, -s * 0.8f),
                        new Vector2(0f, -s * 0.35f), new Vector2(-s * 0.8f, -s * 0.8f));
                    break;
                case Shape.Diamond:
                    Poly(vh, m.Pos, rot, c,
                        new Vector2(0f, s), new Vector2(s * 0.75f, 0f),
                        new Vector2(0f, -s), new Vector2(-s * 0.75f, 0f));
                    break;
                case Shape.Square: // unambiguous against the diamond and arrow
                    Poly(vh, m.Pos, Quaternion.identity, c,
                        new Vector2(-s, s), new Vector2(s, s),
                        new Vector2(s, -s), new Vector2(-s, -s));
                    break;
                case Shape.Stairs:
                    for (int i = 0; i < 3; i++) // three rising steps
                    {
                        // Each step is 2s/3 wide, and step i rises to (i+1)·2s/3 above the base.
                        // With s = 6, the steps are 4 px wide and 4, 8 and 12 px tall.
                        float x0 = -s + i * (s * 2f / 3f), x1 = x0 + s * 2f / 3f, y0 = -s, y1 = -s + (i + 1) * (s * 2f / 3f);
                        Poly(vh, m.Pos, Quaternion.identity, c,
                            new Vector2(x0, y1), new Vector2(x1, y1), new Vector2(x1, y0), new Vector2(x0, y0));
                    }
                    break;
                case Shape.Ring:
                    Ring(vh, m.Pos, s, s * 0.6f, c);
                    break;
                default:
                    Circle(vh, m.Pos, s, c);
                    break;
            }
        }

        /// <summary>
        /// The four points are the corners of a convex quad in order, split into two triangles
        /// sharing corner a. The points are rotated by q, then moved to o.
        /// </summary>
        private static void Poly(VertexHelper vh, Vector2 o, Quaternion q, Color c, Vector2 a, Vector2 b, Vector2 d, Vector2 e)
        {
            int b0 = vh.currentVertCount;
            Add(vh, o + (Vector2)(q * (Vector3)a), c);
            Add(vh, o + (Vector2)(q * (Vector3)b), c);
            Add(vh, o + (Vector2)(q * (Vector3)d), c);
            Add(vh, o + (Vector2)(q * (Vector3)e), c);
            vh.AddTriangle(b0, b0 + 1, b0 + 2);
            vh.AddTriangle(b0, b0 + 2, b0 + 3);
        }

        /// <summary>
        /// A triangle fan around a centre vertex. The rim has seg + 1 vertices because the last one
        /// repeats the first to close the circle.
        /// </summary>
        private static void Circle(VertexHelper vh, Vector2 o, float r, Color c)
        {
            int b0 = vh.currentVertCount;
            Add(vh, o, c);
            const int seg = 14;
            for (int i = 0; i <= seg; i++)
            {
                float t = i * Mathf.PI * 2f / seg;
                Add(vh, o + new Vector2(Mathf.Cos(t), Mathf.Sin(t)) * r, c);
                if (i > 0) vh.AddTriangle(b0, b0 + i, b0 + i + 1);
            }
        }

        /// <summary>
        /// Outer and inner vertices alternate, and each step adds a quad between consecutive pairs.
        /// The repeated last pair closes the band.
        /// </summary>
        private static void Ring(VertexHelper vh, Vector2 o, float r, float ri, Color c)
        {
            int b0 = vh.currentVertCount;
            const int seg = 16;
            for (int i = 0; i <= seg; i++)
            {
                float t = i * Mathf.PI * 2f / seg;
                Vector2 dir = new Vector2(Mathf.Cos(t), Mathf.Sin(t));
                Add(vh, o + dir * r, c);
                Add(vh, o + dir * ri, c);
                if (i > 0)
                {
                    int k = b0 + (i - 1) * 2;
                    vh.AddTriangle(k, k + 2, k + 1);
                    vh.AddTriangle(k + 1, k + 2, k + 3);
                }
            }
        }

        private static void Add(VertexHelper vh, Vector2 p, Color c)
        {
            // simpleVert supplies the defaults for the fields not set here, such as UVs and
            // normal.
            UIVertex v = UIVertex.simpleVert;
            v.position = p; v.color = c; vh.AddVert(v);
        }

        /// <summary>
        /// Round a polyline off by subdivision instead of splining: each iteration keeps both endpoints and drops a
        /// vertex a quarter and three quarters along each interior segment. Two passes read as a gently curved route
        /// while still passing through every node, so the thick route stroke has no sharp corners to cap.
        /// </summary>
        public static void Smooth(List<Vector2> pts, int iterations)
        {
            // Each pass turns n points into 2n − 2, so 4 points become 6, then 10. Lists of two
            // points or fewer are left unchanged.
            List<Vector2> next = new List<Vector2>(pts.Count * 2);
            for (int it = 0; it < iterations && pts.Count > 2; it++)
            {
                next.Clear();
                next.Add(pts[0]);
                for (int i = 0; i + 1 < pts.Count; i++)
                {
                    Vector2 a = pts[i], b = pts[i + 1];
                    // The first segment gets no quarter point and the last gets no three-quarter
                    // point, so the endpoints stay fixed without duplicates beside them.
                    if (i > 0) next.Add(Vector2.Lerp(a, b, 0.25f));
                    if (i + 2 < pts.Count) next.Add(Vector2.Lerp(a, b, 0.75f));
                }
                next.Add(pts[pts.Count - 1]);
                // The caller's list is overwritten in place, and its previous points are lost.
                pts.Clear(); pts.AddRange(next);
            }
        }
    }

}
