// Stand-in for the game's own classes that the mod reads: plain data the level sets. The Hub keeps its managers
// in non-public members, as the mod expects; Attach is the host's way to set them.
using Steamworks;
using UnityEngine;

namespace ReluProtocol.Enum
{
    public enum ActorType { Player, Monster }
}

namespace Mimic.Actors
{
    public sealed class ProtoActor : MonoBehaviour
    {
        public ReluProtocol.Enum.ActorType ActorType;
        public bool dead;
        public int ActorID;
        /// <summary>Host: this actor is the local player.</summary>
        public bool avatar;
        /// <summary>The player's name.</summary>
        public string PlayerName;
        public bool AmIAvatar() => avatar;
    }
}

public class GameMainBase : MonoBehaviour { }

public sealed class GamePlayScene : GameMainBase
{
    public int RandDungeonSeed;
}

public sealed class UIManager : MonoBehaviour
{
    public bool isGameMenuOpen;
}

public sealed class CameraManager : MonoBehaviour
{
    public int? SpectatorTargetActorID;
}

public sealed class SteamInviteDispatcher : MonoBehaviour
{
    public CSteamID joinedLobbyID;
}

public sealed class LootingLevelObject : MonoBehaviour
{
    /// <summary>The item's price.</summary>
    public int Price;
}

public sealed class Hub : MonoBehaviour
{
    public static Hub s;
    private GameMainBase _main;
    private CameraManager cameraman { get; set; }
    private UIManager uiman { get; set; }
    private SteamInviteDispatcher steamInviteDispatcher;

    public void Attach(GameMainBase main, CameraManager cameraMan, UIManager uiMan, SteamInviteDispatcher dispatcher)
    {
        _main = main;
        cameraman = cameraMan;
        uiman = uiMan;
        steamInviteDispatcher = dispatcher;
    }

    public static bool TryGetMain(out GameMainBase main)
    {
        main = s != null ? s._main : null;
        return main != null;
    }
}
