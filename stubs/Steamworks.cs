// Stand-in for Steamworks.NET, the Steam client: an in-memory lobby chat. A message sent or posted is appended to
// its lobby's chat and raises LobbyChatMsg_t for every registered Callback, our own echo included.
using System.Collections.Generic;

namespace Steamworks
{
    public struct CSteamID
    {
        public ulong m_SteamID;
        public CSteamID(ulong id) { m_SteamID = id; }
        public static readonly CSteamID Nil = new CSteamID(0);
        /// <summary>
        /// Any nonzero id counts as valid here; Steamworks.NET also checks the account type and
        /// universe.
        /// </summary>
        public bool IsValid() => m_SteamID != 0;
        public static bool operator ==(CSteamID a, CSteamID b) => a.m_SteamID == b.m_SteamID;
        public static bool operator !=(CSteamID a, CSteamID b) => a.m_SteamID != b.m_SteamID;
        public override bool Equals(object o) => o is CSteamID c && c == this;
        public override int GetHashCode() => m_SteamID.GetHashCode();
    }

    public enum EChatEntryType { Invalid = 0, ChatMsg = 1 }

    public struct LobbyChatMsg_t
    {
        public ulong m_ulSteamIDLobby;
        public uint m_iChatID;
    }

    public sealed class Callback<T>
    {
        public delegate void DispatchDelegate(T param);
        private static readonly List<Callback<T>> Registered = new();
        private readonly DispatchDelegate _func;

        private Callback(DispatchDelegate func) { _func = func; }

        public static Callback<T> Create(DispatchDelegate func)
        {
            var cb = new Callback<T>(func);
            Registered.Add(cb);
            return cb;
        }

        internal static void Raise(T param) { foreach (Callback<T> cb in Registered.ToArray()) cb._func(param); }
    }

    public static class SteamUser
    {
        /// <summary>The local user.</summary>
        public static CSteamID GetSteamID() => new CSteamID(76561190000000001);
    }

    public static class SteamMatchmaking
    {
        private static readonly Dictionary<ulong, List<(CSteamID sender, byte[] body)>> Chats = new();

        public static bool SendLobbyChatMsg(CSteamID lobby, byte[] body, int size) => Post(lobby, SteamUser.GetSteamID(), body, size);

        /// <summary>Host: a lobby member's message.</summary>
        public static bool Post(CSteamID lobby, CSteamID member, byte[] body, int size)
        {
            if (!Chats.TryGetValue(lobby.m_SteamID, out var chat)) Chats[lobby.m_SteamID] = chat = new();
            chat.Add((member, body[..size]));
            // This is raised at once, inside the send; Steamworks.NET dispatches callbacks only
            // from SteamAPI.RunCallbacks.
            Callback<LobbyChatMsg_t>.Raise(new LobbyChatMsg_t
            {
                m_ulSteamIDLobby = lobby.m_SteamID, m_iChatID = (uint)(chat.Count - 1),
            });
            return true;
        }

        public static int GetLobbyChatEntry(CSteamID lobby, int chatId, out CSteamID sender, byte[] data, int cubData, out EChatEntryType type)
        {
            sender = CSteamID.Nil;
            type = EChatEntryType.Invalid;
            if (!Chats.TryGetValue(lobby.m_SteamID, out var chat) || chatId < 0 || chatId >= chat.Count) return 0;
            (sender, byte[] body) = chat[chatId];
            type = EChatEntryType.ChatMsg;
            int n = System.Math.Min(body.Length, cubData);
            System.Array.Copy(body, data, n);
            return n;
        }
    }
}
