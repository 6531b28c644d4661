/*
 * Adds this mod's rows to Mod Menu under one tab. Each row's callback writes the local config
 * entry, then returns a status line for the menu to show. The getters read through Net, so clients
 * see the host's values once it has answered. The settings row is registered through a separate
 * guarded call, so a failure there is only logged.
 */
using System;
using System.Runtime.CompilerServices;
using GordionOverhaul.Core;

namespace GordionOverhaul
{
    // Everything that touches Mod Menu lives in this file.
    internal static class MenuHooks
    {
        internal const string ModMenuGuid = "zenlebex.lethalcompany.modmenu";
        private const string Tab = "Gordion";

        /// <summary>
        /// Parallel to `Names`: the index Mod Menu passes back picks `Styles[i]`, so both arrays
        /// must keep the same order and length.
        /// </summary>
        private static readonly WallStyle[] Styles =
        {
            WallStyle.Random, WallStyle.PerQuota,
            WallStyle.Ribcage, WallStyle.Vault, WallStyle.Engine,
        };
        private static readonly string[] Names = { "Random", "New each quota", "Ribcage", "Vault", "Engine" };

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Register()
        {
            // `allClients` is set for this row, and its `onAction` text describes the swap to
            // everyone.
            ModMenu.MenuApi.Choice(Tab, "Wall style", Names, i => Pick(Styles[i]), allClients: true,
                onAction: "the Company wall for everyone; swaps now if you're at the Company, otherwise on the next visit");

            ModMenu.MenuApi.Toggle(Tab, "Eye follows players", () => Net.EyeFollows,
                on => { Plugin.EyeFollows.Value = on; return on ? "the eye follows players, for everyone" : "the eye stays still, for everyone"; });

            HolidayShared.HolidayMenu.Register(Tab, Plugin.Xmas);

            ModMenu.MenuApi.Toggle(Tab, "Giant Christmas tree", () => Net.GiantTree,
                on => { Plugin.GiantTree.Value = on;
                    // The wording depends on whether Christmas is on right now on this machine.
                    if (Plugin.Xmas != null && Plugin.Xmas.On) return on ? "giant tree up in the yard, for everyone" : "giant tree down, the racks are back, for everyone";
                    return on ? "giant tree on: it stands while Christmas is on, for everyone" : "giant tree off, for everyone"; },
                confirmAction: "the 55 m tree in the yard on the ship's right while Christmas is on; its racks are cleared");

            ModMenu.MenuApi.Toggle(Tab, "Holiday bonus (+5%, 24-26 Dec)", () => Plugin.HolidayBonus.Value,
                on => { Plugin.HolidayBonus.Value = on;
                    if (!on) return "holiday bonus off";
                    // Checks only this machine's date and settings to decide whether the bonus
                    // applies today.
                    return Net.BonusHere() ? "holiday bonus on: sales pay 5% more today, for everyone"
                        : "holiday bonus on: it pays on 24 to 26 Dec while Christmas is on"; },
                confirmAction: "sales pay 5% more on 24 to 26 Dec while Christmas is on; off by default");

            try
            {
                RegisterSettings();
            }
            catch (Exception e)
            {
                // Any exception from the settings row is reduced to an info log, so the rows above
                // stay registered.
                Plugin.Log.LogInfo("Gordion: settings rows need Mod Menu 0.3.6 or later (" + e.GetType().Name + ")");
            }
        }

        // Settings* methods and config entries are resolved when called; the separate method keeps
        // a missing menu or an older Mod Menu from failing this assembly's load.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RegisterSettings()
        {
            ModMenu.MenuApi.Setting(Tab, Plugin.ForceWithOtherReskin,
                "Dress it even with another reskin", false,
                "Compatibility > ForceWithOtherReskin: dress the Company even when another Company reskin "
                    + "(such as WaffleHouseCompany) is installed; on your game, restart the game to apply");
        }

        private static string Pick(WallStyle style)
        {
            bool same = Plugin.Style.Value == style;
            int before = Dressing.CurrentWall;
            Plugin.Style.Value = style;
            // Re-picking the same style asks for a redress; if `RedressIfNeeded` returns false,
            // the state is broadcast to clients anyway.
            if (same && !Dressing.RedressIfNeeded()) Net.Broadcast();
            // The status line compares the current wall index with its value before the change: -1
            // means not at the Company, the same index means already up, and otherwise the wall
            // was swapped.
            if (Dressing.CurrentWall == -1) return "wall style " + style + ": shows on the next visit to the Company, for everyone";
            if (Dressing.CurrentWall == before) return "wall style " + style + ": already up";
            return "wall style " + style + ": swapped now, for everyone";
        }
    }
}
