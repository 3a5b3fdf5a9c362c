/*
 * Tests separate parts of the mod against the small example level that World rebuilds before each
 * test: the exit route, the map view, bind names, the settings reset, input blocking and language
 * choice. Built makes a fresh MapModel from the level's dungeons at 5 texels a metre and marks the
 * given tiles revealed, so each route check starts from a known exploration state. The static
 * parts are driven directly, and their state is read straight back, such as ExitPath.Path after an
 * Update.
 */
using Pathfinding;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace MimesisMap.Tests
{
    public class PartsTests : World
    {
        /// <summary>
        /// The indices follow the example level as MapModelTests maps it: 0 is the entrance, 1 the
        /// hall, 2 the stairs and 3 the upper room.
        /// </summary>
        private static MapModel Built(params int[] revealed)
        {
            MapModel m = MapModel.Build(GameAccess.FindDungeons(), Example.Level.Seed, 5f);
            foreach (int i in revealed) m.Tiles[i].Revealed = true;
            return m;
        }

        [Fact]
        public void TheExitRouteCrossesOnlyExploredRoomsUnlessTheMapIsFull()
        {
            var upstairs = new Vector3(15, 3, 5);
            // With the stairs unexplored, the upper room has no way down through revealed rooms,
            // so there is no path and no target exit.
            ExitPath.Update(Built(0, 1, 3), upstairs, 3, false);
            Assert.Empty(ExitPath.Path);
            Assert.Equal(-1, ExitPath.TargetExit);

            // The true argument lets the route cross every room, here down the stairs to exit 0,
            // giving 10 points.
            ExitPath.Update(Built(0, 1, 3), upstairs, 3, true);
            Assert.Equal(0, ExitPath.TargetExit);
            Assert.Equal(10, ExitPath.Path.Count);

            // The exit itself must be known: an unexplored entrance room hides it.
            ExitPath.Update(Built(1), new Vector3(15, 0, 5), 1, false);
            Assert.Empty(ExitPath.Path);
        }

        [Fact]
        public void WithoutTheAStarGraphTheRouteFollowsTheDoors()
        {
            // With no active graph, the route runs from the start point to the door point, which
            // is listed twice, then to exit 0 inside the entrance room.
            AstarPath.active = null;
            ExitPath.Update(Built(0, 1), new Vector3(15, 0, 5), 1, false);

            Assert.Equal(new[] { new Vector3(15, 0, 5), new Vector3(10, 0, 5), new Vector3(10, 0, 5), new Vector3(5, 0, 1) }, ExitPath.Path);
        }

        [Fact]
        public void AViewMadeAgainGetsItsSpritesAgain()
        {
            var canvas = new GameObject("TestCanvas", typeof(RectTransform)).transform;
            var view = new MapView(true);
            var ctx = new FrameCtx { Loot = new(), Monsters = new(), Mates = new() };
            // Destroy runs even before the first Create, and a frame passes each round, so the
            // second pass checks that a remade view gets its frame sprite again.
            for (int i = 0; i < 2; i++)
            {
                view.Destroy();
                Frames(1);
                view.Create(canvas);
                view.Bind(Built(0));
                view.SetVisible(true);
                view.Tick(ctx, new Vector2(1920, 1080));
            }

            Assert.NotNull(canvas.Find("MimesisMinimap").Find("Frame").gameObject.GetComponent<UnityEngine.UI.Image>().sprite);
        }

        [Fact]
        public void BindNamesReadKeysMouseButtonsAndTheWheel()
        {
            Assert.True(Cfg.TryKey("equals", out Key key) && key == Key.Equals);
            Assert.False(Cfg.TryKey("None", out _));
            Assert.False(Cfg.TryKey("Nonsense", out _));

            // Both inputs are set before one frame passes. The wheel then counts as pressed but
            // never as held, while the button stays held into the next frame.
            Mouse.current.scroll.Set(new Vector2(0, 1));
            Mouse.current.rightButton.Press();
            Frames(1);
            Assert.True(Cfg.PressedName(Cfg.WheelUp));
            Assert.False(Cfg.PressedName(Cfg.WheelDown));
            Assert.False(Cfg.HeldName(Cfg.WheelUp));
            Assert.True(Cfg.PressedName("MouseRight") && Cfg.HeldName("MouseRight"));
            // The wheel-up alternative makes the zoom-in binding read as pressed.
            Assert.True(Cfg.BZoomIn.Pressed);
            Frames(1);
            Assert.False(Cfg.PressedName("MouseRight"));
            Assert.True(Cfg.HeldName("MouseRight"));
            Mouse.current.rightButton.Release();

            Assert.Equal("= / Wheel up", Cfg.BZoomIn.Text);
            Cfg.BZoomIn.Main.Value = "";
            Cfg.BZoomIn.Alt.Value = "";
            Assert.Equal("—", Cfg.BZoomIn.Text);
        }

        [Fact]
        public void ResetSettingsNeedsASecondClickWithinThreeSeconds()
        {
            // The first click only arms the reset, so the value stays 80. The relabelled second
            // click restores the default of 25.
            Cfg.MiniRange.Value = 80f;
            Example.Level.Tap(Mod, Key.F8);
            GUI.Click = "Reset settings";
            Frames(1);
            Assert.Equal(80f, Cfg.MiniRange.Value);

            GUI.Click = "Sure? Click again";
            Frames(1);
            Assert.Equal(25f, Cfg.MiniRange.Value);
            Tap(Key.Escape);
        }

        [Fact]
        public void InputStaysBlockedUntilTheLastHolderReleases()
        {
            var input = Level.Me.gameObject.GetComponent<UnityEngine.InputSystem.PlayerInput>();
            Cursor.lockState = CursorLockMode.Locked;
            // With two holders, releasing one keeps player input off. Only the last release
            // restores input and the locked cursor.
            InputBlock.Acquire("a");
            InputBlock.Acquire("b");
            InputBlock.Tick();
            Assert.Equal(CursorLockMode.None, Cursor.lockState);

            InputBlock.Release("a");
            Assert.False(input.inputIsActive);
            InputBlock.Release("b");
            Assert.True(input.inputIsActive);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        }

        [Fact]
        public void TheLanguageFollowsTheSettingElseTheSystem()
        {
            // Under the fresh default setting, a Ukrainian system gives Russian text. An explicit
            // setting wins over the system language either way.
            Application.systemLanguage = SystemLanguage.Ukrainian;
            Assert.Equal("ru", Loc.T("ru", "en"));
            Cfg.Language.Value = Lang.English;
            Assert.Equal("en", Loc.T("ru", "en"));
            Application.systemLanguage = SystemLanguage.English;
            Cfg.Language.Value = Lang.Russian;
            Assert.Equal("ru", Loc.T("ru", "en"));
        }
    }
}
