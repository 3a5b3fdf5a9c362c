using System.Collections.Generic;
using System.Reflection;
using DunGen;
using HarmonyLib;
using Mimic.Actors;
using UnityEngine;

namespace MimesisMap;

/// <summary>
/// Where the game keeps its state. Members that are not public are resolved reflectively, so a game update costs a
/// rename here rather than a failed build.
/// </summary>
internal static class GameAccess
{
    /// <summary>
    /// Resolved once. If the game renames a member, the value here is null, and the ?. at each use
    /// returns null instead of throwing.
    /// </summary>
    private static readonly PropertyInfo CameraManProp = AccessTools.Property(typeof(Hub), "cameraman");
    private static readonly PropertyInfo UiManProp = AccessTools.Property(typeof(Hub), "uiman");
    private static readonly FieldInfo DispatcherField = AccessTools.Field(typeof(Hub), "steamInviteDispatcher");

    public static readonly List<ProtoActor> Players = new();
    public static readonly List<ProtoActor> Monsters = new();
    public static readonly List<LootingLevelObject> Loot = new();

    /// <summary>The local player, found by ProtoActor.AmIAvatar. Null outside a map.</summary>
    public static ProtoActor LocalPlayer;

    private static float _nextActorScan;
    private static float _nextLootScan;

    /// <summary>The current main scene object, or null when there is none.</summary>
    public static GameMainBase CurrentMain()
    {
        try
        {
            return Hub.s != null && Hub.TryGetMain(out GameMainBase main) ? main : null;
        }
        catch { return null; }
    }

    /// <summary>Whether the game's own pause menu is open.</summary>
    public static bool MenuOpen()
    {
        try
        {
            // The second null check uses Unity's overloaded ==, which also rejects a destroyed
            // UIManager that the type pattern still matches.
            if (Hub.s != null && UiManProp?.GetValue(Hub.s) is UIManager ui && ui != null)
                return ui.isGameMenuOpen;
        }
        catch { }
        return false;
    }

    /// <summary>
    /// Every built dungeon with at least one tile, sorted by the first tile's x, then z. The order matters because
    /// FindObjectsByType makes no promise about it.
    /// </summary>
    public static List<Dungeon> FindDungeons()
    {
        List<Dungeon> dungeons = new();
        try
        {
            foreach (Dungeon dg in UnityEngine.Object.FindObjectsByType<Dungeon>(FindObjectsSortMode.None))
            {
                // AllTiles[0] must be non-null here because the sort below reads its transform
                // outside the try.
                if (dg != null && dg.AllTiles != null && dg.AllTiles.Count > 0 && dg.AllTiles[0] != null) dungeons.Add(dg);
            }
        }
        catch { }
        dungeons.Sort((a, b) =>
        {
            Vector3 pa = a.AllTiles[0].transform.position, pb = b.AllTiles[0].transform.position;
            int byX = pa.x.CompareTo(pb.x);
            return byX != 0 ? byX : pa.z.CompareTo(pb.z);
        });
        return dungeons;
    }

    /// <summary>The run's dungeon seed from the GamePlayScene; 0 outside a run or before it is rolled.</summary>
    public static int DungeonSeed()
    {
        try { return CurrentMain() is GamePlayScene play ? play.RandDungeonSeed : 0; }
        catch { return 0; }
    }

    /// <summary>
    /// The first runtime generator whose current dungeon has tiles. Requiring AllTiles skips a generator whose dungeon
    /// is not built.
    /// </summary>
    public static RuntimeDungeon FindRuntimeDungeon()
    {
        try
        {
            foreach (RuntimeDungeon rd in UnityEngine.Object.FindObjectsByType<RuntimeDungeon>(FindObjectsSortMode.None))
            {
                Dungeon dg = rd != null ? rd.Generator?.CurrentDungeon : null;
                if (dg != null && dg.AllTiles != null && dg.AllTiles.Count > 0) return rd;
            }
        }
        catch { }
        return null;
    }

    /// <summary>
    /// Sorts actors into players and monsters by ActorType and collects loose loot. Throttled: dots are not per-frame work.
    /// </summary>
    public static void Scan(bool force = false)
    {
        float now = Time.unscaledTime;
        if (force || now >= _nextActorScan)
        {
            // The next scan is scheduled before scanning, so a throwing scan still waits 0.4 s. At
            // 60 fps that is about one scan every 24 frames.
            _nextActorScan = now + 0.4f;
            Players.Clear();
            Monsters.Clear();
            // Reset first, so LocalPlayer stays null when no actor reports AmIAvatar in this pass.
            LocalPlayer = null;
            try
            {
                foreach (ProtoActor actor in UnityEngine.Object.FindObjectsByType<ProtoActor>(FindObjectsSortMode.None))
                {
                    if (actor == null) continue;
                    if (actor.ActorType == ReluProtocol.Enum.ActorType.Monster)
                    {
                        // Dead monsters are dropped. Dead teammates stay in Players, where Focus
                        // can still find a spectated one.
                        if (!actor.dead) Monsters.Add(actor);
                    }
                    else if (actor.ActorType == ReluProtocol.Enum.ActorType.Player)
                    {
                        // The local player is never added to Players.
                        if (actor.AmIAvatar()) LocalPlayer = actor;
                        else Players.Add(actor);
                    }
                }
            }
            catch { }
        }

        if (force || now >= _nextLootScan)
        {
            _nextLootScan = now + 0.5f;
            Loot.Clear();
            try
            {
                foreach (LootingLevelObject lm in UnityEngine.Object.FindObjectsByType<LootingLevelObject>(FindObjectsSortMode.None))
                {
                    if (lm == null || !lm.isActiveAndEnabled) continue;
                    // Skip ones riding on a monster or a player.
                    if (lm.GetComponentInParent<ProtoActor>() != null) continue;
                    Loot.Add(lm);
                }
            }
            catch { }
        }
    }

    public static void Clear()
    {
        Players.Clear();
        Monsters.Clear();
        Loot.Clear();
        LocalPlayer = null;
    }

    /// <summary>The actor whose view the map follows: the player, or the spectated party member while watching.</summary>
    public static ProtoActor Focus()
    {
        ProtoActor me = LocalPlayer;
        // A dead local player falls through to the spectator target.
        if (me != null && !me.dead) return me;
        try
        {
            // Only Players is searched. The local player is excluded from that list, so it is
            // never returned from here.
            if (CameraManProp?.GetValue(Hub.s) is CameraManager cm && cm.SpectatorTargetActorID is int id)
                foreach (ProtoActor p in Players) if (p != null && p.ActorID == id) return p;
        }
        catch { }
        // With no spectator match, this returns the local player even when dead, or null outside a
        // map.
        return me;
    }

    /// <summary>
    /// The heading the map rotates with, in degrees: the main camera's yaw while the living local player is followed,
    /// otherwise the focus actor's own yaw.
    /// </summary>
    public static float Yaw(ProtoActor focus)
    {
        // Camera yaw is used only for the living local player. Any other focus uses the actor's
        // body yaw.
        if (focus == LocalPlayer && focus != null && !focus.dead)
        {
            Camera cam = Camera.main;
            if (cam != null) return cam.transform.eulerAngles.y;
        }
        return focus != null ? focus.transform.eulerAngles.y : 0f;
    }

    /// <summary>The joined Steam lobby, read from the Hub's invite dispatcher, or Nil when there is none.</summary>
    public static Steamworks.CSteamID LobbyId()
    {
        try
        {
            if (Hub.s == null) return Steamworks.CSteamID.Nil;
            var d = DispatcherField?.GetValue(Hub.s) as SteamInviteDispatcher;
            // If the field is missing or unset, this falls back to a scene search.
            if (d == null) d = UnityEngine.Object.FindAnyObjectByType<SteamInviteDispatcher>();
            return d != null ? d.joinedLobbyID : Steamworks.CSteamID.Nil;
        }
        catch { return Steamworks.CSteamID.Nil; }
    }

}
