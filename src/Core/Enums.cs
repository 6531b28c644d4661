namespace GordionOverhaul.Core
{
    // The order is part of the protocol: styles and walls cross the network as ints, MenuHooks
    // lists the styles in this order, and the fixed styles follow the walls' order.
    internal enum WallStyle { Random, PerQuota, Ribcage, Vault, Engine }
    internal enum WallId { Ribcage, Vault, Engine }
    internal enum Stage { Blank, Mid, Late, Met }
    internal enum MoodKind { Unknown, Calm, Agitated, Asleep }
    internal enum Reaction { None, Sold, HatchOpen, Attack }
}
