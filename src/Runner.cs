using GordionOverhaul.Core;
using UnityEngine;

namespace GordionOverhaul
{
    // Ticks the host sync and the Christmas state four times a second.
    internal class Runner : MonoBehaviour
    {
        private float _next;

        private void Update()
        {
            // Unscaled time so the ticks keep their rate while the game's time scale changes.
            if (Time.unscaledTime < _next) return;
            _next = Time.unscaledTime + 0.25f;
            // Each tick has its own catch, so a sync failure does not stop the Christmas tick.
            try { Net.Tick(); }
            catch (System.Exception e) { Plugin.Log.LogWarning("Gordion sync: " + e.Message); }
            try { Xmas.Tick(); }
            catch (System.Exception e) { Plugin.Log.LogWarning("Gordion Christmas: " + e.Message); }
        }
    }
}
