/*
 * Shared localized text for keys used across modules: units, notebook section labels, UI verbs,
 * feedback messages and reusable step prompts, grouped by key prefix. Install runs automatically
 * before the first scene loads and registers the table with ChemLoc, so these keys resolve through
 * ChemLoc.T before any LabModule enables and writes prompts or headers.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Ixlatia.ChemSpeedrun.Localization
{
    public static class CoreStrings
    {
        /// <summary>
        /// The field is readonly, but the dictionary itself stays mutable. The p. entries are
        /// generic prompts that can serve as a LabStep PromptKey, which LabModule translates
        /// through ChemLoc.T.
        /// </summary>
        public static readonly Dictionary<string, string> Table = new Dictionary<string, string>
        {
            // units
            { "unit.g", "গ্রাম" }, { "unit.mg", "মিলিগ্রাম" }, { "unit.kg", "কিলোগ্রাম" },
            { "unit.l", "লিটার" },  { "unit.ml", "মিলিলিটার" },
            { "unit.mol", "মোল" }, { "unit.gpermol", "গ্রাম/মোল" },
            { "unit.atm", "অ্যাটম" }, { "unit.celsius", "°সে" }, { "unit.molar", "মোলার" },
            { "unit.atoms", "পরমাণু" }, { "unit.molecules", "অণু" }, { "unit.particles", "কণা" },
            { "unit.items", "টি" },

            // notebook chrome
            { "nb.title", "ল্যাব নোটবুক" },
            { "nb.objective", "উদ্দেশ্য" }, { "nb.observation", "পর্যবেক্ষণ" },
            { "nb.data", "প্রাপ্ত তথ্য" }, { "nb.calc", "হিসাব" },
            { "nb.result", "ফলাফল" }, { "nb.conclusion", "সিদ্ধান্ত" },
            { "nb.step", "ধাপ" }, { "nb.reference", "পাঠ্যবই সূত্র" },

            // ui verbs
            { "ui.next", "পরবর্তী" }, { "ui.back", "পূর্ববর্তী" }, { "ui.reset", "আবার শুরু" },
            { "ui.check", "যাচাই করো" }, { "ui.continue", "চালিয়ে যাও" }, { "ui.finish", "শেষ করো" },
            { "ui.skip", "এড়িয়ে যাও" }, { "ui.tare", "টেয়ার" }, { "ui.pour", "ঢালো" },
            { "ui.heat", "উত্তপ্ত করো" }, { "ui.react", "বিক্রিয়া ঘটাও" }, { "ui.analyze", "বিশ্লেষণ করো" },
            { "ui.weigh", "ওজন নাও" },

            // feedback
            { "fb.correct", "ঠিক হয়েছে।" }, { "fb.wrong", "হয়নি — আবার ভাবো।" },
            { "fb.tryagain", "আরেকবার চেষ্টা করো।" }, { "fb.close", "প্রায় ঠিক — মানটি আরেকবার দেখো।" },
            { "fb.locked", "আগের ধাপটি শেষ করো।" }, { "fb.done", "মডিউল সম্পন্ন।" },

            // step prompts library (reusable instructions)
            { "p.observe", "পর্যবেক্ষণ করো।" },
            { "p.drag", "টেনে এনে সঠিক জায়গায় রাখো।" },
            { "p.input", "মান লিখে যাচাই করো।" },
            { "p.select", "সঠিক উত্তরটি বেছে নাও।" },
        };

        /// <summary>
        /// BeforeSceneLoad runs after assemblies load and before the first scene's Awake calls.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        public static void Install() { ChemLoc.Register(Table, false); }
    }
}
