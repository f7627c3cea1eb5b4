/*
 * Declares the nested data types that ReactionLab's other parts use to hold scene objects, lesson
 * records and UI handles. The only behaviour here is Reactor's Running check and Nd's constructor.
 * The classes wrap Unity objects (Transforms, renderers, TextMeshPro labels) together with motion
 * or timing floats, so several holders can point at one instance and see each other's changes. The
 * structs are copied on assignment, so editing a copy leaves the stored entry unchanged. Mol is
 * the shared hub: WaterMol, DMol and Reactor's lists all hold references to Mol instances rather
 * than owning copies.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch7.Reaction
{
    public partial class ReactionLab : MonoBehaviour
    {
        /// <summary>
        /// Because Mol is a class, m points at the same molecule any other holder sees, so moving
        /// its Transform through this wrapper moves it everywhere.
        /// </summary>
        private class WaterMol
        {
            public Mol m;
            public Vector3 home;
            public Vector3 liq;
            public Vector3 v;
        }

        /// <summary>
        /// This sp is separate storage from Mol.sp, so the two strings can differ unless code keeps
        /// them in step.
        /// </summary>
        private class DMol
        {
            public Mol m;
            public string sp;
            public Vector3 v;
            public float r;
            public bool stat;
            public bool dead;
        }

        private class Spark
        {
            public Transform t;
            public MeshRenderer r;
            public Vector3 v;
            public float life, max, size, drag;
            public Color c;
        }

        private class Piece
        {
            public Transform t;
            public MeshRenderer r;
            public Vector3 v;
            public float life;
            public Color c;
            public Vector3 axis;
            public float spin, phase, sway, max;
            public Vector3 size;
            public bool spark;
            public Quaternion rot;
        }

        /// <summary>
        /// As a struct, an AcidCase taken from an array or list is a full copy, and changes to that
        /// copy are not written back.
        /// </summary>
        private struct AcidCase
        {
            public string n, it, eq;
            public float ph0, step;
        }

        private struct HeatRx
        {
            public string n, note, re, pr;
            public float dh;
            public bool ex;
        }

        private struct RedoxPair
        {
            public string a, b, f;
            public int n, a0, b0;
            public float ra0, ra1, rb0, rb1;
            /// <summary>
            /// Copying a RedoxPair copies only the reference to this array, so every copy shares
            /// the same elements.
            /// </summary>
            public string[] eq;
        }

        private struct OxCase
        {
            public string f, x;
            public int nx, q, ans;
            /// <summary>
            /// The three arrays are shared by reference between copies of an OxCase, just like
            /// RedoxPair.eq.
            /// </summary>
            public string[] ke;
            public int[] ko, kn;
        }

        private struct TyRx
        {
            public int ty;
            public string eq, re, pr, x, ppt;
            public string[] po;
            /// <summary>
            /// These dictionaries are reference fields inside a struct: they start null unless
            /// assigned, and copies of a TyRx share the same dictionary objects.
            /// </summary>
            public Dictionary<string, Color> cre, cpr;
        }

        private struct PptCase
        {
            public string n, eq, pn;
            public Color sol, pc;
        }

        private class Rx
        {
            /// <summary>
            /// lay starts as "swap" and ppt as an empty string, so both read non-null without
            /// setup; cre and cpr start null.
            /// </summary>
            public string re, pr, lay = "swap", ppt = "";
            public Dictionary<string, Color> cre, cpr;
        }

        private class Reactor
        {
            public Transform root;
            public float cx;
            /// <summary>
            /// Starting at -1 keeps a fresh Reactor from counting as Running; any value of zero or
            /// more counts as started.
            /// </summary>
            public float t = -1;
            public bool done, broke;
            public Rx rx;
            /// <summary>
            /// This stays null until a callback is assigned.
            /// </summary>
            public Action onDone;
            /// <summary>
            /// These list references are readonly: they can be cleared or refilled but never
            /// replaced, so anyone holding them keeps seeing the current contents.
            /// </summary>
            public readonly List<Mol> re = new List<Mol>();
            public readonly List<Mol> pr = new List<Mol>();
            public readonly List<Fly> fly = new List<Fly>();
            /// <summary>
            /// For example, t = -1 gives false, and t = 0.3 with done false gives true. Once done
            /// is set, this reads false whatever t holds. The broke flag does not affect the
            /// result.
            /// </summary>
            public bool Running => t >= 0 && !done;
        }

        private class Ball3
        {
            public Transform root, glow;
            public MeshRenderer body, glowR;
            public float size;
        }

        private class Nail
        {
            public NailKind s;
            public Transform g, shaft;
            public readonly List<MeshRenderer> parts = new List<MeshRenderer>();
            public readonly List<Transform> flakes = new List<Transform>();
            public float metal, smooth;
        }

        /// <summary>
        /// Nail.s stores this struct by value, so each Nail keeps its own copy, and later edits to
        /// the source NailKind don't reach nails already made.
        /// </summary>
        private struct NailKind
        {
            public string k, n, x;
            public Color c;
        }

        private class Tablet
        {
            public Transform t;
            public float v;
        }

        private class RTube
        {
            public Vessel v;
            public Transform fill;
            public TextMeshPro gas;
            public int n;
            public bool hot, vin;
            /// <summary>
            /// As in Reactor, these lists are created with the object and can't be swapped out, so
            /// they are never null.
            /// </summary>
            public readonly List<Transform> bub = new List<Transform>();
            public readonly List<Transform> steam = new List<Transform>();
            public readonly List<MeshRenderer> steamR = new List<MeshRenderer>();
            public float rem, made, next;
        }

        private class Ptc
        {
            public Transform t;
            public bool acid;
            public Vector3 v;
            public float cd;
        }

        private class RAtom
        {
            public Transform g;
            public MeshRenderer m;
            public string sym;
            public TextMeshPro on, tag;
        }

        /// <summary>
        /// Copies of a StageLight share the same Light component, so changing it through any copy
        /// affects the scene, while local and strength belong to each copy.
        /// </summary>
        private struct StageLight
        {
            public Light light;
            public float local;
            public float strength;
        }

        private struct LA
        {
            public string e;
            public Vector3 p;
            public int pa;
        }

        private class Shot
        {
            public Ball3 b;
            public Vector3 from;
            public float t;
        }

        private class Meter
        {
            public RectTransform fill;
            public Image fillImg;
            public TextMeshProUGUI value;
        }

        private class Nucleon
        {
            public MeshRenderer r;
            public Vector3 home;
            public bool p, gone;
            public float ph, flash;
        }

        private class Mote
        {
            public Transform t;
            public MeshRenderer r;
            public Vector3 home, amp;
            public float ph, sp, size, a;
            public Color c;
        }

        private class GuideRow
        {
            public GameObject go;
            public Image bg, badge;
            public TextMeshProUGUI num, text;
        }

        /// <summary>
        /// The readonly fields are set only in the constructor. It stores the given array as is,
        /// without copying or a null check, so later writes by the caller to that array's elements
        /// still show through ch.
        /// </summary>
        private class Nd
        {
            public readonly string e;
            public readonly Nd[] ch;

            public Nd(string e, Nd[] ch)
            {
                this.e = e;
                this.ch = ch;
            }
        }

        /// <summary>
        /// Because Nd's fields are readonly, several Sp objects can point at the same Nd, and none
        /// of them can reassign its fields.
        /// </summary>
        private class Sp
        {
            public Nd t;
            public bool bent, pyr, poly;
            public Nd[] parts;
            public Vector3[] offs;
        }

        private class Mol
        {
            public Transform g;
            public string sp;
            public float rad, fy;
            public Vector3 home;
            public bool fall;
            /// <summary>
            /// Like Reactor's lists, atoms is created with the Mol and can only be modified, not
            /// replaced.
            /// </summary>
            public readonly List<MolAtom> atoms = new List<MolAtom>();
        }

        private class MolAtom
        {
            public string e;
            public MeshRenderer r;
            public Color c;
        }

        private class Fly
        {
            public MeshRenderer r;
            public TextMeshPro l;
            public Vector3 from, to;
            public Color c0, c1;
            public float s0, s1;
        }

        private class Ask
        {
            public RectTransform card;
            public TextMeshProUGUI eyebrow, q;
            public List<Pill> opts;
        }

        private class Vessel
        {
            public Transform g;
            public MeshRenderer liquid, top;
            public float r, h;
        }

        private class Flame
        {
            public Transform root, outer, core;
            public MeshRenderer ro, rc;
            public float on, target, size;
        }

        private class Thermo
        {
            public Transform g, merc;
            public TextMeshPro label;
            /// <summary>
            /// A new Thermo reads 25 until something assigns value.
            /// </summary>
            public float value = 25f;
        }

        private class FloatIon
        {
            public string k;
            public MeshRenderer m;
            public TextMeshPro l;
            public Vector3 v;
        }

        private class Flake
        {
            public Transform t;
            public float v;
        }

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
    }
}
