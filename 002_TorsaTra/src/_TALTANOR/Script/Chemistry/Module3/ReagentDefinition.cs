/*
 * Holds the Inspector-editable data for one reagent (labels, bottle look, heat behaviour,
 * explanatory texts, spoon limits) and a built-in set of six. ResolveForThisAttempt turns either
 * the fixed heat settings or, for a mystery bottle, a random draw into the two non-serialized
 * Resolved fields describing the current attempt. BuildDefaultSix supplies the starting list in a
 * fixed order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace _TALTANOR.Script.Chemistry.Module3
{
    /// <summary>
    /// একটি বোতলের তাপীয় আচরণ।
    /// </summary>
    public enum ReactionThermalType
    {
        Endothermic,  // তাপ শোষণ — তাপমাত্রা কমে
        Exothermic    // তাপ নির্গত — তাপমাত্রা বাড়ে
    }

    /// <summary>
    /// একটি রাসায়নিক বিকারকের ডেটা।
    /// </summary>
    [System.Serializable]
    public class ReagentDefinition
    {
        [Header("পরিচিতি")]
        [Tooltip("যেমন \"NH4Cl\" — শুধু কোড/লগের জন্য")]
        public string id = "NH4Cl";
        [Tooltip("বোতলের গায়ে লেখা সংকেত, যেমন \"NH4Cl\"")]
        public string formulaLabel = "NH4Cl";
        [Tooltip("বাংলা পূর্ণ নাম, যেমন \"অ্যামোনিয়াম ক্লোরাইড\"")]
        public string nameBn = "অ্যামোনিয়াম ক্লোরাইড";
        public string nameEn = "Ammonium Chloride";

        [Header("বোতলের চেহারা")]
        public Color bottleTint = new Color(0.16f, 0.35f, 0.65f);
        [Tooltip("ঐচ্ছিক — খালি রাখলে শুধু সংকেত টেক্সট দেখাবে")]
        public Sprite bottleIcon;

        [Header("তাপীয় আচরণ")]
        public ReactionThermalType thermalType;
        [Tooltip("প্রতি চামচে তাপমাত্রা কতটা বদলায় (এন্ডোথার্মিক হলে ঋণাত্মক মান দাও, যেমন -5)")]
        public float tempChangePerSpoon = -5f;

        [Header("মিস্ট্রি বোতল (?) — ঐচ্ছিক")]
        [Tooltip("true করলে প্রতিবার নির্বাচনে এলোমেলোভাবে endothermic/exothermic ও মাত্রা ঠিক হবে")]
        public bool randomizeOnSelect;
        /// <summary>
        /// Bounds of the random per-spoon change; the default -8 to 8 can land on either side of
        /// zero.
        /// </summary>
        public float mysteryMinChangePerSpoon = -8f;
        public float mysteryMaxChangePerSpoon = 8f;

        [Header("লক্ষ্য ও ব্যাখ্যা (বাংলা)")]
        [TextArea] public string goalText = "তাপমাত্রা কেন কমে যায় তা আবিষ্কার করো।";
        [TextArea] public string mechanismText = "প্রতিক্রিয়াটি আশেপাশের পরিবেশ থেকে তাপ শোষণ করছে।";
        [TextArea] public string tipsText = "এটি একটি এন্ডোথার্মিক প্রতিক্রিয়া, যেখানে তাপ শোষণ করা হয়।";
        [Tooltip("মিস্ট্রি বোতলের জন্য — ফলাফল আসার পরেই এই লেখা দেখানো হবে")]
        [TextArea] public string mysteryRevealText = "";

        [Header("সীমা")]
        public int gramPerSpoon = 5;
        public int maxSpoons = 3;

        /// <summary>
        /// Not saved with the data; they hold 0 and false until ResolveForThisAttempt runs, and
        /// they are the only fields carrying a mystery bottle's draw.
        /// </summary>
        [System.NonSerialized] public float ResolvedTempChangePerSpoon;
        [System.NonSerialized] public bool ResolvedIsEndothermic;

        /// <summary>
        /// Re-resolves on every call, so each call gives a mystery bottle a fresh draw while a
        /// fixed reagent gets the same values again.
        /// </summary>
        public void ResolveForThisAttempt()
        {
            if (randomizeOnSelect)
            {
                // Unity's float Random.Range includes both ends; a draw of -3.2 gives an
                // endothermic attempt and 4.7 an exothermic one.
                ResolvedTempChangePerSpoon = Random.Range(mysteryMinChangePerSpoon, mysteryMaxChangePerSpoon);
                // A draw of exactly 0 counts as not endothermic, since the test is strictly below
                // zero.
                ResolvedIsEndothermic = ResolvedTempChangePerSpoon < 0f;
                return;
            }

            ResolvedTempChangePerSpoon = tempChangePerSpoon;
            // Here the flag follows thermalType, not the sign of the change, so the two fields
            // must be kept consistent by hand.
            ResolvedIsEndothermic = thermalType == ReactionThermalType.Endothermic;
        }

        /// <summary>
        /// Builds a new list on every call. Order is NH4Cl, NaCl, CaCl2, NaOH, HCl, Mystery, and
        /// ReagentGridUI.Build pairs reagent i with button i, so reordering moves bottles between
        /// buttons.
        /// </summary>
        public static List<ReagentDefinition> BuildDefaultSix()
        {
            var list = new List<ReagentDefinition>();

            // Largest cooling among the fixed entries at -5 per spoon.
            list.Add(new ReagentDefinition
            {
                id = "NH4Cl",
                formulaLabel = "NH4Cl",
                nameBn = "অ্যামোনিয়াম ক্লোরাইড",
                nameEn = "Ammonium Chloride",
                bottleTint = new Color(0.16f, 0.40f, 0.75f),
                thermalType = ReactionThermalType.Endothermic,
                tempChangePerSpoon = -5f,
                randomizeOnSelect = false,
                goalText = "তাপমাত্রা কেন কমে যায় তা আবিষ্কার করো।",
                mechanismText = "প্রতিক্রিয়াটি আশেপাশের পরিবেশ থেকে তাপ শোষণ করছে।",
                tipsText = "এটি একটি এন্ডোথার্মিক প্রতিক্রিয়া, যেখানে তাপ শোষণ করা হয়। এই কারণেই ঠান্ডার প্যাকে (cold pack) এই লবণ ব্যবহার করা হয়।",
                gramPerSpoon = 5, maxSpoons = 3
            });

            // At -0.5 this has the smallest change of the five fixed entries.
            list.Add(new ReagentDefinition
            {
                id = "NaCl",
                formulaLabel = "NaCl",
                nameBn = "সোডিয়াম ক্লোরাইড",
                nameEn = "Sodium Chloride",
                bottleTint = new Color(0.72f, 0.75f, 0.80f),
                thermalType = ReactionThermalType.Endothermic,
                tempChangePerSpoon = -0.5f,
                randomizeOnSelect = false,
                goalText = "সাধারণ লবণ পানিতে মিশলে তাপমাত্রার কী হয় তা লক্ষ্য করো — এটি একটি তুলনা পরীক্ষা।",
                mechanismText = "এই লবণ দ্রবীভূত হওয়ার সময় তাপ প্রায় শোষণও করে না, নির্গতও করে না — তাপমাত্রা প্রায় অপরিবর্তিত থাকে।",
                tipsText = "NaCl-কে \"নিয়ন্ত্রণ\" (control) নমুনা হিসেবে ব্যবহার করো — এটির সাথে NH4Cl বা CaCl2-এর ফলাফল তুলনা করে দেখো তাপীয় পরিবর্তন কতটা ভিন্ন।",
                gramPerSpoon = 5, maxSpoons = 3
            });

            // Largest rise at +9 per spoon; NaOH (+7) and HCl (+4) follow.
            list.Add(new ReagentDefinition
            {
                id = "CaCl2",
                formulaLabel = "CaCl2",
                nameBn = "ক্যালসিয়াম ক্লোরাইড",
                nameEn = "Calcium Chloride",
                bottleTint = new Color(0.85f, 0.40f, 0.15f),
                thermalType = ReactionThermalType.Exothermic,
                tempChangePerSpoon = 9f,
                randomizeOnSelect = false,
                goalText = "তাপমাত্রা কেন বেড়ে যায় তা আবিষ্কার করো।",
                mechanismText = "প্রতিক্রিয়াটি আশেপাশের পরিবেশে তাপ নির্গত করছে।",
                tipsText = "এটি একটি প্রবল এক্সোথার্মিক প্রতিক্রিয়া — বরফ গলানোর (road de-icing) কাজে এই লবণ ব্যবহৃত হয় কারণ এটি তাপ ছাড়ে।",
                gramPerSpoon = 5, maxSpoons = 3
            });

            list.Add(new ReagentDefinition
            {
                id = "NaOH",
                formulaLabel = "NaOH",
                nameBn = "সোডিয়াম হাইড্রক্সাইড",
                nameEn = "Sodium Hydroxide",
                bottleTint = new Color(0.70f, 0.20f, 0.55f),
                thermalType = ReactionThermalType.Exothermic,
                tempChangePerSpoon = 7f,
                randomizeOnSelect = false,
                goalText = "তাপমাত্রা কেন বেড়ে যায় তা আবিষ্কার করো — এবং কেন এই পদার্থ সাবধানে ব্যবহার করা উচিত তা বোঝো।",
                mechanismText = "প্রতিক্রিয়াটি আশেপাশের পরিবেশে তাপ নির্গত করছে।",
                tipsText = "এটি একটি এক্সোথার্মিক প্রতিক্রিয়া এবং এই পদার্থ ক্ষয়কারী (caustic) — বাস্তব ল্যাবে হাতে বা চোখে লাগানো থেকে বিরত থাকতে হয়।",
                gramPerSpoon = 5, maxSpoons = 3
            });

            list.Add(new ReagentDefinition
            {
                id = "HCl",
                formulaLabel = "HCl",
                nameBn = "হাইড্রোক্লোরিক অ্যাসিড",
                nameEn = "Hydrochloric Acid",
                bottleTint = new Color(0.75f, 0.70f, 0.20f),
                thermalType = ReactionThermalType.Exothermic,
                tempChangePerSpoon = 4f,
                randomizeOnSelect = false,
                goalText = "গাঢ় অ্যাসিড পানিতে মেশালে তাপমাত্রার কী পরিবর্তন হয় তা আবিষ্কার করো।",
                mechanismText = "প্রতিক্রিয়াটি আশেপাশের পরিবেশে তাপ নির্গত করছে।",
                tipsText = "গাঢ় HCl পানিতে দ্রবীভূত/মিশ্রিত হওয়া একটি এক্সোথার্মিক প্রক্রিয়া — বাস্তব ল্যাবে সবসময় অ্যাসিডকে পানিতে যোগ করা হয়, পানিকে অ্যাসিডে নয়।",
                gramPerSpoon = 5, maxSpoons = 3
            });

            // thermalType and tempChangePerSpoon have no effect here because randomizeOnSelect is
            // true; each attempt draws from -8 to 8 instead.
            list.Add(new ReagentDefinition
            {
                id = "Mystery",
                formulaLabel = "?",
                nameBn = "অজানা পদার্থ",
                nameEn = "Unknown Substance",
                bottleTint = new Color(0.45f, 0.25f, 0.75f),
                thermalType = ReactionThermalType.Endothermic,
                tempChangePerSpoon = 0f,
                randomizeOnSelect = true,
                mysteryMinChangePerSpoon = -8f,
                mysteryMaxChangePerSpoon = 8f,
                goalText = "অনুমান করো এটি তাপ শোষণ করবে নাকি নির্গত করবে — তারপর পরীক্ষা করে দেখো তুমি ঠিক ছিলে কিনা।",
                mechanismText = "এটি একটি রহস্যময় পদার্থ — প্রতিবার নতুন করে বাছাই করলে এটি ভিন্ন আচরণ করতে পারে।",
                tipsText = "প্রথমে অনুমান করো, তারপর পরীক্ষা করে নিজের অনুমান যাচাই করো — এটিই বিজ্ঞানের পদ্ধতি (scientific method)।",
                mysteryRevealText = "ফলাফল দেখো — তাপমাত্রা কমেছে নাকি বেড়েছে? সেটাই বলে দেয় এই পরীক্ষায় প্রতিক্রিয়াটি এন্ডোথার্মিক ছিল নাকি এক্সোথার্মিক।",
                gramPerSpoon = 5, maxSpoons = 3
            });

            return list;
        }
    }
}
