using GordionOverhaul.Core;
using HarmonyLib;

namespace GordionOverhaul
{
    // Joins the mod to the game: the desk dresses the wall and hands its events to the Driver.
    [HarmonyPatch(typeof(DepositItemsDesk))]
    internal static class Patches
    {
        [HarmonyPostfix, HarmonyPatch("Start")]
        private static void Dress(DepositItemsDesk __instance) => Dressing.Dress(__instance);

        [HarmonyPostfix, HarmonyPatch(nameof(DepositItemsDesk.OpenShutDoor))]
        private static void DoorMoved(bool open)
        {
            if (open) React(Reaction.HatchOpen);
        }

        [HarmonyPostfix, HarmonyPatch(nameof(DepositItemsDesk.Attack))]
        private static void Attacked() => React(Reaction.Attack);

        [HarmonyPostfix, HarmonyPatch(nameof(DepositItemsDesk.SellAndDisplayItemProfits))]
        private static void Sold() => React(Reaction.Sold);

        /// <summary>
        /// The host pays the holiday bonus by raising the rate for this sale alone; the postfix
        /// puts the day's rate back, so the wall still shows it.
        /// </summary>
        [HarmonyPrefix, HarmonyPatch(nameof(DepositItemsDesk.SellItemsOnServer))]
        private static void PayBonus(out float __state)
        {
            __state = StartOfRound.Instance.companyBuyingRate;
            if (Net.IsHost && Net.Bonus) StartOfRound.Instance.companyBuyingRate *= 1.05f;
        }

        [HarmonyPostfix, HarmonyPatch(nameof(DepositItemsDesk.SellItemsOnServer))]
        private static void RestoreRate(float __state) => StartOfRound.Instance.companyBuyingRate = __state;

        [HarmonyPostfix, HarmonyPatch(typeof(StartOfRound), nameof(StartOfRound.ShipHasLeft))]
        private static void Left() => Dressing.Forget();

        private static void React(Reaction r)
        {
            if (Driver.Instance != null) Driver.Instance.React(r);
        }
    }
}
