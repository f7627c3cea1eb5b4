/*
 * Declares the nested holder types used by RadioactiveLab. Each class groups the scene objects
 * (transforms, mesh renderers, lights) or UI widgets (images, TextMeshPro labels, buttons, canvas
 * groups) of one visual element, together with its small per-item flags and numbers. Because these
 * are classes, a change made through any reference to an instance is seen by every holder of that
 * reference. StageLight is a struct, so a copy read from an array or list must be written back for
 * changes to stick.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch3.Radioactive
{
    /// <summary>
    /// ৩য় অধ্যায় ► তেজস্ক্রিয়তা-র সচিত্র ব্যাখ্যা।
    /// </summary>
    public partial class RadioactiveLab : MonoBehaviour
    {
        private class BasePair
        {
            public Transform h1, h2;
            public MeshRenderer r1, r2;
            public Vector3 home1, home2, mid;
            public bool hit;
            public int b;
        }

        private class HarmRay
        {
            public Transform t;
            public int target;
            public bool blocked, on;
        }

        private class Ball3
        {
            public Transform root;
            public MeshRenderer body;
            public Transform glow;
            public MeshRenderer glowR;
            public float size;
        }

        private class Traveler
        {
            public Transform t;
            public MeshRenderer r;
            public Vector3[] path;
            public float u, sp;
            public bool loop, onLoop, on;
        }

        private class Neutron
        {
            public Transform t;
            public Vector3 v;
            public bool on;
        }

        /// <summary>
        /// Bundles one button with its fill and stroke images, label and CanvasGroup, plus an int
        /// style value.
        /// </summary>
        private class Pill
        {
            public Button button;
            public Image fill, stroke;
            public TextMeshProUGUI label;
            public CanvasGroup group;
            public int style;
        }

        private class TabCard
        {
            public Image bg, stroke, glow, tagBg;
            public TextMeshProUGUI title, tag, sub, chevron;
        }

        private class PauseButton
        {
            public Image icon;
            public TextMeshProUGUI label;
        }

        private class SwitchRow
        {
            public Image track;
            public RectTransform knob;
            public TextMeshProUGUI state;
        }

        private class Stepper
        {
            public TextMeshProUGUI value;
            /// <summary>
            /// Made from two Pill instances for the minus and plus controls, next to the label that
            /// shows the value.
            /// </summary>
            public Pill minus, plus;
        }

        private class Notation
        {
            public TextMeshProUGUI a, z, sym;
        }

        private class Fact
        {
            public TextMeshProUGUI value;
        }

        /// <summary>
        /// Pairs a Light with two float values. As a struct, it is copied on assignment.
        /// </summary>
        private struct StageLight
        {
            public Light light;
            public float local, strength;
        }
    }
}
