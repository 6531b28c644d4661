// The host's part: starts as host, builds the Company level as the game would, loads the plug-in
// as the loader does with Mod Menu present, lands at the desk and prints what the wall shows.
using System;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using GameNetcodeStuff;
using ModMenu;
using TMPro;
using Unity.Netcode;
using UnityEngine;

new NetworkManager().StartHost();
var round = new GameObject("StartOfRound").AddComponent<StartOfRound>();
(round.companyBuyingRate, round.randomMapSeed) = (0.75f, 4217);
round.elevatorTransform = new GameObject("HangarShip").transform;
round.allPlayerScripts = new[] { new GameObject("Player").AddComponent<PlayerControllerB>() };
round.allPlayerScripts[0].isPlayerControlled = true;
var time = new GameObject("TimeOfDay").AddComponent<TimeOfDay>();
(time.daysUntilDeadline, time.quotaFulfilled) = (1, 90);
time.currentCompanyMood = new CompanyMood { name = "SilentCalm" };
new GameObject("Rack");

Chainloader.PluginInfos["zenlebex.lethalcompany.modmenu"] = new PluginInfo();
Chainloader.Load(Assembly.Load("GordionOverhaul"));
var desk = new GameObject("DepositItemsDesk").AddComponent<DepositItemsDesk>();
for (int i = 0; i < 8; i++) MonoBehaviour.RunFrame(0.1f);

Transform wall = desk.transform.GetChild(0);
string Text(string name) => wall.Find(name).GetComponent<TMP_Text>().text;
Console.WriteLine("Parts on: " + string.Join(", ", Enumerable.Range(0, wall.childCount).Select(wall.GetChild).Where(p => p.name.Contains('_') && p.gameObject.activeSelf).Select(p => p.name)));
Console.WriteLine("Rate: " + Text("RateText") + ", cells [" + string.Join("][", Enumerable.Range(0, 4).Select(i => Text("RateCell" + i))) + "]");
Console.WriteLine("Board:\n  " + Text("BoardText").Replace("\n", "\n  "));
foreach (MenuApi.Row row in MenuApi.Rows) Console.WriteLine("Mod Menu, " + row.Tab + ": " + row.Label + " [" + string.Join(" | ", row.Options) + "]");
