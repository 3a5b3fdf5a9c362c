using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace MimesisMap;

/// <summary>
/// While a text entry is open, the game's active PlayerInput components are suspended and the cursor is freed. When the
/// last holder releases, they come back and the cursor state is restored.
/// </summary>
internal static class InputBlock
{
    public static bool Active => Holders.Count > 0;

    /// <summary>Keyed by holder, so overlapping surfaces keep input blocked until the last one releases it.</summary>
    public static void Set(string holder, bool on)
    {
        if (on) Acquire(holder); else Release(holder);
    }

    private static readonly HashSet<string> Holders = new();
    private static readonly List<PlayerInput> Suspended = new();
    private static CursorLockMode _prevLock;
    private static bool _prevVisible;

    public static void Acquire(string holder)
    {
        // Acquiring twice with the same holder changes nothing.
        if (!Holders.Add(holder)) return;
        // Only the first holder saves the cursor state and suspends input.
        if (Holders.Count > 1) return;
        _prevLock = Cursor.lockState;
        _prevVisible = Cursor.visible;
        Suspended.Clear();
        try
        {
            foreach (PlayerInput pi in UnityEngine.Object.FindObjectsByType<PlayerInput>(FindObjectsSortMode.None))
            {
                // Only inputs active now are recorded, so Release never activates one the game had
                // turned off.
                if (pi == null || !pi.inputIsActive) continue;
                pi.DeactivateInput();
                Suspended.Add(pi);
            }
        }
        catch { }
    }

    public static void Release(string holder)
    {
        if (!Holders.Remove(holder)) return;
        // Restoring waits for the last holder.
        if (Holders.Count > 0) return;
        Cursor.lockState = _prevLock;
        Cursor.visible = _prevVisible;
        foreach (PlayerInput pi in Suspended)
        {
            try { if (pi != null) pi.ActivateInput(); } catch { }
        }
        Suspended.Clear();
    }

    /// <summary>Per frame while held: keep the cursor unlocked and visible, even if the game locks it again.</summary>
    public static void Tick()
    {
        if (Holders.Count == 0) return;
        // Reapplied every frame because the game may relock the cursor.
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }
}
