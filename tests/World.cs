using System;
using System.IO;
using MelonLoader;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// The mod's classes are static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MimesisMap.Tests
{
    /// <summary>Each test: fresh settings, the mod loaded as MelonLoader does, the last level left, the small level built.</summary>
    public abstract class World
    {
        protected readonly Plugin Mod = new Plugin();
        protected Example.Level Level;

        protected World()
        {
            MelonPreferences.FilePath = Path.Combine(Path.GetTempPath(), "mimesismap-tests", Guid.NewGuid() + ".cfg");
            Mod.OnInitializeMelon();
            // A test that failed with the settings window open leaves it so.
            if (SettingsWindow.Open) SettingsWindow.Toggle();
            Host.LoadScene();
            Host.Frame(Mod);
            Level = Example.Level.Build();
        }

        internal static MapModel Model => MapController.Model;

        protected void Frames(int n) => Example.Level.Frames(Mod, n);

        protected void Tap(Key key) => Example.Level.Tap(Mod, key);

        /// <summary>Walks into a place and lets the throttled scans see it.</summary>
        protected void Enter(float x, float y, float z)
        {
            Level.Walk(new Vector3(x, y, z));
            Frames(30);
        }
    }
}
