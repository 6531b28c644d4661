namespace GordionOverhaul.Core
{
    // A client follows the host once it has heard it; until then, and on the host, the local
    // setting holds.
    internal static class Sync
    {
        internal static WallStyle Style(bool isClient, bool hostKnown, WallStyle host, WallStyle local) => isClient && hostKnown ? host : local;
        internal static bool EyeFollows(bool isClient, bool hostKnown, bool host, bool local) => isClient && hostKnown ? host : local;

        internal static WallId Wall(bool isClient, bool hostKnown, WallStyle hostStyle, int hostWall, WallStyle local, int seed, int quotasMet)
        {
            if (isClient && hostKnown && hostWall >= 0) return (WallId)hostWall;
            WallStyle style = Style(isClient, hostKnown, hostStyle, local);
            if (style == WallStyle.Random) return (WallId)Mod(seed, 3);
            if (style == WallStyle.PerQuota) return (WallId)Mod(quotasMet, 3);
            return (WallId)(style - WallStyle.Ribcage);
        }

        internal static float AskEvery(int asks) => asks < 10 ? 1 : 5;

        // Non-negative, so any seed picks a valid index.
        internal static int Mod(int n, int m) => (n % m + m) % m;
    }

    internal static class XmasRules
    {
        private static readonly string[] Wants = { "a golden bolt", "more scrap", "a rubber duck", "an airhorn", "a shiny bell", "a quiet crew" };

        internal static string Want(int seed) => Wants[Sync.Mod(seed, Wants.Length)];
        internal static bool BonusDay(int month, int day) => month == 12 && day >= 24 && day <= 26;

        // An older host sends no tree field.
        internal static bool Tree(bool isClient, bool hostKnown, bool? hostTree, bool local) => isClient && hostKnown && hostTree.HasValue ? hostTree.Value : local;
    }
}
