/*
 * Pure rules that turn the round's numbers into what the wall shows: the quota's stage, the mood's
 * kind and label, the rate as text and as four display cells, the board's lines, and how open and
 * present the eye is. Nothing here reads the game, so each result follows from its arguments
 * alone, and callers pass in the game's state.
 */
using System;
using System.Collections.Generic;

namespace GordionOverhaul.Core
{
    internal static class Stages
    {
        /// <summary>
        /// Met wins whenever a positive quota is reached, so a quota of 0 never counts as met.
        /// Otherwise a deadline passed or a rate of 100% or more gives Late, and a full deadline
        /// still ahead gives Blank. Example: 1 day left of 3, rate 0.75, 90 of 130 gives Mid.
        /// </summary>
        internal static Stage Of(int daysLeft, int deadline, float rate, int fulfilled, int quota)
        {
            if (quota > 0 && fulfilled >= quota) return Stage.Met;
            if (daysLeft <= 0 || rate >= 1) return Stage.Late;
            return daysLeft >= deadline ? Stage.Blank : Stage.Mid;
        }
    }

    internal static class Moods
    {
        internal static MoodKind Of(string name) =>
            name switch { "SilentCalm" => MoodKind.Calm, "Agitated" => MoodKind.Agitated, "SnoringGiant" => MoodKind.Asleep, _ => MoodKind.Unknown };

        // A mood the mod does not know shows its own name.
        internal static string Label(MoodKind kind, string name) =>
            kind != MoodKind.Unknown ? kind.ToString().ToLowerInvariant() : string.IsNullOrEmpty(name) ? "unknown" : name;
    }

    internal static class Readout
    {
        internal static string RateText(float rate) => Percent(rate) + "%";

        /// <summary>
        /// The percent is capped at 999 and then left-padded to four characters: 0.75 gives " 75%",
        /// and 12.5 gives 1250, capped to "999%".
        /// </summary>
        internal static char[] Cells(float rate) => (Math.Min(Percent(rate), 999) + "%").PadLeft(4).ToCharArray();

        /// <summary>
        /// Halves round away from zero, so 74.5 gives 75 and -74.5 gives -75.
        /// </summary>
        private static int Percent(float rate) => (int)Math.Round(rate * 100, MidpointRounding.AwayFromZero);
    }

    internal static class Board
    {
        internal static List<string> Lines(int daysLeft, string mood, int fulfilled, int quota, float rate, string want, bool bonus)
        {
            var lines = new List<string>
            {
                "Deadline: " + (daysLeft <= 0 ? "today" : daysLeft == 1 ? "1 day" : daysLeft + " days"),
                "Mood: " + mood,
                "Quota: " + fulfilled + " / " + quota,
                "Buying at " + Readout.RateText(rate),
            };
            // The want and bonus lines are optional; the first four lines are always there, in
            // this order.
            if (want != null) lines.Add("Wants for Christmas: " + want);
            if (bonus) lines.Add("Holiday bonus: sales pay 5% more");
            return lines;
        }
    }

    internal static class EyeRules
    {
        internal static float Hold(Reaction r) => r switch { Reaction.Sold => 3, Reaction.HatchOpen => 4, Reaction.Attack => 10, _ => 0 };

        /// <summary>How far the eye opens, 0 to 1: a reaction first, then sleep, then the stage.</summary>
        internal static float Openness(Stage stage, MoodKind mood, Reaction r)
        {
            // Reactions are checked strongest first. Sleep keeps the eye at 0.05 only when nothing
            // is reacting.
            if (r == Reaction.Attack) return 1;
            if (r == Reaction.HatchOpen) return 0.9f;
            if (r == Reaction.Sold) return 0.8f;
            if (mood == MoodKind.Asleep) return 0.05f;
            // Met takes the default of 0.6. Agitated adds 0.2, capped at 1: Mid gives 0.65, and
            // Late gives 1.
            float open = stage switch { Stage.Blank => 0.15f, Stage.Mid => 0.45f, Stage.Late => 0.8f, _ => 0.6f };
            return Math.Min(1, open + (mood == MoodKind.Agitated ? 0.2f : 0));
        }

        /// <summary>
        /// Blank gives 0.
        /// </summary>
        internal static float Presence(Stage stage) => stage switch { Stage.Mid => 0.5f, Stage.Late => 1, Stage.Met => 0.3f, _ => 0 };

        /// <summary>
        /// The limits are symmetric. A negative max makes Math.Clamp throw ArgumentException,
        /// because its minimum would then exceed its maximum.
        /// </summary>
        internal static void ClampLook(ref float yaw, ref float pitch, float maxYaw, float maxPitch)
        {
            yaw = Math.Clamp(yaw, -maxYaw, maxYaw);
            pitch = Math.Clamp(pitch, -maxPitch, maxPitch);
        }
    }
}
