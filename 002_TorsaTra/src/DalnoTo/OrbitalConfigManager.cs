using System.Collections.Generic;
using UnityEngine;

// The electron-drag game's rules: an atom's electrons are dropped one at a time into orbital
// boxes, and a drop counts only in the box the Aufbau order fills next (lowest n+l, then lowest n).
namespace DalnoTo
{
    public class OrbitalConfigManager : MonoBehaviour
    {
        [SerializeField] private List<OrbitalBox> boxes = new List<OrbitalBox>();
        [Tooltip("Electrons of the atom being built")]
        [SerializeField] private int electronCount = 8;

        private readonly Dictionary<OrbitalBox, int> _filled = new Dictionary<OrbitalBox, int>();
        private int _placed;

        public bool HasElectronsLeft => _placed < electronCount;

        private void Start()
        {
            foreach (var box in boxes) if (box != null) box.Refresh(Filled(box));
        }

        /// <summary>
        /// Puts one electron into `box` if it is the box that fills next; otherwise the box flashes
        /// and nothing changes.
        /// </summary>
        public bool TryPlace(OrbitalBox box)
        {
            if (box == null || !HasElectronsLeft) return false;
            if (box != NextBox())
            {
                box.FlashInvalid();
                AudioManager.Error();
                return false;
            }
            _filled[box] = Filled(box) + 1;
            _placed++;
            box.Refresh(_filled[box]);
            AudioManager.Pop();
            return true;
        }

        private OrbitalBox NextBox()
        {
            OrbitalBox next = null;
            foreach (var box in boxes)
            {
                if (box == null || Filled(box) >= box.Capacity) continue;
                if (next == null || box.NPlusL < next.NPlusL || (box.NPlusL == next.NPlusL && box.n < next.n)) next = box;
            }
            return next;
        }

        private int Filled(OrbitalBox box) => _filled.TryGetValue(box, out int n) ? n : 0;
    }
}
