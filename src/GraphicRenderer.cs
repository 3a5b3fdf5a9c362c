using System;
using System.Collections.Generic;
using Mimic.Actors;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace MimesisMap;

/// <summary>
/// The Graphic map's camera: an orthographic one looking straight down, rendering the level around the player into a
/// texture the map then displays. It never draws to the screen: its whole output is the texture.
///
/// While it renders, the local player and the actors the options hide are switched off with forceRenderingOff. The
/// camera uses a flat fill light, no fog and its own directional light. Post-processing and shadows are off, and the
/// UI layer is culled.
/// </summary>
internal static class GraphicRenderer
{
    /// <summary>Metres the camera sits above the feet.</summary>
    public const float CameraAboveFeet = 2.2f;

    private static Camera _cam;
    private static Light _light;
    private static GameObject _root;

    private static readonly List<Renderer> Hide = new();
    private static readonly List<Renderer> Hidden = new();
    private static float _nextScan;

    /// <summary>Set when rendering has failed once: stop retrying every frame and let the caller fall back.</summary>
    public static bool Failed { get; private set; }

    /// <summary>
    /// Renders one frame centred on the feet. Sets size, target, the actor culling and the one-shot lighting, renders,
    /// and restores whatever it changed.
    /// </summary>
    public static bool Render(RenderTexture rt, Vector3 feet, float coverMeters, float farClip)
    {
        if (Failed || rt == null) return false;
        try
        {
            Ensure();
            ScanHidden();

            _cam.targetTexture = rt;
            // Half the vertical extent. For example, coverMeters 40 gives size 20, a 40 m tall
            // view; the width follows the texture's aspect.
            _cam.orthographicSize = coverMeters * 0.5f;
            // Measured from 2.2 m above the feet. With farClip 10, anything more than 7.8 m below
            // the feet is clipped.
            _cam.farClipPlane = farClip;
            // Pitch 90 points the camera straight down with world +z at the top of the texture.
            _cam.transform.SetPositionAndRotation(feet + Vector3.up * CameraAboveFeet, Quaternion.Euler(90f, 0f, 0f));

            Hidden.Clear();
            // Only renderers not already forced off are recorded, so the restore never re-enables
            // ones the game hid itself.
            foreach (Renderer r in Hide)
                if (r != null && !r.forceRenderingOff) { r.forceRenderingOff = true; Hidden.Add(r); }

            // Flat fill, no fog and the map's own light for this one render; all restored afterwards.
            AmbientMode prevMode = RenderSettings.ambientMode;
            Color prevAmbient = RenderSettings.ambientLight;
            bool prevFog = RenderSettings.fog;
            RenderSettings.ambientMode = AmbientMode.Flat;
            RenderSettings.ambientLight = new Color(0.55f, 0.55f, 0.55f);
            RenderSettings.fog = false;
            _light.enabled = true;
            try
            {
                _cam.Render();
            }
            finally
            {
                _light.enabled = false;
                RenderSettings.ambientMode = prevMode;
                RenderSettings.ambientLight = prevAmbient;
                RenderSettings.fog = prevFog;
                foreach (Renderer r in Hidden) if (r != null) r.forceRenderingOff = false;
                Hidden.Clear();
            }
            return true;
        }
        catch (Exception e)
        {
            // Failed is never cleared, so after one failure there are no further attempts this
            // session.
            Failed = true;
            MelonLoader.MelonLogger.Error("[MimesisMap] Graphic style failed, falling back to Plain: " + e);
            return false;
        }
    }

    /// <summary>Built once, under a root that survives scene loads.</summary>
    private static void Ensure()
    {
        if (_cam != null) return;

        _root = new GameObject("MimesisMapGraphic");
        UnityEngine.Object.DontDestroyOnLoad(_root);

        var camGo = new GameObject("MimesisMapCamera");
        camGo.transform.SetParent(_root.transform, false);
        _cam = camGo.AddComponent<Camera>();
        _cam.enabled = false;                                   // rendered on demand, never per frame
        _cam.orthographic = true;
        _cam.nearClipPlane = 0.05f;
        _cam.clearFlags = CameraClearFlags.SolidColor;
        // A zero alpha leaves undrawn areas transparent in the texture.
        _cam.backgroundColor = new Color(0f, 0f, 0f, 0f);
        int uiLayer = LayerMask.NameToLayer("UI");
        // NameToLayer returns -1 when the layer does not exist, so the mask is then left
        // unchanged.
        if (uiLayer >= 0) _cam.cullingMask &= ~(1 << uiLayer);
        // No post-processing or shadows in the map picture.
        try
        {
            var cfg = _cam.GetUniversalAdditionalCameraData();
            cfg.renderPostProcessing = false;
            cfg.renderShadows = false;
        }
        catch { }

        var lightGo = new GameObject("MimesisMapLight");
        lightGo.transform.SetParent(_root.transform, false);
        // The light points straight down like the camera, lighting top faces evenly.
        lightGo.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
        _light = lightGo.AddComponent<Light>();
        _light.type = LightType.Directional;
        _light.intensity = 1.1f;
        _light.shadows = LightShadows.None;
        _light.enabled = false;
    }

    private static void ScanHidden()
    {
        if (Time.unscaledTime < _nextScan) return;
        // Refreshed once a second. An actor spawned between scans is not hidden until the next
        // refresh, and destroyed ones are skipped by the null checks.
        _nextScan = Time.unscaledTime + 1f;
        Hide.Clear();
        try
        {
            // This depends on GameAccess.Scan having filled its lists.
            if (GameAccess.LocalPlayer != null)
                Hide.AddRange(GameAccess.LocalPlayer.GetComponentsInChildren<Renderer>(true));
            if (!Cfg.ShowTeammates.Value)
                foreach (ProtoActor p in GameAccess.Players)
                    if (p != null) Hide.AddRange(p.GetComponentsInChildren<Renderer>(true));
            if (!Cfg.ShowMonsters.Value)
                foreach (ProtoActor m in GameAccess.Monsters)
                    if (m != null) Hide.AddRange(m.GetComponentsInChildren<Renderer>(true));
            if (!Cfg.ShowLoot.Value)
                foreach (LootingLevelObject lm in GameAccess.Loot)
                    if (lm != null) Hide.AddRange(lm.GetComponentsInChildren<Renderer>(true));
        }
        catch { }
    }
}
