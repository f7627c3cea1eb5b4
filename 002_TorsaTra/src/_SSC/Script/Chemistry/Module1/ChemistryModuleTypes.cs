/*
 * Inspector-edited lesson and antacid data plus reaction specs for chemistry modules. The
 * [Serializable] structs appear as nested fields in the Unity inspector, while ReactionSpec lacks
 * the attribute and exists only in code.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace _SSC.Script.Chemistry.Module1
{
    public enum AntacidType { MagnesiumHydroxide, AluminumHydroxide, CalciumCarbonate }

    /// <summary>
    /// For example, a position of (0.25, 0.75) places the marker a quarter of the width from the
    /// left and three quarters of the height from the bottom.
    /// </summary>
    [Serializable]
    public struct CalloutLabel
    {
        [Tooltip("ছবির উপর কোথায় বসবে — (0,0) = বাম-নিচ কোণা, (1,1) = ডান-উপর কোণা, (0.5,0.5) = ঠিক মাঝখানে")]
        public Vector2 normalizedPosition;
        [TextArea]
        [Tooltip("লেবেলের লেখা (বাংলা) — যেমন 'বীজ' বা 'সাইট্রিক অ্যাসিড অণু'")]
        public string labelTextBangla;
        [Tooltip("মার্কার থেকে লেবেল টেক্সটটা কোন দিকে, কত পিক্সেল সরে থাকবে — ছবির যে অংশ দেখানো হচ্ছে সেটা যেন লেবেলে ঢাকা না পড়ে")]
        public Vector2 labelOffset;
    }

    [Serializable]
    public struct LessonSlideData
    {
        [TextArea]
        [Tooltip("স্লাইডের শিরোনাম")]
        public string titleBangla;
        [TextArea(2, 6)]
        [Tooltip("বাম পাশের ১ম টেক্সট প্যানেল")]
        public string bodyTextA;
        [TextArea(2, 6)]
        [Tooltip("বাম পাশের ২য় টেক্সট প্যানেল")]
        public string bodyTextB;
        [Tooltip("ডান পাশে দেখানো ছবি")]
        public Sprite image;
        /// <summary>
        /// A default(LessonSlideData) created in code has a null labels list, while Unity
        /// deserialization gives serialized list fields an empty instance.
        /// </summary>
        [Tooltip("ছবির উপর বসানো লেবেলগুলো — যত খুশি যোগ করা যায়, নাও থাকতে পারে")]
        public List<CalloutLabel> labels;
    }

    /// <summary>
    /// Not [Serializable], so Unity won't serialize it, and the products array is null in a default
    /// instance.
    /// </summary>
    public struct ReactionSpec
    {
        public string equationBn;
        public string saltNameBn;
        public MoleculeSpec antacidMolecule;
        public int hclCount;
        public MoleculeSpec[] products;
    }
}

namespace _SSC.Script.Chemistry.Module3
{
    /// <summary>
    /// Endothermic is 0 here but 1 in WellaLio.Chemistry.ReactionType, which puts None first, so
    /// convert between the two enums by name, not by int.
    /// </summary>
    public enum ReactionThermalType { Endothermic, Exothermic }
}

namespace _SSC.Script.Chemistry.StomachModule
{
    [Serializable]
    public struct AntacidOption
    {
        [Tooltip("ইংরেজি নাম, যেমন 'Magnesium Hydroxide'")]
        public string nameEnglish;
        [Tooltip("রাসায়নিক সংকেত (ইউনিকোড সাবস্ক্রিপ্ট সহ), যেমন 'Mg(OH)₂'")]
        public string formula;
        [TextArea(1, 3)]
        [Tooltip("কার্ডে দেখানো ছোট স্ট্রাকচার টেক্সট — একাধিক লাইনের জন্য নতুন লাইনে লেখো, যেমন 'HO - Mg - OH'")]
        public string structureText;
        [Tooltip("অ্যান্টাসিড ট্যাবলেট/আইকনের ছবি — এইটুকুই ম্যানুয়ালি বসাতে হবে")]
        public Sprite pillIcon;
        [Tooltip("বিক্রিয়ার ফলে তৈরি লবণের সংকেত, যেমন 'MgCl₂'")]
        public string saltFormula;
        [Tooltip("এই অ্যান্টাসিড বিক্রিয়া করলে CO₂ গ্যাসও তৈরি হয় কিনা (যেমন CaCO₃, NaHCO₃)")]
        public bool producesGas;
        [TextArea(2, 4)]
        [Tooltip("কার্ডের নিচে দেখানো ব্যাখ্যা")]
        public string reactionDescriptionBangla;
        /// <summary>
        /// Nothing clamps this float, and without a [Range] attribute the inspector accepts any
        /// value.
        /// </summary>
        [Tooltip("এই অ্যান্টাসিড ব্যবহারের পর পাকস্থলীর pH কত হবে (নিরাপদ পাল্লা ৩.৫-৫.৫ এর মধ্যে একটা বাস্তবসম্মত মান)")]
        public float resultingPH;
    }

    [Serializable]
    public struct HarmfulSubstanceInfo
    {
        public string nameEnglish;
        [Tooltip("যেমন '(Acetylsalicylic acid)'")]
        public string subLabelBangla;
        [Tooltip("বাস্তব ২D স্কেলিটাল স্ট্রাকচার ছবি — টেক্সট দিয়ে তৈরি করা যায় না, নিজে বসাতে হবে")]
        public Sprite structureSprite;
    }
}
