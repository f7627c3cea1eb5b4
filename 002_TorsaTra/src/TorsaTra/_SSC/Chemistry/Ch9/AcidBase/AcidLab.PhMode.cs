/*
 * Runs the pH section of the acid lab. Each frame, UpdatePh ticks the question flow and drops,
 * eases the chart pointer, and plays one of three timed animations chosen by _phAnim: 1 measures,
 * 2 dilutes and 3 adds indicator. _phT is the time since that animation began. Every animation
 * ends by setting _phAnim back to 0 and calling PhUI, which refreshes buttons, guide and badge.
 * The builders create the control and info panels and the question flow, whose checks read the
 * same fields. The rest are scene helpers: polled effect lights, flat contact shadows and cached
 * noise-bumped rock meshes.
 */
using System;
using System.Collections.Generic;
using TorsaTra._SSC.Chemistry.Ch9;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch9.AcidBase
{
    public partial class AcidLab : MonoBehaviour
    {
        // ---- pH mode (উচ্চতর ৯.২) ----

        void UpdatePh(float dt)
        {
            // Without the pH root nothing below runs, not even the question tick.
            if (!_phRoot) return;
            // The questions and falling drops advance every frame, even when no animation plays.
            QTick(_phQ, dt);
            StepDrops(_phDrops, dt);
            if (_phMeasured) { float p = PhNow; }
            // 1 − exp(−6·dt) keeps the easing independent of frame rate: at 60 fps each frame
            // closes about 9.5% of the gap. Until a reading exists the pointer heads for 7.
            _phPointerX = Mathf.Lerp(_phPointerX, PhChartX(_phMeasured ? _phShown : 7f), 1f - Mathf.Exp(-dt * 6f));
            if (_phPointer)
                _phPointer.localPosition = new Vector3(_phPointerX, 0.62f + 0.04f * Mathf.Sin(_clock * 4f), -0.05f);
            // _phAnim 0 means idle; the other values pick a case below.
            if (_phAnim == 0) return;
            _phT += dt;
            // k is the beaker that holds the sample now; dilution uses 1 − k, so only indices 0
            // and 1 are used.
            int k = _phCur;
            Vector3 top = PhTop(k);
            switch (_phAnim)
            {
                case 1:
                {
                    Vector3 h = top + new Vector3(0f, 0.9f, 0f);
                    Vector3 full = _phBk[k].g.localPosition + new Vector3(0f, 0.25f, 0f);
                    // Phases: until 0.7 s the probe glides toward a point above the beaker, until
                    // 1.1 s it dips in, until 2.1 s the reading settles, then the result is shown.
                    if (_phT < 0.7f)
                        _phProbe.localPosition = Vector3.Lerp(_phProbe.localPosition, h, Smooth(_phT / 0.7f));
                    else if (_phT < 1.1f)
                        _phProbe.localPosition = Vector3.Lerp(h, full, Smooth((_phT - 0.7f) / 0.4f));
                    else if (_phT < 2.1f)
                    {
                        _phProbe.localPosition = full;
                        float p = Smooth((_phT - 1.1f) / 1.0f);
                        // The displayed value ramps from 7 toward PhNow with ±0.05 jitter, and the
                        // jitter stops once the ramp reaches 1.
                        float shown = Mathf.Lerp(7f, PhNow, p) + (p < 1f ? UnityEngine.Random.Range(-0.05f, 0.05f) : 0f);
                        _phShown = shown;
                        _phMeasured = true;
                        SetLabel(_phLcd, AcidContent.B2(shown), Hex("1b2a12", 1f));
                    }
                    else
                    {
                        // Final step: the LCD shows the exact value, so the last jittered number
                        // never remains.
                        _phAnim = 0;
                        _phShown = PhNow;
                        SetLabel(_phLcd, AcidContent.B2(PhNow), Hex("1b2a12", 1f));
                        PhLog();
                        float p = PhNow;
                        // Readings below 6.8 count as acidic and above 7.2 as basic; 7.0 falls in
                        // the neutral band.
                        string word = p < 6.8f ? "এসিডীয়" : p > 7.2f ? "ক্ষারীয়" : "নিরপেক্ষ";
                        // The diluted flag for the sample is set only when the reading follows at
                        // least one dilution.
                        ShowResult("<b>" + PhSamples[_phS].n + (_phN > 0 ? " (" + AcidContent.Bn(_phN) + " বার লঘু)" : "") + ":</b> pH = " + AcidContent.B2(p) + ", তাই দ্রবণ <b>" + word + "</b>। [H<sup>+</sup>] = 10<sup>−" + AcidContent.B1(p) + "</sup> mol/L", 1); if (_phN > 0) _phDiluted[_phS] = true;
                        PhUI();
                    }
                    break;
                }
                case 3:
                {
                    // The pipette starts from a fixed cup position and reaches the spot above the
                    // beaker at 0.8 s.
                    Vector3 cup = new Vector3(-3.4f, 1.90f, 1.25f);
                    Vector3 th = top + new Vector3(0f, 1.25f, 0f);
                    if (_phT < 0.8f)
                        _phPip.localPosition = Vector3.Lerp(cup, th, Smooth(_phT / 0.8f)) + Vector3.up * Mathf.Sin(_phT / 0.8f * Mathf.PI) * 0.5f;
                    else
                    {
                        _phPip.localPosition = th;
                        _phDrops.from = th + new Vector3(0f, -0.95f, 0f);
                        // The drop floor is the surface of a full beaker: 0.62 × 0.55 × 3.2 ≈ 1.09
                        // above the beaker's base.
                        _phDrops.floor = _phBk[k].g.localPosition.y + 0.62f * 0.55f * 3.2f;
                        // Each drop fires only in the frame whose time step crosses its threshold,
                        // so two drops fall, at 0.85 s and 1.2 s.
                        if (_phT >= 0.85f && _phT - dt < 0.85f) DropOne(_phDrops, Hex("40c057", 0.85f));
                        if (_phT >= 1.2f && _phT - dt < 1.2f) DropOne(_phDrops, Hex("40c057", 0.85f));
                        if (_phT > 1.4f)
                        {
                            // From 1.4 s to 2.6 s the liquid blends from its plain colour to its
                            // indicator colour.
                            float q = Smooth(Mathf.Clamp01((_phT - 1.4f) / 1.2f));
                            TintColor(_phBk[k].liquid, Color.Lerp(PhLiquid(_phS, _phN, false), PhLiquid(_phS, _phN, true), q));
                        }
                        if (_phT > 2.8f)
                        {
                            _phAnim = 0;
                            _phInd = true;
                            _phPip.gameObject.SetActive(false);
                            float p = PhNow;
                            // The message rounds to a whole pH: a value of 2.4 is reported as
                            // about 2.
                            ShowResult("সার্বজনীন নির্দেশকের রং পেছনের চার্টের সাথে মেলান: প্রায় pH " + AcidContent.Bn(Mathf.RoundToInt(p)) + "। রং দিয়ে আনুমানিক মান পাওয়া যায়, নির্ভুল মান দেয় pH মিটার।", 0);
                            PhUI();
                        }
                    }
                    break;
                }
                case 2:
                {
                    // o is the empty beaker that receives the diluted sample.
                    int o = 1 - k;
                    Vector3 above = PhTop(k) + new Vector3(0f, 1.15f, 0f);
                    Vector3 into = _phBk[k].g.localPosition + new Vector3(0f, 1.05f, 0f);
                    Vector3 into2 = PhTop(o) + new Vector3(0f, 1.15f, 0f);
                    // While diluting, the probe drifts back to its home position.
                    if (_phProbe)
                        _phProbe.localPosition = Vector3.Lerp(_phProbe.localPosition, _phProbeHome, dt * 4f);
                    // Timeline: to 0.7 s the pipette moves above the beaker, to 1.1 s it dips, to
                    // 1.5 s it lifts, to 2.2 s it crosses to beaker o, to 2.6 s it empties, to 3.0
                    // s it returns, to 4.4 s the wash bottle pours, and then the step ends.
                    if (_phT < 0.7f)
                        _phPip.localPosition = Vector3.Lerp(_phPipHome, above, Smooth(_phT / 0.7f));
                    else if (_phT < 1.1f)
                        _phPip.localPosition = Vector3.Lerp(above, into, Smooth((_phT - 0.7f) / 0.4f));
                    else if (_phT < 1.5f)
                        _phPip.localPosition = Vector3.Lerp(into, above, Smooth((_phT - 1.1f) / 0.4f));
                    else if (_phT < 2.2f)
                        _phPip.localPosition = Vector3.Lerp(above, into2, Smooth((_phT - 1.5f) / 0.7f));
                    else if (_phT < 2.60f)
                    {
                        _phPip.localPosition = into2;
                        _phBk[o].liquid.gameObject.SetActive(true);
                        TintColor(_phBk[o].liquid, PhLiquid(_phS, _phN, _phInd));
                        // Level 0.062 is the 10 mL share, a tenth of the full 0.62 level.
                        SetLevel(_phBk[o], Mathf.Lerp(0f, 0.062f, (_phT - 2.2f) / 0.4f));
                    }
                    else if (_phT < 3.0f)
                    {
                        _phPip.localPosition = Vector3.Lerp(into2, _phPipHome, Smooth((_phT - 2.60f) / 0.4f));
                        // The old beaker drains from full to empty while the pipette returns home.
                        SetLevel(_phBk[k], Mathf.Lerp(0.62f, 0f, (_phT - 2.60f) / 0.4f));
                    }
                    else if (_phT < 4.4f)
                    {
                        _phPip.gameObject.SetActive(false);
                        _phBk[k].liquid.gameObject.SetActive(false);
                        float r = (_phT - 3.0f) / 1.4f;
                        Vector3 cock = _phWash.localPosition + new Vector3(0.6f, 2.25f, 0f);
                        Vector3 mouth = PhTop(o);
                        // The stream ends at the rising liquid surface. 0.062 to 0.62 is the fill
                        // from 10 mL to 100 mL, scaled by the same 0.55·3.2 factor used for the
                        // drop floor.
                        mouth.y = _phBk[o].g.localPosition.y + 0.08f + Mathf.Lerp(0.062f, 0.62f, r) * 0.55f * 3.2f;
                        // The tilt follows −18·sin(πr): it peaks at 18° when r = 0.5 (3.7 s) and
                        // returns upright at r = 1.
                        _phWash.localRotation = Quaternion.Euler(0f, 0f, -18f * Mathf.Sin(Mathf.Clamp01(r) * Mathf.PI));
                        _phStream.gameObject.SetActive(true);
                        Vector3 bot = new Vector3(mouth.x - 0.25f, 0f, mouth.z);
                        // The stream column starts 0.2 above the spout and sits 0.25 left of the
                        // beaker mouth.
                        Vector3 up = new Vector3(bot.x, cock.y + 0.2f, bot.z);
                        _phStream.localPosition = up;
                        // The stream height is the gap down to the rising surface, never less than
                        // 0.05.
                        _phStream.localScale = new Vector3(0.05f, Mathf.Max(0.05f, up.y - mouth.y), 0.05f);
                        SetLevel(_phBk[o], Mathf.Lerp(0.062f, 0.62f, r));
                        // During the pour the colour moves toward that of the next dilution level.
                        TintColor(_phBk[o].liquid, Color.Lerp(PhLiquid(_phS, _phN, _phInd), PhLiquid(_phS, _phN + 1, _phInd), r));
                    }
                    else
                    {
                        _phStream.gameObject.SetActive(false);
                        _phWash.localRotation = Quaternion.identity;
                        _phAnim = 0;
                        // The new beaker becomes current, so the next measure or dilution works on
                        // it.
                        _phCur = o;
                        _phN++;
                        // Clearing the reading sends the pointer back toward 7 and blanks the LCD
                        // until a new measurement.
                        _phMeasured = false;
                        SetLabel(_phLcd, "– –", Hex("1b2a12", 1f));
                        // The concentration fraction is 1/10^N: after 3 dilutions it reads 1/1000.
                        Note(_phMsg, "<b>" + AcidContent.Bn(_phN) + " বার লঘু:</b> ১০ mL দ্রবণ নিয়ে ৯০ mL পানি মেশানো হলো, বাকিটা ফেলে দেওয়া হলো। ঘনমাত্রা এখন শুরুর ১/" + AcidContent.Bn(Mathf.RoundToInt(Mathf.Pow(10f, _phN))) + "। এবার আবার pH মাপুন।", 0);
                        PhUI();
                    }
                    break;
                }
            }
        }

        void PhUI()
        {
            // While any animation runs, all three action buttons are disabled.
            bool b = _phAnim != 0;
            ButtonState(_phMeasure, false, b);
            ButtonState(_phIndBtn, _phInd, b || _phInd);
            // Dilution stops after 5 steps, or after 2 for samples of kind 2.
            ButtonState(_phDilute, false, b || _phN >= 5 || (PhSamples[_phS].kind == 2 && _phN >= 2));
            SetPillText(_phIndBtn, _phInd ? "নির্দেশক দেওয়া হয়েছে" : "সার্বজনীন নির্দেশক দিন");
            SetPillText(_phDilute, _phN >= 5 ? "আর লঘু নয়" : "১০ গুণ লঘু করুন");
            ShowActions(new[] { _phMeasure, _phIndBtn, _phDilute, _phNew });
            // While the question flow is active it drives the guide; otherwise a fixed three-step
            // guide is shown.
            if (_phQ != null && !_phQ.Over)
                QGuide(_phQ);
            else
            {
                Guide(new[] { "নমুনা বেছে pH মাপুন", "১০ গুণ লঘু করুন", "আবার pH মাপুন" },
                    !_phMeasured && _phN == 0 ? 0 : (_phMeasured ? 1 : 2));
                // The pointer marks Dilute after a reading and Measure otherwise.
                PointAll(new[] { _phMeasured ? _phDilute : _phMeasure }, null);
            }
            UpdateBadge();
        }

        string PhBadge()
        {
            // The pH appears in the badge only after a measurement.
            return PhSamples[_phS].n + " · লঘু " + AcidContent.Bn(_phN) + " বার" + (_phMeasured ? " · pH " + AcidContent.B2(PhNow) : "");
        }

        void BuildPhControls(Transform content)
        {
            RectTransform col = VBox(content, 10f, "pH Panel");
            _phPills = Choices(col, "নমুনা বেছে নিন", PhNames, 15f, PhPick, out _phBox);
            _phAsk = MakeAsk(col, "pH Ask", 3, k => { QPick(_phQ, k); });
            NoteCard(col, out _phMsg);
            Pause(col);
            _phMeasure = ActionButton("pH মাপুন", PhMeasure);
            _phIndBtn = ActionButton("সার্বজনীন নির্দেশক দিন", PhIndicator);
            _phDilute = ActionButton("১০ গুণ লঘু করুন", PhDiluteGo);
            // The new-sample button does nothing while an animation runs.
            _phNew = ActionButton("নতুন নমুনা", () => { if (_phAnim != 0) return; HideResult(); PhFresh(); PhUI(); });
            // Slot 1 holds the pH controls, and _panes[1] holds the matching info panel.
            _ctrlRoots[1] = col.gameObject;
        }

        void BuildPhInfo(Transform content)
        {
            RectTransform col = VBox(content, 12f, "pH Info");
            InfoHeader(col, "৯.২ · pH scale", AcidContent.PartTags[1], "pH মিটারে মাপি, পানি মিশিয়ে দেখি");
            RectTransform def = InfoBlock(col, "Body");
            InfoText(def, "<b>pH = −log[H<sup>+</sup>]</b>। দ্রবণে H<sup>+</sup> যত বেশি, pH তত কম। ২৫°C-এ বিশুদ্ধ পানির pH ৭। pH ০ থেকে ১৪-এর স্কেলে ৭-এর নিচে এসিডীয়, ওপরে ক্ষারীয়।", 16f, CInk, "Body");
            RectTransform rd = Block(col, "Readings", "মাপের খাতা");
            GridRow(rd, new[]
            {
                "লঘু", "C (mol/L)", "pH", "[H<sup>+</sup>]"
            }, true, out _);
            // Six rows cover 0 to 5 dilutions, matching the cap of 5 in PhUI; _phRows is indexed
            // by dilution count.
            for (int i = 0; i <= 5; i++)
            {
                GridRow(rd, new[]
                {
                    AcidContent.Bn(i) + " বার", "–", "–", "–"
                }, false, out List<TextMeshProUGUI> cells);
                _phRows.Add(cells);
            }
            RectTransform ion = Block(col, "Ions", "আয়নের পাল্লা");
            _phMH = MakeMeter(ion, "H<sup>+</sup> (এসিডীয় দিক)", Hex("ff8787", 1f));
            _phMOH = MakeMeter(ion, "OH<sup>−</sup> (ক্ষারীয় দিক)", Hex("74c0fc", 1f));
            RectTransform dil = Block(col, "Dilution", "লঘু করলে কী হয়");
            InfoText(dil, "১ ভাগ দ্রবণে ৯ ভাগ পানি মেশালে ঘনমাত্রা দশ ভাগের এক ভাগ হয়। তীব্র এসিডের pH প্রায় ১ বাড়ে, তীব্র ক্ষারের pH প্রায় ১ কমে। যত পানিই মেশান, pH ৭ পেরোয় না, কারণ পানির নিজের H<sup>+</sup> আর OH<sup>−</sup> থাকে।", 15f, CInk, "Body");
            RectTransform life = Block(col, "Life", "দৈনন্দিন pH");
            PointCards(life, "পাকস্থলীর রস প্রায় ১.৫ থেকে ২", "লেবুর রস প্রায় ২.৪, ভিনেগার প্রায় ৩", "বিশুদ্ধ পানি ৭, রক্ত ৭.৪", "সাবান পানি প্রায় ১০, চুনের পানি প্রায় ১২");
            Memo(col);
            // Each question's chk reads the live lab state, so it passes only when the user has
            // done that step with the named sample and no animation is running.
            _phQ = NewFlow(_phAsk, _phMsg, "pH-এর তিনটি প্রশ্ন শেষ! অন্য নমুনা নিয়ে লঘু করে নিজে মিলিয়ে দেখুন।", PhUI,
                new Qs
                {
                    q = "লঘু HCl (pH ২) একবার ১০ গুণ লঘু করলে pH কত হবে?",
                    o = new[] { "প্রায় ৩", "প্রায় ১", "প্রায় ২০" },
                    c = 0,
                    how = "লঘু HCl নিয়ে pH মাপুন, \"১০ গুণ লঘু করুন\" চেপে আবার মাপুন।",
                    chk = () => _phS == 0 && _phN >= 1 && _phMeasured && _phAnim == 0,
                    dock = () => new[] { _phMeasured ? _phDilute : _phMeasure },
                    panel = () => new[] { _phBox },
                    ex = "ঘনমাত্রা দশ ভাগের এক ভাগ হলে [H<sup>+</sup>] ০.০১ থেকে ০.০০১ mol/L হয়। −log(০.০০১) = ৩। এক ধাপ pH = দশগুণ পার্থক্য।"
                },
                new Qs
                {
                    q = "লঘু NaOH (pH ১২) পাতলা করলে pH কোন দিকে যাবে?",
                    o = new[] { "কমে ৭-এর দিকে", "বেড়ে ১৪-এর দিকে", "একই থাকবে" },
                    c = 0,
                    how = "লঘু NaOH বেছে মাপুন, লঘু করে আবার মাপুন।",
                    chk = () => _phS == 2 && _phN >= 1 && _phMeasured && _phAnim == 0,
                    dock = () => new[] { _phMeasured ? _phDilute : _phMeasure },
                    panel = () => new[] { _phBox },
                    ex = "ক্ষার পাতলা হলে [OH<sup>−</sup>] কমে, তাই pH ১২ থেকে ১১, ১০ এভাবে ৭-এর দিকে নামে।"
                },
                new Qs
                {
                    q = "এসিডে অনেক বেশি পানি মেশালে কি দ্রবণ ক্ষারীয় হয়ে যাবে?",
                    o = new[] { "না, pH ৭-এর কাছে থেমে যায়", "হ্যাঁ, pH ৯ হবে", "হ্যাঁ, pH ১৪ হবে" },
                    c = 0,
                    how = "যেকোনো এসিড নিয়ে ৫ বার লঘু করে প্রতিবার মাপুন।",
                    chk = () => _phN >= 5 && _phMeasured && _phAnim == 0 && PhSamples[_phS].kind <= 1,
                    dock = () => new[] { _phMeasured ? _phDilute : _phMeasure },
                    panel = () => new[] { _phBox },
                    ex = "খুব পাতলা হলে এসিডের H<sup>+</sup> পানির নিজের H<sup>+</sup> (১০<sup>−৭</sup> mol/L)-এর কাছে চলে আসে। তাই pH ৭-এর দিকে যায়, কিন্তু ৭ পেরিয়ে ক্ষারীয় হয় না।"
                });
            _panes[1] = col.gameObject;
        }
        void AddFxLight(Transform parent, Vector3 pos, float range, Func<float> power, Func<Color> color)
        {
            GameObject g = Node("Fx Light", parent, false);
            g.transform.localPosition = pos;
            Light lt = Get<Light>(g);
            lt.type = LightType.Point;
            lt.shadows = LightShadows.None;
            lt.renderMode = LightRenderMode.ForcePixel;
            // Intensity starts at 0; StepFxLights sets the real values.
            lt.intensity = 0f;
            _fxLights.Add(new FxLight { l = lt, range = range, power = power, color = color });
        }

        void StepFxLights(float world)
        {
            StepKeySpot(world);
            // Iterating backwards keeps RemoveAt from skipping the next entry.
            for (int i = _fxLights.Count - 1; i >= 0; i--)
            {
                FxLight f = _fxLights[i];
                // Lights whose objects have been destroyed are removed from the list.
                if (!f.l)
                {
                    _fxLights.RemoveAt(i);
                    continue;
                }
                // The power delegate is read only in play mode; outside it the light gets 0 and is
                // disabled.
                float u = Application.isPlaying ? Mathf.Max(0f, f.power()) : 0f;
                // Lights at 0.01 power or below, or on inactive objects, are switched off and
                // skipped.
                f.l.enabled = u > 0.01f && f.l.gameObject.activeInHierarchy;
                if (!f.l.enabled)
                    continue;
                // Range scales with the world factor, and intensity with the lightIntensity
                // setting.
                f.l.range = f.range * world;
                f.l.intensity = u * lightIntensity;
                // The colour delegate is optional; when it is null the light keeps its current
                // colour.
                if (f.color != null)
                    f.l.color = f.color();
            }
        }

        Material ShadowMat => Unlit("shadow_blob", new Color(0f, 0f, 0f, 0.6f), false, GlowTex, true);

        void ShadowBlob(Transform parent, Vector3 pos, float w, float d)
        {
            // The quad is rotated 90° about X so it lies flat, sized w by d.
            Solid(parent, "Contact Shadow", QuadMesh, ShadowMat, pos, new Vector3(w, d, 1f), Quaternion.Euler(90f, 0f, 0f), false);
        }

        Mesh RockMesh(int seed, float amount)
        {
            // The key joins seed and amount rounded to hundredths: seed 3 with amount 0.25 gives
            // 325.
            int key = seed * 100 + Mathf.RoundToInt(amount * 100f);
            // A cached mesh is reused only if it has not been destroyed.
            if (_rocks.TryGetValue(key, out Mesh have) && have)
                return have;
            Mesh basic = AtomMesh;
            Vector3[] pts = basic.vertices;
            // A phase that depends on the seed shifts the noise lookups, so different seeds give
            // different shapes.
            Vector3 phase = new Vector3(seed * 3.17f, seed * 1.91f, seed * 2.53f);
            for (int i = 0; i < pts.Length; i++)
            {
                Vector3 dir = pts[i].normalized;
                // Two Perlin samples taken along the vertex direction, weighted 0.6 and 0.4, give
                // a bump of roughly 0 to 1.
                float bump = Mathf.PerlinNoise(dir.x * 2.1f + phase.x, dir.y * 2.1f + phase.y) * 0.6f + Mathf.PerlinNoise(dir.z * 3.7f + phase.z, dir.x * 3.7f + phase.y) * 0.4f;
                // Each vertex is scaled radially by 1 + (bump − 0.5)·2·amount: a bump of 0.5
                // leaves it unchanged, and a bump of 1 with amount 0.2 pushes it out by 20%.
                pts[i] = pts[i] * (1f + (bump - 0.5f) * 2f * amount);
            }
            Mesh m = Own(new Mesh { name = "Rock" + seed });
            m.vertices = pts;
            // Triangles and UVs come from AtomMesh, so only the vertex positions differ from it.
            m.triangles = basic.triangles;
            m.uv = basic.uv;
            // Normals and bounds are recalculated because the vertices moved.
            m.RecalculateNormals();
            m.RecalculateBounds();
            _rocks[key] = m;
            return m;
        }

        void SetMesh(Renderer r, Mesh m)
        {
            // A missing renderer or MeshFilter is silently ignored.
            if (!r) return;
            MeshFilter mf = r.GetComponent<MeshFilter>();
            if (mf) mf.sharedMesh = m;
        }

        /// <summary>
        /// After this runs, the light list is empty and RockMesh rebuilds its meshes on the next
        /// call.
        /// </summary>
        void ClearRealRefs()
        {
            _fxLights.Clear();
            _rocks.Clear();
            _keySpot = null;
        }

        static Nd N(string e, params Nd[] ch) => new Nd(e, ch);
    }
}
