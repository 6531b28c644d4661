using System.Collections.Generic;
using UnityEngine;

namespace GordionOverhaul
{
    // The giant Christmas tree in the Company yard, which stands in place of the yard's racks.
    internal static class Xmas
    {
        private static GameObject _tree;

        /// <summary>The racks hidden for the tree; a hidden object can't be found again, so they are kept.</summary>
        private static readonly List<GameObject> _racks = new List<GameObject>();

        internal static void Tick()
        {
            // The desk is there only at the Company.
            if (Object.FindObjectOfType<DepositItemsDesk>() == null || !Net.GiantTree || !Plugin.Xmas.On)
            {
                if (_tree != null) Object.Destroy(_tree);
                foreach (GameObject rack in _racks) if (rack != null) rack.SetActive(true);
                _racks.Clear();
                return;
            }

            if (_tree == null)
            {
                _tree = Object.Instantiate(Plugin.Bundle.LoadAsset<GameObject>("GiantTree"), null);
                // The placeholder is 1 m tall.
                _tree.transform.localScale = Vector3.one * 55;
                // The yard's racks are there when it goes up: one search, not one a tick.
                foreach (Transform t in Object.FindObjectsOfType<Transform>())
                    if (t.name.StartsWith("Rack"))
                    {
                        t.gameObject.SetActive(false);
                        _racks.Add(t.gameObject);
                    }
            }
            Transform ship = StartOfRound.Instance.elevatorTransform;
            _tree.transform.position = ship.position + ship.rotation * Vector3.right * 40;
        }
    }
}
