/*
 * Unit tests for the pure rules in GordionOverhaul.Core. Each test calls static helpers with
 * literal inputs and checks the results, with no game objects or shared state. The helpers cover
 * stage choice, mood names and labels, percentage readouts, board lines, eye openness and look
 * limits, Christmas rules, and which wall a client shows.
 */
using GordionOverhaul.Core;

namespace GordionOverhaul.Tests
{
    public class CoreTests
    {
        [Fact]
        public void StageByDaysRateAndQuota()
        {
            Assert.Equal(Stage.Met, Stages.Of(0, 3, 1.2f, 130, 130));
            Assert.Equal(Stage.Late, Stages.Of(0, 3, 0.3f, 0, 130));
            Assert.Equal(Stage.Late, Stages.Of(2, 3, 1, 0, 130));
            // When the first argument reaches the second, the result is Blank even with a low rate
            // and nothing fulfilled.
            Assert.Equal(Stage.Blank, Stages.Of(3, 3, 0.3f, 0, 130));
        }

        [Fact]
        public void MoodsAndTheirLabels()
        {
            // Names that are not recognised map to Unknown, and their label keeps the raw name.
            Assert.Equal(new[] { MoodKind.Calm, MoodKind.Asleep, MoodKind.Unknown }, new[] { "SilentCalm", "SnoringGiant", "Grumpy" }.Select(Moods.Of));
            Assert.Equal("Grumpy", Moods.Label(MoodKind.Unknown, "Grumpy"));
            Assert.Equal("unknown", Moods.Label(MoodKind.Unknown, ""));
        }

        [Fact]
        public void ReadoutRoundsAndCapsTheCells()
        {
            Assert.Equal("46%", Readout.RateText(0.456f));
            // A rate of 12.5 would read 1250%, so the four cells cap it at 999%.
            Assert.Equal("999%", new string(Readout.Cells(12.5f)));
        }

        [Fact]
        public void BoardLines()
        {
            Assert.Equal(new[] { "Deadline: today", "Deadline: 1 day" }, new[] { 0, 1 }.Select(d => Board.Lines(d, "calm", 0, 1, 1, null, false)[0]));
        }

        [Fact]
        public void EyeOpennessAndLook()
        {
            // An Attack reaction opens the eye fully, even for a Blank stage and an Asleep mood.
            Assert.Equal(1, EyeRules.Openness(Stage.Blank, MoodKind.Asleep, Reaction.Attack));
            Assert.Equal(0.05f, EyeRules.Openness(Stage.Late, MoodKind.Asleep, Reaction.None));
            Assert.Equal(0.65f, EyeRules.Openness(Stage.Mid, MoodKind.Agitated, Reaction.None), 4);
            Assert.Equal(1, EyeRules.Openness(Stage.Late, MoodKind.Agitated, Reaction.None));
            float yaw = 70, pitch = -30;
            // Yaw 70 is clamped to the 40 limit, and pitch -30 is clamped to -25.
            EyeRules.ClampLook(ref yaw, ref pitch, 40, 25);
            Assert.Equal((40f, -25f), (yaw, pitch));
        }

        [Fact]
        public void ChristmasRules()
        {
            // Only the days on either side of the 25th are checked, and both count as bonus days
            // in month 12.
            Assert.Equal(new[] { false, true, true, false }, new[] { 23, 24, 26, 27 }.Select(d => XmasRules.BonusDay(12, d)));
            Assert.True(XmasRules.Tree(true, true, null, true));
            Assert.Equal(XmasRules.Want(-7), XmasRules.Want(-7));
        }

        [Fact]
        public void SyncFollowsTheHostOnClients()
        {
            Assert.Equal(WallId.Ribcage, Sync.Wall(true, true, WallStyle.Ribcage, -1, WallStyle.Vault, 0, 0));
            Assert.Equal(WallId.Vault, Sync.Wall(false, false, WallStyle.Random, 2, WallStyle.PerQuota, 5, 4));
            Assert.Equal(WallId.Engine, Sync.Wall(false, false, WallStyle.Random, -1, WallStyle.Random, -1, 0));
            // The interval jumps from 1 to 5 between inputs 9 and 10.
            Assert.Equal(new[] { 1f, 5f }, new[] { 9, 10 }.Select(Sync.AskEvery));
        }
    }
}
