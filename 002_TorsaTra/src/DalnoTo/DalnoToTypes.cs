/*
 * Chemistry-lesson data types: charge and particle kinds, molecule and element presets and
 * practice pairs edited in the Unity inspector, and a result record for criss-cross formula
 * building.
 */
using System;
using UnityEngine;

namespace DalnoTo
{
    public enum ChargeState { Neutral, Positive, Negative }

    /// <summary>
    /// Holds each stage of a criss-cross derivation but computes nothing itself. It has no
    /// [Serializable] attribute, so Unity won't show it in the inspector. Under the usual
    /// reduction, raw subscripts 2 and 2 with gcd 2 pair with final subscripts 1 and 1.
    /// </summary>
    public struct CrissCrossResult
    {
        public int rawSubscriptA;
        public int rawSubscriptB;
        public int gcd;
        public int finalSubscriptA;
        public int finalSubscriptB;
        public string finalFormula;
    }

    [Serializable]
    public struct FormulaPracticePair
    {
        public string speciesA;
        public string speciesB;
    }

    public enum MoleculeKind
    {
        Water,
        Methane,
        Ammonia,
        HydrogenChloride,
        Hydrogen,
        CarbonDioxide,
    }

    public enum ParticleType { Proton, Neutron, Electron }

    [Serializable]
    public struct StructuralPreset
    {
        public MoleculeKind kind;
        [Tooltip("বাংলা নাম, যেমন 'পানি'")]
        public string displayNameBangla;
        [Tooltip("সাধারণ টেক্সট হিসেবে আণবিক সংকেত, যেমন 'H2O' — ডিজিটগুলো স্বয়ংক্রিয়ভাবে সাবস্ক্রিপ্টে রূপান্তরিত হয়")]
        public string molecularFormulaRaw;
        [Tooltip("বাংলায় পরমাণুর তালিকা, যেমন '১টি অক্সিজেন (O) + ২টি হাইড্রোজেন (H)'")]
        public string atomBreakdownBangla;
    }

    [Serializable]
    public struct ValenceElementPreset
    {
        public int protons;
        public int neutrons;
    }
}

namespace DalnoTo.Diffusion3D
{
    /// <summary>
    /// One row of a diffusion-versus-effusion comparison table. Its TextArea fields show between 1
    /// and 3 lines in the inspector, then scroll.
    /// </summary>
    [Serializable]
    public struct ComparisonRow
    {
        [Tooltip("বৈশিষ্ট্যের নাম (বাম কলাম) — যেমন 'গতি'")]
        public string featureLabel;
        [Tooltip("ব্যাপন কলামের মান")]
        [TextArea(1, 3)]
        public string diffusionValue;
        [Tooltip("নিঃসরণ কলামের মান")]
        [TextArea(1, 3)]
        public string effusionValue;
    }
}
