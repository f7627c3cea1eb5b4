/*
 * Builds the lab's UI widgets and 3D apparatus and holds the setters that later update them.
 * MakeAsk, Modes and Choices each return pill lists; ShowAsk, MarkModes and MarkChoice then fill
 * or highlight those pills by index. The beaker and test-tube meshes and the glass and water
 * materials are fetched through Persist under fixed keys. MakeBeaker, MakeTube, MakeFlame and
 * MakeThermo return state objects that SetLevel, StepFlame and SetThermo rescale and recolour.
 * BuildUI creates the canvas, safe area and model area, then the overlay, input and side panels;
 * layout settings are written only when _fresh is set.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TorsaTra._SSC.Chemistry;

namespace TorsaTra._SSC.Chemistry.Ch8.EnergyUse
{
    public partial class EnergyUseLab
    {
        // ------------------------------------------------------------------ Ask (predict, then compare)
        Ask MakeAsk(Transform parent, string objName, int count, Action<int> pick)
        {
            var card = Card(parent, objName, CAccentSoft, 12, new RectOffset(12, 12, 10, 12), 8f);
            var eye  = Txt(card, "আগে অনুমান করুন", 15, CGold, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Eyebrow");
            if (_fresh) eye.lineSpacing = 0f;
            var q    = InfoText(card, "", 17, CInk, "Question");
            // The card gets count pills with no text; ShowAsk fills in their labels later.
            return new Ask { card = card, eyebrow = eye, q = q,
                opts = PillFlow(card, "Options", count, 1, 17f, pick) };
        }

        void ShowAsk(Ask a, string eyebrow, string q, string[] opts, int right, int picked)
        {
            if (a == null) return;
            // A null or empty question hides the whole card, although its texts are still updated.
            a.card.gameObject.SetActive(!string.IsNullOrEmpty(q));
            SetText(a.eyebrow, eyebrow);
            SetText(a.q, q);
            // Null options count as zero, which hides every pill. The loop runs over the pills, so
            // extra options are ignored. With 5 pills and 3 options, pills 0 to 2 are shown and
            // pills 3 and 4 are hidden.
            int n = opts == null ? 0 : opts.Length;
            for (int i = 0; i < a.opts.Count; i++)
            {
                bool on = i < n;
                a.opts[i].button.gameObject.SetActive(on);
                if (on) SetPillText(a.opts[i], opts[i]);
            }
            // The reveal flag is picked >= 0, so the right answer is marked only after a pick; -1
            // means no answer yet.
            MarkPills(a.opts, picked >= 0, right, picked);

            var rim = a.card.Find("Stroke");
            // The rim stays a faded accent while the question waits for an answer and turns CRim
            // after a pick; this step is skipped if the card has no Stroke child.
            if (rim) rim.GetComponent<Image>().color = picked >= 0 ? CRim : Fade(CAccent, 0.8f);
        }

        // ------------------------------------------------------------------ Mode picker
        List<Pill> Modes(Transform parent, string[] names, Action<int> pick)
        {
            Section(parent, "কী দেখবেন");
            var row = ModeRow(parent);
            var list = new List<Pill>();
            for (int i = 0; i < names.Length; i++)
            {
                // Each lambda gets its own copy of the index. Capturing i directly would make
                // every card report names.Length.
                int idx = i;
                list.Add(ModeCard(row, names[i], -1, () => pick(idx)));
            }
            return list;
        }

        static void MarkModes(List<Pill> l, int m)
        {
            if (l == null) return;
            // Only the pill at index m is switched on. An out-of-range m, such as -1, turns all of
            // them off.
            for (int i = 0; i < l.Count; i++) SetPillOn(l[i], i == m);
        }

        // ------------------------------------------------------------------ One-of choice (real/hypo)
        List<Pill> Choices(Transform parent, string title, string[] names, float size, Action<int> pick, out RectTransform box)
        {
            box = VBox(parent, 8, "Choices");
            Section(box, title);
            // PillFlow makes exactly names.Length pills, so the text loop below can index them
            // directly. The box out-parameter lets the caller show or hide the whole group.
            var l = PillFlow(box, "Choice Buttons", names.Length, 1, size, pick);
            for (int i = 0; i < names.Length; i++) SetPillText(l[i], names[i]);
            return l;
        }

        static void MarkChoice(List<Pill> l, int k)
        {
            if (l == null) return;
            for (int i = 0; i < l.Count; i++) SetPillOn(l[i], i == k);
        }

        /// <summary>
        /// Returns null for a null list, an index out of range or a missing button; otherwise it
        /// returns the button's RectTransform.
        /// </summary>
        RectTransform ChoiceAt(List<Pill> l, int k) =>
            l == null || k < 0 || k >= l.Count || !l[k].button ? null : l[k].button.transform as RectTransform;

        // ================================================================== Reaction vessel (lab glass)
        Mesh BeakerMesh => Persist("mesh_beaker_thick", () => Lathe("RxBeaker",
            new[] { new Vector2(0, 0), new Vector2(1.72f, 0), new Vector2(1.8f, 3.2f), new Vector2(1.74f, 3.2f), new Vector2(1.66f, 0.08f), new Vector2(0, 0.08f) }, 96));

        /// <summary>
        /// The profile starts at the bottom centre (0,0) and traces an 11-point quarter circle out
        /// to (0.42,0.42). It then runs up the outer wall to 3.4 and in to 0.385 at the lip. It
        /// comes back down the inner quarter circle, lifted by 0.0175, so the inner floor ends at y
        /// 0.0525 and leaves glass under the liquid.
        /// </summary>
        Mesh TubeGlassMesh => Persist("mesh_test_tube", () =>
        {
            var p = new List<Vector2>();
            for (int i = 0; i <= 10; i++)
            {
                float a = -Mathf.PI * 0.5f + i / 10f * Mathf.PI * 0.5f;
                p.Add(new Vector2(0.42f * Mathf.Cos(a), 0.42f + 0.42f * Mathf.Sin(a)));
            }
            p.Add(new Vector2(0.42f, 3.4f));
            p.Add(new Vector2(0.385f, 3.4f));
            for (int i = 10; i >= 0; i--)
            {
                float a = -Mathf.PI * 0.5f + i / 10f * Mathf.PI * 0.5f;
                p.Add(new Vector2(0.385f * Mathf.Cos(a), 0.42f + 0.385f * Mathf.Sin(a) + 0.0035f * 5f));
            }
            return Lathe("RxTestTube", p.ToArray(), 64);
        });

        /// <summary>
        /// The hemispherical bottom of radius 0.38 sits at y 0. The side rises to height 1 and
        /// closes at the axis, so the object's y scale sets the liquid height directly.
        /// </summary>
        Mesh TubeLiquidMesh => Persist("mesh_tube_liquid", () =>
        {
            var p = new List<Vector2>();
            for (int i = 0; i <= 10; i++)
            {
                float a = -Mathf.PI * 0.5f + i / 10f * Mathf.PI * 0.5f;
                p.Add(new Vector2(0.38f * Mathf.Cos(a), 0.38f + 0.38f * Mathf.Sin(a)));
            }
            p.Add(new Vector2(0.38f, 1f));
            p.Add(new Vector2(0f, 1f));
            return Lathe("RxTubeLiquid", p.ToArray(), 48);
        });

        /// <summary>
        /// Both materials are made from named lab shaders and kept under their own Persist keys.
        /// </summary>
        Material RealGlass => Persist("mat_real_glass", () =>
            new Material(LabShaders.Find("WellaLio/Lab Glass")) { name = "RealGlass" });
        Material RealWater => Persist("mat_real_water", () =>
            new Material(LabShaders.Find("WellaLio/Lab Water")) { name = "RealWater" });
        Material Wood  => Lit("wood", Hex("8d5524"), 0.25f, 0f);
        Material Steel => Lit("steel", Hex("868e96"), 0.75f, 0.85f);

        // Beaker: a lathed glass shell with a liquid column whose height follows the level.
        Vessel MakeBeaker(Transform parent, string objName, float scale, float level, Color liquid)
        {
            // r matches the beaker profile's inner wall (1.66) and h matches its rim height (3.2),
            // both scaled.
            var v = new Vessel { g = Node(objName, parent).transform, r = 1.66f * scale, h = 3.2f * scale };
            Solid(v.g, "Glass", BeakerMesh, RealGlass, Vector3.zero, Vector3.one * scale);
            // The rim ring uses the outer lip radius of 1.8 and is lifted to the top of the glass.
            Ring(v.g, "Rim", 1.8f * scale, 0.025f * scale, Hex("e7f0ff", 0.5f), false).transform.localPosition = new Vector3(0, 3.2f * scale, 0);

            // The drawn cylinder is the liquid; its height is set from the level.
            v.liquid = Solid(v.g, "Liquid", CylMesh, RealWater);
            SetLevel(v, level);
            TintColor(v.liquid, liquid);
            return v;
        }

        static void SetLevel(Vessel v, float level)
        {
            if (v == null || !v.liquid) return;
            // The height is level times h, floored at 0.02 so that level 0 still shows a thin
            // film. For example, with scale 1 and level 0.5, t is 1.6 and the centre sits at y
            // 0.88.
            float t = Mathf.Max(0.02f, level * v.h);
            // Lifting the centre by half the height above 0.08, the inner floor in the beaker
            // profile, makes the column grow upward from the floor as the level rises.
            v.liquid.transform.localPosition = new Vector3(0, 0.08f + t * 0.5f, 0);
            // The width is 1.96 times r, just under the full inner diameter of 2r, so the liquid
            // stays inside the glass.
            v.liquid.transform.localScale    = new Vector3(v.r * 1.96f, t, v.r * 1.96f);
        }

        // Test tube: a long round-bottomed glass tube with a liquid column scaled by the level.
        Vessel MakeTube(Transform parent, string objName, float level, Color liquid)
        {
            var v = new Vessel { g = Node(objName, parent).transform, r = 0.38f, h = 3.4f };
            Solid(v.g, "Glass", TubeGlassMesh, RealGlass);
            Ring(v.g, "Rim", 0.42f, 0.02f, Hex("e7f0ff", 0.5f), false).transform.localPosition = new Vector3(0, 3.4f, 0);
            // The liquid profile is one unit tall, so a y scale of level times 3.2 puts a full
            // tube (level 1) at 3.24 with the 0.04 lift, below the 3.4 rim. Unlike SetLevel, there
            // is no floor, so level 0 gives zero height.
            v.liquid = Solid(v.g, "Liquid", TubeLiquidMesh, RealWater, new Vector3(0f, 0.04f, 0f), new Vector3(1f, level * 3.2f, 1f));
            TintColor(v.liquid, liquid);
            return v;
        }

        // Flame: an outer and an inner glow.
        Flame MakeFlame(Transform parent, string objName, Vector3 pos, float size)
        {
            var f = new Flame { root = Node(objName, parent).transform, size = size };
            f.root.localPosition = pos;
            f.outer = Glow(f.root, Hex("ff922b"), size, "Outer", false);
            f.core  = Glow(f.root, Hex("ffe066"), size * 0.5f, "Core", false);
            f.ro = f.outer.GetComponent<MeshRenderer>();
            f.rc = f.core.GetComponent<MeshRenderer>();
            // With dt 0, on does not move; the call only applies the colour, scale and visibility
            // for the flame's current on value.
            StepFlame(f, 0, 0f);
            return f;
        }

        // Eases towards its target and flickers; hidden once it has gone out.
        void StepFlame(Flame f, float dt, float t)
        {
            if (f == null || !f.root) return;
            // on moves toward target at 3 units per second, so a 0-to-1 fade takes about a third
            // of a second.
            f.on = Mathf.MoveTowards(f.on, f.target, dt * 3f);
            // The product of the two sines lies between -1 and 1, so the flicker factor swings
            // between 0.64 and 1 of on.
            float a  = f.on * (0.82f + 0.18f * Mathf.Sin(t * 17f) * Mathf.Sin(t * 7.3f + 1f));
            TintColor(f.ro, new Color(1, 0.57f, 0.17f, 0.75f * a * glowStrength));
            TintColor(f.rc, new Color(1, 0.9f, 0.4f, 0.9f * a * glowStrength));
            // A fully lit flame is drawn at its full size and shrinks toward 0.6 of that size as a
            // falls.
            f.outer.localScale = Vector3.one * (f.size * (0.6f + 0.4f * a));
            f.core.localScale  = Vector3.one * (f.size * 0.5f * (0.6f + 0.4f * a));
            f.outer.localPosition = new Vector3(0, f.size * 0.18f, 0);
            f.core.localPosition  = new Vector3(0, f.size * 0.08f, 0);
            // Once on falls to 0.01 or below, the whole flame is deactivated instead of being
            // drawn invisibly.
            f.root.gameObject.SetActive(f.on > 0.01f);
        }

        // ================================================================== Thermometer + gauge
        Thermo MakeThermo(Transform parent, Vector3 pos)
        {
            var th = new Thermo { g = Node("Thermometer", parent).transform };
            th.g.localPosition = pos;
            Solid(th.g, "Tube", CylMesh, Glass("thermo_glass", Hex("ffffff", 0.22f), 0.95f, Color.black), Vector3.zero, new Vector3(0.26f, 3f, 0.26f));
            var mercMat = Lit("mercury", Hex("e03131"), 0.8f, 0.2f, Hex("e03131") * 0.4f);
            Ball(th.g, "Bulb", 0.24f, () => mercMat).transform.localPosition = new Vector3(0, -1.6f, 0);
            th.merc  = Solid(th.g, "Mercury", CylMesh, mercMat, Vector3.zero, new Vector3(0.13f, 1f, 0.13f)).transform;
            th.label = Label(th.g, "", Color.white, 4.2f, "Reading");
            th.label.fontStyle = FontStyles.Bold;
            th.label.transform.localPosition = new Vector3(0, 1.95f, 0);
            // The thermometer starts at a reading of 25 degrees.
            SetThermo(th, 25f);
            return th;
        }

        static void SetThermo(Thermo th, float v)
        {
            if (th == null || !th.merc) return;
            th.value = v;
            // The column rises from -1.5; 50 degrees make it 2.6 tall.
            float t = Mathf.Max(0.05f, v / 50f * 2.6f);
            // At 25 degrees, t is 1.3 and the centre is at -0.85, so the column runs from -1.5 to
            // -0.2. The 0.05 floor keeps a stub visible at zero or below, and readings above 50
            // grow the column past 2.6.
            th.merc.localScale    = new Vector3(0.13f, t, 0.13f);
            th.merc.localPosition = new Vector3(0, -1.5f + t * 0.5f, 0);
            // The label rounds to whole degrees, so 24.6 shows as 25.
            if (th.label) th.label.text = P(UseContent.Bn(Mathf.RoundToInt(v)) + "°C");
        }

        // ================================================================== Dropper
        // Glass barrel, tip and rubber bulb.
        Transform MakeDropper(Transform parent, Vector3 pos)
        {
            var t = Node("Dropper", parent).transform;
            t.localPosition = pos;
            Solid(t, "Glass", CylMesh, Glass("dropper_glass", Hex("ffffff", 0.3f), 0.95f, Color.black), Vector3.zero, new Vector3(0.14f, 1.6f, 0.14f));
            // The tip cone is flipped 180 degrees so that it points down from the bottom of the
            // barrel.
            Solid(t, "Tip", ConeMesh, Glass("dropper_glass", Hex("ffffff", 0.3f), 0.95f, Color.black), new Vector3(0, -0.8f, 0), new Vector3(0.14f, 0.25f, 0.14f), Quaternion.Euler(180, 0, 0));
            var bulb = Ball(t, "Bulb", 0.2f, () => Lit("rubber", Hex("343a40"), 0.35f, 0f));
            bulb.transform.localPosition = new Vector3(0, 0.95f, 0);
            bulb.transform.localScale    = new Vector3(0.36f, 0.5f, 0.36f);
            return t;
        }

        // ================================================================== Shared pieces
        // Wireframe box: its twelve edges drawn as lines.
        void BoxEdges(Transform parent, Vector3 half, Color c, float width)
        {
            var corner = new Vector3[8];
            // Bit 0 of i picks the x sign, bit 1 the y sign and bit 2 the z sign. For example, i =
            // 5 (binary 101) gives (+x, -y, +z).
            for (int i = 0; i < 8; i++)
                corner[i] = new Vector3((i & 1) == 0 ? -half.x : half.x,
                                         (i & 2) == 0 ? -half.y : half.y,
                                         (i & 4) == 0 ? -half.z : half.z);
            // Each pair of corners differs in one bit: the first four edges run along x, the next
            // four along y and the last four along z.
            int[,] edge = { { 0, 1 }, { 2, 3 }, { 4, 5 }, { 6, 7 }, { 0, 2 }, { 1, 3 }, { 4, 6 }, { 5, 7 }, { 0, 4 }, { 1, 5 }, { 2, 6 }, { 3, 7 } };
            for (int i = 0; i < 12; i++)
            {
                var l = Line(parent, "Edge", c, width);
                l.positionCount = 2;
                l.SetPosition(0, corner[edge[i, 0]]);
                l.SetPosition(1, corner[edge[i, 1]]);
            }
        }

        MeshRenderer Ion(Transform parent, string text, Color c, float r)
        {
            // The material key is built from the colour, so each ion colour gets its own material
            // name.
            var m = Ball(parent, "Ion", r, () => Lit("ion_" + Key(c), c, 0.75f, 0.05f, c * 0.12f));
            var t = Label(parent, text, Color.white, r * 7.5f, "Ion Label");
            t.fontStyle = FontStyles.Bold;
            // The label is parented to parent, not to the ball, so this pairing in _letters is its
            // only link to the ion.
            _letters.Add(new KeyValuePair<TextMeshPro, Transform>(t, m.transform));
            return m;
        }

        // Universal indicator: red through orange, yellow, green, blue, indigo, violet.
        static Color PhColor(float ph)
        {
            float[] at = { 1, 3, 5, 7, 9, 11, 13 };
            string[] hx = { "e03131", "f76707", "fab005", "40c057", "1c7ed6", "5f3dc4", "862e9c" };
            // At pH 1 or below the colour is red, and above 13 it is violet. Values in between
            // blend linearly across each two-unit span; pH 6, for example, is the midpoint between
            // yellow and green.
            if (ph <= at[0]) return Hex(hx[0]);
            for (int i = 1; i < at.Length; i++)
                if (ph <= at[i]) return Color.Lerp(Hex(hx[i - 1]), Hex(hx[i]), (ph - at[i - 1]) / (at[i] - at[i - 1]));
            return Hex(hx[hx.Length - 1]);
        }

        Sprite Round  => PersistSprite("sprite_round", () => RoundTexture(32, 0f), 34);
        Sprite Bevel  => PersistSprite("sprite_bevel", BevelTexture, 34);
        Sprite CardGlow => PersistSprite("sprite_card_glow", CardGlowTexture, 0f);
        Sprite StrokeSprite(float mult) =>
            PersistSprite("sprite_stroke_" + Mathf.RoundToInt(mult * 100f), () => RoundTexture(32, Mathf.Min(12f, 1.5f * mult)), 34f);
        Sprite IconSprite(int id)       => PersistSprite("sprite_icon_" + id, () => TorsaTra._SSC.Chemistry.Ch3.Radioactive.RadioactiveIcons.Paint(id, CInk, 96), 0f);

        void BuildUI()
        {
            var canvasRt = UiRect(UiName, transform, true);
            bool fresh = _fresh;
            _uiRoot = canvasRt;
            // The canvas, scaler and raycaster are fetched on every build, but they are configured
            // only on a fresh one; otherwise their existing settings stay as they are.
            var canvas = Get<Canvas>(canvasRt.gameObject);
            var scaler = Get<CanvasScaler>(canvasRt.gameObject);
            Get<GraphicRaycaster>(canvasRt.gameObject);
            if (fresh)
            {
                canvas.renderMode   = RenderMode.ScreenSpaceOverlay;
                canvas.sortingOrder = canvasSortingOrder;
                scaler.uiScaleMode         = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                // The reference is 1920 by 1080, and a match value of 0.5 weights screen width and
                // height equally when scaling.
                scaler.referenceResolution = new Vector2(1920f, 1080f);
                scaler.screenMatchMode     = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
                scaler.matchWidthOrHeight  = 0.5f;
            }

            var safe = UiRect("Safe Area", canvasRt, true);
            if (fresh) Stretch(safe, panelSide, panelBottom, panelSide, panelTop);
            _mid = UiRect("Model Area", safe, true);
            // The model area is inset on each side by the width of that side's panel plus the gap,
            // leaving the middle for the 3D view.
            if (fresh) Stretch(_mid, leftPanelWidth + panelGap, 0f, rightPanelWidth + panelGap, 0f);

            BuildOverlay();
            BuildInput(safe);
            BuildSide(safe);
        }

        void BuildInput(RectTransform safe)
        {
            var panel = UiRect("Input Panel", safe, true);
            bool fresh = _fresh;
            var img   = Get<Image>(panel.gameObject);
            if (fresh)
            {
                panel.anchorMin = new Vector2(0, 0);
                panel.anchorMax = new Vector2(0, 1);
                panel.pivot     = new Vector2(0, 0.5f);
                panel.sizeDelta = new Vector2(leftPanelWidth, 0);
                panel.anchoredPosition = Vector2.zero;
                img.sprite = Round;
                img.type = Image.Type.Sliced;
                img.pixelsPerUnitMultiplier = 2;
                img.color  = CStage;
                Depth(img, 0);
            }
            // PlacePanel sits outside the fresh block, so it runs on every build.
            TorsaTra._SSC.Chemistry.Ch3.Ch3Layout.PlacePanel(panel, 60);
            StrokeChild(panel, Fade(CRim, 1.5f), 16f);

            // Everything that has to fit the panel goes into one scroll area (the badge
            // first, the controls under it) so nothing is ever pushed past the right edge.
            var sc = MakeScroll(panel, out _inputScroll, new RectOffset(16, 16, 16, 18), 12f);

            // Reaction badge
            var badgeRt = UiRect("Badge", sc, true);
            bool fb = _fresh;
            var badge = Get<Image>(badgeRt.gameObject);
            if (fb)
            {
                badge.sprite = Round;
                badge.type   = Image.Type.Sliced;
                badge.pixelsPerUnitMultiplier = 3.2f;
                badge.color  = new Color(1, 1, 1, 0.06f);
                // Turning raycasting off stops the badge from catching clicks meant for the
                // controls under it.
                badge.raycastTarget = false;

                var hg = Get<HorizontalLayoutGroup>(badgeRt.gameObject);
                hg.padding = new RectOffset(12, 12, 6, 6);
                hg.childAlignment = TextAnchor.MiddleLeft;
                hg.childControlWidth = hg.childControlHeight = true;
                hg.childForceExpandWidth = true;
                hg.childForceExpandHeight = false;
                Get<LayoutElement>(badgeRt.gameObject).minHeight = 40f;
            }
            // The badge text starts empty and is kept in _badge so it can be written later.
            _badge = Txt(badgeRt, "", 17, CStageInk, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Text");

            Rule(sc, new Color(1, 1, 1, 0.1f), 1f);
            // The controls go into the same scroll area, below the divider rule.
            BuildControls(sc);
        }
    }
}
