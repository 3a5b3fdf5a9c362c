// Stand-in for the engine's player loop as MelonLoader drives a mod: one frame of time, Update, LateUpdate, the
// canvas update, OnGUI and the end-of-frame destroys; and a scene change that drops what is not kept.
using MelonLoader;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Host
    {
        public const float FrameTime = 1f / 60f;

        public static void Frame(MelonMod mod)
        {
            Time.frameCount++;
            Time.unscaledTime += FrameTime;
            mod.OnUpdate();
            mod.OnLateUpdate();
            Graphic.RebuildDirty();
            GUI.Drawn.Clear();
            mod.OnGUI();
            Object.FlushDestroyed();
        }

        /// <summary>Destroys every object not kept with DontDestroyOnLoad.</summary>
        public static void LoadScene()
        {
            foreach (GameObject go in GameObject.All.ToArray())
                if (go.transform.parent == null && !go.keep) Object.Destroy(go);
            Object.FlushDestroyed();
        }
    }
}
