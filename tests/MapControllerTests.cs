/*
 * Drives the map mod through a scripted level. Each test enters positions, taps or holds keys and
 * advances host frames, then checks the map model, which map views are visible, the saved settings
 * and what was posted to the lobby. The numbers come from one layout of four rooms in which the
 * player starts in room 0 and a teammate stands in room 3, so two rooms count as explored from the
 * start. By default F6 toggles the minimap, Tab shows the big map and F8 opens settings, while
 * Equals, the scroll wheel, R and mouse drags zoom, recentre and pan.
 */
using System.IO;
using MelonLoader;
using Steamworks;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using Xunit;
using static Example.Level;

namespace MimesisMap.Tests
{
    public class MapControllerTests : World
    {
        /// <summary>
        /// View names handed to the World helpers such as Visible, Rooms and View.
        /// </summary>
        private const string Mini = "MimesisMinimap", Big = "MimesisBigMap";
        /// <summary>
        /// Gives the control for a key, so a test can press it, run frames and release it later
        /// instead of tapping it.
        /// </summary>
        private static KeyControl Key(Key k) => Keyboard.current[k];

        [Fact]
        public void EnteringALevelBuildsTheMapAndRevealsYourRoom()
        {
            Enter(5, 0, 5);

            // The key ends in the room count, 4 here, and the same string tags this level's lobby
            // messages below.
            Assert.Equal("1234:4", Model.Key);
            Assert.True(Model.Tiles[0].Revealed);
            Assert.False(Model.Tiles[1].Revealed);
            Assert.True(Visible(Mini));
            Assert.Contains(0, Rooms(Mini));
            // A positive count shows that a frame's rebuild actually produced a mesh, not only
            // that it was flagged.
            Assert.True(MarkerVertices(Mini) > 0);
        }

        [Fact]
        public void WalkingIntoTheNextRoomRevealsIt()
        {
            Enter(5, 0, 5);
            Enter(15, 0, 5);

            Assert.True(Model.Tiles[1].Revealed);
            // Three, not two: room 0, the new room 1 and the teammate's room 3.
            Assert.Equal(3, Model.RevealedCount);
            // The exit path runs from the player's new spot through (10,0,5) and the old position
            // to (5,0,0), in that order.
            Assert.Equal(new[] { new Vector3(15, 0, 5), new Vector3(10, 0, 5), new Vector3(5, 0, 5), new Vector3(5, 0, 0) }, ExitPath.Path);
        }

        [Fact]
        public void LeavingTheLevelDropsTheMap()
        {
            Enter(5, 0, 5);
            Host.LoadScene();
            // One frame after the scene load, the model, the minimap and the recorded loot are all
            // gone.
            Frames(1);

            Assert.Null(Model);
            Assert.False(Visible(Mini));
            Assert.Empty(GameAccess.Loot);
        }

        [Fact]
        public void TheMinimapKeyHidesAndShowsTheMinimapAndSavesIt()
        {
            Enter(5, 0, 5);
            Tap(UnityEngine.InputSystem.Key.F6);
            Assert.False(Visible(Mini));
            // The toggle writes the preference file at once, and re-reading it with Cfg.Init keeps
            // the false value.
            Assert.Contains("MinimapEnabled = false", File.ReadAllText(MelonPreferences.FilePath));
            Cfg.Init();
            Assert.False(Cfg.MiniEnabled.Value);

            Tap(UnityEngine.InputSystem.Key.F6);
            Assert.True(Visible(Mini));
        }

        [Fact]
        public void TheBigMapShowsWhileItsKeyIsHeldAndCountsExploredRooms()
        {
            Enter(5, 0, 5);
            Key(UnityEngine.InputSystem.Key.Tab).Press();
            Frames(2);
            Assert.True(Visible(Big));
            // 2 / 4 counts room 0 and the teammate's room 3 out of the four rooms.
            Assert.StartsWith("Rooms explored: 2 / 4", Header());

            Key(UnityEngine.InputSystem.Key.Tab).Release();
            Frames(1);
            Assert.False(Visible(Big));
        }

        [Fact]
        public void ZoomStaysInItsRangeAndRecentreClearsThePan()
        {
            Enter(5, 0, 5);
            int stamp = MapController.BigOpenStamp;
            Key(UnityEngine.InputSystem.Key.Tab).Press();
            Frames(1);
            // Each opening of the big map raises the stamp by exactly one.
            Assert.Equal(stamp + 1, MapController.BigOpenStamp);

            Tap(UnityEngine.InputSystem.Key.Equals);
            // From the default of 1, one Equals press gives 1.25, and one scroll notch down brings
            // it back to 1.
            Assert.Equal(1.25f, Cfg.BigMapZoom.Value, 3);
            Mouse.current.scroll.Set(new Vector2(0, -1));
            Frames(1);
            Assert.Equal(1f, Cfg.BigMapZoom.Value, 3);
            Cfg.BigMapZoom.Value = 11f;
            Tap(UnityEngine.InputSystem.Key.Equals);
            // From 11, neither a 0.25 step (11.25) nor a 1.25 factor (13.75) gives 12, so the
            // result shows the zoom is held at its upper limit.
            Assert.Equal(12f, Cfg.BigMapZoom.Value, 3);

            MapController.BigPan = new Vector2(3, 4);
            // R recentres by zeroing the pan set just above.
            Tap(UnityEngine.InputSystem.Key.R);
            Assert.Equal(Vector2.zero, MapController.BigPan);
            Key(UnityEngine.InputSystem.Key.Tab).Release();
            Frames(1);
        }

        [Fact]
        public void InToggleModeTheBigMapBlocksInputAndADragPansIt()
        {
            Enter(5, 0, 5);
            // Toggle mode opens the big map on a tap instead of a hold, and north-up keeps screen
            // and map axes aligned for the drag check.
            Cfg.BigMapKeyMode.Value = KeyMode.Toggle;
            Cfg.BigMapOrientation.Value = Orientation.NorthUp;
            var input = Level.Me.gameObject.GetComponent<PlayerInput>();
            Tap(UnityEngine.InputSystem.Key.Tab);
            Frames(1);
            Assert.True(Visible(Big));
            Assert.False(input.inputIsActive);

            Mouse.current.leftButton.Press();
            Mouse.current.delta.Set(new Vector2(100, 0));
            Frames(1);
            Mouse.current.leftButton.Release();
            // A 100-pixel drag to the right moves the pan the opposite way on x and leaves y at 0.
            Assert.True(MapController.BigPan.x < 0f);
            Assert.Equal(0f, MapController.BigPan.y, 3);

            Tap(UnityEngine.InputSystem.Key.Tab);
            Assert.False(Visible(Big));
            Assert.True(input.inputIsActive);
        }

        [Fact]
        public void TeammatesRevealTheirRoomsOnlyWithTheOption()
        {
            // With the option off, only the player's own room is revealed; turning it on reveals
            // the teammate's room 3 within one frame.
            Cfg.RevealByTeammates.Value = false;
            Enter(5, 0, 5);
            Assert.False(Model.Tiles[3].Revealed);

            Cfg.RevealByTeammates.Value = true;
            Frames(1);
            Assert.True(Model.Tiles[3].Revealed);
        }

        [Fact]
        public void ADeadPlayerFollowsTheSpectatedTeammate()
        {
            Cfg.RevealByTeammates.Value = false;
            Enter(5, 0, 5);
            // A dead player spectating the teammate reveals room 3 even with teammate reveals off.
            Level.Me.dead = true;
            Level.Cameras.SpectatorTargetActorID = Level.Mate.ActorID;
            Frames(1);

            Assert.True(Model.Tiles[3].Revealed);
        }

        [Fact]
        public void LobbyDataForThisLevelRevealsItsRoomsAndOtherLevelsChangeNothing()
        {
            Cfg.RevealByTeammates.Value = false;
            Enter(5, 0, 5);
            // A message for another level key (9999) changes nothing, so the count stays at room 0
            // alone.
            Post("\x01MMAP1|9999:4|1,2");
            Assert.Equal(1, Model.RevealedCount);

            // With lobby sharing off, even a message for this level is ignored.
            Cfg.ShareSteam.Value = false;
            Post("\x01MMAP1|1234:4|1");
            Assert.Equal(1, Model.RevealedCount);

            Cfg.ShareSteam.Value = true;
            Post("\x01MMAP1|1234:4|1,2");
            Assert.True(Model.Tiles[1].Revealed && Model.Tiles[2].Revealed);
        }

        [Fact]
        public void RevealsAreSentToTheLobby()
        {
            string sent = null;
            // Keeps the text of the latest lobby chat entry sent by the local Steam user.
            var cb = Callback<LobbyChatMsg_t>.Create(m =>
            {
                var buf = new byte[4096];
                int n = SteamMatchmaking.GetLobbyChatEntry(new CSteamID(m.m_ulSteamIDLobby), (int)m.m_iChatID, out CSteamID from, buf, buf.Length, out _);
                if (from == SteamUser.GetSteamID()) sent = System.Text.Encoding.UTF8.GetString(buf, 0, n);
            });
            Enter(5, 0, 5);
            // After 100 frames, the last message names this level and rooms 0 and 3, the two
            // explored ones.
            Frames(100);

            Assert.Equal("\x01MMAP1|1234:4|0,3", sent);
        }

        [Fact]
        public void TheSettingsKeyOpensTheSettingsWindowAndEscClosesIt()
        {
            Enter(5, 0, 5);
            Tap(UnityEngine.InputSystem.Key.F8);
            Assert.True(SettingsWindow.Open);
            Assert.Equal("Mimesis Map — settings", GUI.Drawn[0]);
            // GUI.Drawn records the labels the window drew, with the title first.
            Assert.Contains("Current map: 4 rooms, 2 explored", GUI.Drawn);
            Assert.False(Level.Me.gameObject.GetComponent<PlayerInput>().inputIsActive);

            Tap(UnityEngine.InputSystem.Key.Escape);
            Assert.False(SettingsWindow.Open);
            Assert.True(Level.Me.gameObject.GetComponent<PlayerInput>().inputIsActive);
        }

        [Fact]
        public void TheModsButtonInThePauseMenuOpensTheSettingsWindow()
        {
            Level.Menu(true);
            Frames(31);
            GameObject.Find("Hub/UIManager/Canvas/1 - top/UIPrefab_GameSettings(Clone)/MimesisMapSettingsButton")
                .GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Assert.True(SettingsWindow.Open);
            Tap(UnityEngine.InputSystem.Key.Escape);
        }

        [Fact]
        public void TheSettingsWindowRebuildsKeepingExplorationAndResetsIt()
        {
            Enter(5, 0, 5);
            MapModel before = Model;
            Tap(UnityEngine.InputSystem.Key.F8);
            // Setting GUI.Click and running frames presses the window button with that label.
            GUI.Click = "Rebuild map";
            Frames(2);
            // A rebuild yields a new model object yet keeps room 0 revealed, and Reset exploration
            // then brings the count to 0.
            Assert.NotSame(before, Model);
            Assert.True(Model.Tiles[0].Revealed);

            GUI.Click = "Reset exploration";
            Frames(1);
            Assert.Equal(0, Model.RevealedCount);

            GUI.Click = "Full map";
            Frames(1);
            Assert.Equal(RevealMode.Full, Cfg.Reveal.Value);
            Tap(UnityEngine.InputSystem.Key.Escape);
        }

        [Fact]
        public void BindButtonsTakeTheNextKeyDeleteClearsAndEscCancels()
        {
            Tap(UnityEngine.InputSystem.Key.F8);
            // Bind buttons are labelled with their current key, so clicking R starts a capture of
            // the recenter binding.
            GUI.Click = "R";
            Frames(1);
            Tap(UnityEngine.InputSystem.Key.K);
            Assert.Equal("K", Cfg.BRecenter.Main.Value);

            // The press that ends a capture is the binding, not a press of the bind.
            GUI.Click = "F8";
            Frames(1);
            Tap(UnityEngine.InputSystem.Key.F9);
            Assert.Equal("F9", Cfg.SettingsKey.Value);
            Assert.True(SettingsWindow.Open);
            GUI.Click = "F9";
            Frames(2);
            Tap(UnityEngine.InputSystem.Key.F9);
            Assert.True(SettingsWindow.Open);

            GUI.Click = "Home";
            Frames(1);
            // Delete during the capture of the alternative recenter binding, shown as Home, clears
            // it to an empty string.
            Tap(UnityEngine.InputSystem.Key.Delete);
            Assert.Equal("", Cfg.BRecenter.Alt.Value);

            GUI.Click = "K";
            Frames(1);
            // Esc during a capture cancels it and keeps both K and the open window; only a second
            // Esc closes the window.
            Tap(UnityEngine.InputSystem.Key.Escape);
            Assert.Equal("K", Cfg.BRecenter.Main.Value);
            Assert.True(SettingsWindow.Open);
            Tap(UnityEngine.InputSystem.Key.Escape);
            Assert.False(SettingsWindow.Open);
        }

        [Fact]
        public void TheGamesMenuHidesTheMaps()
        {
            Enter(5, 0, 5);
            Level.Menu(true);
            Key(UnityEngine.InputSystem.Key.Tab).Press();
            Frames(1);
            Assert.False(Visible(Mini));
            Assert.False(Visible(Big));

            Level.Menu(false);
            Frames(1);
            Key(UnityEngine.InputSystem.Key.Tab).Release();
            // With Tab still held, both maps come back one frame after the menu closes.
            Assert.True(Visible(Mini) && Visible(Big));
            Frames(1);
        }

        [Fact]
        public void TheGraphicStyleCoversUnexploredRoomsWithFog()
        {
            Enter(5, 0, 5);
            Cfg.Style.Value = MapStyle.Graphic;
            Frames(1);

            Assert.True(View(Mini).transform.Find("Content").Find("Graphic").gameObject.activeSelf);
            // In this style the listed rooms are just the unexplored 1 and 2, whereas the default
            // style listed room 0.
            Assert.Equal(new[] { 1, 2 }, Rooms(Mini));
        }
    }
}
