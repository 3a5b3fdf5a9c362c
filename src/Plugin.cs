using MelonLoader;

namespace MimesisMap
{
    public sealed class Plugin : MelonMod
    {
        public override void OnInitializeMelon()
        {
            // Config entries are created before the controller initialises and before the log line
            // reads their values.
            Cfg.Init();
            MapController.Init();
            LoggerInstance.Msg("Loaded. Big map: " + Cfg.BigMapKey.Value + ", minimap: " + Cfg.MiniKey.Value + ", settings: " + Cfg.SettingsKey.Value);
        }

        public override void OnUpdate()
        {
            SettingsWindow.Update();
            // The settings button lives in the game scene only; elsewhere the probe may fail and is ignored.
            try { SettingsButton.Tick(); } catch { /* scene not ready */ }
            MapController.Update();
        }

        public override void OnLateUpdate() { InputBlock.Tick(); MapController.LateUpdate(); }

        public override void OnGUI() { SettingsWindow.OnGUI(); }
    }
}
