// Stand-in for Mod Menu, another of the maker's mods: it keeps the rows that mods register, so
// that a caller can use one and read the message it returns.
using System;
using System.Collections.Generic;
using BepInEx.Configuration;

namespace ModMenu
{
    public static class MenuApi
    {
        public sealed class Row
        {
            public string Tab, Label;
            public string[] Options;
            public Func<int, string> Use;
        }

        public static readonly List<Row> Rows = new List<Row>();
        private static readonly string[] OffOn = { "Off", "On" };

        public static void Choice(string tab, string label, string[] options, Func<int, string> onPick, bool allClients = false, string onAction = null) =>
            Rows.Add(new Row { Tab = tab, Label = label, Options = options, Use = onPick });

        public static void Toggle(string tab, string label, Func<bool> get, Func<bool, string> onSet, string confirmAction = null) =>
            Rows.Add(new Row { Tab = tab, Label = label, Options = OffOn, Use = i => onSet(i == 1) });

        public static void Setting(string tab, ConfigEntry<bool> entry, string label, bool defaultValue, string description) =>
            Rows.Add(new Row { Tab = tab, Label = label, Options = OffOn, Use = i => { entry.Value = i == 1; return description; } });

        public static string Use(string label, int option) => Rows.Find(r => r.Label == label).Use(option);
    }
}
