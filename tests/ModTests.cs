/*
 * Integration tests that run the plug-in against the game's types. Each test builds a Company
 * level, advances frames, and then checks desk parts by name, menu rows, named network messages
 * and sale totals. Level's static constructor loads the plug-in once. Each new Level then tears
 * down the previous one and resets the settings. Plugin settings, the NetworkManager singleton and
 * the Built list are all static and shared, which is why the assembly attribute turns off parallel
 * test runs.
 */
using BepInEx;
using BepInEx.Bootstrap;
using GameNetcodeStuff;
using GordionOverhaul.Core;
using HolidayShared;
using ModMenu;
using TMPro;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GordionOverhaul.Tests
{
    // The Company level as the game builds it, around the plug-in that the loader starts once.
    internal class Level
    {
        /// <summary>
        /// Tracks every object made through Make, so the next Level can destroy it.
        /// </summary>
        private static readonly List<GameObject> Built = new List<GameObject>();
        internal StartOfRound Round;
        internal DepositItemsDesk Desk;
        internal GameObject Rack;

        static Level()
        {
            // ModMenu is marked as present before the plug-in assembly loads, so the plug-in's
            // load sees it. The six menu rows checked later depend on this.
            Chainloader.PluginInfos[MenuHooks.ModMenuGuid] = new PluginInfo();
            Chainloader.Load(typeof(Plugin).Assembly);
        }

        // Leaves the last level, resets the settings (Christmas off), lands as host or client 1.
        internal Level(bool host = true)
        {
            // The ship leaves first, so the plug-in exits the old level before that level's
            // objects are destroyed.
            StartOfRound.Instance?.ShipHasLeft();
            Built.ForEach(Object.Destroy);
            Built.Clear();
            NetworkManager.Singleton?.Shutdown();
            // One frame runs between the teardown and the new network manager starting.
            Frames(1);
            (Plugin.Style.Value, Plugin.EyeFollows.Value, Plugin.GiantTree.Value, Plugin.HolidayBonus.Value) = (WallStyle.Random, true, false, false);
            (Plugin.Xmas.Mode.Value, Plugin.Xmas.TestDate.Value) = (HolidayMode.Auto, "2026-11-20");
            if (host) new NetworkManager().StartHost();
            else new NetworkManager().StartClient(1);
            Round = Make("StartOfRound").AddComponent<StartOfRound>();
            (Round.companyBuyingRate, Round.randomMapSeed) = (0.75f, 7);
            Round.elevatorTransform = Make("HangarShip").transform;
            // The ship is turned 90 degrees, so the tree test measures position in ship-local
            // space rather than world space.
            Round.elevatorTransform.localRotation = Quaternion.Euler(0, 90, 0);
            Round.allPlayerScripts = new[] { Make("Player").AddComponent<PlayerControllerB>() };
            Round.allPlayerScripts[0].isPlayerControlled = true;
            TimeOfDay time = Make("TimeOfDay").AddComponent<TimeOfDay>();
            (time.daysUntilDeadline, time.quotaFulfilled) = (2, 40);
            time.currentCompanyMood = new CompanyMood { name = "Agitated" };
            Rack = Make("Rack");
            Desk = Make("DepositItemsDesk").AddComponent<DepositItemsDesk>();
            // The desk sits 20 units along z. Player positions in the eye test are set relative to
            // this.
            Desk.transform.position = new Vector3(0, 0, 20);
        }

        internal static GameObject Make(string name)
        {
            Built.Add(new GameObject(name));
            return Built[^1];
        }

        internal static void Frames(int n)
        {
            // Each frame is 0.25 s, so 20 frames give the eye and the hatch 5 s to settle.
            for (int i = 0; i < n; i++) MonoBehaviour.RunFrame(0.25f);
        }

        /// <summary>
        /// Parts are looked up by name among the direct children of the desk's first child.
        /// </summary>
        internal Transform Part(string name) => Desk.transform.GetChild(0).Find(name);
        internal bool On(string name) => Part(name).gameObject.activeSelf;
        internal string Text(string name) => Part(name).GetComponent<TMP_Text>().text;

        // What a sale of 800 in scrap adds to the quota.
        internal int Sale()
        {
            int before = TimeOfDay.Instance.quotaFulfilled;
            Desk.itemsOnCounter.Add(Make("Scrap").AddComponent<GrabbableObject>());
            Desk.itemsOnCounter[0].scrapValue = 800;
            Desk.SellItemsOnServer();
            // With the rate at 0.75, 800 in scrap adds 600. The holiday bonus raises that to 630.
            return TimeOfDay.Instance.quotaFulfilled - before;
        }
    }

    public class ModTests
    {
        [Fact]
        public void LoadRegistersTheMenuRowsAndRunnerAsksTheHost()
        {
            new Level(host: false);
            int asks = 0;
            // The handler runs as the host at id 0 and counts the requests that the client's
            // runner sends.
            new CustomMessagingManager(0).RegisterNamedMessageHandler("zenlebex.gordion.req", (id, r) => asks++);
            Level.Frames(1);
            Assert.Equal((6, 1), (MenuApi.Rows.Count(r => r.Tab == "Gordion"), asks));
        }

        [Fact]
        public void DressPutsUpTheStyleWallAndDrivesItsReadouts()
        {
            var l = new Level();
            Plugin.Style.Value = WallStyle.Vault;
            Level.Frames(2);
            Assert.Equal(new[] { false, true, false }, new[] { "Wall_Ribcage", "Wall_Vault", "Wall_Engine" }.Select(l.On));
            // Concatenating the text and the four cells gives "75% 75%". The cells hold a blank,
            // then "7", "5" and "%", so the number is right-aligned.
            Assert.Equal("75% 75%", l.Text("RateText") + string.Concat(Enumerable.Range(0, 4).Select(i => l.Text("RateCell" + i))));
            Assert.Equal("Deadline: 2 days\nMood: agitated\nQuota: 40 / 130\nBuying at 75%", l.Text("BoardText"));
            Assert.Equal(new[] { true, true, false, false }, new[] { "Stage_Mid", "Mood_Agitated", "Stage_Blank", "Mood_Calm" }.Select(l.On));
        }

        [Fact]
        public void WallStyleRowSwapsNowOrOnTheNextVisit()
        {
            var l = new Level();
            Level.Frames(1);
            // Option 4 is the Engine wall. While landed it swaps at once, and picking it again
            // reports that it is already up.
            Assert.EndsWith("swapped now, for everyone", MenuApi.Use("Wall style", 4));
            Assert.True(l.On("Wall_Engine"));
            Assert.EndsWith("already up", MenuApi.Use("Wall style", 4));
            l.Round.ShipHasLeft();
            // Once the ship has left, a new choice is deferred to the next visit.
            Assert.Contains("shows on the next visit", MenuApi.Use("Wall style", 3));
        }

        [Fact]
        public void EyeFollowsAPlayerWithinItsLimitsAndLooksAtTheOpenHatch()
        {
            var l = new Level();
            // The player stands far to the side of the desk, so the eye's yaw hits its 40 degree
            // limit.
            l.Round.allPlayerScripts[0].transform.position = new Vector3(30, 3, 21);
            Level.Frames(20);
            Transform eye = l.Part("EyeBall"), door = l.Part("Drive.hatch.door");
            Vector3 look = eye.localRotation * Vector3.forward;
            Assert.InRange(Mathf.Atan2(look.x, look.z) * Mathf.Rad2Deg, 39.9f, 40.1f);
            Assert.Equal(0, door.localPosition.z, 3);
            l.Desk.OpenShutDoor(true);
            Level.Frames(1);
            Assert.True(l.On("React_HatchOpen"));
            Level.Frames(20);
            // A y of about -0.4226 is the sine of -25 degrees. The eye looks down at the open
            // hatch as far as its pitch limit allows.
            Assert.InRange((eye.localRotation * Vector3.forward).y, -0.43f, -0.42f);
            Assert.InRange(door.localPosition.z, 1.99f, 2f);
        }

        [Fact]
        public void AttackHoldsAgainstASale()
        {
            var l = new Level();
            Level.Frames(1);
            l.Desk.Attack();
            Level.Frames(1);
            l.Desk.SellAndDisplayItemProfits(100, 100);
            Level.Frames(1);
            // The Attack reaction stays up after a later sale, and the Sold reaction does not
            // replace it.
            Assert.Equal(new[] { true, false }, new[] { "React_Attack", "React_Sold" }.Select(l.On));
        }

        [Fact]
        public void HostAnswersAndAClientFollowsIt()
        {
            new Level();
            Plugin.EyeFollows.Value = false;
            Level.Frames(1);
            var got = new List<byte>();
            var client = new CustomMessagingManager(1);
            client.RegisterNamedMessageHandler("zenlebex.gordion.state", (id, r) =>
            {
                // Bytes are read one at a time, so the assertion checks the exact wire layout.
                while (r.Position < r.Length) { r.ReadValueSafe(out byte b); got.Add(b); }
            });
            client.SendNamedMessage("zenlebex.gordion.req", 0, new FastBufferWriter(0, Allocator.Temp, 0));
            // Version 1, style Random, eye off, wall Vault, seed 7, then bonus, Christmas and tree off.
            Assert.Equal(new byte[] { 1, 0, 0, 0, 0, 0, 1, 0, 0, 0, 7, 0, 0, 0, 0, 0, 0 }, got);

            var l = new Level(host: false);
            // By type these fields are a byte, an int, a bool, two ints and three bools. Encoded,
            // that is 1+4+1+4+4+3 = 17 bytes, the same layout as the host's answer above.
            Answer((byte)1, 4, false, 2, 7, false, true, true);
            Assert.Equal((WallStyle.Engine, false, true, true), (Net.Style, Net.EyeFollows, Net.GiantTree, Plugin.Xmas.On));
            Assert.True(l.On("Wall_Engine"));

            new Level(host: false);
            // With the three trailing bools left out, bonus, tree and Christmas all come out false
            // on the client.
            Answer((byte)1, 4, false, 2, 7);
            Assert.Equal((WallStyle.Engine, false, false, false), (Net.Style, Net.Bonus, Net.GiantTree, Plugin.Xmas.On));
        }

        // A host at id 0 answers the client's next request with these fields.
        private static void Answer(params object[] fields)
        {
            var host = new CustomMessagingManager(0);
            host.RegisterNamedMessageHandler("zenlebex.gordion.req", (id, r) =>
            {
                var w = new FastBufferWriter(32, Allocator.Temp, 256);
                // With dynamic dispatch, each field goes to the WriteValueSafe overload for its
                // runtime type, so ints and bools are written at their own widths.
                foreach (dynamic f in fields) w.WriteValueSafe(f);
                host.SendNamedMessage("zenlebex.gordion.state", id, w);
            });
            // Two frames let the client's runner send its request and then handle the reply.
            Level.Frames(2);
        }

        [Fact]
        public void ChristmasNamesTheGiftAndTheBonusPaysFivePercentMore()
        {
            var l = new Level();
            (Plugin.HolidayBonus.Value, Plugin.Xmas.TestDate.Value) = (true, "2026-12-25");
            Level.Frames(2);
            Assert.EndsWith("\nWants for Christmas: " + XmasRules.Want(7) + "\nHoliday bonus: sales pay 5% more", l.Text("BoardText"));
            // The bonus adds 5% to the 600, giving 630. The buying rate itself stays at 0.75.
            Assert.Equal((630, 0.75f), (l.Sale(), l.Round.companyBuyingRate));
            Plugin.Xmas.TestDate.Value = "2026-12-20";
            // Once the test date falls outside the bonus days, a sale pays the plain 600 again.
            Assert.Equal(600, l.Sale());
        }

        [Fact]
        public void GiantTreeStandsOnTheShipsRightInPlaceOfTheRacks()
        {
            var l = new Level();
            (Plugin.GiantTree.Value, Plugin.Xmas.Mode.Value) = (true, HolidayMode.On);
            Level.Frames(1);
            Transform tree = Object.FindObjectsOfType<Transform>().Single(t => t.name == "GiantTree(Clone)");
            // An x above 30 in ship-local space puts the tree on the ship's right.
            Assert.True(l.Round.elevatorTransform.InverseTransformPoint(tree.position).x > 30);
            Assert.Equal(55, tree.localScale.y);
            Assert.False(l.Rack.activeSelf);
            Plugin.Xmas.Mode.Value = HolidayMode.Off;
            Level.Frames(1);
            // Switching Christmas off removes the tree and brings the rack back.
            Assert.True(tree == null && l.Rack.activeSelf);
            // A day-first date string is not taken as a test date. Today returns the real date and
            // reports testing as false.
            Assert.Equal(DateTime.Today, Season.Today("25/12/2026", DateTime.Today, out bool testing));
            Assert.False(testing);
        }
    }
}
