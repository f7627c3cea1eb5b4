/*
 * Holds the lab's fixed data and the record types the rest of the partial class works with. A
 * static constructor fills the device key and name arrays and the table of problem tabs once,
 * before the class is first used. Each tab pairs a mode string with its own dictionary of named
 * default values, and the keys in that dictionary differ from mode to mode. The remaining nested
 * classes and structs carry per-object state for scene parts, labels, meters, controls and the
 * running simulation, and AddCtrl appends control definitions to _ctrls.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Scripts.Physics.Chapter11
{
    public partial class EnergyLab : MonoBehaviour
    {
        // The problem table and the switchable devices declare no values: each tab is one of the
        // questions the lab words (by id), with the values those questions name.
        static EnergyLab()
        {
            // DevKeys and DevNames are parallel arrays, so index i names the same device in both;
            // adding, removing or reordering an entry in one without the other pairs keys with the
            // wrong names.
            DevKeys = new[] { "fan", "bulb", "fridge", "iron" };
            DevNames = new[] { "ফ্যান", "বাল্ব", "ফ্রিজ", "ইস্ত্রি" };
            // Tab 116's defaults reuse the four DevKeys as keys, each with an "on_" twin set to 1
            // or 0 (iron starts at 0). The fanN, fanP and bulbN fields are set only on the two
            // "res" tabs, so every other tab leaves them at zero.
            Tabs = new[]
            {
                new Tab { id = "113", mode = "series", title = "শ্রেণিতে যুক্ত বাল্বে প্রবাহ", src = "পাঠ্যবই", dur = 4f,
                    def = new Dictionary<string, double> { { "P", 100 }, { "V", 220 }, { "N", 2 } } },
                new Tab { id = "114", mode = "res", title = "অফিসের বাতির রোধ", src = "পাঠ্যবই", dur = 4f, fanN = 3, fanP = 100, bulbN = 4,
                    def = new Dictionary<string, double> { { "P", 60 }, { "V", 220 } } },
                new Tab { id = "115", mode = "res", title = "তমালের বাসার বাতির রোধ", src = "পাঠ্যবই", dur = 4f, fanN = 3, fanP = 70, bulbN = 5,
                    def = new Dictionary<string, double> { { "P", 60 }, { "V", 220 } } },
                new Tab { id = "116", mode = "cur", title = "ফ্যানের প্রবাহ ও ফিউজ", src = "পাঠ্যবই", dur = 4f,
                    def = new Dictionary<string, double> { { "fan", 80 }, { "bulb", 60 }, { "fridge", 300 }, { "iron", 1000 }, { "F", 5 }, { "V", 220 },
                        { "on_fan", 1 }, { "on_bulb", 1 }, { "on_fridge", 1 }, { "on_iron", 0 } } },
                new Tab { id = "117", mode = "energy", title = "বাতিতে ব্যয়িত বিদ্যুৎ শক্তি", src = "পাঠ্যবই", dur = 4f, single = true,
                    def = new Dictionary<string, double> { { "bN", 5 }, { "bP", 60 }, { "bH", 10 }, { "rate", 5 } } },
                new Tab { id = "118", mode = "energy", title = "এক মাসের বিদ্যুৎ খরচ", src = "পাঠ্যবই", dur = 4f,
                    def = new Dictionary<string, double> { { "fN", 3 }, { "fP", 70 }, { "fH", 8 }, { "bN", 5 }, { "bP", 60 }, { "bH", 6 }, { "D", 30 }, { "rate", 5 } } },
                new Tab { id = "119", mode = "energy", title = "ফ্যান না বাতি: কোনটিতে বেশি শক্তি", src = "পাঠ্যবই", dur = 4f, compare = true,
                    def = new Dictionary<string, double> { { "fN", 3 }, { "fP", 100 }, { "fH", 8 }, { "bN", 4 }, { "bP", 60 }, { "bH", 6 }, { "D", 30 }, { "rate", 5 } } },
            };
        }

        // ========== data ==========

        class Part { public GameObject go; public bool used; }
        /// <summary>
        /// Keeps a material for the dots and a separate one for their halos, with separate matrix
        /// arrays for each.
        /// </summary>
        class Dots
        {
            public Material mat, halo;
            public Vector4[] spots;
            public Matrix4x4[] matrices;
            public Matrix4x4[] haloMatrices;
            public int count;
            public float haloScale;
        }
        class StageLabel
        {
            public RectTransform root;
            public Image box, edge;
            public TextMeshProUGUI text;
            public string raw;
            public bool used;
        }
        /// <summary>
        /// Builds one meter from several parts, plus a ring material of its own.
        /// </summary>
        class Meter
        {
            public Part body, face, ring, needle, ticks, unitText, lowText, highText;
            public Material ringMat;
        }
        class PopAction { public string label; public Action act; public Color color; }
        class Fan3
        {
            public Part canopy, rod, motor, cap;
            public Part[] blades, holders;
            public float angle;
        }
        class Bulb3
        {
            public Part cord, holder, screw, tip, glass, glow, suppA, suppB;
            public Part[] threads, coil;
            public Material glassMat, glowMat, coilMat;
            public Light light;
        }

        /// <summary>
        /// Appends without checking the range, the step or an existing key, so calling it twice
        /// with one key leaves two entries in _ctrls.
        /// </summary>
        private void AddCtrl(string k, string label, float min, float max, float step, string unit)
        { _ctrls.Add(new Ctrl { key = k, label = label, min = min, max = max, step = step, unit = unit }); }
        /// <summary>
        /// The def dictionary holds each tab's starting values by short key; single and compare are
        /// set on only one tab each, 117 and 119.
        /// </summary>
        class Tab
        {
            public string id, mode, title, src;
            public float dur;
            public bool single, compare;
            public int fanN, bulbN;
            public double fanP;
            public Dictionary<string, double> def;
        }
        class Ctrl
        {
            public string key, label, unit;
            public float min, max, step;
        }
        class Row
        {
            public GameObject root;
            public Slider slider;
            public TMP_InputField input;
            public TextMeshProUGUI label, unit;
        }
        class Dev
        {
            public string kind, key, name;
            public bool on, led;
            public double P, I, V;
            public float glow;
            public float x, y, z;
        }
        /// <summary>
        /// Starts with warm at 1, hour at 20 and day at 1. devs is readonly, so the list object
        /// itself is never replaced, while its contents can still be added to or cleared.
        /// </summary>
        class Sim
        {
            public float p, t;
            public double I, Ef, Eb, Rnow, Inow;
            public float warm = 1f, hour = 20f;
            public int day = 1;
            public readonly List<Dev> devs = new List<Dev>();
        }
        /// <summary>
        /// Hit is a struct, so each copy of a hit carries its own kind, key, position and radius.
        /// </summary>
        struct Hit { public string kind, key; public Vector3 pos; public float r; }
        struct LabelLook
        {
            public Color back, border, sub, light;
            public float size, subSize;
            public Vector2 pad;
        }
    }
}
