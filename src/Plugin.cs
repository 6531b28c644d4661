/*
 * Entry point that BepInEx starts: Awake binds the settings, loads the asset bundle kept beside
 * the plug-in, applies the assembly's Harmony patches and leaves a persistent object carrying
 * Runner. Changes to the style, eye, tree, bonus and Christmas settings go to Net.Broadcast, so
 * clients hear them at once. ForceWithOtherReskin is not hooked. The Mod Menu rows are registered
 * only when Mod Menu is loaded.
 */
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using GordionOverhaul.Core;
using HarmonyLib;
using UnityEngine;

namespace GordionOverhaul
{
    [BepInPlugin(Guid, "Gordion Overhaul", "1.0.0")]
    [BepInDependency(MenuHooks.ModMenuGuid, BepInDependency.DependencyFlags.SoftDependency)]
    internal class Plugin : BaseUnityPlugin
    {
        internal const string Guid = "zenlebex.gordion";

        internal static ManualLogSource Log;
        internal static ConfigEntry<WallStyle> Style;
        internal static ConfigEntry<bool> EyeFollows, GiantTree, HolidayBonus, ForceWithOtherReskin;
        internal static HolidayShared.Holiday Xmas;
        internal static AssetBundle Bundle;

        /// <summary>ForceWithOtherReskin as it was at load; a change applies after a restart.</summary>
        internal static bool Forced;

        private void Awake()
        {
            Log = Logger;
            Style = Config.Bind("General", "WallStyle", WallStyle.Random, "Random, PerQuota, Ribcage, Vault or Engine");
            EyeFollows = Config.Bind("General", "EyeFollows", true, "The eye follows the nearest player");
            GiantTree = Config.Bind("General", "GiantTree", false, "A giant tree in the yard at Christmas");
            HolidayBonus = Config.Bind("General", "HolidayBonus", false, "Sales pay 5% more on 24 to 26 Dec");
            ForceWithOtherReskin = Config.Bind("Compatibility", "ForceWithOtherReskin", false, "Dress the Company beside another reskin");
            Forced = ForceWithOtherReskin.Value;
            // In Auto mode Christmas is on through all of December, or for any December day given
            // as TestDate.
            Xmas = new HolidayShared.Holiday(Config, "Christmas", d => d.Month == 12);
            // Info.Location is the plug-in's own file, so the bundle file named gordion must sit
            // in the same folder.
            Bundle = AssetBundle.LoadFromFile(Path.Combine(Path.GetDirectoryName(Info.Location), "gordion"));

            // PatchAll applies every class in this assembly marked with HarmonyPatch.
            new Harmony(Guid).PatchAll();
            var runner = new GameObject("GordionRunner");
            // This keeps the runner, and so Runner's updates, alive across scene loads.
            DontDestroyOnLoad(runner);
            runner.AddComponent<Runner>();

            // A style change swaps the wall now, and Dress broadcasts; when the wall stays, the
            // clients still hear the new style.
            Style.SettingChanged += (s, e) => { if (!Dressing.RedressIfNeeded()) Net.Broadcast(); };
            EyeFollows.SettingChanged += Broadcast;
            GiantTree.SettingChanged += Broadcast;
            HolidayBonus.SettingChanged += Broadcast;
            Xmas.Mode.SettingChanged += Broadcast;
            Xmas.TestDate.SettingChanged += Broadcast;

            // The check uses the loaded plug-ins, so MenuHooks is called only when Mod Menu is
            // present.
            if (Chainloader.PluginInfos.ContainsKey(MenuHooks.ModMenuGuid)) MenuHooks.Register();
            Log.LogInfo("Gordion Overhaul loaded.");
        }

        /// <summary>
        /// This one handler is shared by the settings whose change needs only re-sending, not a new
        /// wall.
        /// </summary>
        private static void Broadcast(object sender, System.EventArgs e) => Net.Broadcast();
    }
}
