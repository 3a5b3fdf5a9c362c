using System;
using System.Collections.Generic;
using System.Text;
using MelonLoader;
using Steamworks;
using UnityEngine;

namespace MimesisMap
{
    /// <summary>
    /// Optional map sharing between players who have the mod, over the lobby chat.
    /// The host doesn't need the mod: data goes through the Steam lobby chat between
    /// clients that have it.
    /// </summary>
    internal static class Sharing
    {
        /// <summary>
        /// Every mod message starts with this exact marker. Chat lines without it are ignored on
        /// receipt.
        /// </summary>
        const string Prefix = "\x01MMAP1|";
        /// <summary>
        /// Kept in a static field so the registration stays referenced for the whole run.
        /// </summary>
        static Callback<LobbyChatMsg_t> _cb;
        /// <summary>
        /// After one failed Create, registration is never retried.
        /// </summary>
        static bool _initFailed;
        static readonly byte[] Buf = new byte[4096];

        /// <summary>
        /// Arguments are the sender's map key and its revealed tile indices. Handlers run inside
        /// OnChat's try, so their exceptions are logged rather than thrown.
        /// </summary>
        public static event Action<string, List<int>> Received;

        public static void EnsureInit()
        {
            if (_cb != null || _initFailed) return;
            try
            {
                _cb = Callback<LobbyChatMsg_t>.Create(OnChat);
            }
            catch (Exception e)
            {
                _initFailed = true;
                MelonLogger.Warning("[MimesisMap] Steam sharing unavailable: " + e.Message);
            }
        }

        static float _nextSend;
        static float _nextPeriodic;
        static bool _dirty;
        public static void MarkDirty() => _dirty = true;
        /// <summary>
        /// Example: a reveal at 10.0 after a send at 9.8 goes out at 11.3. With no new reveals, the
        /// full set is resent every 25 s.
        /// </summary>
        public static void Tick(MapModel model)
        {
            if (model == null || !Cfg.ShareSteam.Value) return;
            EnsureInit();
            float now = Time.unscaledTime;
            // send pending tiles once the coalescing delay is over, or on the periodic resend
            // so a late joiner catches up
            bool periodic = now >= _nextPeriodic;
            if ((!_dirty || now < _nextSend) && !periodic) return;
            // _dirty is left set, so the first reveal still sends after the delay.
            if (model.RevealedCount == 0)
            {
                _nextPeriodic = now + 5f;   // nothing explored yet: check again shortly
                return;
            }
            // Each send carries the whole revealed set, not only the new tiles.
            _dirty = false;
            _nextSend = now + 1.5f;   // coalesce bursts of new tiles into one send
            _nextPeriodic = now + 25f;
            Send(model);
        }

        /// <summary>
        /// Message: marker, model key, '|', then comma-separated revealed indices, e.g.
        /// "key|3,7,12".
        /// </summary>
        private static void Send(MapModel model)
        {
            try
            {
                var id = GameAccess.LobbyId();
                // Not in a lobby: nothing is sent.
                if (!id.IsValid() || id == CSteamID.Nil) return;

                // map-key | revealed indices (revealed only; the receiver replays them)
                var sb = new StringBuilder(Prefix);
                sb.Append(model.Key).Append('|');
                bool first = true;
                foreach (var t in model.Tiles)
                {
                    if (!t.Revealed) continue;
                    if (!first) sb.Append(',');
                    sb.Append(t.Index);
                    first = false;
                }

                var bytes = Encoding.UTF8.GetBytes(sb.ToString());
                // An oversized message is dropped whole; it is never split.
                if (bytes.Length > 4000) return; // safety: the Steam limit is 4 KB
                SteamMatchmaking.SendLobbyChatMsg(id, bytes, bytes.Length);
            }
            catch (Exception e)
            {
                MelonLogger.Warning("[MimesisMap] share send failed: " + e.Message);
            }
        }

        /// <summary>
        /// Filters in order: sharing enabled, real payload, not our own, marker present. Only then
        /// is it parsed.
        /// </summary>
        private static void OnChat(LobbyChatMsg_t msg)
        {
            try
            {
                if (!Cfg.ShareSteam.Value) return;
                var lobby = new CSteamID(msg.m_ulSteamIDLobby);
                int size = SteamMatchmaking.GetLobbyChatEntry(lobby, (int)msg.m_iChatID, out var sender,
                    Buf, Buf.Length, out var type);
                // A message no longer than the marker carries no data.
                if (size <= Prefix.Length) return;
                // Our own lobby messages come back to us through this callback too.
                if (sender == SteamUser.GetSteamID()) return; // ignore our own echo

                string raw = Encoding.UTF8.GetString(Buf, 0, size).TrimEnd('\0');
                if (!raw.StartsWith(Prefix, StringComparison.Ordinal)) return;
                // parts[0] is the key and parts[1] the index list; any further parts are ignored.
                var parts = raw.Substring(Prefix.Length).Split('|');
                if (parts.Length < 2) return;
                var idx = new List<int>();
                // Entries that fail to parse are skipped, duplicates are kept, and the list may
                // end up empty.
                foreach (var s in parts[1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    if (int.TryParse(s, out int v)) idx.Add(v);
                Received?.Invoke(parts[0], idx);
            }
            catch (Exception e)
            {
                MelonLogger.Warning("[MimesisMap] share receive failed: " + e.Message);
            }
        }
    }
}
