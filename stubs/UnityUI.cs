// Stand-in for Unity's uGUI (UnityEngine.UI, UnityEngine.Events): property holders, plus the one piece of the
// canvas update the map relies on: a graphic marked dirty has its mesh built once by the host's frame, and keeps
// the count of vertices it produced.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    /// <summary>
    /// Imitates uGUI. Components only hold their settings, and Graphic.RebuildDirty takes the place
    /// of the canvas update: it runs OnPopulateMesh for each live, active dirty graphic and stores
    /// the vertex count.
    /// </summary>
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> _calls = new();
        public void AddListener(UnityAction call) => _calls.Add(call);
        public void Invoke() { foreach (UnityAction a in _calls.ToArray()) a(); }
    }
}

namespace UnityEngine
{
    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
        public static UIVertex simpleVert => new UIVertex { color = new Color32(255, 255, 255, 255) };
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
    }
}

namespace UnityEngine.UI
{
    public sealed class VertexHelper
    {
        private readonly List<UIVertex> _verts = new();
        private readonly List<int> _indices = new();
        public int currentVertCount => _verts.Count;
        public void Clear() { _verts.Clear(); _indices.Clear(); }
        public void AddVert(UIVertex v) => _verts.Add(v);
        public void AddTriangle(int a, int b, int c) { _indices.Add(a); _indices.Add(b); _indices.Add(c); }
    }

    public abstract class Graphic : Behaviour
    {
        private static readonly HashSet<Graphic> Dirty = new();

        /// <summary>
        /// Setting the color does not mark the graphic dirty here, while Unity's Graphic does.
        /// </summary>
        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
        /// <summary>Vertices the last mesh build produced.</summary>
        public int VertexCount { get; private set; }

        public void SetVerticesDirty() => Dirty.Add(this);

        protected virtual void OnPopulateMesh(VertexHelper vh) => vh.Clear();

        /// <summary>The canvas update of the host's frame: builds the mesh of each live, active dirty graphic.</summary>
        public static void RebuildDirty()
        {
            foreach (Graphic g in new List<Graphic>(Dirty))
            {
                if (g && !g.isActiveAndEnabled) continue;
                Dirty.Remove(g);
                if (!g) continue;
                var vh = new VertexHelper();
                g.OnPopulateMesh(vh);
                g.VertexCount = vh.currentVertCount;
            }
        }
    }

    public abstract class MaskableGraphic : Graphic { }

    public sealed class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Sprite sprite { get; set; }
        public Type type { get; set; }
    }

    public sealed class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public sealed class Text : MaskableGraphic
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
        public bool supportRichText { get; set; }
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
    }

    public sealed class Mask : Behaviour
    {
        public bool showMaskGraphic { get; set; }
    }

    public sealed class Shadow : Behaviour
    {
        public Color effectColor { get; set; }
    }

    public struct ColorBlock
    {
        public Color highlightedColor, pressedColor;
    }

    public sealed class Button : Behaviour
    {
        public sealed class ButtonClickedEvent : UnityEvent { }
        public Graphic targetGraphic { get; set; }
        public ColorBlock colors { get; set; }
        /// <summary>
        /// Only an explicit Invoke fires it, and nothing turns pointer input into clicks as Unity's
        /// Button does.
        /// </summary>
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }

    public sealed class CanvasScaler : Behaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; }
        public float matchWidthOrHeight { get; set; }
    }
}
