using UnityEngine;
using Xunit;

namespace MimesisMap.Tests
{
    public class MapModelTests : World
    {
        private static bool Walkable(Texture2D tex, Rect r, float x, float z) =>
            tex.GetPixel((int)((x - r.x) / r.width * tex.width), (int)((z - r.y) / r.height * tex.height)).a > 0.5f;

        [Fact]
        public void TheLevelsRoomsFloorsDoorsAndExitsAreMapped()
        {
            MapModel m = MapModel.Build(GameAccess.FindDungeons(), Example.Level.Seed, 5f);

            Assert.Equal(4, m.Tiles.Count);
            Assert.Equal("1234:4", m.Key);
            Assert.False(m.Flat);
            Assert.Equal(new Rect(10, 10, 10, 10), m.Tiles[2].Rect);
            Assert.Equal(new[] { true, false, false, false }, m.Tiles.ConvertAll(t => t.IsStart));

            // Floor: 5 texels a metre; the stairs' ramp and landing are walkable, the wall between them is not.
            TileInfo stairs = m.Tiles[2];
            Assert.Equal(50, stairs.Tex.width);
            Assert.True(Walkable(stairs.Tex, stairs.Rect, 12, 14));
            Assert.True(Walkable(stairs.Tex, stairs.Rect, 18, 14));
            Assert.False(Walkable(stairs.Tex, stairs.Rect, 15.5f, 14));
            // The upper room over the hall has its own floor, and the hall's stays its own.
            Assert.True(Walkable(m.Tiles[3].Tex, m.Tiles[3].Rect, 15, 5));
            Assert.True(Walkable(m.Tiles[1].Tex, m.Tiles[1].Rect, 15, 5));
            // Outdoors: the ground in no room, none of the building.
            Assert.Equal(Rect.MinMaxRect(-10, -20, 30, 20), m.OutdoorRect);
            Assert.True(Walkable(m.OutdoorTex, m.OutdoorRect, 5, -10));
            Assert.False(Walkable(m.OutdoorTex, m.OutdoorRect, 5, 5));

            // Neighbours share a door: the hall is a hint once the entrance is revealed, the stairs are not.
            m.Tiles[0].Revealed = true;
            Assert.True(m.IsHint(1));
            Assert.False(m.IsHint(2));
            Assert.False(m.IsHint(3));
            Assert.Equal(1, m.RevealedCount);

            // Stairs: doors on two floors, marked at the centre, on both floors.
            Assert.Equal(new[] { false, false, true, false }, m.Tiles.ConvertAll(t => t.IsStairs));
            Assert.Equal(new Vector3(15, 3, 15), stairs.StairsAt);
            Assert.True(MapModel.SameFloor(stairs, 0f));
            Assert.True(MapModel.SameFloor(stairs, 3f));
            Assert.False(MapModel.SameFloor(m.Tiles[1], 3f));
            Assert.False(MapModel.SameFloor(m.Tiles[3], 0f));

            // The entrance door is the exit: a point inside the entrance room and one outside.
            Assert.Equal(2, m.Exits.Count);
            Assert.Equal((new Vector3(5, 0, 1), false, 0), (m.Exits[0].Pos, m.Exits[0].ToIndoor, m.Exits[0].Tile));
            Assert.Equal((new Vector3(5, 0, -1), true, -1), (m.Exits[1].Pos, m.Exits[1].ToIndoor, m.Exits[1].Tile));

            Assert.Equal(1, m.FindTile(new Vector3(15, 0.3f, 5)));
            Assert.Equal(3, m.FindTile(new Vector3(15, 3.3f, 5)));
            Assert.Equal(-1, m.FindTile(new Vector3(5, 0.3f, -5)));
        }

        [Fact]
        public void ALevelWithoutADungeonIsAFlatArea()
        {
            Level = Example.Level.Build(building: false);
            Enter(0, 0, -10);

            Assert.True(Model.Flat);
            Assert.Empty(Model.Exits);
            Assert.NotNull(Model.OutdoorTex);
            Tap(UnityEngine.InputSystem.Key.Tab);
            Assert.StartsWith("Area layout", Example.Level.Header());
            Assert.True(Example.Level.OutdoorShown("MimesisMinimap"));
        }
    }
}
