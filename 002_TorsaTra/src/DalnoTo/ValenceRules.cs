using UnityEngine;

namespace DalnoTo
{
    /// <summary>
    /// SSC Chem — যোজনী (valency) লজিক, কোনো MonoBehaviour/prefab/সিন লাগে না:
    /// শেল ফিল (2 / 8 / 8 / 2), যোজনী ইলেকট্রন সংখ্যা এবং যোজনীতা নিয়ম।
    /// </summary>
    public static class ValenceRules
    {
        /// <summary>প্রতিটি শেলে সর্বোচ্চ ইলেকট্রন: 1st=2, 2nd=8, 3rd=8, 4th=2।</summary>
        public static readonly int[] ShellCapacities = { 2, 8, 8, 2 };

        /// <summary>
        /// মোট ইলেকট্রন সংখ্যা থেকে প্রতিটি শেলে কয়টা করে ভরবে — আগের শেল ভরাট হলে তবেই
        /// পরের শেলে যায়; তালিকার বাইরের শেলে সর্বোচ্চ 8।
        /// </summary>
        public static int[] ShellFill(int electronCount)
        {
            // Example: 11 electrons become 2, 8, 1 and 20 become 2, 8, 8, 2; beyond the fourth
            // shell each extra shell holds 8.
            var shells = new System.Collections.Generic.List<int>();
            // Negative counts are treated as zero.
            int remaining = Mathf.Max(0, electronCount);
            int shellIndex = 0;

            while (remaining > 0)
            {
                int cap = shellIndex < ShellCapacities.Length ? ShellCapacities[shellIndex] : 8;
                int take = Mathf.Min(cap, remaining);
                shells.Add(take);
                remaining -= take;
                shellIndex++;
            }

            // Zero electrons still yields one empty shell, so callers can always index the last
            // entry.
            if (shells.Count == 0) shells.Add(0);
            return shells.ToArray();
        }

        /// <summary>0-based যোজনী শেলের ইনডেক্স — 1st শেল=0, 2nd=1, 3rd=2, 4th=3।</summary>
        public static int ValenceShellIndex(int electronCount)
        {
            int[] shells = ShellFill(electronCount);
            // The number of filled shells minus one; 11 electrons give index 2.
            return Mathf.Max(0, shells.Length - 1);
        }

        /// <summary>শেষ (বাইরের) শেলের ইলেকট্রন সংখ্যা।</summary>
        public static int ValenceElectronCount(int electronCount)
        {
            int[] shells = ShellFill(electronCount);
            return shells[shells.Length - 1];
        }

        public static int ValenceShellCapacity(int electronCount)
        {
            int shellIndex = ValenceShellIndex(electronCount);
            // The first shell is complete at 2; any later outer shell is complete at an octet of 8,
            // even though ShellFill stops the fourth shell at 2.
            return shellIndex == 0 ? ShellCapacities[0] : 8;
        }

        public static bool IsFullShell(int electronCount) =>
            ValenceElectronCount(electronCount) == ValenceShellCapacity(electronCount);

        public static int ElectronsNeededToFill(int electronCount) =>
            Mathf.Max(0, ValenceShellCapacity(electronCount) - ValenceElectronCount(electronCount));

        /// <summary>
        /// যোজনী শেলের ইলেকট্রন সংখ্যা সেই শেলের ধারণক্ষমতার অর্ধেক বা কম কিনা —
        /// হ্যাঁ হলে ইলেকট্রন "দিয়ে দেওয়া সহজ", তখন যোজনীতা = যোজনী ইলেকট্রন সংখ্যা।
        /// </summary>
        public static bool EasierToGiveAway(int electronCount)
        {
            int count = ValenceElectronCount(electronCount);
            int cap = ValenceShellCapacity(electronCount);
            // An empty or full outer shell gives false, so Valency handles it through IsFullShell.
            if (count <= 0 || count >= cap) return false;
            return count <= cap / 2; // 1st শেল=2 → {1}; 8-cap শেল → {1, 2, 3, 4}
        }

        /// <summary>
        /// যোজনীতা: শেল পূর্ণ থাকলে 0, "দিয়ে দেওয়া সহজ" হলে যোজনী ইলেকট্রন সংখ্যা,
        /// নইলে শেষ শেল পূর্ণ করতে যত ইলেকট্রন লাগে।
        /// </summary>
        public static int Valency(int electronCount)
        {
            // Examples: 10 gives 0 (full 2, 8), 11 gives 1 (gives away 1), 17 gives 1 (needs 1),
            // 14 gives 4 (4 is half of 8).
            if (IsFullShell(electronCount)) return 0;
            if (EasierToGiveAway(electronCount)) return ValenceElectronCount(electronCount);
            return ElectronsNeededToFill(electronCount);
        }
    }
}
