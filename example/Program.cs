// The start: does the host's part on the stand-ins, in place of the game and MelonLoader. It builds the small
// level, loads the mod as MelonLoader does, plays frames with key presses and prints what the map shows.
using System;
using System.IO;
using MelonLoader;
using MimesisMap;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            // A preferences file in the temp folder, deleted first so that no settings from an
            // earlier run are read; File.Delete does nothing when the file is missing.
            MelonPreferences.FilePath = Path.Combine(Path.GetTempPath(), "mimesismap-example.cfg");
            File.Delete(MelonPreferences.FilePath);
            // The level is built before the mod starts, so the scene and the player exist from its
            // first frame.
            Level level = Level.Build();
            var mod = new Plugin();
            mod.OnInitializeMelon();

            // Thirty frames with the player still outside, south of the door.
            Level.Frames(mod, 30);
            Show("Outside the building");

            // (5, 0, 5) lies in the entrance room, tile 0.
            level.Walk(new Vector3(5, 0, 5));
            Level.Frames(mod, 40);
            Show("In the entrance room");

            level.Walk(new Vector3(15, 0, 5), 90f);
            Level.Frames(mod, 40);
            Show("In the hall, facing east");

            // The key stays down across five frames and the state is shown while it is held; it is
            // then released, with two frames to settle.
            Keyboard.current[Key.Tab].Press();
            Level.Frames(mod, 5);
            Show("Holding the big-map key");
            Keyboard.current[Key.Tab].Release();
            Level.Frames(mod, 2);

            // Each key step is undone afterwards, by a second tap or by Escape, so the next step
            // starts from the state before it.
            Level.Tap(mod, Key.F6);
            Show("Minimap key pressed");
            Level.Tap(mod, Key.F6);

            Level.Tap(mod, Key.F8);
            Show("Settings key pressed");
            Level.Tap(mod, Key.Escape);

            // The popup Menu creates sits at the path searched below; one frame after the click
            // shows its effect.
            level.Menu(true);
            Level.Frames(mod, 40);
            Show("The game's pause menu open");
            GameObject button = GameObject.Find("Hub/UIManager/Canvas/1 - top/UIPrefab_GameSettings(Clone)/MimesisMapSettingsButton");
            button.GetComponent<Button>().onClick.Invoke();
            Level.Frames(mod, 1);
            Show("The mod's button in the pause menu clicked");
        }

        private static void Show(string step)
        {
            Console.WriteLine("== " + step);
            foreach (string view in new[] { "MimesisMinimap", "MimesisBigMap" })
            {
                // Rooms, OutdoorShown and MarkerVertices read the view's children, so they run
                // only for a visible view.
                if (!Level.Visible(view)) { Console.WriteLine("   " + view + ": hidden"); continue; }
                Console.WriteLine("   " + view + ": rooms drawn [" + string.Join(", ", Level.Rooms(view)) + "]"
                    + (Level.OutdoorShown(view) ? ", outdoor area" : "") + ", marker vertices " + Level.MarkerVertices(view));
            }
            if (Level.Visible("MimesisBigMap")) Console.WriteLine("   big map header: " + Level.Header().Replace("\n", "\n     "));
            Console.WriteLine("   exit path: " + (ExitPath.Path.Count > 0 ? string.Join(" ", ExitPath.Path) : "none"));
            Console.WriteLine("   settings window: " + (SettingsWindow.Open ? GUI.Drawn[0] : "closed"));
        }
    }
}
