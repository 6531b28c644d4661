/*
 * Keeps clients on the host's wall settings through two named messages. Tick must be called
 * repeatedly: it registers the right handler for host or client, re-registers when the
 * NetworkManager changes, and resets everything when networking stops. A connected client keeps
 * sending requests, spaced by `Sync.AskEvery`, until a state reply arrives. The host answers each
 * request with SendState and pushes to all clients through Broadcast. The public properties merge
 * the host's values with local config through Sync and XmasRules.
 */
using GordionOverhaul.Core;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

namespace GordionOverhaul
{
    // The host sends its style, eye setting and current wall, so a client dresses the same wall.
    // Ask until the host answers.
    internal static class Net
    {
        /// <summary>
        /// Both message names must match on host and client, and the version byte is written first
        /// in every state message.
        /// </summary>
        private const string MsgRequest = "zenlebex.gordion.req";
        private const string MsgState = "zenlebex.gordion.state";
        private const byte Version = 1;

        private static NetworkManager _nm;
        private static bool _registered;
        private static float _nextAsk;
        private static int _asks;

        internal static bool HostKnown;
        private static WallStyle _hostStyle;
        private static bool _hostEye = true;
        /// <summary>
        /// -1 means the host is not at the Company.
        /// </summary>
        private static int _hostWall = -1;

        internal static bool Bonus
        {
            // A client shows the bonus only once the host has answered and reported it; the host
            // or an offline game works it out locally.
            get { return IsClient ? HostKnown && _hostBonus : BonusHere(); }
        }

        internal static bool BonusHere()
        {
            HolidayShared.Holiday h = Plugin.Xmas;
            if (h == null || !Plugin.HolidayBonus.Value || !h.On) return false;
            System.DateTime d = HolidayShared.Season.Today(h.TestDate.Value, System.DateTime.Now, out _);
            return XmasRules.BonusDay(d.Month, d.Day);
        }

        private static bool _hostBonus;
        private static bool? _hostTree;

        internal static bool IsClient { get { NetworkManager n = NetworkManager.Singleton; return n != null && n.IsListening && !n.IsServer; } }
        internal static bool IsHost { get { NetworkManager n = NetworkManager.Singleton; return n != null && n.IsListening && n.IsServer; } }

        // Host wins; the local choice shows until the host answers.
        internal static bool GiantTree { get { return XmasRules.Tree(IsClient, HostKnown, _hostTree, Plugin.GiantTree.Value); } }
        internal static WallStyle Style { get { return Sync.Style(IsClient, HostKnown, _hostStyle, Plugin.Style.Value); } }
        internal static bool EyeFollows { get { return Sync.EyeFollows(IsClient, HostKnown, _hostEye, Plugin.EyeFollows.Value); } }

        internal static WallId WallFor(int randomMapSeed, int timesFulfilledQuota)
        {
            return Sync.Wall(IsClient, HostKnown, _hostStyle, _hostWall, Plugin.Style.Value, randomMapSeed, timesFulfilledQuota);
        }

        internal static void Tick()
        {
            NetworkManager nm = NetworkManager.Singleton;
            // When networking is gone, handlers and host values are dropped so the next session
            // starts clean.
            if (nm == null || !nm.IsListening || nm.CustomMessagingManager == null)
            {
                if (_registered) Reset();
                return;
            }

            if (!_registered || nm != _nm)
            {
                if (_registered) Reset();
                CustomMessagingManager mm = nm.CustomMessagingManager;
                // Each side registers only its own half: the host handles requests and the client
                // handles state.
                if (nm.IsServer)
                    mm.RegisterNamedMessageHandler(MsgRequest, (sender, r) => SendState(sender));
                else
                    mm.RegisterNamedMessageHandler(MsgState, OnState);
                _registered = true;
                _nm = nm;
                _nextAsk = 0;
                _asks = 0;
            }

            // Only a connected client still waiting for the host sends requests.
            if (nm.IsServer || !nm.IsConnectedClient || HostKnown) return;
            if (Time.unscaledTime < _nextAsk) return;

            _nextAsk = Time.unscaledTime + Sync.AskEvery(_asks);
            _asks++;
            // Logs tries 1 to 10, then every 20th (20, 40, …).
            if (_asks <= 10 || _asks % 20 == 0) Plugin.Log.LogInfo("Asking the host for its Gordion settings (try " + _asks + ").");
            // A null writer sends an empty request.
            Send(MsgRequest, NetworkManager.ServerClientId, null);
        }

        private static void Reset()
        {
            if (_registered && _nm != null && _nm.CustomMessagingManager != null)
            {
                try { _nm.CustomMessagingManager.UnregisterNamedMessageHandler(MsgRequest); } catch { }
                try { _nm.CustomMessagingManager.UnregisterNamedMessageHandler(MsgState); } catch { }
            }
            _registered = false;
            _nm = null;
            // `_hostStyle` and `_hostEye` keep their last values, while the other host fields
            // return to defaults.
            HostKnown = false;
            _hostWall = -1;
            _hostBonus = false;
            _hostTree = null;
        }

        internal static void Broadcast()
        {
            NetworkManager nm = NetworkManager.Singleton;
            if (nm == null || !nm.IsListening || !nm.IsServer) return;
            foreach (ulong id in nm.ConnectedClientsIds)
                if (id != NetworkManager.ServerClientId) SendState(id);
        }

        private static void SendState(ulong to)
        {
            WallStyle style = Plugin.Style.Value;
            bool eye = Plugin.EyeFollows.Value;
            int wall = Dressing.CurrentWall;
            StartOfRound round = StartOfRound.Instance;
            int seed = round != null ? round.randomMapSeed : 0;
            Send(MsgState, to, w =>
            {
                // The field order here must match OnState exactly: version, style, eye, wall,
                // seed, bonus, the Christmas field, then tree.
                w.WriteValueSafe(Version);
                w.WriteValueSafe((int)style);
                w.WriteValueSafe(eye);
                w.WriteValueSafe(wall);
                w.WriteValueSafe(seed);
                w.WriteValueSafe(BonusHere());
                if (Plugin.Xmas != null) Plugin.Xmas.WriteField(w);
                w.WriteValueSafe(Plugin.GiantTree.Value);
            });
        }

        private static void OnState(ulong sender, FastBufferReader r)
        {
            r.ReadValueSafe(out byte version);
            r.ReadValueSafe(out int style);
            r.ReadValueSafe(out bool eye);
            r.ReadValueSafe(out int wall);
            r.ReadValueSafe(out int seed);
            // A version-0 message is dropped after its fixed fields are read, leaving all state
            // untouched.
            if (version < 1) return;
            // Older host, fewer fields: missing ones keep their defaults.
            if (r.Position + 1 <= r.Length) r.ReadValueSafe(out _hostBonus); else _hostBonus = false;
            if (Plugin.Xmas != null) Plugin.Xmas.ReadField(r);
            if (r.Position + 1 <= r.Length) { r.ReadValueSafe(out bool tree); _hostTree = tree; } else _hostTree = null;

            bool first = !HostKnown;
            WallStyle prevStyle = _hostStyle;
            HostKnown = true;
            // An unknown style number falls back to Random.
            _hostStyle = System.Enum.IsDefined(typeof(WallStyle), style) ? (WallStyle)style : WallStyle.Random;
            _hostEye = eye;
            // Only wall indices 0 to 2 are kept; for example, 5 or -3 becomes -1.
            _hostWall = wall >= 0 && wall < 3 ? wall : -1;

            Plugin.Log.LogInfo("Host's Gordion: style " + _hostStyle + ", eye " + (eye ? "follows" : "still") + ", "
                + (_hostWall >= 0 ? "wall " + (WallId)_hostWall : "not at the Company") + " (seed " + seed + ")"
                + (first ? ", first word" : "") + ".");

            // Redresses when the host is at the Company, on the host's first answer, or when its
            // style changed.
            if (_hostWall >= 0 || first || _hostStyle != prevStyle) Dressing.RedressIfNeeded();
        }

        internal static void ForgetVisit() { _hostWall = -1; }

        private static void Send(string name, ulong to, System.Action<FastBufferWriter> write)
        {
            NetworkManager nm = NetworkManager.Singleton;
            if (nm == null || nm.CustomMessagingManager == null) return;
            // The writer starts at 32 bytes, may grow to 256, and is disposed as soon as the
            // message is sent.
            using (FastBufferWriter w = new FastBufferWriter(32, Allocator.Temp, 256))
            {
                if (write != null) write(w);
                nm.CustomMessagingManager.SendNamedMessage(name, to, w);
            }
        }
    }
}
