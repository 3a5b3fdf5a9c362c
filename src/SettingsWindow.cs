/*
 * Draws and drives an in-game settings window built with Unity's immediate-mode GUI, editing the
 * MelonLoader preference entries in Cfg directly. Toggle opens or closes it. Show records the
 * detail setting and acquires an input block. Close releases that block, saves, and forces a map
 * rebuild if the detail moved. OnGUI draws the window each GUI pass through Draw, which lays out
 * rows with the Toggle, Slider, Choice and BindRow helpers; each helper writes back to its entry
 * only when the value changes. Rebinding takes two steps: BindButton stores an entry in _capture,
 * and Update fills it with the next key or mouse input on a later frame.
 */
using System;
using MelonLoader;
using UnityEngine;
using UnityEngine.InputSystem;

namespace MimesisMap
{
    /// <summary>
    /// Built entirely in OnGUI so it needs no scene. A binding button captures the
    /// next key press into the binding's main or alt preference entry.
    /// </summary>
    internal static class SettingsWindow
    {
        /// <summary>
        /// Gates Update and OnGUI; both return at once while it is false.
        /// </summary>
        private static bool _open;
        /// <summary>
        /// Scroll position of the content area, kept between frames because
        /// GUILayout.BeginScrollView returns the updated value on each call.
        /// </summary>
        private static Vector2 _scroll;
        /// <summary>
        /// Passed to GUILayout.Window and replaced by its result every frame, so a drag moves the
        /// window for good; width is 604 + 56 = 660, height 800, both in unscaled 1080p units.
        /// </summary>
        static Rect _win = new Rect(80, 60, ContentWidth + 56, 800);  // re-fit when the content width changes
        /// <summary>
        /// Shared by the _win width and the width lock in Draw.
        /// </summary>
        const float ContentWidth = 604f;                              // fits the 660 px window with room for the scrollbar
        /// <summary>
        /// Entry waiting for a key, or null when no capture runs. BindButton sets it, Update fills
        /// and clears it, and Close drops it.
        /// </summary>
        private static MelonPreferences_Entry<string> _capture;
        /// <summary>
        /// Frame on which the capture started; Update ignores input until Time.frameCount moves
        /// past it.
        /// </summary>
        private static int _captureFrame;
        /// <summary>
        /// Label styles created in BuildSkin: Header uses _header, and note paragraphs use _small.
        /// </summary>
        private static GUIStyle _header, _small;
        /// <summary>
        /// Close compares this with the value at closing; a difference over 0.01 forces a rebuild.
        /// </summary>
        private static float _resAtOpen;     // the detail setting when the window opened
        /// <summary>
        /// Unscaled time until which the next Reset settings click counts as the confirmation; 0
        /// means not armed.
        /// </summary>
        private static float _resetConfirmUntil;   // two-click guard for the settings reset

        /// <summary>
        /// Capturing is true while a binding button waits for input.
        /// </summary>
        public static bool Open => _open;
        public static bool Capturing => _capture != null;

        /// <summary>
        /// Flips between Show and Close, depending on the current state.
        /// </summary>
        public static void Toggle()
        {
            if (_open) Close();
            else Show();
        }

        private static void Show()
        {
            // Snapshot taken before any edit, so Close can tell whether the map grid has to
            // change.
            _open = true;
            _resAtOpen = Cfg.Resolution.Value;
            // Takes an input block under the "settings" key; Close releases the same key.
            InputBlock.Acquire("settings");
        }

        private static void Close()
        {
            _open = false;
            // Drops any pending capture so a half-started binding does not carry over into the
            // next opening.
            _capture = null;
            InputBlock.Release("settings");
            // Settings are saved on every close, whether it comes from Toggle, Esc or the Save and
            // close button.
            Cfg.Save();
            // detail changed: rebuild the map on the new grid
            if (Math.Abs(_resAtOpen - Cfg.Resolution.Value) > 0.01f) MapController.ForceRebuild();
        }

        /// <summary>
        /// Runs each frame. While a capture is pending, it reads the next input into the captured
        /// entry; otherwise Esc closes the window. Without a keyboard device nothing happens at
        /// all, including mouse captures.
        /// </summary>
        public static void Update()
        {
            if (!_open) return;
            var kb = Keyboard.current;
            if (kb == null) return;
            // Every path in this branch returns, so Esc during a capture only cancels the capture
            // and does not also close the window.
            if (_capture != null)
            {
                // skip the frame the capture started so the opening click can't be read as a key
                if (Time.frameCount <= _captureFrame) return;
                if (kb.escapeKey.wasPressedThisFrame) { _capture = null; return; }
                if (kb.deleteKey.wasPressedThisFrame || kb.backspaceKey.wasPressedThisFrame)
                {
                    // An empty string clears the binding.
                    _capture.Value = "";
                    _capture = null;
                    return;
                }
                // If nothing was pressed this frame, this stays null and the capture stays armed
                // for the next frame.
                string pressed = null;
                // mouse first: the key loop below never sees the wheel or the mouse buttons
                var mouse = Mouse.current;
                if (mouse != null)
                {
                    // Scroll beyond ±0.01 counts as a wheel tick: y = 120 gives Cfg.WheelUp and y
                    // = -120 gives Cfg.WheelDown. The left mouse button is not among the captured
                    // inputs.
                    float scroll = mouse.scroll.ReadValue().y;
                    if (scroll > 0.01f) pressed = Cfg.WheelUp;
                    else if (scroll < -0.01f) pressed = Cfg.WheelDown;
                    else if (mouse.middleButton.wasPressedThisFrame) pressed = "MouseMiddle";
                    else if (mouse.rightButton.wasPressedThisFrame) pressed = "MouseRight";   // no key conflict: Esc is the cancel
                    else if (mouse.backButton.wasPressedThisFrame) pressed = "MouseBack";
                    else if (mouse.forwardButton.wasPressedThisFrame) pressed = "MouseForward";
                }
                // Keys are checked in kb.allKeys order, and the first one pressed this frame wins;
                // the name of its Key value becomes the stored string.
                if (pressed == null)
                    foreach (var k in kb.allKeys)
                        if (k != null && k.wasPressedThisFrame)
                        {
                            pressed = k.keyCode.ToString();
                            break;
                        }
                if (pressed != null)
                {
                    // Writing Value updates the preference entry in memory; Cfg.Save runs later,
                    // in Close.
                    _capture.Value = pressed;
                    _capture = null;
                }
                return;
            }
            // Reached only when no capture was pending, so Esc here closes the window.
            if (kb.escapeKey.wasPressedThisFrame) Close();
        }

        /// <summary>
        /// Draws only while open, under a scaled matrix and a custom skin; both are restored
        /// afterwards so other OnGUI code is unaffected.
        /// </summary>
        public static void OnGUI()
        {
            if (!_open) return;

            // scale the whole UI with the screen so it's usable at 4K/8K and on a Steam Deck
            float uiScale = Mathf.Clamp(Screen.height / 1080f, 0.75f, 2.5f);
            var savedMatrix = GUI.matrix;
            // Worked scale: a 2160 px screen gives 2.0, 800 px gives 0.74 (clamped to 0.75), and
            // 4320 px gives 4.0 (clamped to 2.5). All window sizes are therefore given in 1080p
            // units.
            GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(uiScale, uiScale, 1));

            // the window uses its own dark skin with light text
            if (_skin == null) BuildSkin();
            // The skin is swapped only around the Window call, so Draw, which runs inside it, sees
            // _skin as GUI.skin.
            var savedSkin = GUI.skin;
            GUI.skin = _skin;
            // The returned rectangle is stored so that drags persist.
            _win = GUILayout.Window(0x4D4D4150, _win, Draw, Loc.T("Mimesis Map — настройки", "Mimesis Map — settings"));
            GUI.skin = savedSkin;

            GUI.matrix = savedMatrix;
        }

        private static GUISkin _skin;

        /// <summary>
        /// Builds the dark skin once, from a copy of the current skin; DontDestroyOnLoad keeps the
        /// copy across scene loads.
        /// </summary>
        private static void BuildSkin()
        {
            _skin = UnityEngine.Object.Instantiate(GUI.skin);
            UnityEngine.Object.DontDestroyOnLoad(_skin);
            var text = new Color(0.94f, 0.96f, 0.98f);
            // window: a solid dark panel with a readable title
            _skin.window.normal.background = _skin.window.onNormal.background =
            _skin.window.focused.background = _skin.window.onFocused.background = Tex(new Color(0.06f, 0.08f, 0.11f, 0.985f));
            // The title colour is set for every window state, so gaining or losing focus does not
            // change it.
            _skin.window.normal.textColor = _skin.window.onNormal.textColor =
            _skin.window.focused.textColor = _skin.window.onFocused.textColor = new Color(0.6f, 0.85f, 1f);
            _skin.window.fontSize = 16;
            _skin.window.fontStyle = FontStyle.Bold;
            // The 30 px top padding keeps the content below the title.
            _skin.window.padding = new RectOffset(12, 12, 30, 10);
            _skin.window.border = new RectOffset(2, 2, 2, 2);
            _skin.label.fontSize = 14;
            _skin.label.wordWrap = true;
            _skin.label.normal.textColor = text;
            _skin.toggle.fontSize = 14;
            _skin.toggle.wordWrap = true;
            // Text colour is the same in the checked, unchecked, hover and active states, so a
            // label does not change colour when ticked.
            _skin.toggle.normal.textColor = _skin.toggle.onNormal.textColor =
            _skin.toggle.hover.textColor = _skin.toggle.onHover.textColor =
            _skin.toggle.active.textColor = _skin.toggle.onActive.textColor = text;
            _skin.button.fontSize = 13;
            _skin.button.border = new RectOffset(1, 1, 1, 1);
            _skin.button.normal.background = Tex(new Color(0.17f, 0.21f, 0.27f, 1f));
            _skin.button.hover.background = Tex(new Color(0.24f, 0.30f, 0.39f, 1f));
            _skin.button.active.background = Tex(new Color(0.30f, 0.42f, 0.56f, 1f));
            // the selected tab of a toolbar is drawn with the on* states
            _skin.button.onNormal.background = _skin.button.onHover.background = Tex(new Color(0.16f, 0.45f, 0.72f, 1f));
            // onActive gets the same blue, so the selected tab keeps its colour while pressed.
            _skin.button.onActive.background = Tex(new Color(0.16f, 0.45f, 0.72f, 1f));
            _skin.button.normal.textColor = _skin.button.hover.textColor = _skin.button.active.textColor = text;
            // Selected tabs get pure white text; the others get the lighter grey-white text
            // colour.
            _skin.button.onNormal.textColor = _skin.button.onHover.textColor = _skin.button.onActive.textColor = Color.white;
            _skin.horizontalSlider.normal.background = Tex(new Color(0.22f, 0.27f, 0.34f, 1f));
            _skin.horizontalSliderThumb.normal.background = Tex(new Color(0.55f, 0.78f, 1f, 1f));
            _skin.horizontalSliderThumb.hover.background = _skin.horizontalSliderThumb.active.background = Tex(new Color(0.75f, 0.9f, 1f, 1f));
            // transparent scroll view background
            _skin.scrollView.normal.background = null;
            // Both derive from the skin's label, so they inherit its light text and word wrap
            // unless overridden.
            _header = new GUIStyle(_skin.label) { fontStyle = FontStyle.Bold, fontSize = 16 };
            _header.normal.textColor = new Color(0.55f, 0.82f, 1f);
            _small = new GUIStyle(_skin.label) { fontSize = 12, wordWrap = true };
            _small.normal.textColor = new Color(0.78f, 0.84f, 0.9f);
        }

        /// <summary>
        /// Makes a 2x2 solid-colour texture for style backgrounds, which GUI styles stretch to any
        /// size. HideAndDontSave keeps it out of the hierarchy and from being unloaded with scenes.
        /// </summary>
        private static Texture2D Tex(Color c)
        {
            var t = new Texture2D(2, 2, TextureFormat.RGBA32, false) { hideFlags = HideFlags.HideAndDontSave };
            // One colour for each of the four texels; Apply uploads them.
            t.SetPixels(new[] { c, c, c, c });
            t.Apply();
            return t;
        }

        /// <summary>
        /// Short alias for Loc.T, with the Russian text first and the English text second.
        /// </summary>
        private static string L(string ru, string en) => Loc.T(ru, en);

        /// <summary>
        /// Window body, called by GUILayout.Window with the window id. The setting rows sit inside
        /// a scroll view of fixed content width; the button bar and the drag strip come after it,
        /// outside the scroll view.
        /// </summary>
        private static void Draw(int id)
        {
            // Neither bar is forced, and the horizontal bar gets GUIStyle.none; only the vertical
            // bar appears, when the content is taller than the window.
            _scroll = GUILayout.BeginScrollView(_scroll, false, false, GUIStyle.none, GUI.skin.verticalScrollbar);
            // Lock the content width so the rows (labels 364, sliders 180, value 50) always fit
            // the 660 px window and the value boxes can't fall outside the content rectangle.
            GUILayout.BeginVertical(GUILayout.Width(ContentWidth));
            // interface language first, labelled in both languages so it is findable
            Choice(L("Язык / Language", "Language / Язык"), Cfg.Language, new[] { L("Авто (как в системе)", "Auto (system)"), "Русский", "English" });

            Header(L("Управление", "Controls"));
            GUILayout.Label(L("Две привязки на действие: основная и альтернативная. Нажмите кнопку," +
                              " затем клавишу, колесо или кнопку мыши. Delete — очистить, Esc — отмена." +
                              " Масштаб колесом выключается очисткой привязки «Колесо».",
                              "Two bindings per action: main and alternative. Click a button, then press a key," +
                              " scroll the wheel or press a mouse button. Delete clears, Esc cancels. Clear the" +
                              " \"Wheel\" bindings to turn off wheel zoom."), _small);
            // One row for each entry in Cfg.Binds, each with a main button and an alternative
            // button.
            foreach (var b in Cfg.Binds)
                BindRow(b);

            Header(L("Общее", "General"));
            Choice(L("Режим карты", "Map mode"), Cfg.Reveal, new[] { L("Открывать по мере прохождения", "Reveal as you explore"), L("Вся карта сразу", "Full map") });
            Choice(L("Стиль", "Style"), Cfg.Style, new[] { L("Схема (Plain)", "Floor plan (Plain)"), L("Вид сверху (Graphic)", "Top-down view (Graphic)") });
            // This note appears only while the Graphic style is selected, and
            // GraphicRenderer.Failed picks which text it shows.
            if (Cfg.Style.Value == MapStyle.Graphic)
                GUILayout.Label(GraphicRenderer.Failed
                    ? L("Graphic-стиль не запустился (см. лог), используется схема.",
                        "Graphic style failed to start (see the log); the floor plan is used.")
                    : L("Камера над головой рендерит реальный вид сверху; неоткрытые комнаты закрыты" +
                        " туманом. Немного нагружает видеокарту.",
                        "A camera above your head renders the real top-down view; unexplored rooms are" +
                        " covered by fog. Costs a little GPU time."), _small);
            Toggle(L("Подсказывать соседние неоткрытые комнаты (бледно)",
                "Faintly show unexplored rooms next to explored ones"), Cfg.NeighborHints);
            Toggle(L("Показывать территорию снаружи здания", "Show the area outside the building"), Cfg.ShowOutdoor);

            Header(L("Большая карта", "Big map"));
            Choice(L("Режим клавиши", "Key mode"), Cfg.BigMapKeyMode, new[] { L("Удержание", "Hold"), L("Нажатие (вкл/выкл)", "Press to toggle") });
            Choice(L("Ориентация", "Orientation"), Cfg.BigMapOrientation, new[] { L("Вращать по направлению взгляда", "Rotate with your view"), L("Север всегда сверху", "North up") });
            Slider(L("Масштаб (1 = вся карта)", "Zoom (1 = whole map)"), Cfg.BigMapZoom, 0.5f, 12f, "0.0");
            Toggle(L("Курсор в режиме «Нажатие»: перетаскивание мышью сдвигает карту",
                "Cursor in \"Press to toggle\" mode: drag with the mouse to pan"), Cfg.BigMapInteractive);
            Slider(L("Размер (доля свободной области)", "Size (share of the free area)"), Cfg.BigMapSize, 0.3f, 1.0f, "0.00");
            GUILayout.Label(L("Отступы, чтобы карта не залезала под интерфейс игры (пикс. при 1080p):",
                "Margins that keep the map clear of the game's HUD (px at 1080p):"), _small);
            Slider(L("Отступ сверху", "Top margin"), Cfg.BigMapMarginTop, 0f, 400f, "0");
            Slider(L("Отступ снизу (панель инвентаря)", "Bottom margin (hotbar)"), Cfg.BigMapMarginBottom, 0f, 400f, "0");
            Slider(L("Отступ по бокам (здоровье/радиация)", "Side margins (health/radiation)"), Cfg.BigMapMarginSide, 0f, 800f, "0");
            Slider(L("Прозрачность фона", "Background opacity"), Cfg.BigMapOpacity, 0f, 1f, "0.00");

            Header(L("Миникарта", "Minimap"));
            Toggle(L("Миникарта включена", "Minimap enabled"), Cfg.MiniEnabled);
            Choice(L("Ориентация", "Orientation"), Cfg.MiniOrientation, new[] { L("Вращать по направлению взгляда", "Rotate with your view"), L("Север всегда сверху", "North up") });
            Slider(L("Дальность (м от игрока до края)", "Range (m from you to the edge)"), Cfg.MiniRange, 5f, 150f, "0");
            Slider(L("Размер (пикс. при 1080p)", "Size (px at 1080p)"), Cfg.MiniSize, 100f, 800f, "0");
            Choice(L("Форма", "Shape"), Cfg.MiniShapeE, new[] { L("Круг", "Circle"), L("Квадрат", "Square") });
            Choice(L("Положение", "Position"), Cfg.MiniAnchorE, new[] { L("Слева сверху", "Top left"), L("Справа сверху", "Top right"), L("Слева снизу", "Bottom left"), L("Справа снизу", "Bottom right"), L("Своё", "Custom") });
            // A Custom anchor measures offsets from the centre, so the sliders then also allow
            // negative values: X runs from -960 to 960 and Y from -540 to 540. With a corner
            // anchor they run from 0 to 960 and from 0 to 540.
            bool custom = Cfg.MiniAnchorE.Value == MiniAnchor.Custom;
            Slider(custom ? L("Смещение X от центра", "X offset from centre") : L("Отступ X от края", "X margin from edge"),
                Cfg.MiniOffsetX, custom ? -960 : 0, 960, "0");
            Slider(custom ? L("Смещение Y от центра", "Y offset from centre") : L("Отступ Y от края", "Y margin from edge"),
                Cfg.MiniOffsetY, custom ? -540 : 0, 540, "0");
            Slider(L("Прозрачность фона", "Background opacity"), Cfg.MiniOpacity, 0f, 1f, "0.00");

            Header(L("Метки", "Markers"));
            Toggle(L("Показывать лут (цвет = ценность)", "Show loot (colour = value)"), Cfg.ShowLoot);
            Toggle(L("Лут только в открытых комнатах", "Loot only in explored rooms"), Cfg.LootOnlyRevealed);
            Toggle(L("Показывать союзников", "Show teammates"), Cfg.ShowTeammates);
            GUILayout.Label(L("Внимание: мимики — это монстры, поэтому «игрок» без метки союзника выдаёт мимика.",
                "Note: mimics are monsters, so a \"player\" without a teammate marker gives a mimic away."), _small);
            Toggle(L("Показывать монстров (включая мимиков)", "Show monsters (mimics included)"), Cfg.ShowMonsters);
            Toggle(L("Имена союзников на большой карте", "Teammate names on the big map"), Cfg.ShowNames);
            Toggle(L("Отмечать выходы из здания и комнату-вход (зелёным)", "Mark building exits and the entrance room (green)"), Cfg.ShowExit);
            Toggle(L("Кратчайший путь до ближайшего известного выхода", "Shortest path to the nearest known exit"), Cfg.ShowExitPath);
            Toggle(L("Анимация стрелок на пути (бегут к выходу)", "Animated arrows on the path (moving towards the exit)"), Cfg.AnimatePath);
            Slider(L("Размер меток", "Marker size"), Cfg.MarkerScale, 0.5f, 2.5f, "0.00");

            Header(L("Совместное исследование", "Shared exploration"));
            Toggle(L("Открывать комнаты, где побывали союзники (видимые вам)", "Reveal rooms where teammates have been (when you can see them)"), Cfg.RevealByTeammates);
            Toggle(L("Обмениваться картой с игроками с этим модом (Steam-лобби)", "Share the map with players who have this mod (Steam lobby)"), Cfg.ShareSteam);
            GUILayout.Label(L("Работает без мода у хоста: данные передаются через чат Steam-лобби между" +
                              " клиентами, у которых стоит мод.",
                              "The host doesn't need the mod: data goes through the Steam lobby chat between" +
                              " clients that have it."), _small);

            Header(L("Дополнительно", "Advanced"));
            Slider(L("Детализация карты (тексель/м, пересборка)", "Map detail (texels/m, rebuilds the map)"), Cfg.Resolution, 2f, 10f, "0.0");
            // Model is null outside a level; the label then says when the map will appear.
            var m = MapController.Model;
            GUILayout.Label(m != null ? L($"Текущая карта: {m.Tiles.Count} комнат, открыто {m.RevealedCount}",
                $"Current map: {m.Tiles.Count} rooms, {m.RevealedCount} explored") : L("Карта появится после входа на уровень.", "The map appears once you are in a level."), _small);

            GUILayout.EndVertical();
            GUILayout.EndScrollView();


            // Bottom button bar outside the scroll view so reset/close stay reachable at any scroll position.
            GUILayout.Space(6);
            GUILayout.BeginHorizontal();
            // Reset exploration acts at once, with no confirmation step.
            if (GUILayout.Button(L("Сбросить исследование", "Reset exploration"), GUILayout.Height(28))) MapController.ResetExploration();
            // The first click arms a 3 s window, and a second click inside it resets everything.
            // For example, a click at t = 10 sets the limit to 13; a click at t = 12 confirms,
            // while a click at t = 14 just arms again.
            bool confirming = Time.unscaledTime < _resetConfirmUntil;
            if (GUILayout.Button(confirming ? L("Точно? Нажмите ещё раз", "Sure? Click again")
                : L("Сбросить настройки", "Reset settings"), GUILayout.Height(28))) {
                if (confirming) {
                    _resetConfirmUntil = 0;
                    // Resolution is read before and after ResetAll, so a rebuild happens only if
                    // the reset moved the detail value by more than 0.01.
                    float resBefore = Cfg.Resolution.Value;
                    Cfg.ResetAll();
                    if (Math.Abs(resBefore - Cfg.Resolution.Value) > 0.01f) MapController.ForceRebuild();
                } else _resetConfirmUntil = Time.unscaledTime + 3f;
            }
            if (GUILayout.Button(L("Пересобрать карту", "Rebuild map"), GUILayout.Height(28))) MapController.ForceRebuild();
            if (GUILayout.Button(L("Сохранить и закрыть", "Save and close"), GUILayout.Height(28))) Close();
            GUILayout.EndHorizontal();
            // Dragging works only from the top 22 px strip; the 10000 width covers the full title
            // bar whatever the window width.
            GUI.DragWindow(new Rect(0, 0, 10000, 22));
        }

        /// <summary>
        /// Section title in the _header style, with 8 px of space above.
        /// </summary>
        private static void Header(string t)
        {
            GUILayout.Space(8);
            GUILayout.Label(t, _header);
        }

        /// <summary>
        /// The leading space separates the label from the checkbox. The entry is written only on a
        /// real change, so idle frames leave the preference untouched.
        /// </summary>
        private static void Toggle(string label, MelonPreferences_Entry<bool> e)
        {
            bool v = GUILayout.Toggle(e.Value, " " + label);
            if (v != e.Value) e.Value = v;
        }

        /// <summary>
        /// One row made of a label (364 px), a slider (180 px) and a value (50 px), 594 px in all,
        /// which fits the 604 px content width. The value is written back only if it differs by
        /// more than 0.00001, so idle frames do not rewrite the entry.
        /// </summary>
        private static void Slider(string label, MelonPreferences_Entry<float> e, float min, float max, string fmt)
        {
            GUILayout.BeginHorizontal();
            // fixed widths keep every row inside the content width
            GUILayout.Label(label, GUILayout.Width(364));
            // a slider only, no text field
            float v = GUILayout.HorizontalSlider(e.Value, min, max, GUILayout.Width(180));
            // show the current value
            GUILayout.Label(v.ToString(fmt), GUILayout.Width(50));
            GUILayout.EndHorizontal();
            if (Math.Abs(v - e.Value) > 0.00001f) e.Value = v;
        }

        /// <summary>
        /// Uses the enum's integer value as the selected index, so names must follow the enum order
        /// 0, 1, 2 and so on. For example, MiniAnchor's five names exceed three and become a
        /// three-column grid of two rows, while three names stay a one-row toolbar.
        /// </summary>
        private static void Choice<T>(string label, MelonPreferences_Entry<T> e, string[] names) where T : Enum
        {
            GUILayout.Label(label);
            int cur = Convert.ToInt32(e.Value);
            // more than three options wrap into a grid of three columns
            int next = names.Length > 3 ? GUILayout.SelectionGrid(cur, names, 3) : GUILayout.Toolbar(cur, names);
            if (next != cur) e.Value = (T)Enum.ToObject(typeof(T), next);
        }

        /// <summary>
        /// A 250 px label plus two 175 px buttons fills 600 of the 604 px content width.
        /// </summary>
        private static void BindRow(Bind b)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(b.Label, GUILayout.Width(250));
            BindButton(b.Main);
            BindButton(b.Alt);
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// The captured entry shows a "Press…" prompt instead of its formatted value. A click
        /// records the entry and the current frame, and Update skips that frame. Clicking another
        /// button during a capture moves the capture to that entry.
        /// </summary>
        private static void BindButton(MelonPreferences_Entry<string> e)
        {
            string shown = _capture == e ? Loc.T("Нажмите…", "Press…") : Cfg.Pretty(e.Value);
            if (GUILayout.Button(shown, GUILayout.Width(175)))
            {
                _capture = e;
                _captureFrame = Time.frameCount;
            }
        }
    }
}
