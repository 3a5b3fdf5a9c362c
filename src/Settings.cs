/*
 * Registers the mod's settings in one MelonPreferences category and turns key names stored as
 * plain strings into input checks through the Input System. Init must run before any entry, Bind
 * or Binds is read, because all of them are assigned there. Each Bind wraps a main and an
 * alternative string entry. At poll time, PressedName and HeldName resolve each name in a fixed
 * order: wheel pseudo-names first, then four mouse buttons, then a case-insensitive Key enum name.
 * ResetAll and Save write the whole category back through MelonPreferences.
 */
using System;
using MelonLoader;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace MimesisMap
{
    // Persistent settings (MelonPreferences -> UserData/MelonPreferences.cfg).
    // Keys can also be remapped in-game in the settings window (default F8).
    internal static class Cfg
    {
        /// <summary>
        /// Set in Init; ResetAll walks its Entries, so it relies on Init having run first.
        /// </summary>
        private static MelonPreferences_Category _cat;

        public static MelonPreferences_Entry<Lang> Language;
        public static MelonPreferences_Entry<RevealMode> Reveal;
        public static MelonPreferences_Entry<MapStyle> Style;
        public static MelonPreferences_Entry<bool> NeighborHints;
        public static MelonPreferences_Entry<bool> ShowOutdoor;

        public static MelonPreferences_Entry<string> SettingsKey;
        public static MelonPreferences_Entry<string> BigMapKey;
        public static MelonPreferences_Entry<KeyMode> BigMapKeyMode;
        // Fractions of the unobstructed playfield (Canvas safe area, HUD subtracted).
        public static MelonPreferences_Entry<float> BigMapSize;   // 1 = the whole playfield
        public static MelonPreferences_Entry<float> BigMapZoom;   // 1 = the whole map
        public static MelonPreferences_Entry<float> BigMapOpacity;
        // Where the playfield starts, in canvas px (1080p): top safe-area line, bottom of the hotbar, right of the HP bars.
        public static MelonPreferences_Entry<float> BigMapMarginTop;
        public static MelonPreferences_Entry<float> BigMapMarginBottom;
        public static MelonPreferences_Entry<float> BigMapMarginSide;
        public static MelonPreferences_Entry<Orientation> BigMapOrientation;
        public static MelonPreferences_Entry<bool> BigMapInteractive;   // cursor + LMB drag pan (Toggle mode)

        public static MelonPreferences_Entry<bool> MiniEnabled;
        public static MelonPreferences_Entry<string> MiniKey;
        public static MelonPreferences_Entry<float> MiniRange;    // metres from player to the edge
        public static MelonPreferences_Entry<float> MiniSize;     // canvas px (1080p)
        public static MelonPreferences_Entry<MiniShape> MiniShapeE;
        public static MelonPreferences_Entry<Orientation> MiniOrientation;
        public static MelonPreferences_Entry<MiniAnchor> MiniAnchorE;
        public static MelonPreferences_Entry<float> MiniOffsetX;
        public static MelonPreferences_Entry<float> MiniOffsetY;
        public static MelonPreferences_Entry<float> MiniOpacity;

        public static MelonPreferences_Entry<bool> ShowLoot;
        public static MelonPreferences_Entry<bool> LootOnlyRevealed;
        public static MelonPreferences_Entry<bool> ShowTeammates;
        public static MelonPreferences_Entry<bool> ShowNames;       // player names over teammate markers (big map)
        public static MelonPreferences_Entry<bool> ShowMonsters;
        public static MelonPreferences_Entry<bool> ShowExit;
        public static MelonPreferences_Entry<bool> ShowExitPath;
        public static MelonPreferences_Entry<bool> AnimatePath;
        public static MelonPreferences_Entry<float> MarkerScale;

        // Reveal the rooms teammates have visited.
        public static MelonPreferences_Entry<bool> RevealByTeammates;
        // Steam exchange: share explored rooms with other players that have this mod (Steam networking).
        public static MelonPreferences_Entry<bool> ShareSteam;

        /// <summary>
        /// Stored under the key MapResolution; the description says a change applies only when the
        /// next level is built.
        /// </summary>
        public static MelonPreferences_Entry<float> Resolution;
        /// <summary>
        /// Each one is created in Init and pairs a main key entry with an alternative one.
        /// </summary>
        public static Bind BSettings, BBigMap, BMini, BZoomIn, BZoomOut, BRecenter;
        /// <summary>
        /// Listed as big map, zoom in, zoom out, recentre, minimap, settings, which is not the
        /// order in which Init builds them.
        /// </summary>
        public static Bind[] Binds;

        public static void Init()
        {
            // The first argument is the category identifier and the second its display name.
            _cat = MelonPreferences.CreateCategory("MimesisMap", "Mimesis Map");

            // CreateEntry takes the stored key, the default value, the display name and an
            // optional description. Some stored keys differ from the field names (MiniEnabled is
            // saved as MinimapEnabled, Resolution as MapResolution), so search the file by the key
            // string.
            Language = _cat.CreateEntry("Language", Lang.Auto, "UI language", "Auto = system language, Russian, English");
            Reveal = _cat.CreateEntry("RevealMode", RevealMode.Explored, "Reveal mode",
                "Explored = rooms open as you visit them, Full = whole map visible");
            Style = _cat.CreateEntry("Style", MapStyle.Plain, "Map style",
                "Plain = schematic floor plan, Graphic = real top-down view from a camera above you");
            NeighborHints = _cat.CreateEntry("NeighborHints", true, "Hint unexplored neighbours",
                "Faintly draw unexplored rooms adjacent to explored ones");
            ShowOutdoor = _cat.CreateEntry("ShowOutdoor", true, "Show outdoor area");

            SettingsKey = _cat.CreateEntry("SettingsKey", "F8", "Settings window key");
            BigMapKey = _cat.CreateEntry("BigMapKey", "Tab", "Big map key");
            BigMapKeyMode = _cat.CreateEntry("BigMapKeyMode", KeyMode.Hold, "Big map key mode",
                "Hold = visible while held, Toggle = press to open/close");
            // The default of 1 fills the whole free playfield; per the field comments, values are
            // fractions of that area.
            BigMapSize = _cat.CreateEntry("BigMapSize", 1f, "Big map size (fraction of the free screen area)");
            BigMapZoom = _cat.CreateEntry("BigMapZoom", 1f, "Big map zoom (1 = fit whole map)");
            BigMapOrientation = _cat.CreateEntry("BigMapOrientation", Orientation.FollowView, "Big map orientation",
                "FollowView = rotates with your view, NorthUp = north always up");
            BigMapInteractive = _cat.CreateEntry("BigMapInteractive", true, "Big map shows the cursor in Toggle mode (drag = pan)");
            // All three margins are canvas pixels at 1080p, measured as described at the field
            // declarations.
            BigMapMarginTop = _cat.CreateEntry("BigMapMarginTop", 20f, "Big map top margin (px @1080p)");
            BigMapMarginBottom = _cat.CreateEntry("BigMapMarginBottom", 165f, "Big map bottom margin, keeps the hotbar visible (px @1080p)");
            BigMapMarginSide = _cat.CreateEntry("BigMapMarginSide", 510f, "Big map side margin, keeps health/radiation bars visible (px @1080p)");
            BigMapOpacity = _cat.CreateEntry("BigMapOpacity", 0.85f, "Big map background opacity");

            MiniEnabled = _cat.CreateEntry("MinimapEnabled", true, "Minimap enabled");
            MiniKey = _cat.CreateEntry("MinimapKey", "F6", "Minimap toggle key");
            MiniRange = _cat.CreateEntry("MinimapRange", 25f, "Minimap range (metres from player to edge)");
            MiniSize = _cat.CreateEntry("MinimapSize", 260f, "Minimap size (px @1080p)");
            MiniShapeE = _cat.CreateEntry("MinimapShape", MiniShape.Circle, "Minimap shape");
            MiniOrientation = _cat.CreateEntry("MinimapOrientation", Orientation.FollowView, "Minimap orientation",
                "FollowView = rotates with your view, NorthUp = north always up");
            MiniAnchorE = _cat.CreateEntry("MinimapAnchor", MiniAnchor.TopRight, "Minimap screen corner");
            MiniOffsetX = _cat.CreateEntry("MinimapOffsetX", 20f, "Minimap offset X");
            MiniOffsetY = _cat.CreateEntry("MinimapOffsetY", 20f, "Minimap offset Y");
            MiniOpacity = _cat.CreateEntry("MinimapOpacity", 0.6f, "Minimap background opacity");

            ShowLoot = _cat.CreateEntry("ShowLoot", true, "Show loot");
            LootOnlyRevealed = _cat.CreateEntry("LootOnlyRevealed", true, "Show loot only in explored rooms");
            ShowTeammates = _cat.CreateEntry("ShowTeammates", false, "Show teammates");
            ShowMonsters = _cat.CreateEntry("ShowMonsters", false, "Show monsters (mimics included)");
            ShowNames = _cat.CreateEntry("ShowNames", true, "Show teammate names on big map");
            ShowExit = _cat.CreateEntry("ShowExit", true, "Mark building exits and the entrance room");
            ShowExitPath = _cat.CreateEntry("ShowExitPath", true, "Shortest path to the nearest known exit");
            AnimatePath = _cat.CreateEntry("AnimatePathArrows", true, "Arrows on the exit path move towards the exit");
            MarkerScale = _cat.CreateEntry("MarkerScale", 1f, "Marker scale");
            RevealByTeammates = _cat.CreateEntry("RevealByTeammates", true, "Reveal rooms where teammates have been");
            ShareSteam = _cat.CreateEntry("ShareViaSteam", true, "Exchange explored rooms with other players that have this mod");

            Resolution = _cat.CreateEntry("MapResolution", 5f, "Map texels per metre (rebuild on next level)");

            // The alternative entries are created inline and default to an empty string.
            // PressedName and HeldName return false for an empty name, so only the main key works
            // until the user sets an alternative.
            BSettings = new Bind("Окно настроек", "Settings window", SettingsKey,
                _cat.CreateEntry("SettingsKeyAlt", "", "Settings window key (alternative)"));
            BBigMap = new Bind("Большая карта", "Big map", BigMapKey, _cat.CreateEntry("BigMapKeyAlt", "", "Big map key (alternative)"));
            BMini = new Bind("Миникарта вкл/выкл", "Minimap on/off", MiniKey, _cat.CreateEntry("MinimapKeyAlt", "", "Minimap toggle key (alternative)"));
            // Main defaults "Equals" and "Minus" parse as Key enum names in TryKey. The wheel
            // alternatives are pseudo-names that PressedName handles before any key parsing.
            BZoomIn = new Bind("Приблизить большую карту", "Big map zoom in",
                _cat.CreateEntry("ZoomInKey", "Equals", "Big map zoom in"), _cat.CreateEntry("ZoomInKeyAlt", WheelUp, "Big map zoom in (alternative)"));
            BZoomOut = new Bind("Отдалить большую карту", "Big map zoom out",
                _cat.CreateEntry("ZoomOutKey", "Minus", "Big map zoom out"), _cat.CreateEntry("ZoomOutKeyAlt", WheelDown, "Big map zoom out (alternative)"));
            // The recentre bind gets two keyboard keys by default: R as main and Home as the
            // alternative.
            BRecenter = new Bind("Большая карта: к себе", "Big map: recentre",
                _cat.CreateEntry("RecenterKey", "R", "Big map recenter"), _cat.CreateEntry("RecenterKeyAlt", "Home", "Big map recenter (alternative)"));
            Binds = new[] { BBigMap, BZoomIn, BZoomOut, BRecenter, BMini, BSettings };
        }

        /// <summary>
        /// Resets every entry of the category separately, so one entry that fails is logged and
        /// skipped without stopping the rest. A single Save follows.
        /// </summary>
        public static void ResetAll()
        {
            foreach (var e in _cat.Entries)
            {
                try
                {
                    e.ResetToDefault();
                }
                catch (Exception ex)
                {
                    MelonLogger.Warning("Reset " + e.Identifier + " failed: " + ex.Message);
                }
            }
            Save();
            MelonLogger.Msg("[MimesisMap] Settings reset to defaults");
        }

        public static void Save()
        {
            // Any exception from saving is logged as a warning and not rethrown, so callers never
            // see a failed save.
            try { MelonPreferences.Save(); } catch (Exception ex) { MelonLogger.Warning("Save failed: " + ex.Message); }
        }

        /// <summary>
        /// These names live in the same string entries as keyboard key names. They are not Key enum
        /// values, which is why PressedName tests for them before calling TryKey.
        /// </summary>
        public const string WheelUp = "WheelUp";
        public const string WheelDown = "WheelDown";

        /// <summary>
        /// Enum.TryParse is called with ignoreCase, so "tab" and "Tab" both give Key.Tab. Empty
        /// names and names that parse to Key.None report false.
        /// </summary>
        public static bool TryKey(string name, out Key key)
        {
            key = Key.None;
            return !string.IsNullOrEmpty(name) && Enum.TryParse(name, true, out key) && key != Key.None;
        }

        /// <summary>
        /// Only these four names map to a mouse button. Any other name returns null, and the caller
        /// then treats the name as a keyboard key.
        /// </summary>
        private static ButtonControl MouseButton(Mouse m, string name)
        {
            switch (name)
            {
                case "MouseMiddle": return m.middleButton;
                case "MouseRight": return m.rightButton;
                case "MouseBack": return m.backButton;
                case "MouseForward": return m.forwardButton;
            }
            return null;
        }

        // One press this frame: the wheel always, the rest only when set.
        public static bool PressedName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            try
            {
                Mouse m = Mouse.current;
                // The scroll value is the wheel movement of the current frame, so each frame with
                // upward scroll above 0.01 counts as one press. A scroll of 0 or tiny noise does
                // not count.
                if (name == WheelUp)
                {
                    return m != null && m.scroll.ReadValue().y > 0.01f;
                }
                if (name == WheelDown)
                {
                    return m != null && m.scroll.ReadValue().y < -0.01f;
                }
                // Mouse names are checked before the keyboard. If no mouse is present, mb stays
                // null and the name goes on to the keyboard lookup.
                ButtonControl mb = m != null ? MouseButton(m, name) : null;
                if (mb != null)
                {
                    return mb.wasPressedThisFrame;
                }
                Keyboard k = Keyboard.current;
                Key key;
                // wasPressedThisFrame is true only in the frame the key goes down, so holding a
                // key fires once.
                return k != null && TryKey(name, out key) && k[key].wasPressedThisFrame;
            }
            catch { return false; }
        }

        // Held right now: only buttons work as "hold" - a wheel has no hold.
        public static bool HeldName(string name)
        {
            // The wheel names are rejected up front, so a bind set to the wheel never counts as
            // held.
            if (string.IsNullOrEmpty(name) || name == WheelUp || name == WheelDown)
            {
                return false;
            }
            try
            {
                Mouse m = Mouse.current;
                ButtonControl mb = m != null ? MouseButton(m, name) : null;
                if (mb != null)
                {
                    // isPressed stays true on every frame the button is down, unlike the
                    // single-frame check in PressedName.
                    return mb.isPressed;
                }
                Keyboard k = Keyboard.current;
                Key key;
                return k != null && TryKey(name, out key) && k[key].isPressed;
            }
            catch { return false; }
        }

        /// <summary>
        /// Turns a stored name into display text. Null and "" both give a dash, the mouse and wheel
        /// names are localised, Equals and Minus become symbols, and any other name is shown as
        /// stored, for example "Tab".
        /// </summary>
        public static string Pretty(string name)
        {
            if (name == null)
            {
                return "—";
            }
            switch (name)
            {
                // Loc.T gets the Russian text first and the English second, the same order as the
                // Bind labels.
                case WheelUp: return Loc.T("Колесо вверх", "Wheel up");
                case WheelDown: return Loc.T("Колесо вниз", "Wheel down");
                case "MouseMiddle": return Loc.T("Средняя кн. мыши", "Middle mouse");
                case "MouseRight": return Loc.T("Правая кн. мыши", "Right mouse");
                case "MouseBack": return Loc.T("Мышь: назад", "Mouse back");
                case "MouseForward": return Loc.T("Мышь: вперёд", "Mouse forward");
                case "Equals": return "=";
                case "Minus": return "-";
                case "": return "—";
            }
            return name;
        }
    }

    // A bind with one or two keys; either of them fires it.
    internal sealed class Bind
    {
        /// <summary>
        /// Both labels are kept, and Label calls Loc.T on every read instead of storing one, so the
        /// text follows the current language setting.
        /// </summary>
        private readonly string _ru, _en;
        public readonly MelonPreferences_Entry<string> Main;
        public readonly MelonPreferences_Entry<string> Alt;
        public string Label { get { return Loc.T(_ru, _en); } }

        public Bind(string ru, string en, MelonPreferences_Entry<string> main, MelonPreferences_Entry<string> alt)
        {
            _ru = ru;
            _en = en;
            Main = main;
            Alt = alt;
        }

        /// <summary>
        /// Either entry fires the bind. The Alt check runs only when Main did not fire.
        /// </summary>
        public bool Pressed { get { return Cfg.PressedName(Main.Value) || Cfg.PressedName(Alt.Value); } }
        public bool Held { get { return Cfg.HeldName(Main.Value) || Cfg.HeldName(Alt.Value); } }

        /// <summary>
        /// Joins both keys for display. For example, Main "Equals" and Alt "WheelUp" give "= /
        /// Wheel up" in English, Main "" with Alt "Home" gives "Home", and both empty give a dash.
        /// </summary>
        public string Text
        {
            get
            {
                bool a = !string.IsNullOrEmpty(Main.Value), b = !string.IsNullOrEmpty(Alt.Value);
                if (a && b)
                {
                    return Cfg.Pretty(Main.Value) + " / " + Cfg.Pretty(Alt.Value);
                }
                return a ? Cfg.Pretty(Main.Value) : (b ? Cfg.Pretty(Alt.Value) : "—");
            }
        }
    }
}
