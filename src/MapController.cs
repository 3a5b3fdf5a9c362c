using System.Collections.Generic;
using DunGen;
using MelonLoader;
using Mimic.Actors;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace MimesisMap
{
    /// <summary>
    /// Runs the map every frame: the key binds, the level's model, exploration, the exit path, sharing, and the two
    /// views on their own overlay canvas.
    /// </summary>
    internal static class MapController
    {
        private const string BlockHolder = "bigmap";

        public static MapModel Model { get; private set; }
        /// <summary>Bumped on every opening of the big map, so the view fits the map once per opening.</summary>
        public static int BigOpenStamp;
        /// <summary>The big map's pan from the focus, in world metres (x, z).</summary>
        public static Vector2 BigPan;

        private static bool _bigOpen, _rebuild, _capturing;
        private static int _focusTile = -1, _binds;
        private static float _nextPath, _nextLevelCheck;
        private static MapView _mini, _big;
        private static MapModel _bound;
        private static readonly List<LootDot> Loot = new List<LootDot>();
        private static readonly List<ActorDot> Monsters = new List<ActorDot>();
        private static readonly List<ActorDot> Mates = new List<ActorDot>();

        public static void Init()
        {
            Sharing.Received += OnReceived;
            _binds = BindKeys();
        }

        public static void ForceRebuild() => _rebuild = true;

        public static void ResetExploration()
        {
            if (Model == null) return;
            foreach (TileInfo t in Model.Tiles) t.Revealed = false;
        }

        public static void Update()
        {
            // SettingsWindow.Update runs first, so the press that ends a capture is the new binding, not a bind: no binds
            // on the frame after a capture, or on which a binding changed (a capture begun in OnGUI and ended at once).
            int binds = BindKeys();
            if (!SettingsWindow.Capturing && !_capturing && binds == _binds) Keys();
            _capturing = SettingsWindow.Capturing;
            _binds = binds;
            GameAccess.Scan();
            TrackLevel();
            ProtoActor focus = GameAccess.Focus();
            if (Model == null || focus == null) return;

            _focusTile = TileAt(focus.transform.position);
            Reveal(_focusTile);
            if (Cfg.RevealByTeammates.Value)
                foreach (ProtoActor p in GameAccess.Players)
                    if (p != null) Reveal(TileAt(p.transform.position));

            // The A* search is synchronous, so the route is refreshed at most twice a second.
            if (Time.unscaledTime >= _nextPath)
            {
                _nextPath = Time.unscaledTime + 0.5f;
                ExitPath.Update(Model, focus.transform.position, _focusTile, Cfg.Reveal.Value == RevealMode.Full);
            }
            Sharing.Tick(Model);
        }

        private static void Keys()
        {
            if (Cfg.BSettings.Pressed) SettingsWindow.Toggle();
            if (Cfg.BMini.Pressed)
            {
                Cfg.MiniEnabled.Value = !Cfg.MiniEnabled.Value;
                Cfg.Save();
            }
            bool toggle = Cfg.BigMapKeyMode.Value == KeyMode.Toggle;
            // Outside a level there is nothing to show, and a toggled map closes.
            bool open = Model != null && (toggle ? _bigOpen != Cfg.BBigMap.Pressed : Cfg.BBigMap.Held);
            if (open && !_bigOpen)
            {
                BigOpenStamp++;
                BigPan = Vector2.zero;
            }
            _bigOpen = open;
            bool interactive = open && toggle && Cfg.BigMapInteractive.Value;
            InputBlock.Set(BlockHolder, interactive);
            if (!open) return;

            if (Cfg.BZoomIn.Pressed) Cfg.BigMapZoom.Value = Mathf.Clamp(Cfg.BigMapZoom.Value * 1.25f, 0.5f, 12f);
            if (Cfg.BZoomOut.Pressed) Cfg.BigMapZoom.Value = Mathf.Clamp(Cfg.BigMapZoom.Value / 1.25f, 0.5f, 12f);
            if (Cfg.BRecenter.Pressed) BigPan = Vector2.zero;
            Mouse m = Mouse.current;
            if (interactive && m != null && m.leftButton.isPressed && _big != null && _big.LastPpm > 0f)
            {
                // Screen pixels to canvas pixels, then back through the view's rotation and scale: the map follows
                // the pointer.
                Vector2 d = m.delta.ReadValue() / CanvasScale();
                BigPan -= (Vector2)(Quaternion.Euler(0f, 0f, -_big.LastRot) * (Vector3)d) / _big.LastPpm;
            }
        }

        /// <summary>A hash of every binding's keys, which changes on the frame a capture sets one.</summary>
        private static int BindKeys()
        {
            int h = 0;
            foreach (Bind b in Cfg.Binds) h = System.HashCode.Combine(h, b.Main.Value, b.Alt.Value);
            return h;
        }

        /// <summary>Entering a level builds the model, leaving it drops it; a new key or ForceRebuild builds it again.</summary>
        private static void TrackLevel()
        {
            if (GameAccess.LocalPlayer == null)
            {
                if (Model == null) return;
                Model = null;
                _focusTile = -1;
                GameAccess.Clear();
                return;
            }
            // Finding the dungeons walks the scene, so an existing model is checked once a second.
            if (Model != null && !_rebuild && Time.unscaledTime < _nextLevelCheck) return;
            _nextLevelCheck = Time.unscaledTime + 1f;
            List<Dungeon> dungeons = GameAccess.FindDungeons();
            if (dungeons.Count == 0)
            {
                RuntimeDungeon rd = GameAccess.FindRuntimeDungeon();
                if (rd != null) dungeons.Add(rd.Generator.CurrentDungeon);
            }
            int seed = GameAccess.DungeonSeed();
            string key = MapModel.KeyOf(seed, dungeons);
            if (Model != null && Model.Key == key && !_rebuild) return;

            _rebuild = false;
            MapModel old = Model;
            Model = MapModel.Build(dungeons, seed, Cfg.Resolution.Value);
            // A rebuild keeps what was revealed.
            if (old != null)
                for (int i = 0; i < Model.Tiles.Count && i < old.Tiles.Count; i++) Model.Tiles[i].Revealed = old.Tiles[i].Revealed;
            _nextPath = 0f;
            MelonLogger.Msg("[MimesisMap] Map built: " + Model.Tiles.Count + " rooms, " + Model.Exits.Count / 2 + " exits, key " + key);
        }

        /// <summary>The tile a position on the floor stands in, looked up a little above it as ExitPath does.</summary>
        private static int TileAt(Vector3 p) => Model.FindTile(p + Vector3.up * 0.3f);

        private static void Reveal(int tile)
        {
            if (tile < 0 || Model.Tiles[tile].Revealed) return;
            Model.Tiles[tile].Revealed = true;
            Sharing.MarkDirty();
        }

        /// <summary>Lobby data for the level on screen reveals those tiles.</summary>
        private static void OnReceived(string key, List<int> tiles)
        {
            if (Model == null || key != Model.Key) return;
            foreach (int i in tiles)
                if (i >= 0 && i < Model.Tiles.Count) Model.Tiles[i].Revealed = true;
        }

        public static void LateUpdate()
        {
            if (_big == null) CreateViews();
            if (_bound != Model)
            {
                _mini.Bind(Model);
                _big.Bind(Model);
                _bound = Model;
            }
            bool menu = GameAccess.MenuOpen();
            _mini.SetVisible(Model != null && Cfg.MiniEnabled.Value && !menu);
            _big.SetVisible(Model != null && _bigOpen && !menu);
            ProtoActor focus = GameAccess.Focus();
            // Hidden views draw nothing, so the frame's markers are gathered only for a shown one.
            if (Model == null || focus == null || !(_mini.Visible || _big.Visible)) return;

            FrameCtx ctx = Frame(focus);
            // The canvas scaler matches the 1080 px reference height.
            var size = new Vector2(Screen.width / CanvasScale(), 1080f);
            _mini.Tick(ctx, size);
            _big.Tick(ctx, size);
        }

        private static float CanvasScale() => Mathf.Max(1, Screen.height) / 1080f;

        private static void CreateViews()
        {
            var go = new GameObject("MimesisMapCanvas", typeof(RectTransform));
            Object.DontDestroyOnLoad(go);
            Canvas canvas = go.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 100;
            CanvasScaler scaler = go.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            scaler.matchWidthOrHeight = 1f;
            _mini = new MapView(true);
            _mini.Create(go.transform);
            _big = new MapView(false);
            _big.Create(go.transform);
        }

        private static FrameCtx Frame(ProtoActor focus)
        {
            Loot.Clear();
            Monsters.Clear();
            Mates.Clear();
            int maxPrice = 0;
            foreach (LootingLevelObject lm in GameAccess.Loot)
            {
                if (lm == null) continue;
                Vector3 p = lm.transform.position;
                int tile = TileAt(p);
                Loot.Add(new LootDot { Pos = p, Price = lm.Price, Indoor = tile >= 0, Tile = tile });
                maxPrice = Mathf.Max(maxPrice, lm.Price);
            }
            foreach (ProtoActor a in GameAccess.Monsters)
                if (a != null) Monsters.Add(Dot(a));
            foreach (ProtoActor a in GameAccess.Players)
            {
                // A spectated teammate is the focus, drawn as you.
                if (a == null || a == focus) continue;
                ActorDot d = Dot(a);
                d.Name = a.PlayerName;
                Mates.Add(d);
            }
            return new FrameCtx
            {
                Indoor = _focusTile >= 0, CurTile = _focusTile, FocusPos = focus.transform.position, Yaw = GameAccess.Yaw(focus),
                Loot = Loot, MaxPrice = maxPrice, Monsters = Monsters, Mates = Mates,
            };
        }

        private static ActorDot Dot(ProtoActor a)
        {
            Vector3 p = a.transform.position;
            return new ActorDot { Pos = p, Yaw = a.transform.eulerAngles.y, Indoor = TileAt(p) >= 0 };
        }
    }
}
