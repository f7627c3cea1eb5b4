/*
 * Builds and runs two bench demonstrations for this lab class: a bleaching stage and a
 * soap-cleaning stage, plus shared helpers for primitive parts, lathed glassware meshes and
 * beaker, thermometer and burner kits. For the bleach demo, the Clear, Build-stage and
 * Build-controls methods fill the `_bl*` fields, and ResetBleach, BleachGo and the pick buttons
 * drive one timer, `_blT`, where -1 means idle. UpdateBleach advances `_blT` by `dt` and derives
 * every visual from it: dirt fading, germs vanishing, falling drops and orbiting oxygen orbs. At
 * 3.5 s it marks the selected cleaner done. BleachUI, BleachBadge and BleachGuide read the same
 * `_blSel`, `_blDone` and `_blT` state to refresh buttons, labels and hints.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace TorsaTra._SSC.Chemistry.Ch12.Life
{
    public partial class LifeLab : MonoBehaviour
    {
        /// <summary>
        /// Turns a radius into the x and z scale (radius 0.42 gives 0.84) and uses height directly
        /// as the y scale on the shared cylinder mesh.
        /// </summary>
        MeshRenderer Cyl(Transform parent, string name, Vector3 pos, float radius, float height, Color c, Color emission = default(Color))
        {
            return Part3D(parent, name, CylMesh, SolidMat, pos, new Vector3(radius * 2f, height, radius * 2f), c, emission);
        }

        /// <summary>
        /// Uniform scale of twice the radius, so radius 0.08 gives a scale of 0.16 on every axis.
        /// </summary>
        MeshRenderer Orb(Transform parent, string name, Vector3 pos, float radius, Color c, Color emission = default(Color))
        {
            return Part3D(parent, name, SphereMesh, SolidMat, pos, Vector3.one * radius * 2f, c, emission);
        }

        // --- Beaker kit --------------------------------------------------------
        Mesh BeakerMesh
        {
            get
            {
                // The profile is handed to Persist as a factory under a fixed key. Points run from
                // the centre of the base out to the wall at 0.5, then flare to a lip at 0.55.
                // Because Beaker scales this mesh by radius*2, the 0.5 wall lands on the requested
                // radius.
                return Persist<Mesh>("mesh_bench_beaker", delegate
                {
                    return Lathe("BenchBeaker", new Vector2[6]
                    {
                        new Vector2(0f, 0f),
                        new Vector2(0.46f, 0f),
                        new Vector2(0.50f, 0.04f),
                        new Vector2(0.50f, 1.0f),
                        new Vector2(0.54f, 1.03f),
                        new Vector2(0.55f, 1.05f)
                    }, 64);
                });
            }
        }

        /// <summary>
        /// The liquid part starts at unit scale at the kit origin. Its real size is set only by the
        /// `k.Level(fill)` call that follows, so that call must stay after `radius` and `height`
        /// are assigned.
        /// </summary>
        LifeLab.BeakerKit Beaker(Transform parent, string name, Vector3 pos, float radius, float height, float fill)
        {
            BeakerKit k = new BeakerKit();
            k.radius = radius;
            k.height = height;
            k.root = Node(name, parent).transform;
            k.root.localPosition = pos;
            k.liquid = Part3D(k.root, "Liquid", CylMesh, LiquidMat, Vector3.zero, Vector3.one, CWater);
            k.glass = Part3D(k.root, "Glass", BeakerMesh, GlassMat, Vector3.zero, new Vector3(radius * 2f, height, radius * 2f), CGlassTint);
            k.Level(fill);
            return k;
        }

        // --- Thermometer kit ---------------------------------------------------
        LifeLab.ThermoKit Thermometer(Transform parent, string name, Vector3 pos, float length, float min, float max)
        {
            // The bulb sits at the kit origin and the tube is centred at length/2, so the tube
            // spans 0 to length above the bulb. The column starts at unit scale until `k.Set(min)`
            // sizes it.
            ThermoKit k = new ThermoKit();
            k.length = length;
            k.min = min;
            k.max = max;
            k.root = Node(name, parent).transform;
            k.root.localPosition = pos;
            // glass tube + bulb
            Part3D(k.root, "Tube", CylMesh, GlassMat, new Vector3(0f, length * 0.5f, 0f), new Vector3(0.13f, length, 0.13f), Hex("e9f2ff", 0.30f));
            Orb(k.root, "Bulb", Vector3.zero, 0.09f, Hex("e03131", 1f), Hex("e03131", 1f) * 0.6f);
            k.columnR = Part3D(k.root, "Column", CylMesh, SolidMat, Vector3.zero, Vector3.one, Hex("e03131", 1f), Hex("e03131", 1f) * 0.5f);
            k.column = k.columnR.transform;
            // tick marks
            for (int i = 0; i <= 4; i++)
            {
                // Tick heights are length*(0.08 + 0.9*i/4). For length 2 this gives 0.16, 0.61,
                // 1.06, 1.51 and 1.96, so the top tick stays just under the tube's end.
                Box(k.root, "Tick " + i, new Vector3(0.09f, length * (0.08f + 0.9f * i / 4f), 0f), new Vector3(0.08f, 0.012f, 0.01f), Hex("dbe4ff", 1f));
            }
            // The label is created with empty text and placed 0.35 above the tube's top. The text
            // is filled in by the Set call at the end.
            k.label = Label(k.root, "", Hex("ffd6e2", 1f), 2.4f, "Temperature Label");
            k.label.transform.localPosition = new Vector3(0f, length + 0.35f, 0f);
            k.Set(min);
            return k;
        }

        // --- Spirit burner (flame cone flicker) --------------------------------
        LifeLab.BurnerKit Burner(Transform parent, string name, Vector3 pos)
        {
            BurnerKit k = new BurnerKit();
            k.root = Node(name, parent).transform;
            k.root.localPosition = pos;
            Cyl(k.root, "Base", new Vector3(0f, 0.06f, 0f), 0.42f, 0.12f, Hex("343a40", 1f));
            Cyl(k.root, "Stem", new Vector3(0f, 0.42f, 0f), 0.10f, 0.62f, Hex("868e96", 1f));
            // The scale and position given here are placeholders. SetBurner overwrites both on
            // every call where the power is above the threshold.
            k.flameR = Part3D(k.root, "Flame", ConeMesh, Unlit("bench_flame", Color.white, true, null, true), new Vector3(0f, 0.95f, 0f), new Vector3(0.22f, 0.5f, 0.22f), Hex("4dabf7", 0.8f));
            k.flame = k.flameR.transform;
            k.glow = Glow(k.root, Hex("ff922b", 0.8f), 1.4f, "Flame Glow");
            k.glow.localPosition = new Vector3(0f, 0.95f, 0f);
            // Calling SetBurner with power 0 hides the flame and glow, so a new burner starts
            // unlit.
            SetBurner(k, 0f);
            return k;
        }

        /// <summary>
        /// Clamps power to 0..1 and treats anything at or below 0.01 as off. Flame height is (0.25
        /// + 0.45*power) times a flicker factor read from Time.time, so the flicker only moves when
        /// this is called again, for example every frame. Worked case: power 1 with flicker 1 gives
        /// h = 0.7, width 0.26 and centre 0.73 + 0.35 = 1.08. The flame's base therefore stays at
        /// 0.73 whatever its height. Colour blends from orange at low power to blue at full power.
        /// </summary>
        void SetBurner(BurnerKit k, float power)
        {
            // Unity's bool conversion also catches a flame object that has been destroyed, not
            // just a null reference.
            if (k == null || !k.flame)
            {
                return;
            }
            k.power = Mathf.Clamp01(power);
            bool on = k.power > 0.01f;
            k.flame.gameObject.SetActive(on);
            k.glow.gameObject.SetActive(on);
            if (!on)
            {
                return;
            }
            // Two sines at different rates keep the flicker from repeating visibly. The factor
            // stays within 0.87 to 1.13.
            float flick = 1f + 0.08f * Mathf.Sin(Time.time * 23f) + 0.05f * Mathf.Sin(Time.time * 37f);
            float h = (0.25f + 0.45f * k.power) * flick;
            k.flame.localScale = new Vector3(0.18f + 0.08f * k.power, h, 0.18f + 0.08f * k.power);
            k.flame.localPosition = new Vector3(0f, 0.73f + h * 0.5f, 0f);
            TintColor(k.flameR, Color.Lerp(Hex("ffa94d", 0.85f), Hex("4dabf7", 0.85f), k.power));
            k.glow.localScale = Vector3.one * (0.8f + 1.1f * k.power);
        }

        Mesh BottleMesh
        {
            get
            {
                return Persist<Mesh>("mesh_bench_bottle", delegate
                {
                    // Profile closes at the top with a zero-radius point at height 1.0, capping
                    // the bottle's mouth. The shoulder narrows from 0.5 to a 0.18 neck between
                    // heights 0.66 and 0.97.
                    return Lathe("BenchBottle", new Vector2[9]
                    {
                        new Vector2(0f, 0f),
                        new Vector2(0.46f, 0f),
                        new Vector2(0.50f, 0.05f),
                        new Vector2(0.50f, 0.66f),
                        new Vector2(0.42f, 0.78f),
                        new Vector2(0.20f, 0.86f),
                        new Vector2(0.18f, 0.97f),
                        new Vector2(0.20f, 1.0f),
                        new Vector2(0f, 1.0f)
                    }, 48);
                });
            }
        }

        Mesh FunnelMesh
        {
            get
            {
                return Persist<Mesh>("mesh_bench_funnel", delegate
                {
                    // With no zero-radius point, this profile leaves the funnel open at both ends:
                    // a 0.07 spout up to 0.45, then a cone widening to 0.52.
                    return Lathe("BenchFunnel", new Vector2[4]
                    {
                        new Vector2(0.07f, 0f),
                        new Vector2(0.07f, 0.45f),
                        new Vector2(0.50f, 1.0f),
                        new Vector2(0.52f, 1.02f)
                    }, 48);
                });
            }
        }

        Mesh FlaskMesh
        {
            get
            {
                return Persist<Mesh>("mesh_bench_flask", delegate
                {
                    // Flat base out to 0.46, a conical body narrowing to 0.17 by 0.78, a straight
                    // neck, then a slight lip of 0.20 at 1.02.
                    return Lathe("BenchFlask", new Vector2[7]
                    {
                        new Vector2(0f, 0f),
                        new Vector2(0.46f, 0f),
                        new Vector2(0.50f, 0.06f),
                        new Vector2(0.20f, 0.72f),
                        new Vector2(0.17f, 0.78f),
                        new Vector2(0.17f, 1.0f),
                        new Vector2(0.20f, 1.02f)
                    }, 48);
                });
            }
        }

        // --- shared stage dressing ---------------------------------------------
        void BenchTop(Transform parent, Vector3 pos, Vector3 size)
        {
            Box(parent, "Bench Top", pos, size, Hex("2b3a67", 1f));
            // The edge strip hangs 0.04 below the top's underside and sits 0.03 inside its front
            // face. With the bleach bench (y -1.7, size 7.4 x 0.16 x 2.2) its centre is at y -1.82
            // and z -1.07.
            Box(parent, "Bench Edge", pos + new Vector3(0f, -size.y * 0.5f - 0.04f, -size.z * 0.5f + 0.03f), new Vector3(size.x, 0.08f, 0.06f), Hex("7fa6ff", 1f), Hex("7fa6ff", 1f) * 0.3f);
        }

        // --- math helpers --------------------------------------------------------
        static float Wave(float t, float speed, float amp, float phase = 0f)
        {
            return amp * Mathf.Sin(t * speed + phase);
        }

        /// <summary>
        /// Splits t at 0.5 into two half-range blends. t = 0.25 gives the midpoint of a and b, and
        /// t = 0.75 the midpoint of b and c. Color.Lerp clamps, so t outside 0..1 returns a or c.
        /// </summary>
        static Color Lerp3(Color a, Color b, Color c, float t)
        {
            if (t < 0.5f)
            {
                return Color.Lerp(a, b, t * 2f);
            }
            return Color.Lerp(b, c, (t - 0.5f) * 2f);
        }

        /// <summary>
        /// Drops every scene and UI reference so the null and destroyed-object checks in BleachUI
        /// and UpdateBleach skip them. Selection, done flags and the timer are left as they are.
        /// </summary>
        void ClearBleachRefs()
        {
            _blRoot = _blPour = null;
            for (int i = 0; i < 3; i++)
            {
                _blScene[i] = null;
            }
            _blDirt.Clear();
            _blGerms.Clear();
            _blOxy.Clear();
            _blDrops.Clear();
            _blTitle = null;
            _blPick = null;
            _blGo = null;
            _blRead = _blMsg = null;
            _blAsk = null;
        }

        /// <summary>Three scenes: ink on a white cloth, germs in a basin and
        /// grease on a window pane; nascent [O] bleaches the dye and kills germs.</summary>
        void BuildBleachStage()
        {
            // The order of adds into `_blDirt` matters: entries 0-4 are the cloth's ink blots and
            // entries 5 onward are the window's grease, and UpdateBleach picks its range by that
            // split.
            _blRoot = Node("Bleach Model", _view, true).transform;
            BenchTop(_blRoot, new Vector3(0f, -1.7f, 0f), new Vector3(7.4f, 0.16f, 2.2f));
            // --- Cloth: ink blots on a hanging white cloth ----------------------
            Transform s0 = Node("Cloth Scene", _blRoot).transform;
            Box(s0, "Post Left", new Vector3(-1.95f, -0.55f, 0.1f), new Vector3(0.1f, 2.3f, 0.1f), Hex("8d5a2b", 1f));
            Box(s0, "Post Right", new Vector3(1.95f, -0.55f, 0.1f), new Vector3(0.1f, 2.3f, 0.1f), Hex("8d5a2b", 1f));
            Box(s0, "Rail", new Vector3(0f, 0.6f, 0.1f), new Vector3(4.1f, 0.08f, 0.08f), Hex("8d5a2b", 1f));
            Box(s0, "White Cloth", new Vector3(0f, -0.35f, 0.05f), new Vector3(3.4f, 1.8f, 0.03f), Hex("f8f9fa", 1f));
            for (int i = 0; i < 5; i++)
            {
                // (i*3)%3 is 0 for every i, so every blot sits at y -0.53. x steps by 0.3 from
                // -0.6 to 0.6, and the radius shrinks from 0.35 down to 0.23.
                Vector3 at = new Vector3(-0.6f + i * 0.3f, -0.35f + ((i * 3) % 3 - 1) * 0.18f, 0.02f);
                MeshRenderer ink = Cyl(s0, "Ink " + (i + 1), at, 0.35f - i * 0.03f, 0.02f, Hex("364fc7", 0.85f));
                // A 90° turn about x lays the thin cylinder flat against the cloth, so it reads as
                // a round blot facing the viewer.
                ink.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
                _blDirt.Add(ink);
            }
            _blScene[0] = s0;
            // --- Basin: germs ---------------------------------------------------
            Transform s1 = Node("Basin Scene", _blRoot).transform;
            Part3D(s1, "Basin", PanMesh, SolidMat, new Vector3(0f, -1.6f, 0f), new Vector3(3.6f, 3.2f, 2.2f), Hex("e9ecef", 1f));
            for (int i = 0; i < 16; i++)
            {
                // Successive germs turn by 2.39 radians, and their distance comes from the
                // fractional part of i*0.37, kept within 0.2 to 1.1. For example, i = 3 gives
                // angle 7.17 and distance 0.2 + 0.9*0.11 = 0.299. z is halved so the spread forms
                // an ellipse inside the basin.
                float a = i * 2.39f;
                float rr = 0.2f + 0.9f * ((i * 0.37f) % 1f);
                MeshRenderer g = Orb(s1, "Germ " + (i + 1), new Vector3(Mathf.Cos(a) * rr, -1.35f, Mathf.Sin(a) * rr * 0.5f), 0.08f, Hex("51cf66", 1f), Hex("51cf66", 1f) * 0.5f);
                _blGerms.Add(g.transform);
            }
            _blScene[1] = s1;
            // --- Window: grease on glass ----------------------------------------
            Transform s2 = Node("Glass Scene", _blRoot).transform;
            Box(s2, "Window Frame", new Vector3(0f, -0.3f, 0.05f), new Vector3(3.4f, 2.6f, 0.08f), Hex("8d5a2b", 1f));
            Part3D(s2, "Window Glass", BoxMesh, GlassMat, new Vector3(0f, -0.3f, 0f), new Vector3(3f, 2.2f, 0.04f), Hex("e7f5ff", 0.25f));
            for (int i = 0; i < 6; i++)
            {
                // Six smears form a 3 x 2 grid: x at -1, 0 and 1, y at 0.2 and -0.7, each a
                // flattened sphere.
                MeshRenderer grease = Part3D(s2, "Grease " + (i + 1), SphereMesh, SolidMat, new Vector3(-1f + (i % 3) * 1f, 0.2f - (i / 3) * 0.9f, -0.05f), new Vector3(0.7f, 0.45f, 0.02f), Hex("a07a40", 0.7f));
                _blDirt.Add(grease);
            }
            _blScene[2] = s2;
            // The pour node stays at the stage origin. Drops are spawned at zero and UpdateBleach
            // places them in this node's local space each frame.
            _blPour = Node("Pour", _blRoot).transform;
            for (int i = 0; i < 16; i++)
            {
                _blDrops.Add(Orb(_blPour, "Drop " + (i + 1), Vector3.zero, 0.05f, Hex("f8f9fa", 0.8f)).transform);
            }
            for (int i = 0; i < 20; i++)
            {
                // Oxygen orbs hang from the stage root rather than from a scene, so UpdateBleach
                // alone controls their visibility.
                _blOxy.Add(Orb(_blRoot, "Nascent O " + (i + 1), Vector3.zero, 0.05f, Hex("ff6b6b", 1f), Hex("ff6b6b", 1f) * 0.6f).transform);
            }
            _blTitle = Label(_blRoot, "", CLabel, 3.4f, "Name Label");
            _blTitle.transform.localPosition = new Vector3(0f, 2f, 0f);
            // `_result3D` is one shared field, so it points at the label of whichever stage was
            // built last.
            _result3D = ResultLabel(_blRoot, 1.65f, 9f);
        }

        void BuildBleachControls(Transform content)
        {
            RectTransform box = VBox(content, 10f, "Bleach Panel");
            Section(box, "পরিষ্কারক বেছে নিন");
            // Picking a cleaner sets `_blT` back to -1. This cancels any run in progress, resets
            // the visuals to their dirty state on the next update, and re-enables the apply
            // button.
            _blPick = PillFlow(box, "Cleaner Buttons", 3, 1, 15f, delegate (int i)
            {
                Done("k_pick");
                _blSel = i;
                _blT = -1f;
                Note(_blMsg, "", 0);
                BleachUI();
            });
            for (int i = 0; i < 3; i++)
            {
                SetPillText(_blPick[i], LifeContent.KCleaner[i]);
            }
            // BleachGo is the only path that starts a run (`_blT` = 0).
            _blGo = MakePill(box, "প্রয়োগ করুন", 0, BleachGo, 17f);
            RectTransform readCard = Card(box, "Reading", CPanelCard, 12f, new RectOffset(12, 12, 10, 12), 6f);
            SectionHeader(readCard, "বিক্রিয়া", "");
            _blRead = InfoText(readCard, "", 16f, CInk, "Values");
            NoteCard(box, out _blMsg);
            _blAsk = MakeAsk(box, "Bleach Ask", LifeContent.KQuiz, null);
            Pause(box);
            // Registered under the current Part, so this panel is filed in whichever slot Part
            // names when it is built.
            _ctrlRoots[Part] = box.gameObject;
        }

        void BuildBleachInfo(Transform content)
        {
            RectTransform box = VBox(content, 12f, "Bleach Info");
            InfoHeader(box, "পরিষ্কার-পরিচ্ছন্নতায় রসায়ন", LifeContent.PartTags[4], "জায়মান অক্সিজেনের কারসাজি");
            RectTransform intro = InfoBlock(box, "Intro");
            InfoText(intro, "অনেক পরিষ্কারক সদ্য তৈরি অস্থায়ী অক্সিজেন পরমাণু বা <b>জায়মান অক্সিজেন [O]</b> (nascent oxygen) তৈরি করে, যা O<sub>2</sub> অণু হওয়ার আগেই রঙিন পদার্থকে বর্ণহীন করে আর জীবাণুকে ধ্বংস করে। এজন্য ব্লিচিং পাউডারকে <b>বিরঞ্জক</b> বলা হয়।", 18f, CInk, "Body");
            PointCards(box, LifeContent.KPoints);
            ExampleCards(box, LifeContent.KExamples);
            _panes[Part] = box.gameObject;
        }

        /// <summary>
        /// Clears the done flags for all three cleaners, returns to the first cleaner and to idle,
        /// then redraws the UI.
        /// </summary>
        void ResetBleach()
        {
            AskReset(_blAsk);
            for (int i = 0; i < 3; i++)
            {
                _blDone[i] = false;
            }
            _blSel = 0;
            _blT = -1f;
            Note(_blMsg, "", 0);
            BleachUI();
        }

        void BleachGo()
        {
            // A run starts only from idle. Further presses are ignored while it runs and after it
            // finishes, until a pick or reset sets `_blT` back to -1.
            if (_blT >= 0f)
            {
                return;
            }
            Done("k_go");
            _blT = 0f;
            BleachUI();
        }

        void BleachUI()
        {
            if (_blPick != null)
            {
                for (int i = 0; i < 3; i++)
                {
                    SetPillOn(_blPick[i], i == _blSel);
                    // The green fill is applied after SetPillOn so that it overrides the plain off
                    // style. The selected pill keeps its on style even if already done.
                    if (_blDone[i] && i != _blSel)
                    {
                        _blPick[i].fill.color = CRight;
                    }
                }
            }
            for (int i = 0; i < 3; i++)
            {
                // Only the scene matching the selection stays active; the check skips scenes that
                // are null or destroyed.
                if (_blScene[i])
                {
                    _blScene[i].gameObject.SetActive(i == _blSel);
                }
            }
            // The button stays disabled once `_blT` is 0 or more, including after the run has
            // finished.
            SetPillDisabled(_blGo, _blT >= 0f);
            SetText(_blRead, "লক্ষ্য: <b>" + LifeContent.KTarget[_blSel] + "</b><br>" + LifeContent.KEq[_blSel]);
            SetLabel(_blTitle, LifeContent.KCleaner[_blSel] + " · " + LifeContent.KTarget[_blSel], CLabel);
            ShowTip(_blT < 0f ? "প্রয়োগ করে দেখুন কী ঘটে।" : (_blSel == 2 ? "গ্লাস ক্লিনার তেল-চর্বি তোলে, কাচের ক্ষতি করে না।" : "লাল বিন্দুগুলো জায়মান অক্সিজেন [O]।"));
            UpdateBadge();
        }

        /// <summary>
        /// The timer advances only while a run is active and `dt` is positive. Everything below is
        /// still recomputed from `_blT` and Time.time on every call, so visuals keep pulsing even
        /// when `dt` is 0.
        /// </summary>
        void UpdateBleach(float dt, float raw)
        {
            float now = Time.time;
            if (_blT >= 0f && dt > 0f)
            {
                float before = _blT;
                _blT += dt;
                // Comparing the value before and after the step fires this block exactly once per
                // run, on the frame the timer crosses 3.5 s, even when a large `dt` jumps past it.
                if (before < 3.5f && _blT >= 3.5f)
                {
                    // Only a cleaner's first completion can trigger the celebration. A repeat run
                    // still shows the note and flash below.
                    if (!_blDone[_blSel])
                    {
                        _blDone[_blSel] = true;
                        bool all = true;
                        foreach (bool d in _blDone)
                        {
                            all &= d;
                        }
                        if (all)
                        {
                            Celebrate(Vector3.zero);
                        }
                    }
                    Note(_blMsg, "<b>পরিষ্কার!</b> " + LifeContent.KWhy[_blSel], 1);
                    ShowFlash(_blSel == 1 ? "জীবাণু ধ্বংস!" : "দাগ দূর হলো!", _blSel == 2 ? "NH<sub>4</sub>OH + আইসোপ্রোপাইল অ্যালকোহল" : "রঙিন পদার্থ + [O] → বর্ণহীন", 2.4f);
                    BleachUI();
                }
            }
            // Progress stays 0 for the first 0.8 s, then ramps to 1 by 3.3 s, finishing before the
            // 3.5 s completion mark. For example, `_blT` = 2.05 gives (2.05 - 0.8)/2.5 = 0.5.
            float prog = _blT < 0f ? 0f : Mathf.Clamp01((_blT - 0.8f) / 2.5f);
            // Cloth uses dirt entries 0-4. Every other selection uses entries 5 to the end, so the
            // basin also fades the grease, whose scene is inactive at that point.
            int from = _blSel == 0 ? 0 : 5;
            int to = _blSel == 0 ? 5 : _blDirt.Count;
            for (int i = from; i < to; i++)
            {
                MeshRenderer mr = _blDirt[i];
                if (!mr)
                {
                    continue;
                }
                Color c = _blSel == 0 ? Hex("364fc7", 0.85f) : Hex("a07a40", 0.7f);
                // Only alpha falls with progress, down to 0. The smear is hidden at 0.98 or above
                // and restored with full colour once `_blT` returns to -1.
                Tint(mr, new Color(c.r, c.g, c.b, c.a * (1f - prog)), Color.black);
                mr.gameObject.SetActive(prog < 0.98f);
            }
            for (int i = 0; i < _blGerms.Count; i++)
            {
                Transform g = _blGerms[i];
                if (!g)
                {
                    continue;
                }
                // Germ i vanishes once progress passes i/16. Germ 0 goes as soon as progress is
                // above 0, and germ 15 only after 0.9375. The pulse rescales around 0.16, the size
                // Orb first gave each germ.
                bool gone = _blSel == 1 && prog > (float)i / _blGerms.Count;
                g.gameObject.SetActive(!gone);
                g.localScale = Vector3.one * 0.16f * (1f + 0.15f * Mathf.Sin(now * 4f + i));
            }
            // Drops show only during the first 1.2 s of a run.
            bool fall = _blT >= 0f && _blT < 1.2f;
            for (int i = 0; i < _blDrops.Count; i++)
            {
                Transform d = _blDrops[i];
                if (!d)
                {
                    continue;
                }
                d.gameObject.SetActive(fall);
                if (fall)
                {
                    // Each drop cycles from 0 to 1 at 1.6 cycles per second, offset by i/16 so the
                    // drops are staggered. ox falls in -0.6..0.6; for example, i = 1 gives (37 % 9
                    // - 4)*0.15 = -0.45.
                    float t = ((_blT * 1.6f + (float)i / _blDrops.Count) % 1f);
                    float ox = ((i * 37) % 9 - 4) * 0.15f;
                    // Three paths: a short diagonal spray toward the window, a drip down the
                    // cloth, and a longer fall into the basin with an extra z spread.
                    d.localPosition = _blSel == 2
                        ? new Vector3(1.6f - t * 0.4f, 0.5f - t * 0.3f, -0.4f + ox * 0.1f)
                        : _blSel == 0
                            ? new Vector3(ox * 1.5f, 0.9f - t * 1.4f, -0.12f)
                            : new Vector3(ox, 1.2f - t * 2.6f, ((i * 13) % 5 - 2) * 0.1f);
                }
            }
            for (int i = 0; i < _blOxy.Count; i++)
            {
                Transform o = _blOxy[i];
                if (!o)
                {
                    continue;
                }
                // Oxygen shows only for cloth and basin, from 0.6 s to 3.8 s, which runs slightly
                // past the 3.5 s completion.
                bool show = _blSel < 2 && _blT > 0.6f && _blT < 3.8f;
                o.gameObject.SetActive(show);
                if (show)
                {
                    // Orbs circle at 2 radians per second using the same angle and radius scheme
                    // as the germs. They bob off the cloth toward the viewer or up from the basin
                    // floor.
                    float a = i * 2.39f + now * 2f;
                    float rr = 0.3f + 0.8f * ((i * 0.37f) % 1f);
                    o.localPosition = _blSel == 0
                        ? new Vector3(Mathf.Cos(a) * rr, -0.35f + Mathf.Sin(a) * rr * 0.6f, -0.08f - Mathf.Abs(Mathf.Sin(now * 5f + i)) * 0.15f)
                        : new Vector3(Mathf.Cos(a) * rr, -1.25f + Mathf.Abs(Mathf.Sin(now * 5f + i)) * 0.15f, Mathf.Sin(a) * rr * 0.5f);
                }
            }
        }

        string BleachBadge()
        {
            // Counts the completed cleaners out of three for the badge text, alongside the current
            // cleaner's name.
            int n = 0;
            foreach (bool d in _blDone)
            {
                if (d)
                {
                    n++;
                }
            }
            return LifeContent.KCleaner[_blSel] + " · " + LifeContent.Bn(n) + "/৩";
        }

        /// <summary>
        /// Hint priority: before a run, point at the apply button, with a different key once `k_go`
        /// has already been recorded. After 3.5 s, point at the first cleaner not yet done, then
        /// defer to the quiz. While a run is under 3.5 s, and in any case left over, no hint is
        /// shown.
        /// </summary>
        void BleachGuide()
        {
            if (_blT < 0f)
            {
                Hint(_gDone.Contains("k_go") ? "k_go2*" : "k_go", new[] { _blGo });
                return;
            }
            if (_blT >= 3.5f)
            {
                int next = -1;
                for (int i = 0; i < 3; i++)
                {
                    if (!_blDone[i])
                    {
                        next = i;
                        break;
                    }
                }
                if (next >= 0)
                {
                    Hint("k_next*", new[] { _blPick[next] });
                    return;
                }
                if (AskGuide(_blAsk))
                {
                    return;
                }
            }
            Hint("none", null);
        }

        bool ClFails
        {
            get
            {
                // True only for agent 0 combined with water 1.
                return _clA == 0 && _clW == 1;
            }
        }

        /// <summary>
        /// Same role as ClearBleachRefs for the cleaning stage: it nulls the scene and UI
        /// references and empties the lists.
        /// </summary>
        void ClearCleanRefs()
        {
            _clRoot = _clOil = _clCloth = _clFoam = null;
            _clMol.Clear();
            _clScum.Clear();
            _clOilR = null;
            _clTitle = null;
            _clAgent = _clWater = null;
            _clAdd = _clRub = null;
            _clLather = _clClean = null;
            _clMsg = null;
            _clAsk = null;
        }

        void BuildCleanStage()
        {
            _clRoot = Node("Cleaning Model", _view, true).transform;
            Part3D(_clRoot, "Water Tank", BoxMesh, GlassMat, new Vector3(0f, -0.2f, 0f), new Vector3(6f, 3f, 1.2f), Hex("a5d8ff", 0.18f));
            _clCloth = Box(_clRoot, "Cloth", new Vector3(0f, -1.35f, 0f), new Vector3(4.6f, 0.14f, 0.9f), Hex("4263eb", 1f)).transform;
            // ClOilAt supplies the stain's starting position; the stain and cloth are kept as
            // transforms for later movement.
            _clOilR = Part3D(_clRoot, "Oil Stain", SphereMesh, SolidMat, ClOilAt, new Vector3(1.4f, 0.45f, 0.6f), Hex("fab005", 1f), Hex("fab005", 1f) * 0.15f);
            _clOil = _clOilR.transform;
            for (int i = 0; i < ClSoap; i++)
            {
                Transform m = Node("Soap Ion " + (i + 1), _clRoot).transform;
                // The tail is 0.6 tall and centred on the node, spanning -0.3 to 0.3, so the head
                // at 0.32 sits just above its top.
                Orb(m, "Head", new Vector3(0f, 0.32f, 0f), 0.09f, Hex("ff6b6b", 1f), Hex("ff6b6b", 1f) * 0.4f); // charged head
                Cyl(m, "Tail", new Vector3(0f, 0f, 0f), 0.025f, 0.6f, Hex("ced4da", 1f)); // long hydrophobic tail
                // Homes are random on each build, so layouts differ between builds. Each ion's
                // current position `p` starts at its home, and `ph` is a random phase between 0
                // and 6.
                Vector3 home = new Vector3(Random.Range(-2.6f, 2.6f), Random.Range(0.3f, 1.1f), Random.Range(-0.3f, 0.3f));
                _clMol.Add(new Surf { t = m, home = home, p = home, ph = Random.value * 6f });
            }
            for (int i = 0; i < 12; i++)
            {
                _clScum.Add(Box(_clRoot, "Scum " + (i + 1), Vector3.zero, new Vector3(0.18f, 0.05f, 0.12f), Hex("868e96", 1f)).transform);
            }
            Transform foam = Node("Lather", _clRoot).transform;
            for (int i = 0; i < 20; i++)
            {
                // The foam row runs x from -2.6 in 0.27 steps to 2.53, with heights cycling 0,
                // 0.08 and 0.16. (i*3)%3 is always 0, so every bubble sits at z -0.25.
                Orb(foam, "Foam " + (i + 1), new Vector3(-2.6f + i * 0.27f, ((i * 7) % 3) * 0.08f, ((i * 3) % 3 - 1) * 0.25f), 0.12f, Hex("f8f9fa", 0.85f));
            }
            // The whole lather group is lifted to 1.3, above the tank's water.
            foam.localPosition = new Vector3(0f, 1.3f, 0f);
            _clFoam = foam;
            Tag3D(_clRoot, "চার্জযুক্ত মাথা: পানি আকর্ষী", new Vector3(-2.2f, 1.75f, -0.7f), Hex("ffa8a8", 1f), 1.5f, "Head Key");
            Tag3D(_clRoot, "লম্বা লেজ: তেল আকর্ষী", new Vector3(2.2f, 1.75f, -0.7f), Hex("dee2e6", 1f), 1.5f, "Tail Key");
            _clTitle = Label(_clRoot, "", CLabel, 3.4f, "Name Label");
            _clTitle.transform.localPosition = new Vector3(0f, 2.3f, 0f);
            _result3D = ResultLabel(_clRoot, 1.95f, 9f);
        }

        void BuildCleanControls(Transform content)
        {
            RectTransform box = VBox(content, 10f, "Clean Panel");
            Section(box, "পরিষ্কারক");
            // Changing the agent or the water records the step and calls CleanRestart, so any
            // change starts the demo over.
            _clAgent = PillFlow(box, "Agent Buttons", 2, 1, 16f, delegate (int i)
            {
                Done("c_agent");
                _clA = i;
                CleanRestart();
            });
            for (int i = 0; i < 2; i++)
            {
                SetPillText(_clAgent[i], LifeContent.CCleaner[i]);
            }
            Section(box, "পানি");
            _clWater = PillFlow(box, "Water Buttons", 2, 1, 15f, delegate (int i)
            {
                Done("c_water");
                _clW = i;
                CleanRestart();
            });
            for (int i = 0; i < 2; i++)
            {
                SetPillText(_clWater[i], LifeContent.CWater[i]);
            }
            RectTransform row = HBox(box, 8f, TextAnchor.MiddleLeft, "Clean Actions");
            // The add and rub actions sit side by side in one row, separate from the choice
            // buttons above.
            _clAdd = MakePill(row, "পানিতে মেশান", 0, CleanAdd, 16f);
            _clRub = MakePill(row, "ঘষুন", 0, CleanRub, 16f);
            RectTransform meterCard = Card(box, "Meters", CPanelCard, 12f, new RectOffset(12, 12, 10, 12), 8f);
            _clLather = MakeMeter(meterCard, "ফেনা", Hex("e7f5ff", 1f));
            _clClean = MakeMeter(meterCard, "কাপড় পরিষ্কার", Hex("69db7c", 1f));
            NoteCard(box, out _clMsg);
            _clAsk = MakeAsk(box, "Clean Ask", LifeContent.CQuiz, null);
            Pause(box);
            _ctrlRoots[Part] = box.gameObject;
        }
    }
}
