using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Scripts.Physics.Chapter11
{
    public partial class EnergyLab : MonoBehaviour
    {
        // ========== data ==========

        class Part { public GameObject go; public bool used; }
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
        /// Adds one slider description to _ctrls, so the order of calls is the order the controls
        /// are listed in. Each call adds a new entry, so the same key passed twice leaves two
        /// entries.
        /// </summary>
        private void khr(string k, string label, float min, float max, float step, string unit)
        { _ctrls.Add(new Ctrl { key = k, label = label, min = min, max = max, step = step, unit = unit }); }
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
        class Sim
        {
            /// <summary>
            /// Starting values are a warm factor of 1, an hour of 20 and day 1, so a fresh state
            /// always begins from these.
            /// </summary>
            public float p, t;
            public double I, Ef, Eb, Rnow, Inow;
            public float warm = 1f, hour = 20f;
            public int day = 1;
            /// <summary>
            /// The list itself is readonly and created with the state, so it is never null. Devices
            /// are added and removed in place instead of the list being replaced.
            /// </summary>
            public readonly List<Dev> devs = new List<Dev>();
        }
        /// <summary>
        /// Hit is a struct, so each assignment copies it, and changing a copy leaves the stored one
        /// unchanged.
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
