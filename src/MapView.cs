/*
 * Draws either a square or circular minimap, or a larger centred map panel, from a MapModel's room
 * tiles and outdoor image plus a per-frame FrameCtx holding player, teammate, monster, loot and
 * exit positions. Create builds the UI hierarchy under a canvas once, Bind rebuilds the room
 * images for a model, and Tick, called each frame, updates tile colours and visibility, zoom and
 * rotation, an optional rendered background and the marker list. Room images sit inside a content
 * rect that is scaled to pixels per metre and rotated, so they are placed in world metres, while
 * markers are converted to panel pixels by ToPanel. Destroy tears everything down and resets the
 * state the first Tick depends on.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MimesisMap
{
    /// <summary>
    /// One instance serves either the minimap or the big map, chosen by the constructor flag; every
    /// layout, zoom, culling and marker rule below branches on that flag.
    /// </summary>
    internal sealed class MapView
    {
        // ----- colours ----------------------------------------------------
        private static readonly Color BaseCol    = new Color(0.62f, 0.78f, 1.00f, 1f);
        /// <summary>
        /// Tint for the room the player is in; it overrides the start and stairs tints in Tick.
        /// </summary>
        private static readonly Color CurCol     = new Color(1.00f, 0.86f, 0.42f, 1f);
        private static readonly Color StartCol   = new Color(0.50f, 1.00f, 0.55f, 1f);
        /// <summary>
        /// Only tint with alpha below 1, so the outdoor layout stays fainter than indoor rooms.
        /// </summary>
        private static readonly Color OutdoorCol = new Color(0.75f, 0.75f, 0.68f, 0.80f);
        private static readonly Color SelfCol    = new Color(1f, 1f, 1f, 1f);
        private static readonly Color MateCol    = new Color(0.30f, 0.95f, 1f, 1f);
        private static readonly Color StairsCol  = new Color(0.78f, 0.68f, 1.00f, 1f);
        private static readonly Color StairsIcon = new Color(0.93f, 0.88f, 1.00f, 1f);
        /// <summary>
        /// Monster, loot, teammate and stairs colours are dimmed in Tick when the thing is more
        /// than 3.5 m above or below the player.
        /// </summary>
        private static readonly Color MonsterCol = new Color(1f, 0.25f, 0.20f, 1f);
        private static readonly Color ExitCol    = new Color(0.35f, 1f, 0.45f, 1f);
        // loot — three-tier ramp: yellow -> orange -> pink
        private static readonly Color LootLo     = new Color(0.95f, 0.95f, 0.55f, 1f);
        /// <summary>
        /// Loot at 33% to 66% of the highest visible price uses this tint; lower uses LootLo,
        /// higher uses LootHi.
        /// </summary>
        private static readonly Color LootMid    = new Color(1f, 0.72f, 0.20f, 1f);
        private static readonly Color LootHi     = new Color(1f, 0.30f, 0.85f, 1f);

        // ----- state ------------------------------------------------------
        private readonly bool _mini;
        /// <summary>
        /// Null until Create runs and again after Destroy; Tick, Visible and SetVisible all check
        /// it before touching the UI.
        /// </summary>
        private GameObject _root;
        private RectTransform _panel, _content;
        private Image _bg, _frame;
        private Mask _mask;
        /// <summary>
        /// Parallel to the bound model's Tiles list, index for index; an entry stays null for a
        /// tile with no texture.
        /// </summary>
        private RawImage[] _tiles = new RawImage[0];
        /// <summary>
        /// Per tile, whether it was last drawn as being on the player's floor; a change triggers a
        /// reorder of that tile among the content children.
        /// </summary>
        private bool[] _sameFloor = new bool[0];
        /// <summary>
        /// Pooled teammate name labels, reused in order each Tick and hidden past the count used.
        /// </summary>
        private readonly List<Text> _labels = new List<Text>();
        private RawImage _outdoor;
        private RawImage _graphic;
        /// <summary>
        /// Offscreen target for the Graphic style background, created lazily at 512 or 1024 pixels
        /// square and released by Destroy.
        /// </summary>
        private RenderTexture _rt;
        /// <summary>
        /// Player or pan position and world cover of the last successful background render; the
        /// graphic quad is placed from these, not from the current view.
        /// </summary>
        private Vector3 _renderedAt;
        /// <summary>
        /// _nextRender is an unscaled-time deadline that forces a periodic re-render even if the
        /// view has not moved.
        /// </summary>
        private float _renderedCover, _nextRender;
        private bool _hasRender;

        private MarkerGraphic _markers;
        private Text _info;
        private MapModel _model;
        /// <summary>
        /// The out-of-range value, set again by Destroy, makes the first Tick of each new UI always
        /// apply the sprites for the current shape.
        /// </summary>
        private MiniShape _shape = (MiniShape)(-1);
        /// <summary>
        /// Matched against MapController.BigOpenStamp so the big map fit is computed once per
        /// opening.
        /// </summary>
        private int _fitStamp = -1;
        /// <summary>
        /// Pixels per metre that fits the shown rooms, before the zoom factor is applied.
        /// </summary>
        private float _fit;
        /// <summary>
        /// Shared by every view; loaded on the first MakeText call.
        /// </summary>
        private static Font _font;

        /// <summary>
        /// Pixels per metre and rotation in degrees used by the most recent Tick, exposed for other
        /// code to read.
        /// </summary>
        public float LastPpm;
        public float LastRot;

        public MapView(bool mini) { _mini = mini; }

        /// <summary>
        /// False both before Create and after Destroy, as well as while hidden.
        /// </summary>
        public bool Visible => _root != null && _root.activeSelf;

        // ------------------------------------------------------------------
        public void Create(Transform canvas)
        {
            // The root is both background Image and Mask, so rooms and markers are clipped to the
            // panel shape; with a circle sprite the clip is circular.
            _root = new GameObject(_mini ? "MimesisMinimap" : "MimesisBigMap", typeof(RectTransform));
            _root.transform.SetParent(canvas, false);
            _panel = (RectTransform)_root.transform;
            _bg = _root.AddComponent<Image>();
            _bg.raycastTarget = false;
            _mask = _root.AddComponent<Mask>();
            _mask.showMaskGraphic = true;

            var contentGo = new GameObject("Content", typeof(RectTransform));
            contentGo.transform.SetParent(_panel, false);
            _content = (RectTransform)contentGo.transform;
            // Content is a zero-size point at the panel centre; Tick scales, rotates and offsets
            // it so its local units are world metres.
            _content.pivot = _content.anchorMin = _content.anchorMax = new Vector2(0.5f, 0.5f);
            _content.sizeDelta = Vector2.zero;

            // markers below the frame
            var mg = new GameObject("Markers", typeof(RectTransform));
            mg.transform.SetParent(_panel, false);
            // Markers are added after Content, so they draw above the rooms, and before Frame, so
            // the border covers them.
            _markers = mg.AddComponent<MarkerGraphic>();
            _markers.raycastTarget = false;
            Stretch(_markers.rectTransform);

            var fg = new GameObject("Frame", typeof(RectTransform));
            fg.transform.SetParent(_panel, false);
            _frame = fg.AddComponent<Image>();
            _frame.raycastTarget = false;
            _frame.color = new Color(0.85f, 0.90f, 1.0f, 0.75f);
            Stretch(_frame.rectTransform);

            // Only the big map has the header text with mode, legend and key hints.
            if (!_mini)
            {
                // Anchored to the top edge and stretched across the width, with 14 px side insets
                // and a 60 px tall block.
                _info = MakeText(_panel, 20, TextAnchor.UpperLeft);
                var rt = _info.rectTransform;
                rt.anchorMin = new Vector2(0, 1); rt.anchorMax = new Vector2(1, 1); rt.pivot = new Vector2(0, 1);
                rt.anchoredPosition = new Vector2(14, -10);
                rt.sizeDelta = new Vector2(-28, 60);
            }
            // Starts hidden; SetVisible turns it on.
            _root.SetActive(false);
        }

        public void Destroy()
        {
            // Destroying the root takes all child images, markers and labels with it; the fields
            // below are cleared so a later Bind or Tick does not use the destroyed objects.
            if (_root != null) Object.Destroy(_root);
            _root = null;
            // The RenderTexture is not a child of the root, so it is released and destroyed
            // separately.
            if (_rt != null) { _rt.Release(); Object.Destroy(_rt); _rt = null; }
            _tiles = new RawImage[0];
            _outdoor = null;
            _labels.Clear();
            _model = null;
            _shape = (MiniShape)(-1);
        }

        public void SetVisible(bool v)
        {
            // Only toggles on a real change, and does nothing before Create or after Destroy.
            if (_root != null && _root.activeSelf != v) _root.SetActive(v);
        }

        // ------------------------------------------------------------------
        public void Bind(MapModel model)
        {
            // clear old
            if (_content == null) return;
            // Removes the previous model's graphic, outdoor and tile images; a null model leaves
            // the content empty and Tick then returns early.
            foreach (Transform t in _content) Object.Destroy(t.gameObject);
            _model = model;
            // Sized to the model even when some tiles get no image, so tile indices from the model
            // can index this array directly.
            _tiles = new RawImage[model != null ? model.Tiles.Count : 0];
            _sameFloor = new bool[_tiles.Length];
            _outdoor = null;
            _graphic = null;
            _hasRender = false;
            if (model == null) return;

            // Created first, so it is the lowest child of Content and every room and fog quad
            // draws over the rendered background.
            _graphic = MakeImage("Graphic", null, new Rect(0, 0, 1, 1), Color.white);
            _graphic.gameObject.SetActive(false);

            if (model.OutdoorTex != null)
                _outdoor = MakeImage("Outdoor", model.OutdoorTex, model.OutdoorRect, OutdoorCol);

            for (int i = 0; i < model.Tiles.Count; i++)
            {
                var ti = model.Tiles[i];
                if (ti.Tex == null) continue;
                // Each image is placed at the tile's world rectangle in metres and starts hidden
                // until Tick decides it is visible.
                _tiles[i] = MakeImage("Tile" + i, ti.Tex, ti.Rect, BaseCol);
                _tiles[i].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Pivot at the lower left, so anchoredPosition is the rect's minimum corner, and the size
        /// is the rect size, both in the content's metre units.
        /// </summary>
        private RawImage MakeImage(string name, Texture2D tex, Rect rect, Color col)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(_content, false);
            var im = go.AddComponent<RawImage>();
            im.texture = tex;
            im.color = col;
            im.raycastTarget = false;
            var rt = im.rectTransform;
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = Vector2.zero;
            rt.anchoredPosition = rect.min;
            rt.sizeDelta = rect.size;
            return im;
        }

        // ------------------------------------------------------------------
        public void Tick(FrameCtx ctx, Vector2 canvasSize)
        {
            // Does nothing while hidden, before Create, after Destroy or without a bound model.
            if (_root == null || _model == null || !_root.activeSelf) return;
            var mm = _model;
            bool full = Cfg.Reveal.Value == RevealMode.Full;
            bool hints = Cfg.NeighborHints.Value;
            // Marker sizes are multiplied by this factor, limited to 0.3 through 3.
            float mScale = Mathf.Clamp(Cfg.MarkerScale.Value, 0.3f, 3.0f);

            // ---- size + shape --------------------------------------------
            float side;
            // The big map always uses the square sprites; only the minimap follows the shape
            // setting.
            MiniShape shape = _mini ? Cfg.MiniShapeE.Value : MiniShape.Square;
            if (_mini)
            {
                // The minimap is a square panel whose side is the size setting clamped to 80
                // through 900 pixels.
                side = Mathf.Clamp(Cfg.MiniSize.Value, 80f, 900f);
                PlaceMini(side);
                _bg.color = new Color(0.03f, 0.05f, 0.08f, Mathf.Clamp01(Cfg.MiniOpacity.Value));
            }
            else
            {
                // The big map is a panel, not the whole screen. Its size comes from
                // the configurable margins so it can sit clear of the game's own UI.
                float top = Mathf.Max(0f, Cfg.BigMapMarginTop.Value);
                float bottom = Mathf.Max(0f, Cfg.BigMapMarginBottom.Value);
                float sideMargin = Mathf.Max(0f, Cfg.BigMapMarginSide.Value);
                float usable = Mathf.Clamp(Cfg.BigMapSize.Value, 0.3f, 1f);

                // Example: a 1920 x 1080 canvas with 100 px top and bottom margins, 50 px side
                // margins and size 0.9 gives availH 880 x 0.9 = 792 and availW 1820 x 0.9 = 1638,
                // so the panel is min(1638, 1267.2) x 792.
                float availH = Mathf.Max(200f, canvasSize.y - top - bottom) * usable;
                float availW = Mathf.Max(200f, canvasSize.x - sideMargin * 2f) * usable;
                side = availH;
                _panel.anchorMin = _panel.anchorMax = _panel.pivot = new Vector2(0.5f, 0.5f);
                // Shifts the centred panel by half the difference of the margins, so equal margins
                // keep it exactly centred.
                _panel.anchoredPosition = new Vector2(0f, (bottom - top) * 0.5f);
                _panel.sizeDelta = new Vector2(Mathf.Min(availW, availH * 1.6f), availH);
                _bg.color = new Color(0.02f, 0.03f, 0.05f, Mathf.Clamp01(Cfg.BigMapOpacity.Value));
            }
            // Sprites are swapped only when the shape changes, not every frame.
            if (_shape != shape)
            {
                _shape = shape;
                _bg.sprite = _shape == MiniShape.Circle ? Sprites.Circle : null;
                _frame.sprite = _shape == MiniShape.Circle ? Sprites.Ring : Sprites.Frame;
                // The square frame is nine-sliced so its border keeps its width at any panel size;
                // the ring is stretched whole.
                _frame.type = _shape == MiniShape.Circle ? Image.Type.Simple : Image.Type.Sliced;
            }

            var sz = _panel.sizeDelta;
            Vector2 panelHalf = sz * 0.5f;

            // ---- visibility per tile -------------------------------------
            bool indoor = ctx.Indoor;
            Rect focus = default;
            bool haveFocus = false;
            // Graphic style falls back to textured tiles once the renderer has reported failure.
            bool graphic = Cfg.Style.Value == MapStyle.Graphic && !GraphicRenderer.Failed;

            for (int i = 0; i < _tiles.Length; i++)
            {
                var img = _tiles[i];
                if (img == null) continue;
                var ti = mm.Tiles[i];
                // A hint is an unrevealed room the model marks as a hint, shown faintly only in
                // explored mode with hints on.
                bool dim = !full && hints && !ti.Revealed && mm.IsHint(i);
                // Outdoors no room tile is shown at all.
                bool show = indoor && (full || ti.Revealed || dim);
                if (show)
                {
                    // focus becomes the bounding box of every room shown, which the big map fit
                    // uses.
                    if (!haveFocus) { focus = ti.Rect; haveFocus = true; }
                    else focus = Union(focus, ti.Rect);
                }

                if (graphic)
                {
                    // In Graphic mode the image IS the map, so textured tiles are hidden
                    // and replaced by a black fog quad that erases the graphic until
                    // explored. Neighbour hints still show through the fog.
                    bool wantFog = indoor && !full && !ti.Revealed && ti.Fog != null;
                    // Fog only covers unexplored rooms; explored rooms leave the rendered graphic
                    // visible.
                    if (img.gameObject.activeSelf != wantFog) img.gameObject.SetActive(wantFog);
                    if (wantFog)
                    {
                        if (img.texture != ti.Fog) img.texture = ti.Fog;
                        img.color = new Color(0.01f, 0.015f, 0.02f, dim ? 0.80f : 0.97f);
                    }
                    continue;
                }
                if (img.gameObject.activeSelf != show) img.gameObject.SetActive(show);
                if (!show) continue;
                // Restores the room texture after a switch back from Graphic mode, where the same
                // image held the fog texture.
                if (img.texture != ti.Tex) img.texture = ti.Tex;

                // Priority is current room, then the start room when exits are shown, then stairs,
                // then the plain tint.
                Color col = (i == ctx.CurTile) ? CurCol
                          : (ti.IsStart && Cfg.ShowExit.Value) ? StartCol
                          : ti.IsStairs ? StairsCol : BaseCol;
                // Alpha example: a hinted room is 0.22, and on another floor it drops to 0.22 x
                // 0.45 = 0.099.
                float a = 1f;
                if (dim) a = 0.22f;
                else if (full && !ti.Revealed) a = 0.60f;
                // On an indoor floor, rooms on a FOREIGN floor (a stacked room above or
                // below, seen through a door) are drawn as a dimmed ghost so the floor
                // you are actually on stays readable. The current room and the rooms
                // around it stay full strength.
                bool samefloor = MapModel.SameFloor(ti, ctx.FocusPos.y);
                if (!samefloor) a *= 0.45f;
                // Same-floor rooms are kept painted LAST, so where an old below-floor
                // room still overlaps a fresh room on the rooftop the fresh one shows.
                if (_sameFloor[i] != samefloor)
                {
                    _sameFloor[i] = samefloor;
                    if (samefloor) img.transform.SetAsLastSibling();
                    else img.transform.SetSiblingIndex(_graphic != null ? 1 : 0);
                }
                col.a = a;
                img.color = col;
            }
            if (_outdoor != null)
            {
                // Outdoors the layout image shows if the setting asks for it or the model is flat;
                // in Graphic mode it is hidden but still sets the focus.
                bool want = !indoor && (Cfg.ShowOutdoor.Value || mm.Flat);
                bool gShow = want && !graphic;
                if (_outdoor.gameObject.activeSelf != gShow) _outdoor.gameObject.SetActive(gShow);
                // Outdoor focus is used only when no indoor room has set it.
                if (want && !haveFocus) { focus = mm.OutdoorRect; haveFocus = true; }
            }

            // ---- zoom / rotation -----------------------------------------
            var focusXZ = new Vector2(ctx.FocusPos.x, ctx.FocusPos.z);
            float ppm;          // panel-pixels per world metre
            Vector2 center;
            float rot;

            if (_mini)
            {
                // Example: a 200 px minimap with range 50 m gives 100 / 50 = 2 pixels per metre,
                // so the range is the distance from centre to the nearer edge.
                ppm = Mathf.Min(panelHalf.x, panelHalf.y) / Mathf.Clamp(Cfg.MiniRange.Value, 3f, 300f);
                center = focusXZ;
                // Follow-view rotates the map by the player's yaw so his facing stays fixed on
                // screen; otherwise north stays up.
                rot = (Cfg.MiniOrientation.Value == Orientation.FollowView) ? ctx.Yaw : 0f;
            }
            else
            {
                // With nothing shown, the fit uses a 60 m square around the player.
                if (!haveFocus) focus = new Rect(focusXZ - Vector2.one * 30f, Vector2.one * 60f);
                rot = (Cfg.BigMapOrientation.Value == Orientation.FollowView) ? ctx.Yaw : 0f;
                // Fit the rooms shown on the map into the usable area, and compute it
                // ONCE per opening of the map. It is NEVER refitted after that: not as
                // rooms are explored, not while rotating, not when the margins change.
                // Only the zoom setting rescales it. Because the fit is fixed, the
                // player's moves and spins move him around on it rather than scaling
                // the whole map.
                float fit = _fit;
                // A non-positive fit is recomputed on the next tick rather than kept.
                if (_fitStamp != MapController.BigOpenStamp || fit <= 0f)
                {
                    _fitStamp = MapController.BigOpenStamp;
                    if (Cfg.BigMapOrientation.Value == Orientation.FollowView)
                    {
                        // Rotated: every corner has to fit inside the circle that
                        // contains the panel, or the diagonals run off the edge when
                        // the map turns.
                        float farthest = 5f;
                        // Example: if the farthest focus corner is 50 m from the player on a 792
                        // px tall panel, fit = (396 - 20) / 50 = 7.52 pixels per metre.
                        foreach (var c in new[] { focus.min, focus.max,
                                                   new Vector2(focus.xMin, focus.yMax), new Vector2(focus.xMax, focus.yMin) })
                            farthest = Mathf.Max(farthest, Vector2.Distance(c, focusXZ));
                        fit = (Mathf.Min(panelHalf.x, panelHalf.y) - 20f) / farthest;
                    }
                    else
                    {
                        // Fixed orientation: the frame is a fixed rectangle, so each axis
                        // extent fits on its own within the actual panel size.
                        float ex = Mathf.Max(5f, Mathf.Abs(focus.xMin - focusXZ.x), Mathf.Abs(focus.xMax - focusXZ.x));
                        float ez = Mathf.Max(5f, Mathf.Abs(focus.yMin - focusXZ.y), Mathf.Abs(focus.yMax - focusXZ.y));
                        // Example: panel half 633.6 x 396 with extents 40 m and 30 m gives
                        // min(613.6 / 40, 346 / 30) = about 11.53; the extra vertical inset leaves
                        // room for the header.
                        fit = Mathf.Min((panelHalf.x - 20f) / ex, (panelHalf.y - 50f) / ez);
                    }
                    _fit = fit;
                }
                ppm = fit * Mathf.Clamp(Cfg.BigMapZoom.Value, 0.5f, 12f);
                // The big map centres on the player plus the user's pan offset; the minimap always
                // centres on the player.
                center = focusXZ + MapController.BigPan;
            }
            LastPpm = ppm;
            LastRot = rot;

            // ---- graphic background --------------------------------------
            UpdateGraphic(graphic, ctx, center, ppm, sz);

            var R = Quaternion.Euler(0, 0, rot);
            _content.localScale = new Vector3(ppm, ppm, 1f);
            _content.localRotation = R;
            // Moves the content so the world point at center lands on the panel centre after
            // scaling and rotation.
            _content.anchoredPosition = -(Vector2)(R * (Vector3)(center * ppm));

            // ---- markers -------------------------------------------------
            var ms = _markers.Markers;
            ms.Clear();
            int li = 0;
            // Edge clamp radius for the minimap, 8 px inside the smaller half-size.
            float edge = Mathf.Min(panelHalf.x, panelHalf.y) - 8f;

            if (indoor)
            {
                // Stairs icons sit at each stairs tile's StairsAt point, half transparent when
                // that tile is on another floor.
                for (int i = 0; i < mm.Tiles.Count; i++)
                {
                    var ti = mm.Tiles[i];
                    if (!ti.IsStairs) continue;
                    if (!full && !ti.Revealed) continue;   // stairs only after discovery
                    // ToPanel output is in panel pixels relative to the panel centre, the same
                    // space the marker graphic uses.
                    var p = ToPanel(ti.StairsAt, center, ppm, R);
                    if (!Inside(p, sz)) continue;
                    var sc = StairsIcon;
                    if (!MapModel.SameFloor(ti, ctx.FocusPos.y)) sc.a = 0.5f;
                    ms.Add(new Marker { Pos = p, Size = 5.5f * mScale, Color = sc, Shape = Shape.Stairs });
                }
            }

            // loot: the three-tier yellow -> orange -> pink ramp. Each visible item is
            // ranked against the most valuable one: cheap / middling / most valuable.
            if (Cfg.ShowLoot.Value)
            {
                foreach (var lt in ctx.Loot)
                {
                    // Indoor loot shows only on the indoor map and outdoor loot only outside.
                    if (lt.Indoor != indoor) continue;
                    // hide loot that is in a room you have NOT yet stepped into, so an
                    // unexplored floor does not reveal where things are hidden
                    if (indoor && !full && Cfg.LootOnlyRevealed.Value
                        && (lt.Tile < 0 || !mm.Tiles[lt.Tile].Revealed))
                        continue;
                    var p = ToPanel(lt.Pos, center, ppm, R);
                    if (!Inside(p, sz)) continue;
                    // MaxPrice is floored at 1 so a zero maximum cannot divide by zero. Example:
                    // with a top price of 300, an item at 90 gives 0.3 (cheap), 150 gives 0.5
                    // (middle) and 200 gives about 0.67 (valuable).
                    float t = (float)lt.Price / Mathf.Max(1, ctx.MaxPrice);
                    Color lc = t >= 0.66f ? LootHi : (t >= 0.33f ? LootMid : LootLo);
                    if (Mathf.Abs(lt.Pos.y - ctx.FocusPos.y) > 3.5f)
                        lc.a = 0.40f;
                    // a diamond (square on its point)
                    ms.Add(new Marker { Pos = p, Rot = 0f, Size = 4.5f * mScale, Color = lc, Shape = Shape.Diamond });
                }
            }
            if (Cfg.ShowMonsters.Value)
            {
                foreach (var mo in ctx.Monsters)
                {
                    if (mo.Indoor != indoor) continue;
                    var p = ToPanel(mo.Pos, center, ppm, R);
                    if (!Inside(p, sz)) continue;
                    var mc = MonsterCol;
                    if (Mathf.Abs(mo.Pos.y - ctx.FocusPos.y) > 3.5f) mc.a = 0.40f;
                    // Monsters are plain dots with no heading and are culled, not pinned, when off
                    // the panel.
                    ms.Add(new Marker { Pos = p, Size = 5f * mScale, Color = mc, Shape = Shape.Dot });
                }
            }
            var pathPts = _markers.Path;
            pathPts.Clear();
            if (Cfg.ShowExit.Value)
            {
                if (indoor && Cfg.ShowExitPath.Value)
                {
                    // The route points are converted to panel space before smoothing, so smoothing
                    // works on what is drawn.
                    foreach (var p in ExitPath.Path)
                        pathPts.Add(ToPanel(p, center, ppm, R));

                    MarkerGraphic.Smooth(pathPts, 2);
                }
                for (int i = 0; i < mm.Exits.Count; i++)
                {
                    var ex = mm.Exits[i];
                    // Indoors only exits leading outside are drawn, and outdoors only those
                    // leading inside.
                    if (ex.ToIndoor == indoor) continue;
                    // Indoors in explored mode an exit needs a known, revealed room.
                    if (indoor && !full && !(ex.Tile >= 0 && mm.Tiles[ex.Tile].Revealed)) continue;
                    var p = ToPanel(ex.Pos, center, ppm, R);
                    bool path = (i == ExitPath.TargetExit);
                    // On the minimap the exit the route leads to is pinned to the edge when off
                    // screen, so its direction stays visible; every other exit is culled.
                    if (_mini && path) p = ClampEdge(p, edge, _shape);
                    else if (!Inside(p, sz)) continue;
                    // The route's target exit is drawn larger than the rest.
                    ms.Add(new Marker { Pos = p, Size = (path ? 6.5f : 5f) * mScale, Color = ExitCol, Shape = Shape.Square });
                }
            }
            if (Cfg.ShowTeammates.Value)
            {
                foreach (var m in ctx.Mates)
                {
                    if (m.Indoor != indoor) continue;
                    var p = ToPanel(m.Pos, center, ppm, R);
                    bool clamped = false;
                    if (_mini)
                    {
                        var c2 = ClampEdge(p, edge, _shape);
                        // On the minimap teammates are never culled; a clamped one is pinned to
                        // the edge and drawn as a small dot without heading.
                        clamped = c2 != p; p = c2;
                    }
                    else if (!Inside(p, sz)) continue;
                    var mc = MateCol;
                    if (Mathf.Abs(m.Pos.y - ctx.FocusPos.y) > 3.5f) mc.a = 0.45f;
                    if (clamped)
                        ms.Add(new Marker { Pos = p, Size = 4f * mScale, Color = mc, Shape = Shape.Dot });
                    else
                        ms.Add(new Marker { Pos = p, Rot = rot - m.Yaw, Size = 7f * mScale, Color = mc, Shape = Shape.Arrow });
                    // Names appear only on the big map, 12 px (times marker scale) above the
                    // marker in the teammate colour.
                    if (!_mini && Cfg.ShowNames.Value && !string.IsNullOrEmpty(m.Name))
                        SetLabel(li++, m.Name, p + new Vector2(0f, 12f * mScale), MateCol);
                }
            }
            // self
            ms.Add(new Marker
            {
                Pos = ToPanel(ctx.FocusPos, center, ppm, R),
                Rot = rot - ctx.Yaw,
                Size = 8f * mScale,
                Color = SelfCol,
                Shape = Shape.Arrow
            });
            // Marks the marker graphic for a mesh rebuild after the marker and path lists were
            // refilled.
            _markers.SetVerticesDirty();
            // Hides pooled labels not used this frame, such as when a teammate left or went to the
            // other map.
            for (int i = li; i < _labels.Count; i++)
                if (_labels[i].gameObject.activeSelf) _labels[i].gameObject.SetActive(false);

            // ---- little header on the big map ----------------------------
            if (_info != null)
            {
                // Loc.T picks between the Russian and English text for each string.
                string mode = full ? Loc.T("полная", "full") : Loc.T("исследование", "explored");
                // Flat models show a plain title; otherwise indoors shows the explored count, such
                // as 4 / 12, and outdoors a short label.
                string lvl = mm.Flat
                    ? Loc.T("Схема локации", "Area layout")
                    : (indoor
                        ? Loc.T($"Комнат открыто: {mm.RevealedCount} / {mm.Tiles.Count}",
                                $"Rooms explored: {mm.RevealedCount} / {mm.Tiles.Count}")
                        : Loc.T("Снаружи", "Outside"));
                string legend = "<color=#ffffff>▲</color> " + Loc.T("вы", "you")
                              + "   <color=#c7adff>■</color> " + Loc.T("лестница", "stairs");
                // Each legend entry appears only when its marker type is enabled, using the same
                // colours as the markers.
                if (Cfg.ShowTeammates.Value) legend += "   <color=#4df2ff>▲</color> " + Loc.T("союзники", "teammates");
                if (Cfg.ShowMonsters.Value)  legend += "   <color=#ff4033>●</color> " + Loc.T("монстры", "monsters");
                if (Cfg.ShowExit.Value)      legend += "   <color=#59ff73>■</color> " + Loc.T("выход", "exit")
                                                     + (Cfg.ShowExitPath.Value ? " <color=#59ff73>—</color> " + Loc.T("путь", "path") : "");
                if (Cfg.ShowLoot.Value)      legend += "   " + Loc.T("лут:", "loot:") + " <color=#f2f28c>◆</color> " + Loc.T("дешёвый", "cheap") + " <color=#ffb833>◆</color> " + Loc.T("средний", "medium") + " <color=#ff4dd9>◆</color> " + Loc.T("ценный", "valuable");
                // The key hints read their labels from the binding settings, so rebinding a key
                // changes the header text.
                _info.text = lvl + "   (" + Loc.T("режим", "mode") + ": " + mode + ")\n"
                           + "<size=15>" + legend + "\n"
                           + "<color=#9ab>[" + Cfg.BBigMap.Text + "] " + Loc.T("закрыть", "close") + "   ["
                           + Cfg.BZoomIn.Text + "] / [" + Cfg.BZoomOut.Text + "] " + Loc.T("масштаб", "zoom") + "   ["
                           + Cfg.BRecenter.Text + "] " + Loc.T("к себе", "recentre") + "   ["
                           + Cfg.BSettings.Text + "] " + Loc.T("настройки", "settings") + "</color></size>";
            }
        }

        // ------------------------------------------------------------------
        // Graphic background: re-render when the view has moved far enough,
        // changed floor, zoomed, or after a throttle interval. The RenderTexture
        // covers a fixed world area; the display scales it with ppm.
        private void UpdateGraphic(bool graphic, FrameCtx ctx, Vector2 center, float ppm, Vector2 panelSize)
        {
            // Returns before Bind has created the graphic quad.
            if (_graphic == null) return;
            if (!graphic)
            {
                if (_graphic.gameObject.activeSelf) _graphic.gameObject.SetActive(false);
                return;
            }

            // World metres across the panel diagonal, padded and capped.
            float visible = panelSize.magnitude / Mathf.Max(ppm, 0.001f);
            float cover = Mathf.Min(visible * (_mini ? 1.35f : 1.05f), 300f);
            int res = _mini ? 512 : 1024;
            // The texture is rebuilt when switching between the minimap and big map resolutions,
            // which forces a fresh render.
            if (_rt == null || _rt.width != res)
            {
                if (_rt != null) { _rt.Release(); Object.Destroy(_rt); }
                _rt = new RenderTexture(res, res, 16, RenderTextureFormat.ARGB32) { name = "MimesisMapGraphic" };
                _rt.Create();
                _hasRender = false;
            }

            // The minimap renders around the player; the big map renders around the panned centre
            // at the player's height.
            var at = _mini ? ctx.FocusPos : new Vector3(center.x, ctx.FocusPos.y, center.y);
            // Re-render when the view has used up most of the spare margin of the
            // last render, the floor changes, the cover zooms, or the throttle
            // interval passes.
            float margin = (_renderedCover - visible) * 0.5f;
            float moved = new Vector2(at.x - _renderedAt.x, at.z - _renderedAt.z).magnitude;
            // A height change over 1.5 m counts as a floor change; the cover bounds re-render when
            // zooming out past 105% or in below 60% of the rendered cover.
            if (!_hasRender || Time.unscaledTime >= _nextRender
                || moved > margin * 0.8f
                || Mathf.Abs(at.y - _renderedAt.y) > 1.5f
                || cover > _renderedCover * 1.05f || cover < _renderedCover * 0.6f)
            {
                // Only a successful render updates the stored position and cover; the throttle
                // deadline advances either way, so a failing render is retried at most every 0.15
                // s or 0.5 s.
                if (GraphicRenderer.Render(_rt, at, cover, 40f))
                {
                    _renderedAt = at; _renderedCover = cover; _hasRender = true;
                }
                _nextRender = Time.unscaledTime + (_mini ? 0.15f : 0.5f);
            }
            // Nothing is shown until at least one render has succeeded.
            bool show = _hasRender;
            if (_graphic.gameObject.activeSelf != show) _graphic.gameObject.SetActive(show);
            if (!show) return;
            if (_graphic.texture != _rt) _graphic.texture = _rt;
            var rt = _graphic.rectTransform;
            // Placed in content space, in metres, as a square centred on the last render position,
            // so it stays aligned with the rooms while the view moves between renders.
            rt.anchoredPosition = new Vector2(_renderedAt.x - _renderedCover * 0.5f,
                                              _renderedAt.z - _renderedCover * 0.5f);
            rt.sizeDelta = new Vector2(_renderedCover, _renderedCover);
        }

        // ------------------------------------------------------------------
        private void PlaceMini(float size)
        {
            // Offsets push the panel inward from whichever corner it is anchored to; Custom uses
            // them as a shift from the canvas centre.
            float ox = Cfg.MiniOffsetX.Value, oy = Cfg.MiniOffsetY.Value;
            Vector2 anchor, pos;
            switch (Cfg.MiniAnchorE.Value)
            {
                case MiniAnchor.TopLeft: anchor = new Vector2(0, 1); pos = new Vector2(ox, -oy); break;
                case MiniAnchor.BottomLeft: anchor = new Vector2(0, 0); pos = new Vector2(ox, oy); break;
                case MiniAnchor.BottomRight: anchor = new Vector2(1, 0); pos = new Vector2(-ox, oy); break;
                case MiniAnchor.Custom: anchor = new Vector2(0.5f, 0.5f); pos = new Vector2(ox, oy); break;
                // Any other anchor value uses the top-right corner.
                default: anchor = new Vector2(1, 1); pos = new Vector2(-ox, -oy); break;
            }
            _panel.anchorMin = _panel.anchorMax = _panel.pivot = anchor;
            _panel.anchoredPosition = pos;
            _panel.sizeDelta = new Vector2(size, size);
        }

        private static Vector2 ToPanel(Vector3 w, Vector2 center, float ppm, Quaternion R)
        {
            // Drops the height and uses world x and z as map x and y. Example: world (10, y, 5),
            // centre (0, 0), 2 px per metre and no rotation give (20, 10).
            var v = new Vector2(w.x, w.z) - center;
            v *= ppm;
            return R * v;
        }

        private static bool Inside(Vector2 p, Vector2 size)
        {
            // Allows a 10 px overhang, so on a 200 px panel anything with |x| and |y| up to 110
            // counts as inside.
            return Mathf.Abs(p.x) <= size.x * 0.5f + 10f && Mathf.Abs(p.y) <= size.y * 0.5f + 10f;
        }

        private static Vector2 ClampEdge(Vector2 p, float edge, MiniShape shape)
        {
            if (shape == MiniShape.Circle)
            {
                // Example: with edge 92, a point at (120, 160), 200 px away, is pulled back along
                // its direction to (55.2, 73.6).
                if (p.magnitude <= edge) return p;
                return p.normalized * edge;
            }
            // For the square shape each axis is clamped on its own, so off-panel points land on
            // the border or in a corner.
            float x = Mathf.Clamp(p.x, -edge, edge), y = Mathf.Clamp(p.y, -edge, edge);
            return new Vector2(x, y);
        }

        private static Rect Union(Rect a, Rect b)
        {
            // Bounding box of both rectangles; the fields are in world x and z.
            return Rect.MinMaxRect(Mathf.Min(a.xMin, b.xMin), Mathf.Min(a.yMin, b.yMin),
                                   Mathf.Max(a.xMax, b.xMax), Mathf.Max(a.yMax, b.yMax));
        }

        private void SetLabel(int idx, string text, Vector2 pos, Color col)
        {
            while (_labels.Count <= idx) _labels.Add(MakeLabel());
            var t = _labels[idx];
            if (!t.gameObject.activeSelf) t.gameObject.SetActive(true);
            t.text = text;
            t.color = col;
            t.rectTransform.anchoredPosition = pos;
        }

        private Text MakeLabel()
        {
            var t = MakeText(_panel, 15, TextAnchor.LowerCenter);
            t.rectTransform.sizeDelta = new Vector2(200, 24);
            // Bottom-centre pivot makes the label sit above its position, centred on it.
            t.rectTransform.pivot = new Vector2(0.5f, 0f);
            return t;
        }

        private static Text MakeText(Transform parent, int size, TextAnchor anchor)
        {
            // The built-in font is tried first and the operating system Arial second; if both fail
            // the text gets no font.
            if (_font == null)
            {
                try { _font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf"); } catch { }
                if (_font == null)
                {
                    try { _font = Font.CreateDynamicFontFromOSFont("Arial", 16); } catch { }
                }
            }
            var go = new GameObject("Text", typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var t = go.AddComponent<Text>();
            t.font = _font;
            t.fontSize = size;
            t.alignment = anchor;
            t.raycastTarget = false;
            t.supportRichText = true;
            // Overflow on both axes keeps long names and the header from being cut off by the rect
            // size.
            t.horizontalOverflow = HorizontalWrapMode.Overflow;
            t.verticalOverflow = VerticalWrapMode.Overflow;
            t.color = new Color(0.9f, 0.95f, 1f, 1f);
            var sh = go.AddComponent<Shadow>();
            sh.effectColor = new Color(0, 0, 0, 0.9f);
            // Centre anchors make anchoredPosition relative to the panel centre, the same space as
            // the markers.
            t.rectTransform.anchorMin = t.rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
            return t;
        }

        private static void Stretch(RectTransform r)
        {
            // Fills the parent exactly with zero insets.
            r.anchorMin = Vector2.zero; r.anchorMax = Vector2.one;
            r.offsetMin = r.offsetMax = Vector2.zero;
            r.pivot = new Vector2(0.5f, 0.5f);
        }
    }
}
