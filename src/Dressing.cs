using System;
using BepInEx.Bootstrap;
using GordionOverhaul.Core;
using UnityEngine;
using Object = UnityEngine.Object;

namespace GordionOverhaul
{
    // Puts the wall of the style in force up on the Company desk, and forgets it when the ship leaves.
    internal static class Dressing
    {
        /// <summary>The WallId that is up, as Net sends it; -1 when none is.</summary>
        internal static int CurrentWall = -1;

        // Another mod that reskins the Company desk; the two would clash.
        private const string OtherReskin = "WaffleHouseCompany";

        private static DepositItemsDesk _desk;
        private static GameObject _wall;

        internal static void Dress(DepositItemsDesk desk)
        {
            if (!Plugin.Forced)
                foreach (string guid in Chainloader.PluginInfos.Keys)
                    if (guid.IndexOf(OtherReskin, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        Plugin.Log.LogInfo("Gordion: left the Company to " + guid + " (see ForceWithOtherReskin).");
                        return;
                    }

            WallId id = Wanted();
            if (_wall != null) Object.Destroy(_wall);
            _desk = desk;
            _wall = Object.Instantiate(Plugin.Bundle.LoadAsset<GameObject>("GordionWall"), desk.transform);
            // Only the chosen branch is on when Driver collects, so the other walls' parts stay still.
            foreach (WallId w in Enum.GetValues(typeof(WallId))) _wall.transform.Find("Wall_" + w).gameObject.SetActive(w == id);
            _wall.AddComponent<Driver>().Init(desk, id);
            CurrentWall = (int)id;
            Net.Broadcast();
        }

        internal static bool RedressIfNeeded()
        {
            if (CurrentWall < 0 || _desk == null || (int)Wanted() == CurrentWall) return false;
            Dress(_desk);
            return true;
        }

        internal static void Forget()
        {
            CurrentWall = -1;
            Net.ForgetVisit();
        }

        private static WallId Wanted() => Net.WallFor(StartOfRound.Instance.randomMapSeed, TimeOfDay.Instance.timesFulfilledQuota);
    }
}
