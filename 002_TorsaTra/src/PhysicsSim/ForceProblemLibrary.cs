/*
 * Holds a fixed, ordered bank of five force problems, each built from a title string, a Bangla
 * question template with braced placeholders such as {m}, {u}, {v}, {t} and {s} placed next to
 * their units, a SolveMode, and further numeric and boolean arguments for ForceProblem. Callers
 * reach the bank only through Count and At, so a problem's position in the list is its index.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PhysicsSim
{
    /// <summary>
    /// Bangla physics problem bank.
    /// </summary>
    public static class ForceProblemLibrary
    {
        /// <summary>
        /// Built once when the class is first used and exposed read-only; adding or reordering
        /// entries shifts the index that At returns.
        /// </summary>
        static readonly IReadOnlyList<ForceProblem> All = new List<ForceProblem>
        {
            new ForceProblem(
                "cÖhy³ ej Ñ mgq †_‡K",
                "{m} kg ভরের একটি স্থির বস্তুর উপর {t} s যাবৎ কত বল প্রযুক্ত হলে বেগের মান {v} ms<sup>-1</sup> হবে?",
                SolveMode.FromTime,
                10, 0, 30, 5, 75,
                true, true, true, true, false),

            new ForceProblem(
                "evav`vbKvix ej Ñ mgq †_‡K",
                "{m} kg ভরের একটি বস্তু {u} ms<sup>-1</sup> বেগে চলছে বস্তুটির উপর বাধাদানকারী বলের মান কত হলে {t} s পর বেগের মান {v} ms<sup>-1</sup> হবে ।",
                SolveMode.FromTime,
                10, 30, 10, 5, 75,
                true, true, true, true, false),

            new ForceProblem(
                "w¯’ive¯’v †_‡K `~iZ¡ I mgq",
                "{m} kg ভরের একটি স্থির বস্তুর উপর {t} s যাবৎ কত বল প্রযুক্ত হলে বস্তুটি {s} m দূরত্ব অতিক্রম করবে?",
                SolveMode.FromRest,
                10, 0, 30, 5, 75,
                true, false, false, true, true),

            new ForceProblem(
                "cÖhy³ ej Ñ `~iZ¡ †_‡K",
                "{m} ভরের একটি বস্তু {u} ms<sup>-1</sup> বেগে গতিশীল অবস্থায় বল প্রয়োগ করলে {s} m দূরত্ব অতিক্রম করার পর, বেগের মান {v} ms<sup>-1</sup> হলে বস্তুটির উপর কত বল প্রয়োগ করা হয়েছিল ?",
                SolveMode.FromDistance,
                10, 10, 30, 5, 75,
                true, true, true, false, true),

            new ForceProblem(
                "evav`vbKvix ej Ñ `~i‡Z¡ †_‡g hvIqv",
                "{m} kg ভরের বস্তু {u} ms<sup>-1</sup> বেগে গতিশীল অবস্থায় কত বাধাদানকারী বল প্রয়োগ করলে বস্তুটি {s} m  দূরে থামানো যাবে |",
                SolveMode.FromDistance,
                10, 30, 0, 5, 75,
                true, true, true, false, true),
        };

        public static int Count => All.Count;

        /// <summary>
        /// Out-of-range indexes are clamped, not rejected: with five entries, -1 returns the first
        /// problem and 7 returns the last.
        /// </summary>
        public static ForceProblem At(int index) => All[Mathf.Clamp(index, 0, All.Count - 1)];
    }
}
