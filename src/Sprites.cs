/*
 * Builds three white sprites in code on first access and caches them: a filled disc with an
 * antialiased edge, a thin ring of the same size, and a square outline with a 9-slice border. Each
 * texture and sprite is marked DontDestroyOnLoad so it outlives scene changes.
 */
using UnityEngine;

namespace MimesisMap
{
    /// <summary>Tiny runtime-generated sprites so we don't ship asset files.</summary>
    internal static class Sprites
    {
        private static Sprite _circle;
        private static Sprite _ring;
        private static Sprite _frame;

        /// <summary>
        /// The checks use Unity's object truth test, so a destroyed sprite counts as missing and is
        /// built again.
        /// </summary>
        public static Sprite Circle => _circle ? _circle : (_circle = MakeCircle(256, 0f));
        /// <summary>
        /// Ring width is 0.035 × 256 ≈ 8.96 px.
        /// </summary>
        public static Sprite Ring => _ring ? _ring : (_ring = MakeCircle(256, 0.035f));
        public static Sprite Frame => _frame ? _frame : (_frame = MakeFrame());

        private static Sprite MakeCircle(int size, float ringWidth)
        {
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear
            };
            var px = new Color32[size * size];
            // c is both the centre and the radius (128 for a 256 px texture); r2 is the ring width
            // in pixels.
            float c = size * 0.5f, r2 = ringWidth * size;
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    float d = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), new Vector2(c, c));
                    // Alpha is 1 for pixels more than one pixel inside the edge and fades to 0
                    // across the edge; a pixel centred at d = 127.5 gets 0.5.
                    float a = Mathf.Clamp01(c - d); // fill, antialiased at edge
                    // For the ring, alpha is also cut inside radius c - r2: with c = 128 and r2 ≈
                    // 8.96, pixels nearer than about 119 turn clear, with a one-pixel fade.
                    if (r2 > 0) a *= Mathf.Clamp01(d - (c - r2)); // hollow ring
                    px[y * size + x] = new Color32(255, 255, 255, (byte)(a * 255));
                }
            tex.SetPixels32(px);
            // makeNoLongerReadable is true, so the CPU copy of the pixels is freed and cannot be
            // read back afterwards.
            tex.Apply(false, true);
            UnityEngine.Object.DontDestroyOnLoad(tex);
            var sp = Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
            UnityEngine.Object.DontDestroyOnLoad(sp);
            return sp;
        }

        /// <summary>Thin square outline: a solid border around a fully transparent centre.</summary>
        private static Sprite MakeFrame()
        {
            const int size = 32, corner = 3;
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Point
            };
            var px = new Color32[size * size];
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    // Pixels within 3 of any edge are opaque: x = 2 or x = 29 is solid, while x
                    // and y both in 3..28 are clear.
                    bool solid = x < corner || y < corner || x >= size - corner || y >= size - corner;
                    px[y * size + x] = new Color32(255, 255, 255, (byte)(solid ? 255 : 0));
                }
            tex.SetPixels32(px);
            tex.Apply(false, true);
            UnityEngine.Object.DontDestroyOnLoad(tex);
            // 9-slice border so the outline keeps its width when the sprite is stretched
            var sp = Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f,
                0, SpriteMeshType.FullRect, new Vector4(corner + 1, corner + 1, corner + 1, corner + 1));
            // The 4 px slice border covers the 3 px solid band plus one clear pixel.
            UnityEngine.Object.DontDestroyOnLoad(sp);
            return sp;
        }
    }
}
