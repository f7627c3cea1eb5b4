/*
 * Builds the mole lab's reusable UI pieces and its yield stage: a 3D bench with tripod, burner,
 * balance, crucible and three comparison bars, a control panel, and an info pane. Each builder
 * finds or creates its objects and applies one-time styling only when _fresh is set, so it can run
 * again over an existing hierarchy. The yield run is a phase machine in _ydPhase with timer _ydT:
 * 0 ready, 1 heating, 2 moving to the scale, 3 weighed. The controls change the sample fields and
 * restart at phase 0, YieldHeat starts phase 1, UpdateYield advances the phases each frame and
 * animates, and YieldUI rewrites every text from the derived masses.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

#pragma warning disable CS0414, CS0169
namespace TorsaTra._SSC.Chemistry.Ch6.Mole
{
public partial class MoleLab : MonoBehaviour
{
    /// A rounded slider: white track, coloured fill and a ringed handle.
    private Slider MakeSlider(Transform parent, string objName, float min, float max, Color fill,
        UnityAction<float> onChange)
    {
        // _fresh is copied into a local right after each UiRect call, because later UiRect calls
        // for the children change it before the root's one-time setup at the end.
        RectTransform sr = UiRect(objName, parent, true);
        bool fRoot = _fresh;
        if (fRoot)
        {
            LayoutElement le = Get<LayoutElement>(sr.gameObject);
            le.minHeight = le.preferredHeight = 40f;
        }
        RectTransform bgR = UiRect("Background", sr, true);
        bool fBg = _fresh;
        Image bg = Get<Image>(bgR.gameObject);
        if (fBg)
        {
            bgR.anchorMin = new Vector2(0f, 0.5f); bgR.anchorMax = new Vector2(1f, 0.5f);
            bgR.pivot = new Vector2(0.5f, 0.5f); bgR.sizeDelta = new Vector2(0f, 12f); bgR.anchoredPosition = Vector2.zero;
            // Sliced mode lets the rounded sprite stretch to the 12-unit track height without
            // distorting its corners.
            bg.sprite = Round; bg.type = Image.Type.Sliced; bg.pixelsPerUnitMultiplier = 16f / 3f;
            bg.color = new Color(1f, 1f, 1f, 0.12f);
        }
        RectTransform far = UiRect("Fill Area", sr, true);
        if (_fresh)
        {
            far.anchorMin = new Vector2(0f, 0.5f); far.anchorMax = new Vector2(1f, 0.5f);
            // With width W the area becomes W−14 wide, centred 7 left, so its left edge matches
            // the track and its right edge ends 14 short (W=300: edges at −150 and 136).
            far.pivot = new Vector2(0.5f, 0.5f); far.sizeDelta = new Vector2(-14f, 12f); far.anchoredPosition = new Vector2(-7f, 0f);
        }
        RectTransform frR = UiRect("Fill", far, true);
        bool fFill = _fresh;
        Image fillImg = Get<Image>(frR.gameObject);
        if (fFill)
        {
            frR.sizeDelta = new Vector2(14f, 0f);
            fillImg.sprite = Round; fillImg.type = Image.Type.Sliced; fillImg.pixelsPerUnitMultiplier = 16f / 3f;
            fillImg.color = fill; fillImg.raycastTarget = false;
        }
        RectTransform harea = UiRect("Handle Slide Area", sr, true);
        if (_fresh) Stretch(harea, 14f, 0f, 14f, 0f);
        RectTransform hr = UiRect("Handle", harea, true);
        bool fHandle = _fresh;
        Image handle = Get<Image>(hr.gameObject);
        if (fHandle)
        {
            hr.sizeDelta = new Vector2(28f, 0f);
            handle.sprite = Round; handle.color = Color.white;
            // The shadow is added only when the handle is new, so rebuilding never stacks extra
            // Shadow components.
            Shadow h = handle.gameObject.AddComponent<Shadow>();
            h.effectColor = CDrop; h.effectDistance = new Vector2(0f, -2f);
        }
        if (fHandle) StrokeChild(hr, fill, 14f);

        Slider s = Get<Slider>(sr.gameObject);
        if (fRoot)                              // geometry and targets once
        {
            s.fillRect = frR; s.handleRect = hr; s.targetGraphic = handle;
            s.direction = Slider.Direction.LeftToRight;
            // With wholeNumbers on, the slider only reports integer values, so every onChange
            // callback receives whole numbers.
            s.minValue = min; s.maxValue = max; s.wholeNumbers = true;
            s.navigation = new Navigation { mode = Navigation.Mode.None };
        }
        // Clearing runtime listeners first means a rebuilt slider fires only the newest callback
        // instead of every callback ever attached.
        s.onValueChanged.RemoveAllListeners();
        s.onValueChanged.AddListener(onChange);
        return s;
    }

    /// Nuclide notation: mass number over atomic number, beside the symbol.
    private Notation MakeNotation(Transform parent, float size)
    {
        RectTransform sr = HBox(parent, 3f, TextAnchor.MiddleCenter, "Notation");
        // Negative spacing overlaps the stacked numbers. A size of 60 gives −7.2, pulling the mass
        // number down onto the atomic number.
        RectTransform nbox = VBox(sr, -size * 0.12f, "Numbers");       // the two numbers, a tight pair
        if (_fresh) nbox.GetComponent<VerticalLayoutGroup>().childAlignment = TextAnchor.MiddleRight;
        // Each number is 42% of the symbol height, for example 25.2 for a 60-unit symbol.
        TextMeshProUGUI A = Txt(nbox, "1", size * 0.42f, CAccent, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Mass Number");
        TextMeshProUGUI Z = Txt(nbox, "1", size * 0.42f, CProton, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Atomic Number");
        TextMeshProUGUI sym = Txt(sr, "H", size, Color.white, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Symbol");
        if (_fresh)
        {
            A.lineSpacing = Z.lineSpacing = sym.lineSpacing = 0f;
            A.textWrappingMode = Z.textWrappingMode = sym.textWrappingMode = TextWrappingModes.NoWrap;
        }
        return new Notation { a = A, z = Z, sym = sym };
    }

    /// <summary>
    /// Ignores a null notation and any text object that Unity reports as missing. Note the
    /// parameter order: z before a.
    /// </summary>
    static void SetNotation(Notation n, int z, int a, string sym)
    {
        if (n == null) return;
        if (n.a) n.a.text = P(a.ToString());
        if (n.z) n.z.text = P(z.ToString());
        if (n.sym) n.sym.text = P(sym);
    }

    /// A small card: a muted label above a bold value.
    MoleLab.Fact MakeFact(Transform parent, string label, Color c, float size = 25f)
    {
        // Background, layout and flex are applied only to a new card. The stroke and label text
        // are refreshed on every call, so a rebuilt card picks up a changed label.
        RectTransform card = UiRect("Fact", parent, true);
        bool fc = _fresh;
        Image bg = Get<Image>(card.gameObject);
        if (fc)
        {
            bg.sprite = Round; bg.type = Image.Type.Sliced; bg.pixelsPerUnitMultiplier = 16f / 5f;
            bg.color = new Color(1f, 1f, 1f, 0.05f); bg.raycastTarget = false;
            ((VerticalLayoutGroup)VLayout(card, 2f, new RectOffset(10, 8, 8, 8))).childAlignment = TextAnchor.UpperLeft;
            Flex(card.gameObject, 1f);
        }
        StrokeChild(card, CRim, 10f);
        TextMeshProUGUI lb = Txt(card, label, 14f, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Label");
        if (_fresh || _upgrade) lb.lineSpacing = 6f;
        // Reassigned every time because Txt's initial text may not apply to a label that already
        // exists.
        lb.text = P(label);
        TextMeshProUGUI v = Txt(card, "", size, c, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Value");
        if (_fresh) { v.lineSpacing = 0f; v.textWrappingMode = TextWrappingModes.NoWrap; }
        // Only the value text is returned. Callers fill it later, and the label stays as built.
        return new Fact { value = v };
    }

    /// A row of pills with one (index) callback.
    List<MoleLab.Pill> PillFlow(Transform parent, string objName, int count, int style, float size, Action<int> click)
    {
        // A count of zero gives an empty list. Each pill's callback passes its own index to click.
        RectTransform flow = Flow(parent, 7f, 7f, objName);
        List<MoleLab.Pill> add = new List<MoleLab.Pill>();
        for (int i = 0; i < count; i++)
        {
            int idx = i;                       // stable capture
            // Pills start with empty text, and the caller labels them afterwards, as
            // BuildYieldControls does with SetPillText.
            add.Add(MakePill(flow, "", style, () => click(idx), size));
        }
        return add;
    }

    TextMeshProUGUI Big(Transform parent, string s, float size, Color c, string objName)
    {
        TextMeshProUGUI t = Txt(parent, s, size, c, FontStyles.Bold, TextAlignmentOptions.TopLeft, objName);
        if (_fresh) t.lineSpacing = 4f;
        return t;
    }

    /// The note card under the controls; its text object is returned to the caller.
    RectTransform NoteCard(Transform parent, out TextMeshProUGUI text)
    {
        RectTransform card = Card(parent, "Note Card", CAccentSoft, 12f, new RectOffset(14, 14, 12, 14), 6f);
        text = InfoText(card, "", 18f, CInk, "Note");
        return card;
    }

    /// <summary>
    /// Up to four decimals with trailing zeros dropped and a dot separator in every culture: 12.5
    /// gives "12.5", and 1/3 gives "0.3333".
    /// </summary>
    static string Pct(double v)
        => v.ToString("0.####", CultureInfo.InvariantCulture);

    #region -------------------------- 5. YIELD --------------------------
    /// Pure mass and the theory yield, from the reactant and the two
    /// molar-mass tables.
    float YdPureMass => _ydMass * _ydPure / 100f;
    /// <summary>
    /// Scales the pure mass by the reaction's output/input molar-mass ratio. With the info pane's
    /// CaCO3 figures, 10 g at 100% purity × 56/100 = 5.6 g.
    /// </summary>
    float YdTheory => YdPureMass * MoleContent.YOut[_ydR] / MoleContent.YIn[_ydR];
    /// What actually lands on the scale.
    float YdActual => YdTheory * (1f - _ydLoss / 100f);

    /// A crucible: shallow bowl, short foot, everything on y >= 0
    /// so the placed crucible stands on its base.
    Mesh CrucibleMesh
    {
        // The mesh is built once and cached under its key. The profile runs up the outer wall to
        // the 0.66 rim and back down the inside to the axis at 0.10, leaving a floor 0.10 thick.
        get => Persist("mesh_ch6_crucible", () => Lathe("Ch6Crucible", new[]
        {
            new Vector2(0.00f, 0.00f), new Vector2(0.28f, 0.00f), new Vector2(0.34f, 0.08f),
            new Vector2(0.46f, 0.62f), new Vector2(0.50f, 0.66f), new Vector2(0.44f, 0.66f),
            new Vector2(0.30f, 0.12f), new Vector2(0.00f, 0.10f),
        }, 48));
    }

    #endregion

    #region -------------------------------------------------------------
    /// <summary>
    /// Must run before BuildYieldStage is called again, because that method appends ten puffs to
    /// _ydPuffs without clearing it. Without this step the list would keep stale entries.
    /// </summary>
    void ClearYieldRefs()
    {
        _ydRoot = _ydCruc = _ydLoad = _ydFlash = null; _ydLoadR = null; _ydBurner = null;
        _ydPuffs.Clear();
        for (int i = 0; i < 3; i++) { _ydBar[i] = null; _ydBarL[i] = null; }
        _ydTitle = _ydScale = null;
        _ydRx = null; _ydMassS = _ydPureS = _ydLossS = null;
        _ydMassT = _ydPureT = _ydLossT = _ydRead = null;
        _ydHeat = _ydAgain = null;
        _ydMsg = null; _ydAsk = null;
    }

    // ------------------------------------------------------------------
    void BuildYieldStage()
    {
        _ydRoot = Node("Yield Model", _view, true).transform;
        BenchTop(_ydRoot, new Vector3(0f, -1.7f, 0f), new Vector3(7.6f, 0.16f, 2.2f));
        // ring stand with gauze and burner
        Transform ts = Node("Tripod", _ydRoot, false).transform;
        // Same x and z as the burner below, so the burner sits centred under the gauze.
        ts.localPosition = new Vector3(-2.1f, -1.62f, 0f);
        for (int i = 0; i < 3; i++)
        {
            // Three legs 120° apart at radius 0.5. Tilting each one by 10° scaled by sin and cos
            // of its angle splays every leg along its own direction.
            float a = i * Mathf.PI * 2f / 3f;
            Transform leg = Cyl(ts, "Leg " + (i + 1), new Vector3(Mathf.Cos(a) * 0.5f, 0.6f, Mathf.Sin(a) * 0.5f), 0.03f, 1.2f, Hex("495057")).transform;
            leg.localRotation = Quaternion.Euler(Mathf.Sin(a) * 10f, 0f, -Mathf.Cos(a) * 10f);
        }
        // The ring sits at the legs' top height of 1.2, and the gauze sits just above it at 1.22.
        Ring(ts, "Tripod Ring", 0.55f, 0.035f, Hex("868e96", 1f), false).transform.localPosition = new Vector3(0f, 1.2f, 0f);
        Box(ts, "Gauze", new Vector3(0f, 1.22f, 0f), new Vector3(1.1f, 0.02f, 1.1f), Hex("adb5bd", 0.8f));
        _ydBurner = Burner(_ydRoot, "Burner", new Vector3(-2.1f, -1.62f, 0f));
        // electronic balance
        Transform bal = Node("Balance", _ydRoot, false).transform;
        bal.localPosition = new Vector3(0.1f, -1.62f, 0f);
        Box(bal, "Body", new Vector3(0f, 0.16f, 0f), new Vector3(1.8f, 0.32f, 1.4f), Hex("dee2e6"));
        // The body is 1.4 deep, so its front face is at −0.7. The display sits at −0.71 and the
        // reading at −0.77, each just in front of the last so nothing is hidden inside.
        Box(bal, "Display", new Vector3(0f, 0.17f, -0.71f), new Vector3(1.2f, 0.22f, 0.03f), Hex("0b1f12"), Hex("2b8a3e") * 0.4f);
        _ydScale = Label(bal, "", Hex("8ce99a"), 2.4f, "Scale Reading", false);
        _ydScale.transform.localPosition = new Vector3(0f, 0.17f, -0.77f);
        Cyl(bal, "Pan", new Vector3(0f, 0.38f, 0f), 0.7f, 0.05f, Hex("ced4da"));
        // heated crucible - moves onto the balance when weighed
        _ydCruc = Node("Crucible", _ydRoot, false).transform;
        // This is only the start position. UpdateYield sets the crucible's position every frame
        // from the phase.
        _ydCruc.localPosition = YdHeatPos;
        Part3D(_ydCruc, "Crucible Body", CrucibleMesh, SolidMat, Vector3.zero, Vector3.one * 1.1f, Hex("f1e3d3"));
        // The renderer is kept for Tint, and its transform is kept for the mass-driven size.
        _ydLoadR = Orb(_ydCruc, "Load", new Vector3(0f, 0.32f, 0f), 0.34f, Color.white);
        _ydLoad = _ydLoadR.transform;
        // MgO's bright flash
        _ydFlash = Glow(_ydCruc, Hex("ffffff", 0.95f), 2.4f, "Burn Flash", false);
        _ydFlash.localPosition = new Vector3(0f, 0.6f, 0f);
        // Puffs hang off the root rather than the crucible, so UpdateYield places them relative to
        // YdHeatPos.
        for (int i = 0; i < 10; i++)
            _ydPuffs.Add(Orb(_ydRoot, "CO2 Puff " + (i + 1), Vector3.zero, 0.12f, Hex("dee2e6", 0.5f)).transform);
        // yield comparison
        string[] nm = { "বিশুদ্ধ বিক্রিয়ক", "তাত্ত্বিক", "প্রকৃত" };
        string[] col = { "74c0fc", "ffd43b", "69db7c" };
        for (int i = 0; i < 3; i++)
        {
            // Bars stand at x = 1.75, 2.5 and 3.25. UpdateYield uses the same formula, so both
            // places must change together.
            float x = 1.75f + i * 0.75f;
            _ydBar[i] = Box(_ydRoot, "Bar " + (i + 1), new Vector3(x, -1.6f, 0f), new Vector3(0.5f, 0.1f, 0.5f), Hex(col[i]), Hex(col[i]) * 0.25f).transform;
            Label(_ydRoot, nm[i], CMuted, 1.6f, "Bar Name " + (i + 1), false).transform.localPosition = new Vector3(x, -1.92f, -0.4f);
            _ydBarL[i] = Label(_ydRoot, "", CInk, 2.0f, "Bar Value " + (i + 1), false);
        }
        _ydTitle = Label(_ydRoot, "", CLabel, 3.4f, "Name Label", false);
        _ydTitle.transform.localPosition = new Vector3(0f, 2f, 0f);
        _result3D = ResultLabel(_ydRoot, 1.6f, 9f);
    }

    void BuildYieldControls(Transform content)
    {
        RectTransform box = VBox(content, 10f, "Yield Panel");
        Section(box, "বিক্রিয়া বেছে নিন");
        // One pill per reaction name. Picking one sets _ydR and restarts the run.
        _ydRx = PillFlow(box, "Reaction Buttons", MoleContent.YNames.Length, 1, 15f, delegate (int i)
        {
            _ydR = i;
            YieldRestart();
        });
        for (int i = 0; i < MoleContent.YNames.Length; i++) SetPillText(_ydRx[i], MoleContent.YNames[i]);
        // Every slider change rounds the value and calls YieldRestart, so adjusting any value
        // mid-run drops the run back to phase 0.
        _ydMassT = SliderRow(box, "নমুনার ভর", out _ydMassS, 1f, 20f, Hex("74c0fc"), delegate (float v)
        {
            // Rounds to 0.1 g, for example 7.26 becomes 7.3.
            _ydMass = Mathf.Round(v * 10f) / 10f;
            YieldRestart();
        });
        _ydPureT = SliderRow(box, "বিশুদ্ধতা", out _ydPureS, 50f, 100f, Hex("ffd43b"), delegate (float v)
        {
            _ydPure = Mathf.Round(v);
            YieldRestart();
        });
        _ydLossT = SliderRow(box, "সংগ্রহে ক্ষতি", out _ydLossS, 0f, 30f, Hex("ff8787"), delegate (float v)
        {
            _ydLoss = Mathf.Round(v);
            YieldRestart();
        });
        RectTransform row = HBox(box, 8f, TextAnchor.MiddleLeft, "Yield Actions");
        // Heating only takes effect from phase 0, and "again" simply restarts.
        _ydHeat = MakePill(row, "গরম করুন", 0, YieldHeat, 17f);
        _ydAgain = MakePill(row, "আবার", 1, YieldRestart, 16f);
        RectTransform read = Card(box, "Reading", CPanelCard, 12f, new RectOffset(12, 12, 10, 12), 6f);
        SectionHeader(read, "হিসাব", "প্রকৃত / তাত্ত্বিক × ১০০");
        _ydRead = InfoText(read, "", 16f, CInk, "Values");
        NoteCard(box, out _ydMsg);
        _ydAsk = MakeAsk(box, "Yield Ask", MoleContent.YQuiz, null);
        Pause(box);
        // Registered under Part so the controls can be shown with this part.
        _ctrlRoots[Part] = box.gameObject;
    }

    void BuildYieldInfo(Transform content)
    {
        RectTransform box = VBox(content, 12f, "Yield Info");
        InfoHeader(box, "উৎপাদের হিসাব", MoleContent.PartTags[6], "হিসাবে যা পাওয়ার কথা বনাম যা পেলাম");
        RectTransform b1 = InfoBlock(box, "Intro");
        InfoText(b1, "সমীকরণ থেকে হিসাব করা সর্বাধিক উৎপাদকে <b>তাত্ত্বিক উৎপাদ</b> বলে। বাস্তবে অসম্পূর্ণ বিক্রিয়া, অশুদ্ধ বিক্রিয়ক বা সংগ্রহের সময় ক্ষতির কারণে কম পাওয়া যায়, তাকে বলে <b>প্রকৃত উৎপাদ</b>।", 18f, CInk, "Body");
        RectTransform b2 = Block(box, "Calculation", "হিসাব করে দেখি");
        InfoText(b2, "CaCO<sub>3</sub> → CaO + CO<sub>2</sub> · ১০০ গ্রাম থেকে ৫৬ গ্রাম CaO<br>১০ গ্রাম থেকে তাত্ত্বিক ৫.৬ গ্রাম; পাওয়া গেল ৫.০৪ গ্রাম<br>শতকরা উৎপাদ = (৫.০৪ / ৫.৬) × ১০০ = <b>৯০%</b>", 16f, CStageInk, "Text");
        PointCards(box, MoleContent.YPoints);
        ExampleCards(box, MoleContent.YExamples);
        _panes[Part] = box.gameObject;
    }

    void ResetYield()
    {
        AskReset(_ydAsk);
        // Defaults are 10 g, 100% purity and 10% loss, which give a 90% yield once weighed.
        _ydR = 0; _ydMass = 10f; _ydPure = 100f; _ydLoss = 10f;
        // Setting values without notify avoids three listener-driven restarts. The null checks
        // cover sliders that have not been built yet, and the single YieldRestart below then
        // refreshes everything.
        if (_ydMassS) _ydMassS.SetValueWithoutNotify(_ydMass);
        if (_ydPureS) _ydPureS.SetValueWithoutNotify(_ydPure);
        if (_ydLossS) _ydLossS.SetValueWithoutNotify(_ydLoss);
        YieldRestart();
    }

    void YieldRestart()
    {
        // _ydShown is left alone, so the bars ease from their last heights instead of jumping.
        _ydPhase = 0; _ydT = 0f;
        Note(_ydMsg, "", 0);
        YieldUI();
    }

    void YieldHeat()
    {
        // Heating is accepted only from the ready phase. The heat pill is also disabled in every
        // other phase.
        if (_ydPhase != 0) return;
        Done("y_heat");
        _ydPhase = 1; _ydT = 0f;
        // Reaction 0 gets one message, and every other index gets the second one.
        Note(_ydMsg, _ydR == 0
            ? "চুনাপাথর ভেঙে CO<sub>2</sub> গ্যাস বেরিয়ে যাচ্ছে, পড়ে থাকছে চুন (CaO)।"
            : "ম্যাগনেসিয়াম উজ্জ্বল সাদা আলোয় জ্বলে MgO-তে পরিণত হচ্ছে।", 0);
        YieldUI();
    }

    void YieldWeighed()
    {
        // Called from UpdateYield once phase 2 has run for 1.2 s.
        _ydPhase = 3;
        // Guarded against a zero theory. In practice this equals 100 − loss, for example 90 for a
        // 10% loss.
        float pct = YdTheory > 0f ? YdActual / YdTheory * 100f : 0f;
        Note(_ydMsg, "পাল্লায় পাওয়া গেল <b>" + MoleContent.Num(YdActual, 2) + " গ্রাম " + Formula(MoleContent.YProd[_ydR]) +
            "</b>, তত্ত্বে পাওয়ার কথা " + MoleContent.Num(YdTheory, 2) + " গ্রাম। শতকরা উৎপাদ <b>" + MoleContent.Num(pct, 1) + "%</b>।", 1);
        ShowFlash("শতকরা উৎপাদ " + MoleContent.Num(pct, 1) + "%", MoleContent.Num(YdActual, 2) + " / " + MoleContent.Num(YdTheory, 2) + " × ১০০", 2.6f);
        // Because the loss slider gives whole percents, this fires only when the loss is set to 0.
        if (pct >= 99.5f) Celebrate(new Vector3(2.5f, 0.5f, 0f));
        YieldUI();
    }

    void YieldUI()
    {
        if (_ydRx != null) for (int i = 0; i < _ydRx.Count; i++) SetPillOn(_ydRx[i], i == _ydR);
        SetText(_ydMassT, MoleContent.Num(_ydMass, 1) + " গ্রাম");
        SetText(_ydPureT, MoleContent.Num(_ydPure, 0) + "%");
        SetText(_ydLossT, MoleContent.Num(_ydLoss, 0) + "%");
        SetPillDisabled(_ydHeat, _ydPhase != 0);
        // every step shown
        string a = Formula(MoleContent.YFeed[_ydR]), b = Formula(MoleContent.YProd[_ydR]);
        float pct = YdTheory > 0f ? YdActual / YdTheory * 100f : 0f;
        // Steps 1 and 2 always show. Step 3 and the percentage appear only after weighing (phase
        // 3), and a prompt replaces them before that.
        SetText(_ydRead, "<b>" + MoleContent.YEq[_ydR] + "</b><br>" +
            "১. বিশুদ্ধ " + a + " = " + MoleContent.Num(_ydMass, 1) + " × " + MoleContent.Num(_ydPure, 0) + " / ১০০ = " + MoleContent.Num(YdPureMass, 2) + " গ্রাম<br>" +
            "২. তাত্ত্বিক " + b + " = " + MoleContent.Num(YdPureMass, 2) + " × " + MoleContent.Num(MoleContent.YOut[_ydR], 0) + " / " +
            MoleContent.Num(MoleContent.YIn[_ydR], 0) + " = " + MoleContent.Num(YdTheory, 2) + " গ্রাম" +
            (_ydPhase == 3 ? "<br>৩. প্রকৃত " + b + " = " + MoleContent.Num(YdActual, 2) + " গ্রাম<br>শতকরা উৎপাদ = <b>" + MoleContent.Num(pct, 1) + "%</b>" : "<br>৩. প্রকৃত উৎপাদ = ? (গরম করে ওজন নিন)"));
        SetLabel(_ydTitle, MoleContent.YNames[_ydR] + " · " + MoleContent.YEq[_ydR], CLabel);
        string[] tip = { "ভর, বিশুদ্ধতা ও ক্ষতি ঠিক করে <b>গরম করুন</b>।", "গরম হচ্ছে…", "পাত্রটি পাল্লায় নেওয়া হচ্ছে…",
            "তিনটি স্তম্ভ তুলনা করুন: বিশুদ্ধ বিক্রিয়ক, তাত্ত্বিক ও প্রকৃত উৎপাদ।" };
        // The tip array is indexed by _ydPhase, so the phase must stay within 0–3.
        ShowTip(tip[_ydPhase]);
        UpdateBadge();
    }

    void UpdateYield(float dt, float raw)
    {
        float now = Time.time;
        // The timer advances only while heating or moving. Phases 0 and 3 keep it frozen.
        if (_ydPhase == 1 || _ydPhase == 2) _ydT += dt;
        // After 3.5 s of heating the run moves to phase 2 with the timer reset. The phase-2 check
        // below cannot fire in the same frame because the timer is back at 0.
        if (_ydPhase == 1 && _ydT >= 3.5f) { _ydPhase = 2; _ydT = 0f; YieldUI(); }
        if (_ydPhase == 2 && _ydT >= 1.2f) YieldWeighed();
        // Burn progress runs 0→1 over heating, stays at 1 afterwards, and is 0 when ready.
        float b = _ydPhase == 1 ? Mathf.Clamp01(_ydT / 3.5f) : _ydPhase >= 2 ? 1f : 0f;
        SetBurner(_ydBurner, _ydPhase == 1 ? 1.0f : 0f);
        // crucible - lifts over when weighed, eases down on the scale
        if (_ydCruc)
        {
            // Smoothed 0→1 over the 1.2 s move, and held at 1 once weighed.
            float spring = _ydPhase == 2 ? Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(_ydT / 1.2f)) : _ydPhase == 3 ? 1f : 0f;
            // The arc peaks at 0.8 halfway across (spring 0.5) and is zero at both ends, so the
            // crucible lifts over and settles.
            float arc = Mathf.Sin(spring * Mathf.PI) * 0.8f;
            _ydCruc.localPosition = Vector3.Lerp(YdHeatPos, YdScalePos, spring) + Vector3.up * arc;
        }
        // load; MgO glows white through the burn, CaO glows orange and eases to pale
        if (_ydLoad)
        {
            Color pre = _ydR == 0 ? Hex("e9ecef") : Hex("adb5bd");
            Color post = _ydR == 0 ? Hex("fff9db") : Hex("f8f9fa");
            Color show = Color.Lerp(pre, post, b);
            // Reaction 0's orange emission swells and fades as sin(b·π), peaking mid-burn. Other
            // reactions glow a steady white. There is no emission outside heating.
            Color em = _ydPhase == 1
                ? (_ydR == 0 ? Hex("ff922b") * 0.5f * Mathf.Sin(b * Mathf.PI) : Color.white * 0.8f)
                : Color.black;
            Tint(_ydLoadR, show, em);
            // The load's mass shrinks from the sample mass to the actual yield as the burn
            // progresses.
            float mass = Mathf.Lerp(_ydMass, YdActual, b);
            // Size grows with the cube root of mass: 10 g gives 0.26, and 1.25 g gives 0.14 +
            // 0.12·0.5 = 0.2. The 0.1 floor keeps the root above zero.
            float rr = 0.14f + 0.12f * Mathf.Pow(Mathf.Max(0.1f, mass) / 10f, 1f / 3f);
            _ydLoad.localScale = new Vector3(rr * 2.2f, rr * 0.9f, rr * 2.2f);
            _ydLoad.localPosition = new Vector3(0f, 0.16f + rr * 0.35f, 0f);
        }
        if (_ydFlash)
        {
            // The flash is visible only while reaction 1 heats. activeSelf is compared first so
            // SetActive runs only on a change.
            bool on = _ydPhase == 1 && _ydR == 1;
            if (_ydFlash.gameObject.activeSelf != on) _ydFlash.gameObject.SetActive(on);
            // Two sines at different rates make an irregular flicker with a scale between 0.8 and
            // 2.4.
            if (on) _ydFlash.localScale = Vector3.one * (1.6f + 0.5f * Mathf.Sin(now * 17f) + 0.3f * Mathf.Sin(now * 29f));
        }
        for (int i = 0; i < _ydPuffs.Count; i++)
        {
            Transform p = _ydPuffs[i];
            bool on = _ydPhase == 1 && _ydR == 0;
            if (p.gameObject.activeSelf != on) p.gameObject.SetActive(on);
            if (!on) continue;
            // A repeating 0→1 ramp with a period of about 2.2 s (1/0.45). Each puff is offset by
            // i/count, so the ten puffs are evenly staggered.
            float span = (now * 0.45f + (float)i / _ydPuffs.Count) % 1f;
            // Each puff rises from 0.6 to 2.6 above the heating spot and drifts sideways more as
            // it climbs.
            p.localPosition = YdHeatPos + new Vector3(Mathf.Sin(i * 2.3f + now) * 0.25f * span, 0.6f + span * 2.0f, Mathf.Cos(i * 1.7f) * 0.2f);
            p.localScale = Vector3.one * (0.12f + 0.35f * span);
        }
        if (_ydScale) SetLabel(_ydScale, _ydPhase == 3 ? MoleContent.Num(YdActual, 2) + " g" : "0.00 g", Hex("8ce99a"));
        // The actual bar targets zero until weighing, so it stays flat during the run.
        float[] shown = { YdPureMass, YdTheory, _ydPhase == 3 ? YdActual : 0f };
        // Heights are relative to the larger of pure and theoretical mass, with a floor of 1 so
        // small samples don't fill the full bar height.
        float top = Mathf.Max(1f, Mathf.Max(shown[0], shown[1]));
        for (int i = 0; i < 3; i++)
        {
            // Exponential easing toward the target. When raw·4 reaches 1, Lerp clamps and the bar
            // snaps.
            _ydShown[i] = Mathf.Lerp(_ydShown[i], shown[i], raw * 4f);
            // A 0.02 minimum keeps an empty bar visible as a thin slab.
            float h = Mathf.Max(0.02f, YdBarH * _ydShown[i] / top);
            float x = 1.75f + i * 0.75f;
            // Centring at half the height keeps the bar's base fixed at −1.62.
            if (_ydBar[i]) { _ydBar[i].localScale = new Vector3(0.5f, h, 0.5f); _ydBar[i].localPosition = new Vector3(x, -1.62f + h * 0.5f, 0f); }
            // Labels float 0.22 above the bar top. The actual bar shows "?" until phase 3.
            if (_ydBarL[i]) { _ydBarL[i].transform.localPosition = new Vector3(x, -1.62f + h + 0.22f, 0f); SetLabel(_ydBarL[i], i == 2 && _ydPhase != 3 ? "?" : MoleContent.Num(shown[i], 2) + " g", CInk); }
        }
    }

    /// <summary>
    /// Shows the percent yield once weighed, and otherwise one fixed word for phase 0 and another
    /// for phases 1–2.
    /// </summary>
    string YieldBadge() => MoleContent.YNames[_ydR] + " · " +
        (_ydPhase == 3 ? "উৎপাদ " + MoleContent.Num(YdTheory > 0f ? YdActual / YdTheory * 100f : 0f, 1) + "%" : _ydPhase == 0 ? "প্রস্তুত" : "চলছে");
    #endregion
}
}
