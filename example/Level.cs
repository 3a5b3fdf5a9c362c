// The host's part, standing in for the game and MelonLoader: a small level on the stand-ins, the frames that
// drive the mod, and reads of what its views show.
using System.Collections.Generic;
using DunGen;
using MelonLoader;
using Mimic.Actors;
using Pathfinding;
using ReluProtocol.Enum;
using Steamworks;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Ground outside (z below 0) and a building of four rooms on two floors: 0 the entrance room (x 0..10,
    /// z 0..10) with its door to the ground at (5, 0, 0); 1 the hall east of it; 2 the stairs north of the hall,
    /// up to 3, the upper room over the hall. A teammate stands upstairs, a monster on the landing, loot about.
    /// </summary>
    public sealed class Level
    {
        /// <summary>
        /// Given to the GamePlayScene as its dungeon seed; for this seed and the four rooms,
        /// MapModel.KeyOf would give "1234:4".
        /// </summary>
        public const int Seed = 1234;
        /// <summary>
        /// The lobby the Steam dispatcher reports as joined, and the lobby Post writes to.
        /// </summary>
        public static readonly CSteamID Lobby = new CSteamID(4242);
        /// <summary>
        /// Sender of every message Post sends.
        /// </summary>
        public static readonly CSteamID OtherMember = new CSteamID(76561190000000002);

        public ProtoActor Me, Mate, Monster;
        public UIManager Ui;
        public CameraManager Cameras;
        private Transform _menuParent;
        /// <summary>
        /// Vertices and triangle indices gathered by Floor; Build turns them into the NavMesh
        /// triangulation once, after the last floor.
        /// </summary>
        private readonly List<Vector3> _verts = new();
        private readonly List<int> _indices = new();

        /// <summary>
        /// With building false only the ground quad is laid: no Dungeon, no A* graph, and the
        /// NavMesh holds 4 vertices and 6 indices.
        /// </summary>
        public static Level Build(bool building = true)
        {
            Host.LoadScene();
            var lv = new Level();
            // The ground covers x -10..30 and z -20..0 at height 0, and meets the entrance room's
            // floor along z 0, where its door stands.
            lv.Floor(new Vector3(-10, 0, -20), new Vector3(30, 0, -20), new Vector3(30, 0, 0), new Vector3(-10, 0, 0));
            if (building)
            {
                lv.Floor(new Vector3(0, 0, 0), new Vector3(10, 0, 0), new Vector3(10, 0, 10), new Vector3(0, 0, 10));
                lv.Floor(new Vector3(10, 0, 0), new Vector3(20, 0, 0), new Vector3(20, 0, 10), new Vector3(10, 0, 10));
                // The ramp, x 10..15, rising from y 0 at z 10 to y 3 at z 20.
                lv.Floor(new Vector3(10, 0, 10), new Vector3(15, 0, 10), new Vector3(15, 3, 20), new Vector3(10, 3, 20));
                // The landing, with a wall between it and the ramp up to the bridge at the top.
                lv.Floor(new Vector3(16, 3, 10), new Vector3(20, 3, 10), new Vector3(20, 3, 20), new Vector3(16, 3, 20));
                // The bridge covers x 15..16 at z 18..20; no floor covers x 15..16 below z 18, so
                // the ramp reaches the landing only here.
                lv.Floor(new Vector3(15, 3, 18), new Vector3(16, 3, 18), new Vector3(16, 3, 20), new Vector3(15, 3, 20));
                // The upper room's floor at y 3, over the same x/z square as the hall.
                lv.Floor(new Vector3(10, 3, 0), new Vector3(20, 3, 0), new Vector3(20, 3, 10), new Vector3(10, 3, 10));

                var dungeon = new GameObject("Dungeon").AddComponent<Dungeon>();
                // Bounds x 0..10, y 0..3, z 0..10; made first, it is Tile0 and first in AllTiles,
                // which MapModel marks as the start tile.
                Tile entrance = Room(dungeon, new Vector3(5, 1.5f, 5), new Vector3(10, 3, 10));
                Tile hall = Room(dungeon, new Vector3(15, 1.5f, 5), new Vector3(10, 3, 10));
                // Six metres tall (y 0..6), so it contains points on both floors; FindTile tries
                // it before the upper room.
                Tile stairs = Room(dungeon, new Vector3(15, 3, 15), new Vector3(10, 6, 10));
                // Its y 3..6 meets the hall's y 0..3 at y 3, but MapModel lifts floor points by
                // 0.3 m, so (15, 3, 5) is looked up at y 3.3 and falls in this tile only.
                Tile upper = Room(dungeon, new Vector3(15, 4.5f, 5), new Vector3(10, 3, 10));
                // An unused doorway of the first tile is a building exit; at yaw 180 its forward
                // is -z, so MapModel puts the inside point at (5, 0, 1) and the outside one at (5,
                // 0, -1).
                entrance.UnusedDoorways.Add(Door(entrance, new Vector3(5, 0, 0), 180f));
                // The same point in both tiles makes them neighbours, since MapModel joins tiles
                // whose doors lie under 0.75 m apart.
                Connect(entrance, hall, new Vector3(10, 0, 5));
                Connect(hall, stairs, new Vector3(12, 0, 10));
                // This door at y 3 and the hall's at y 0 are 3 m apart in height, above the 2 m
                // FloorRise, so the stairs tile counts as stairs.
                Connect(stairs, upper, new Vector3(18, 3, 10));

                AstarPath graph = new GameObject("A*").AddComponent<AstarPath>();
                // Set as the active graph so that code reading AstarPath.active finds this one.
                AstarPath.active = graph;
                // -1 leaves the first node unlinked; each later node links to the one before,
                // forming a single chain.
                int prev = -1;
                // From the ground south of the door, through the entrance and the hall, up the
                // ramp, across the bridge and the landing, to the upper room.
                foreach (Vector3 p in new[] { new Vector3(5, 0, -6), new Vector3(5, 0, 0), new Vector3(5, 0, 5), new Vector3(10, 0, 5),
                             new Vector3(15, 0, 5), new Vector3(12, 0, 10), new Vector3(12.5f, 1.5f, 15), new Vector3(12.5f, 3, 19.5f),
                             new Vector3(17.5f, 3, 15), new Vector3(18, 3, 10), new Vector3(15, 3, 5) })
                {
                    int n = graph.AddNode(p);
                    if (prev >= 0) graph.Link(prev, n);
                    prev = n;
                }
            }
            // Set after every Floor call; a floor added after this line would not be in it.
            NavMesh.Triangulation = new NavMeshTriangulation { vertices = lv._verts.ToArray(), indices = lv._indices.ToArray() };

            var hubGo = new GameObject("Hub");
            Hub.s = hubGo.AddComponent<Hub>();
            var uiGo = Child(hubGo.transform, "UIManager");
            lv.Ui = uiGo.AddComponent<UIManager>();
            // The chain Hub/UIManager/Canvas/1 - top, under which Menu places the settings popup;
            // Program searches this path for the mod's button.
            lv._menuParent = Child(Child(uiGo.transform, "Canvas").transform, "1 - top").transform;
            lv.Cameras = Child(hubGo.transform, "CameraManager").AddComponent<CameraManager>();
            var dispatcher = Child(hubGo.transform, "Steam").AddComponent<SteamInviteDispatcher>();
            dispatcher.joinedLobbyID = Lobby;
            var scene = new GameObject("GamePlayScene").AddComponent<GamePlayScene>();
            scene.RandDungeonSeed = Seed;
            // Called only once the scene, cameras, UI and dispatcher all exist.
            Hub.s.Attach(scene, lv.Cameras, lv.Ui, dispatcher);
            Camera.main = new GameObject("Main Camera").AddComponent<Camera>();

            // South of the door on the ground, inside no tile's bounds.
            lv.Me = Actor("Me", ActorType.Player, 1, new Vector3(5, 0, -8));
            lv.Me.avatar = true;
            lv.Me.gameObject.AddComponent<PlayerInput>();
            // On the upper floor; after the 0.3 m lift it is in tile 3.
            lv.Mate = Actor("Bob", ActorType.Player, 2, new Vector3(15, 3, 5));
            lv.Mate.PlayerName = "Bob";
            // On the landing at y 3, within the stairs tile's bounds (x 10..20, y 0..6, z 10..20),
            // so tile 2.
            lv.Monster = Actor("Mimic", ActorType.Monster, 3, new Vector3(17, 3, 15));
            // In the entrance room, tile 0.
            Loot(new Vector3(3, 0, 3), 40);
            // In the hall, tile 1; at 300 it is the highest price, so it sets each frame's
            // MaxPrice.
            Loot(new Vector3(17, 0, 7), 300);
            // Outside on the ground, in no tile.
            Loot(new Vector3(0, 0, -10), 120);
            return lv;
        }

        /// <summary>A walkable quad of the level's NavMesh.</summary>
        private void Floor(Vector3 a, Vector3 b, Vector3 c, Vector3 d)
        {
            // n is the first new vertex's index, and the quad splits into triangles a-b-c and
            // a-c-d, so the corners must go round in order; the second call gives 4, 5, 6, 4, 6,
            // 7.
            int n = _verts.Count;
            _verts.AddRange(new[] { a, b, c, d });
            _indices.AddRange(new[] { n, n + 1, n + 2, n, n + 2, n + 3 });
        }

        private static Tile Room(Dungeon dungeon, Vector3 center, Vector3 size)
        {
            // The name uses the count before the tile is added, so Tile0, Tile1 and so on match
            // the tile's place in AllTiles.
            var go = new GameObject("Tile" + dungeon.AllTiles.Count);
            go.transform.SetParent(dungeon.transform);
            Tile t = go.AddComponent<Tile>();
            t.Bounds = new Bounds(center, size);
            dungeon.AllTiles.Add(t);
            return t;
        }

        private static Doorway Door(Tile tile, Vector3 at, float yaw)
        {
            var go = new GameObject("Door");
            go.transform.SetParent(tile.transform);
            // Yaw sets the doorway's forward, which MapModel reads only for exits.
            go.transform.SetPositionAndRotation(at, Quaternion.Euler(0f, yaw, 0f));
            return go.AddComponent<Doorway>();
        }

        private static void Connect(Tile a, Tile b, Vector3 at)
        {
            // Yaw 0 for both, because tiles are joined by door position alone.
            a.UsedDoorways.Add(Door(a, at, 0f));
            b.UsedDoorways.Add(Door(b, at, 0f));
        }

        private static GameObject Child(Transform parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent);
            return go;
        }

        private static ProtoActor Actor(string name, ActorType type, int id, Vector3 at)
        {
            var go = new GameObject(name);
            go.transform.position = at;
            ProtoActor a = go.AddComponent<ProtoActor>();
            a.ActorType = type;
            a.ActorID = id;
            return a;
        }

        private static void Loot(Vector3 at, int price)
        {
            var go = new GameObject("Loot" + price);
            go.transform.position = at;
            go.AddComponent<LootingLevelObject>().Price = price;
        }

        /// <summary>Moves the local player, its view turned to yaw degrees.</summary>
        public void Walk(Vector3 to, float yaw = 0f)
        {
            // Sets the body and the main camera together; the camera is pitched 20 degrees down at
            // the same yaw.
            Me.transform.SetPositionAndRotation(to, Quaternion.Euler(0f, yaw, 0f));
            Camera.main.transform.rotation = Quaternion.Euler(20f, yaw, 0f);
        }

        /// <summary>The game's pause menu: its flag and its settings popup.</summary>
        public void Menu(bool open)
        {
            // The flag is set on each call; the popup is made only when missing and removed only
            // when present, so repeated calls keep at most one.
            Ui.isGameMenuOpen = open;
            Transform popup = _menuParent.Find("UIPrefab_GameSettings(Clone)");
            if (open && popup == null) Child(_menuParent, "UIPrefab_GameSettings(Clone)");
            if (!open && popup != null) Object.Destroy(popup.gameObject);
        }

        /// <summary>Another lobby member's message.</summary>
        public static void Post(string text)
        {
            // The length passed is the byte count, not the character count: "é" is two bytes.
            byte[] body = System.Text.Encoding.UTF8.GetBytes(text);
            SteamMatchmaking.Post(Lobby, OtherMember, body, body.Length);
        }

        public static void Frames(MelonMod mod, int n)
        {
            // An n of zero or less runs no frame.
            for (int i = 0; i < n; i++) Host.Frame(mod);
        }

        /// <summary>Presses a key for one frame.</summary>
        public static void Tap(MelonMod mod, Key key)
        {
            // Pressed before the frame and released after it, so the mod sees the key down for
            // that one frame only.
            Keyboard.current[key].Press();
            Host.Frame(mod);
            Keyboard.current[key].Release();
        }

        /// <summary>A map view's object: "MimesisMinimap" or "MimesisBigMap"; null before the views are made.</summary>
        public static GameObject View(string name) => GameObject.Find("MimesisMapCanvas")?.transform.Find(name)?.gameObject;

        /// <summary>
        /// Checks that the view exists before reading its active flag.
        /// </summary>
        public static bool Visible(string view) => View(view) != null && View(view).activeSelf;

        /// <summary>The rooms a view draws now, as their tile numbers.</summary>
        public static List<int> Rooms(string view)
        {
            // The view must exist here. Only active children named Tile followed by digits count;
            // Tile3 gives 3, and sorting keeps the printed order the same on each run.
            var rooms = new List<int>();
            foreach (Transform t in View(view).transform.Find("Content"))
                if (t.gameObject.activeSelf && t.gameObject.name.StartsWith("Tile")) rooms.Add(int.Parse(t.gameObject.name.Substring(4)));
            rooms.Sort();
            return rooms;
        }

        /// <summary>
        /// The == true makes a missing Outdoor child read as false.
        /// </summary>
        public static bool OutdoorShown(string view) => View(view).transform.Find("Content").Find("Outdoor")?.gameObject.activeSelf == true;

        /// <summary>
        /// Needs the big map to exist; Program reads it only while that view is visible.
        /// </summary>
        public static string Header() => View("MimesisBigMap").transform.Find("Text").gameObject.GetComponent<Text>().text;

        public static int MarkerVertices(string view) => View(view).transform.Find("Markers").gameObject.GetComponent<Graphic>().VertexCount;
    }
}
