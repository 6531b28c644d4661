using System;
using System.Globalization;
using BepInEx.Configuration;
using Unity.Netcode;

namespace HolidayShared
{
    internal enum HolidayMode { Auto, On, Off }

    /// <summary>
    /// A holiday with its own config section: on by its Mode, Auto meaning while its season holds;
    /// on a client, by the host's value once the host has sent one.
    /// </summary>
    internal class Holiday
    {
        internal readonly string Name;
        internal readonly ConfigEntry<HolidayMode> Mode;
        internal readonly ConfigEntry<string> TestDate;
        private readonly Func<DateTime, bool> _season;
        private bool? _host;

        internal Holiday(ConfigFile config, string name, Func<DateTime, bool> season)
        {
            Name = name;
            _season = season;
            Mode = config.Bind(name, "Mode", HolidayMode.Auto, "Auto: in its season");
            TestDate = config.Bind(name, "TestDate", "", "yyyy-MM-dd to try a date; empty for today");
        }

        internal bool On => _host ?? (Mode.Value == HolidayMode.On
            || Mode.Value == HolidayMode.Auto && _season(Season.Today(TestDate.Value, DateTime.Now, out _)));

        internal void WriteField(FastBufferWriter w) => w.WriteValueSafe(On);

        // An older host sends no field; then the local Mode holds.
        internal void ReadField(FastBufferReader r)
        {
            if (r.Position + 1 <= r.Length) { r.ReadValueSafe(out bool on); _host = on; } else _host = null;
        }
    }

    internal static class Season
    {
        internal static DateTime Today(string testDate, DateTime now, out bool testing)
        {
            testing = DateTime.TryParseExact(testDate, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d);
            return testing ? d : now;
        }
    }

    internal static class HolidayMenu
    {
        private static readonly string[] Modes = { "Auto", "On", "Off" };

        internal static void Register(string tab, Holiday holiday)
        {
            ModMenu.MenuApi.Choice(tab, holiday.Name, Modes, i =>
            {
                holiday.Mode.Value = (HolidayMode)i;
                return holiday.Name + " " + Modes[i] + ": " + (holiday.On ? "on" : "off") + " now, for everyone";
            }, allClients: true);
        }
    }
}
