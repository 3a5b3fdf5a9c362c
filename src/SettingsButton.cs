using UnityEngine;
using UnityEngine.UI;

namespace MimesisMap
{
    /// <summary>
    /// A button added to the stock pause menu (GameSettings popup), opening the mod's settings window.
    /// The button is parented to the popup GameObject. The popup is built from the prefab dynamically, hence the
    /// periodic probe; and being a child of the popup, the button disappears whenever the menu closes.
    /// </summary>
    internal static class SettingsButton
    {
        private const string SettingsPath = "Hub/UIManager/Canvas/1 - top/UIPrefab_GameSettings(Clone)";
        private const string ButtonName = "MimesisMapSettingsButton";
        private static float _next;
        private static Font _font;

        public static void Tick()
        {
            // Throttled to one lookup every 0.5 s of real time, because GameObject.Find walks the
            // hierarchy. Unscaled time keeps the throttle working while the game is paused.
            if (Time.unscaledTime < _next) return;
            _next = Time.unscaledTime + 0.5f;
            GameObject settings = GameObject.Find(SettingsPath);
            // The name check keeps the button from being added twice to the same popup instance.
            if (settings == null || settings.transform.Find(ButtonName) != null) return;

            // Parented to the popup and anchored at its bottom-left corner.
            GameObject go = new GameObject(ButtonName, typeof(RectTransform));
            go.transform.SetParent(settings.transform, false);
            RectTransform rt = (RectTransform)go.transform;
            rt.pivot = new Vector2(0f, 0f);
            rt.anchorMin = rt.anchorMax = new Vector2(0f, 0f);
            // Offset 370 px right and 5 px up from the popup's bottom-left corner. The size is
            // 180×40.
            rt.anchoredPosition = new Vector2(370f, 5f);
            rt.sizeDelta = new Vector2(180f, 40f);

            Image img = go.AddComponent<Image>();
            img.color = new Color(0.12f, 0.16f, 0.2f, 0.9f);
            Button btn = go.AddComponent<Button>();
            btn.targetGraphic = img;
            ColorBlock cb = btn.colors;
            // Button tints multiply the image colour, so a channel value above 1 brightens it on
            // hover.
            cb.highlightedColor = new Color(1.4f, 1.4f, 1.4f, 1f);
            cb.pressedColor = new Color(0.8f, 0.8f, 0.8f, 1f);
            btn.colors = cb;
            btn.onClick.AddListener(SettingsWindow.Toggle);

            GameObject textGo = new GameObject("Text", typeof(RectTransform));
            textGo.transform.SetParent(go.transform, false);
            RectTransform trt = (RectTransform)textGo.transform;
            trt.anchorMin = Vector2.zero; trt.anchorMax = Vector2.one;
            trt.offsetMin = trt.offsetMax = Vector2.zero;
            Text label = textGo.AddComponent<Text>();
            // The font is looked up once and cached. If the lookup fails, the field stays null and
            // the lookup is retried on the next button.
            if (_font == null) { try { _font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf"); } catch { } }
            label.font = _font;
            label.fontSize = 18;
            label.alignment = TextAnchor.MiddleCenter;
            label.color = new Color(0.85f, 0.95f, 1f, 1f);
            label.text = Loc.T("Карта (мод)", "Map (mod)");
            // With raycasts off, clicks pass through the label to the button's image.
            label.raycastTarget = false;
        }
    }
}
