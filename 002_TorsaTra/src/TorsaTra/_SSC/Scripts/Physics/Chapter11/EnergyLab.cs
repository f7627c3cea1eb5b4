/*
 * Builds a room-sized 3D electricity lab in code and turns the circuit simulation into readable
 * labels. BuildStage creates the meshes, materials and primitive parts under a new stage
 * transform, sets _stageReady, then calls PlaceStage to apply tilt, scale and offset; OnValidate
 * repeats that placement during play. Layout helpers such as W, Shadow and PlaceBulb reposition
 * pooled parts, using _wireCount and _lightsUsed as running counters bounded by array sizes or
 * maxBulbLights. DevLabel, BoardText and HudText read _cur.mode and _sim to produce device, board
 * and HUD text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace TorsaTra._SSC.Scripts.Physics.Chapter11
{
    /// <summary>
    /// অধ্যায় ১১ — বিদ্যুৎ ও আমাদের ঘর (পূর্ণ ল্যাব)।
    /// ঘর, তার, বোর্ড ও যন্ত্রগুলো কোডে তৈরি; ভোল্টেজ (V), প্রবাহ (I), ক্ষমতা (P) ও
    /// শক্তি-মিটারের লেখা সার্কিট সিমুলেশন থেকে আসে।
    /// </summary>
    public partial class EnergyLab : MonoBehaviour
    {
        #region স্টেজ নির্মাণ

        void BuildStage()
        {
            // The stage root is a fresh object. It is parented under a "TargetPoint" found by
            // FindDeep when one exists, and under this component's own transform otherwise.
            _stage = new GameObject("EnergyLab_Auto").transform;
            Transform anchor = FindDeep("TargetPoint");
            // Passing false keeps the local transform, so every local position set later is
            // measured from the anchor rather than from world space.
            _stage.SetParent(anchor ? anchor : transform, false);
            _look = Vector3.up * 1.42f; // দর্শক ছবিতে যেখানে তাকাবে
            _cone = Own(ConeMesh());
            _torus = Own(TorusMesh(0.50f, 0.025f, 48, 8));
            _thinTorus = Own(TorusMesh(0.25f, 0.035f, 32, 8));
            _quad = Own(QuadMesh());
            _radial = RadialTexture();
            _owned.Add(_radial);
            // The profile's y values fall from 0 to -0.386. PlaceBulb puts this mesh at the neck
            // and turns it 180° for upright bulbs, so the glass always sits on the side opposite
            // the holder.
            _glassMesh = Own(LatheMesh("BulbGlassShape", new[] {
                new Vector2(0.058f, 0.000f), new Vector2(0.062f, -0.03f), new Vector2(0.080f, -0.07f), new Vector2(0.120f, -0.12f),
                new Vector2(0.155f, -0.17f), new Vector2(0.170f, -0.22f), new Vector2(0.166f, -0.27f), new Vector2(0.145f, -0.32f),
                new Vector2(0.100f, -0.36f), new Vector2(0.050f, -0.38f), new Vector2(0.000f, -0.386f) }, 28));
            _motorMesh = Own(LatheMesh("FanMotorShape", new[] {
                new Vector2(0.00f, 0.080f), new Vector2(0.07f, 0.075f), new Vector2(0.15f, 0.05f), new Vector2(0.20f, 0.01f),
                new Vector2(0.20f, -0.02f), new Vector2(0.16f, -0.06f), new Vector2(0.08f, -0.09f), new Vector2(0.00f, -0.10f) }, 28));

            _floor = Prim(PrimitiveType.Cube, "Floor", Shiny(new Color32(0x7A, 0x63, 0x4E, 255), 0f, 0.45f));
            Material wood = Shiny(new Color32(0x62, 0x4F, 0x3E, 255), 0f, 0.30f);
            // One primitive is made per slot of the _planks array, and all planks share the single
            // wood material.
            for (int i = 0; i < _planks.Length; i++) _planks[i] = Prim(PrimitiveType.Cube, "Plank" + i, wood);
            Material wallMat = Shiny(new Color32(0xB9, 0xB4, 0xAC, 255), 0f, 0.08f);
            Material trimMat = Shiny(new Color32(0xD6, 0xD2, 0xCB, 255), 0f, 0.35f); // কর্নিস ও দেয়ালের নিম্নাংশ
            _corniceBack = Prim(PrimitiveType.Cube, "CorniceBack", trimMat);
            _corniceLeft = Prim(PrimitiveType.Cube, "CorniceLeft", trimMat);
            // গালিচা
            _rug = Prim(PrimitiveType.Cube, "Rug", Shiny(new Color32(0x4A, 0x4C, 0x52, 255), 0f, 0.05f));
            _rugInner = Prim(PrimitiveType.Cube, "RugInner", Shiny(new Color32(0x6A, 0x6C, 0x72, 255), 0f, 0.05f));
            // সোফা — ভিত্তি, পিঠ, দুই হাতা ও দুই কুশন
            Material sofaMat = Shiny(new Color32(0x5B, 0x60, 0x68, 255), 0f, 0.10f);
            _sofaBase = Prim(PrimitiveType.Cube, "SofaBase", sofaMat);
            _sofaBack = Prim(PrimitiveType.Cube, "SofaBack", sofaMat);
            _sofaArmA = Prim(PrimitiveType.Cube, "SofaArmA", sofaMat);
            _sofaArmB = Prim(PrimitiveType.Cube, "SofaArmB", sofaMat);
            Material cushMat = Shiny(new Color32(0x8E, 0x93, 0x9B, 255), 0f, 0.10f);
            _sofaCushA = Prim(PrimitiveType.Cube, "SofaCushionA", cushMat);
            _sofaCushB = Prim(PrimitiveType.Cube, "SofaCushionB", cushMat);
            // ছবি ও পর্দা
            _artFrame = Prim(PrimitiveType.Cube, "ArtFrame", Shiny(new Color32(0x3A, 0x3D, 0x42, 255), 0.4f, 0.6f));
            _art = Prim(PrimitiveType.Cube, "Art", Shiny(new Color32(0x6F, 0x7C, 0x88, 255), 0f, 0.3f));
            Material curtainMat = Shiny(new Color32(0x9C, 0x97, 0x8E, 255), 0f, 0.05f);
            _curtainA = Prim(PrimitiveType.Cube, "CurtainA", curtainMat);
            _curtainB = Prim(PrimitiveType.Cube, "CurtainB", curtainMat);
            // টবের গাছ
            _pot = Prim(PrimitiveType.Cylinder, "PlantPot", Shiny(new Color32(0xC8, 0xC4, 0xBD, 255), 0.1f, 0.5f));
            _plant = Prim(PrimitiveType.Sphere, "Plant", Shiny(new Color32(0x52, 0x66, 0x56, 255), 0f, 0.2f));
            _backWall = Prim(PrimitiveType.Cube, "BackWall", wallMat);
            _leftWall = Prim(PrimitiveType.Cube, "LeftWall", wallMat);
            // The skirting reuses the cornice material, so both trims always share one colour.
            Material skirt = trimMat;
            _skirtBack = Prim(PrimitiveType.Cube, "SkirtBack", skirt);
            _skirtLeft = Prim(PrimitiveType.Cube, "SkirtLeft", skirt);
            // The sky, sun, lever, fridge LED and plate materials are kept in fields, unlike the
            // local materials. This keeps them reachable after BuildStage returns.
            _skyMat = Unlit(new Color32(0x0B, 0x1A, 0x33, 255));
            _window = Prim(PrimitiveType.Cube, "Window", _skyMat);
            Material whiteTrim = Shiny(new Color32(0xE6, 0xEA, 0xF0, 255), 0.1f, 0.6f);
            for (int i = 0; i < _frame.Length; i++) _frame[i] = Prim(PrimitiveType.Cube, "WindowFrame" + i, whiteTrim);
            _sill = Prim(PrimitiveType.Cube, "WindowSill", whiteTrim);
            _sunMat = Unlit(new Color32(0xFF, 0xE0, 0x8A, 255));
            _sun = Prim(PrimitiveType.Cylinder, "Sun", _sunMat);

            _slab = Prim(PrimitiveType.Cube, "RoofSlab", Shiny(new Color32(0x6B, 0x72, 0x80, 255), 0, 0.1f));
            Material parapet = Shiny(new Color32(0x7B, 0x84, 0x94, 255), 0, 0.15f);
            _parapetA = Prim(PrimitiveType.Cube, "ParapetA", parapet);
            _parapetB = Prim(PrimitiveType.Cube, "ParapetB", parapet);
            Material metal = Shiny(new Color32(0x9A, 0xA5, 0xB4, 255), 0.6f, 0.6f);
            _poleA = Prim(PrimitiveType.Cylinder, "PoleA", metal);
            _poleB = Prim(PrimitiveType.Cylinder, "PoleB", metal);
            _capA = Prim(PrimitiveType.Sphere, "PoleCapA", metal);
            _capB = Prim(PrimitiveType.Sphere, "PoleCapB", metal);
            // তার: ফেজ/লাইভ লাল, নিউট্রাল গাঢ়
            Material redCoil = Shiny(new Color32(0xC8, 0x1E, 0x1E, 255), 0f, 0.55f);
            Material brownCoil = Shiny(new Color32(0x16, 0x16, 0x18, 255), 0f, 0.5f);
            // Live and neutral pools are filled with the same index, bounded by _wires.Length, so
            // _wiresN must have at least as many slots as _wires.
            for (int i = 0; i < _wires.Length; i++)
            {
                _wires[i] = Prim(PrimitiveType.Cylinder, "WireLive" + i, redCoil);
                _wiresN[i] = Prim(PrimitiveType.Cylinder, "WireNeutral" + i, brownCoil);
            }
            _wireL = Prim(PrimitiveType.Cylinder, "LiveRail", redCoil);
            _wireN = Prim(PrimitiveType.Cylinder, "NeutralRail", brownCoil);
            _boardBox = Prim(PrimitiveType.Cube, "Board", Shiny(new Color32(0x1B, 0x2A, 0x41, 255), 0.3f, 0.5f));
            _boardDoor = Prim(PrimitiveType.Cube, "BoardDoor", Shiny(new Color32(0x24, 0x36, 0x52, 255), 0.4f, 0.6f));
            _boardScreen = Prim(PrimitiveType.Cube, "BoardScreen", Glow(new Color32(0x0B, 0x4A, 0x40, 255), 1.2f));
            _boardFuse = Prim(PrimitiveType.Cube, "BoardFuse", Shiny(new Color32(0xE5, 0xE7, 0xEB, 255), 0f, 0.6f));
            _leverMat = NewLit(new Color32(0x10, 0xB9, 0x81, 255), 0.1f, 0.6f);
            _boardLever = Prim(PrimitiveType.Cube, "BoardLever", _leverMat);
            // ফ্যান — ধাতব ব্লেড ও দণ্ড; তামার রং বাল্বের ফিলামেন্টের জন্য
            Material bladeMetal = Shiny(new Color32(0xCB, 0xD5, 0xE1, 255), 0.85f, 0.75f);
            Material coilCopperM = Shiny(new Color32(0xD8, 0xC0, 0x8A, 255), 0.9f, 0.7f);
            Material shaftWhM = Shiny(new Color32(0xF5, 0xF2, 0xEA, 255), 0.05f, 0.55f);
            Material shaftDarkM = Shiny(new Color32(0x2A, 0x2E, 0x36, 255), 0.6f, 0.6f);
            for (int i = 0; i < _fans.Length; i++) _fans[i] = MakeFan(i, bladeMetal, shaftWhM, shaftDarkM);

            Material socketMat = Shiny(new Color32(0x1E, 0x1E, 0x1E, 255), 0.1f, 0.4f);
            // Pooled bulbs are named by their index. The extra "Hero" bulb is built with the same
            // filament and socket materials.
            for (int i = 0; i < _bulbs.Length; i++) _bulbs[i] = MakeBulb(i.ToString(), coilCopperM, socketMat);
            _hero = MakeBulb("Hero", coilCopperM, socketMat);
            _heroStand = Prim(PrimitiveType.Cylinder, "HeroStand", Shiny(new Color32(0x33, 0x41, 0x55, 255), 0.4f, 0.6f));
            _heroSock = Prim(PrimitiveType.Cylinder, "HeroSocket", Shiny(new Color32(0x2A, 0x2A, 0x2E, 255), 0.2f, 0.55f));
            // ফ্রিজ — মূল অংশ, ফ্রিজার, হাতল ও সামনের LED
            Material fridgeMat = Shiny(new Color32(0xE9, 0xEC, 0xEF, 255), 0.3f, 0.75f);
            _fridgeBody = Prim(PrimitiveType.Cube, "Fridge", fridgeMat);
            _fridgeTop = Prim(PrimitiveType.Cube, "FridgeFreezer", Shiny(new Color32(0xF1, 0xF3, 0xF5, 255), 0.3f, 0.8f));
            _fridgeGap = Prim(PrimitiveType.Cube, "FridgeGap", Shiny(new Color32(0x55, 0x5B, 0x66, 255), 0.2f, 0.3f));
            Material handleMat = Shiny(new Color32(0x94, 0xA3, 0xB8, 255), 0.9f, 0.8f);
            _fridgeHandleA = Prim(PrimitiveType.Cube, "FridgeHandleA", handleMat);
            _fridgeHandleB = Prim(PrimitiveType.Cube, "FridgeHandleB", handleMat);
            _fridgeLedMat = Glow(new Color32(0x10, 0xB9, 0x81, 255), 1.5f);
            _fridgeLed = Prim(PrimitiveType.Sphere, "FridgeLed", _fridgeLedMat);
            // ইস্ত্রির টেবিল — চার পায়া
            Material tableMat = Shiny(new Color32(0x8B, 0x5E, 0x3C, 255), 0f, 0.5f);
            _ironTop = Prim(PrimitiveType.Cube, "IronTable", tableMat);
            Material legMat = Shiny(new Color32(0x6B, 0x44, 0x23, 255), 0f, 0.4f);
            // This loop uses a fixed count of 4 rather than the array length, so _ironLegs needs
            // at least four slots.
            for (int i = 0; i < 4; i++) _ironLegs[i] = Prim(PrimitiveType.Cube, "IronLeg" + i, legMat);
            _ironBody = Prim(PrimitiveType.Sphere, "Iron", Shiny(new Color32(0x3B, 0x82, 0xF6, 255), 0.2f, 0.8f));
            // ইস্ত্রির হাতল
            _ironHandle = Prim(PrimitiveType.Cylinder, "IronHandle", Shiny(new Color32(0x1E, 0x29, 0x3B, 255), 0.1f, 0.6f));
            // ইস্ত্রির ধাতব পাত
            _plateMat = NewLit(new Color32(0xB8, 0xC2, 0xCC, 255), 0.9f, 0.85f);
            _ironPlate = Prim(PrimitiveType.Cube, "IronPlate", _plateMat);
            // যন্ত্রের নিচের নরম ছায়া
            Material shadowMat = Sprite(new Color(0f, 0f, 0f, 0.55f), false);
            // Every contact shadow shares the one quad mesh and one translucent material. Shadow()
            // later positions them by index.
            for (int i = 0; i < _shadows.Length; i++) _shadows[i] = MeshPartOf("ContactShadow" + i, _quad, shadowMat);
            // A pool of 220 electron dots is created once, here. The dots share one glow material
            // and one halo.
            _electrons = MakeDots(220, Glow(ElectronGlow, glowStrength), Halo(new Color(0.18f, 0.7f, 1f, 0.22f)), 1.8f);

            // ── ঘরের আলো ও জানালার রোদ
            _roomLight = MakeLight("RoomLight");
            _roomLight.transform.localPosition = L(0f, 2.6f, -0.5f);
            // The room light never casts shadows. Only its position is set here; its range is set
            // in PlaceStage.
            _roomLight.shadows = LightShadows.None;
            _sunLight = MakeLight("WindowSun"); _sunLight.type = LightType.Spot; _sunLight.spotAngle = 70f;
            _sunLight.color = new Color(1f, 0.95f, 0.85f);
            _sunLight.transform.localPosition = L(1.6f, 2.2f, -3.4f); // জানালার কাছে, মেঝের দিকে ঢালু রশ্মি
            _sunLight.transform.localRotation = Quaternion.LookRotation(L(0f, -0.9f, 1f).normalized, Vector3.up);

            // ফ্যান ও বাতির অংশগুলো ছায়া ফেলে না।
            foreach (Fan3 f in _fans)
                NoCast(f.canopy, f.rod, f.motor, f.cap, f.blades[0], f.blades[1], f.blades[2],
                    f.holders[0], f.holders[1], f.holders[2]);
            // The hero bulb is appended to the pooled bulbs, so it gets the same no-shadow
            // treatment on its small parts.
            foreach (Bulb3 b in _bulbs.Concat(new[] { _hero }))
                NoCast(b.cord, b.holder, b.screw, b.tip, b.suppA, b.suppB);

            // The example label's font is only a fallback, used when no world label font was
            // assigned.
            if (!worldLabelFont && exampleLabel) worldLabelFont = exampleLabel.font;
            // The flag is set before the first PlaceStage call, so from then on OnValidate can
            // re-place the stage.
            _stageReady = true;
            PlaceStage();
        }

        // ─────────────────────────────────────────── দৃশ্যের স্তর
        void PlaceStage()
        {
            // Before BuildStage runs there is no stage to move, so the call does nothing.
            if (!_stage) return;
            Quaternion tilt = Quaternion.Euler(stageTilt, 0f, 0f);
            _stage.localRotation = tilt;
            _stage.localScale = Vector3.one * stageScale;
            // The rotated and scaled pivot L(0, 1.5, -0.9) is subtracted, so that room point lands
            // at _look plus stageOffset whatever the tilt and scale. With tilt 0 and scale 1 the
            // position is (0, 1.42, 0) + stageOffset - L(0, 1.5, -0.9).
            _stage.localPosition = _look + stageOffset - tilt * L(0f, 1.5f, -0.9f) * stageScale;
            // Light ranges follow the stage scale. For example, stageScale 0.5 gives the room
            // light a range of 8 and the window sun a range of 4.5.
            if (_roomLight) _roomLight.range = 16f * stageScale;
            if (_sunLight) _sunLight.range = 9f * stageScale;
        }

        /// <summary>
        /// Inspector edits only reposition the stage during play and after BuildStage has finished.
        /// In edit mode nothing happens.
        /// </summary>
        void OnValidate() { if (Application.isPlaying && _stageReady) PlaceStage(); }

        // ─────────────────────────────────────────── তারের লে-আউট
        /// <summary>a থেকে b পর্যন্ত একটি লাইভ তার, পাশে সামান্য সরানো সমান্তরাল নিউট্রাল তার।</summary>
        void W(Vector3 a, Vector3 b)
        {
            // Once every pooled wire is used, further calls are dropped silently.
            if (_wireCount >= _wires.Length) return;
            Vector3 d = b - a;
            // A segment counts as mostly vertical when |dy| beats both |dx| and |dz|; its neutral
            // is then shifted 0.065 along x, and otherwise 0.065 downward. For example, a=(0,0,0)
            // and b=(0,2,0.5) gives an x shift. Ties fall to the downward shift.
            Vector3 off = Mathf.Abs(d.y) > Mathf.Max(Mathf.Abs(d.x), Mathf.Abs(d.z))
                ? new Vector3(0.065f, 0f, 0f) : new Vector3(0f, -0.065f, 0f);
            Seg(_wiresN[_wireCount], a + off, b + off, 0.026f);
            // The post-increment comes after the neutral segment, so the live and neutral wires of
            // one call share an index.
            Seg(_wires[_wireCount++], a, b, 0.026f);
        }
        // ─────────────────────────────────────────── ইলেকট্রন-পথ

        /// <summary>নতুন ইলেকট্রন-পথ যোগ করে এবং পথটির প্রবাহমাত্রা রাখে।</summary>
        List<Vector3> Path(double current)
        {
            // _paths and _pathI are parallel lists. The caller fills the returned list in place,
            // because the list itself is what was stored.
            var p = new List<Vector3>(); _paths.Add(p); _pathI.Add(current); return p;
        }

        // আকাশের রং: দুপুর ১টার কাছে সবচেয়ে উজ্জ্বল, রাতে গাঢ় নীল।
        static Color SkyColor(float hour, out float dayK)
        {
            // The cosine peaks at hour 13 (h = 1) and bottoms at hour 1 (h = -1). dayK is 0
            // whenever h ≤ -0.25 and reaches 1 for h ≥ 0.85. At hour 7, h = cos(-π/2) = 0, so dayK
            // = 0.25/1.1 ≈ 0.23.
            float h = Mathf.Cos((hour - 13f) / 24f * Mathf.PI * 2f);
            dayK = Mathf.Clamp01((h + 0.25f) / 1.1f);
            return new Color(Mathf.Lerp(0.04f, 0.45f, dayK), Mathf.Lerp(0.08f, 0.68f, dayK), Mathf.Lerp(0.18f, 0.92f, dayK));
        }
        static void NoCast(params Part[] parts)
        {
            foreach (Part p in parts)
            {
                // Parts that have no Renderer are skipped.
                var r = p.go.GetComponent<Renderer>();
                if (r) r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
        }

        /// <summary>স্টেজ-স্থানীয় রোটেশন, যা কোনো অংশকে ক্যামেরার দিকে ঘোরায়।</summary>
        Quaternion FacingCamera() { return Quaternion.Inverse(_stage.rotation) * _cam.transform.rotation; }
        /// <summary>
        /// Indexes beyond the shadow pool are ignored. The quad is turned 90° about x to lie flat,
        /// 0.006 above floor level, so w and d scale the floor's x and z extents.
        /// </summary>
        void Shadow(int index, float x, float z, float w, float d)
        {
            if (index >= _shadows.Length) return;
            Transform t = Use(_shadows[index]);
            t.localPosition = L(x, 0.006f, z);
            t.localRotation = Quaternion.Euler(90f, 0f, 0f);
            t.localScale = new Vector3(w, d, 1f);
        }

        /// <summary>একটি বাল্ব বসায়: ঝুলন্ত তার, হোল্ডার, প্যাঁচ, কাচ, ফিলামেন্ট, আভা ও আলো।</summary>
        void PlaceBulb(Bulb3 b, Vector3 neck, bool upright, float scale, float gl, bool led, float cordTop)
        {
            // s flips every offset along the vertical axis. Upright bulbs (s = 1) put the screw
            // and holder below the neck and the filament above it. Hanging bulbs (s = -1) mirror
            // this.
            float s = upright ? 1f : -1f;
            // A cord is drawn only for hanging bulbs, and only when cordTop lies above the
            // holder's top at neck.y + 0.24·scale.
            if (!upright && cordTop > neck.y + 0.24f * scale)
                Seg(b.cord, neck + Vector3.up * (0.24f * scale), new Vector3(neck.x, cordTop, neck.z), 0.012f);
            Seg(b.holder, neck - Vector3.up * (s * 0.13f * scale), neck - Vector3.up * (s * 0.24f * scale), 0.072f * scale);
            Seg(b.screw, neck, neck - Vector3.up * (s * 0.13f * scale), 0.062f * scale);
            // Three thread rings sit at 0.025, 0.065 and 0.105 times scale along the screw, all
            // inside its 0.13·scale length.
            for (int i = 0; i < 3; i++) Ring(b.threads[i], neck - Vector3.up * (s * (0.025f + i * 0.04f) * scale), 0.27f * scale, Quaternion.identity);
            if (!upright) Ball(b.tip, neck - Vector3.up * (s * 0.245f * scale), 0.02f * scale);
            Transform g = Use(b.glass);
            g.localPosition = neck;
            g.localRotation = upright ? Quaternion.Euler(180f, 0f, 0f) : Quaternion.identity;
            g.localScale = Vector3.one * scale;
            Vector3 fil = neck + Vector3.up * (s * 0.20f * scale);     // ফিলামেন্টের অবস্থান
            float fw = 0.055f * scale;                                 // ফিলামেন্টের অর্ধ-প্রস্থ
            // Each support wire runs from 0.6·fw beside the neck out to one filament end at ±fw.
            Seg(b.suppA, neck + Vector3.up * (s * 0.01f * scale) - Vector3.right * fw * 0.6f, fil - Vector3.right * fw, 0.004f * scale);
            Seg(b.suppB, neck + Vector3.up * (s * 0.01f * scale) + Vector3.right * fw * 0.6f, fil + Vector3.right * fw, 0.004f * scale);
            for (int i = 0; i < b.coil.Length; i++)
            {
                // Segment i of n spans the fractions i/n to (i+1)/n across the width -fw to fw.
                // Its height follows sin(x·6π), which makes three full waves of amplitude
                // 0.012·scale.
                float x0 = (float)i / b.coil.Length, x1 = (float)(i + 1) / b.coil.Length;
                Vector3 p0 = fil + new Vector3(-fw + 2 * fw * x0, Mathf.Sin(x0 * Mathf.PI * 6f) * 0.012f * scale, 0f);
                Vector3 p1 = fil + new Vector3(-fw + 2 * fw * x1, Mathf.Sin(x1 * Mathf.PI * 6f) * 0.012f * scale, 0f);
                Seg(b.coil[i], p0, p1, 0.005f * scale);
            }
            // LED bulbs glow cool white and filament bulbs glow warm amber. This colour feeds the
            // coil, glass, halo and light.
            Color warm = led ? new Color(0.88f, 0.95f, 1f) : new Color(1f, 0.74f, 0.32f);
            // At or below gl 0.02 the coil stays grey. Above that it blends toward pale yellow in
            // proportion to gl.
            SetColor(b.coilMat, gl > 0.02f
                ? Color.Lerp(new Color(0.45f, 0.45f, 0.45f), new Color(1f, 0.9f, 0.6f), gl)
                : new Color(0.45f, 0.45f, 0.45f));
            SetEmission(b.coilMat, warm * (4.0f * gl * glowStrength));
            // Glass opacity grows with gl. An LED goes from 0.38 to 0.88 at gl = 1, and a filament
            // bulb from 0.30 to 0.75.
            SetColor(b.glassMat, led ? new Color(0.97f, 0.98f, 1f, 0.38f + 0.5f * gl) : new Color(1f, 0.96f, 0.86f, 0.30f + 0.45f * gl));
            SetEmission(b.glassMat, warm * (1.4f * gl * glowStrength));
            if (gl > 0.02f)
            {
                Transform gw = Use(b.glow);
                gw.localPosition = fil;
                gw.localRotation = FacingCamera();
                // The halo size is 0.7 + 1.3·gl, so gl = 0.5 gives 1.35 times scale.
                gw.localScale = Vector3.one * ((0.7f + 1.3f * gl) * scale);
                SetColor(b.glowMat, new Color(warm.r, warm.g, warm.b, 0.55f * gl));
            }
            // আসল আলো কেবল যথেষ্ট উজ্জ্বল বাল্বে এবং সর্বোচ্চ maxBulbLights সংখ্যা পর্যন্ত জ্বলে।
            bool lit = gl > 0.05f && _lightsUsed < maxBulbLights;
            // _lightsUsed only grows here. Once maxBulbLights bright bulbs have taken a light,
            // later bright bulbs stay unlit even if they glow more.
            if (lit)
            {
                _lightsUsed++;
                b.light.transform.localPosition = fil;
                b.light.color = warm;
                b.light.intensity = bulbLightStrength * gl * scale;
                // The range only grows with bulb scale above about 1.67, where scale·0.6 passes 1.
                b.light.range = 3.2f * stageScale * Mathf.Max(1f, scale * 0.6f);
            }
            // enabled is written only when it changes.
            if (b.light.enabled != lit) b.light.enabled = lit;
        }

        #endregion

        #region তড়িৎ সার্কিট

        string DevLabel(Dev d)
        {
            // Any kind other than fan, bulb or fridge falls through to the last name. Bulbs pick
            // between two names using the led flag.
            string n = d.kind == "fan" ? "ফ্যান" : d.kind == "bulb" ? (d.led ? "LED" : "বাতি") : d.kind == "fridge" ? "ফ্রিজ" : "ইস্ত্রি";
            // Series mode shows only voltage and power, with no name and no off marker.
            if (_cur.mode == "series") return N(d.V, 3) + " V · " + N(d.P, 3) + " W";
            // In current mode a device that is on shows its name, power and current; one that is
            // off shows its name and the off marker.
            if (_cur.mode == "cur") return d.on ? (n + " " + N(d.P, 3) + "W · " + N(d.I, 3) + " A") : (n + " · বন্ধ");
            return n + " " + N(d.P, 3) + " W" + (d.on ? "" : " · বন্ধ");
        }

        string BoardText()
        {
            // The meter value is Ef + Eb with two decimals in the Inv format. The bill multiplies
            // it by the "rate" value, so 3.5 kWh at rate 8 reads 28.
            if (_cur.mode == "energy") return (_sim.Ef + _sim.Eb).ToString("0.00", Inv) + " kWh\nশক্তি মিটার · বিল ≈ " + N((_sim.Ef + _sim.Eb) * Val("rate"), 4) + " টাকা";
            // A blown fuse (_fuseOk false) shows 0 A in place of the simulated current.
            if (_cur.mode == "cur") return (_fuseOk ? N(_sim.I, 3) : "0") + " A\nমোট প্রবাহ · ফিউজ " + N(Val("F"), 4) + " A";
            // In the remaining modes the total power is divided by the supply voltage. For
            // example, 2200 W at 220 V shows 10 A.
            return N(_ptot / Val("V"), 3) + " A\nসব যন্ত্র চালু হলে মোট প্রবাহ";
        }

        string HudText()
        {
            Sim s = _sim;
            // The HUD has text only in energy mode. Callers get null otherwise.
            if (_cur.mode != "energy") return null;
            // The fractional hour becomes minutes, so hour 18.75 gives 18:45.
            int h = Mathf.FloorToInt(s.hour), m = Mathf.FloorToInt((s.hour - h) * 60f);
            // Daytime is from 6:00 up to, but not including, BulbStart.
            bool d = s.hour >= 6f && s.hour < BulbStart;
            // Single-run mode shows elapsed hours. Otherwise the day count is capped at Val("D")
            // and the digits pass through Bn.
            return (_cur.single ? "সময় পেরিয়েছে: " + N(s.t, 3) + " ঘণ্টা"
                : "দিন " + Bn(Math.Min((int)Val("D"), s.day).ToString()) + " · " + Bn(h.ToString("00")) + ":" + Bn(m.ToString("00")) + "" + (d ? " (দিন)" : " (রাত)"))
                + " · মিটার: " + (s.Ef + s.Eb).ToString("0.00", Inv) + " ইউনিট";
        }
        #endregion
    }
}
