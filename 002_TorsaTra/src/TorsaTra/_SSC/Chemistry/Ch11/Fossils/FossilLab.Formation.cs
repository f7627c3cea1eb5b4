/*
 * Builds and runs the formation stage of the fossil lab: a 3D cutaway of bedrock, sea, sediment,
 * buried life and the finished fuels, plus its control panel and info pane. A source pill (0 for
 * the forest, 1 for plankton) and a 0–300 slider set `_ffSource` and `_ffTime`. `FormationUI`
 * turns those two values into meters, labels, messages and a one-time completion reward.
 * `UpdateFormation` turns the same values into layer stacking, burial, tinting and product
 * visibility each frame. The file also holds shared material, meter, slider and note helpers, and
 * flat 2D layouts for six small molecules.
 */
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch11.Fossils
{
    public partial class FossilLab : MonoBehaviour
    {
        #region Materials

        /// <summary>
        /// The key passed to `Persist` is prefixed with "mat_". Each property is written only if
        /// the shader has it, so the same factory works across lit shaders. A `_Cull` of 0 is
        /// `CullMode.Off`, so both faces of the mesh render. Metallic is forced to 0 and emission
        /// comes from the argument.
        /// </summary>
        Material TwoSided(string key, Color c, float smooth, Color emission)
        {
            return Persist("mat_" + key, () =>
            {
                var m = LitBase();
                m.name = key;
                SetColor(m, c);
                if (m.HasProperty("_Smoothness"))
                {
                    m.SetFloat("_Smoothness", smooth);
                }

                if (m.HasProperty("_Metallic"))
                {
                    m.SetFloat("_Metallic", 0f);
                }

                if (m.HasProperty("_Cull"))
                {
                    m.SetFloat("_Cull", 0f);
                }

                m.doubleSidedGI = true;
                SetEmission(m, emission);
                return m;
            });
        }

        /// <summary>
        /// Builds a transparent lit material. `MakeTransparent` runs before the colour is set. A
        /// texture is applied only when `tex` is not null, and it goes to whichever of `_BaseMap`
        /// or `_MainTex` the shader exposes, or to both.
        /// </summary>
        Material TexGlass(string key, Color c, Texture tex, float smooth)
        {
            return Persist("mat_" + key, () =>
            {
                var m = LitBase();
                m.name = key;
                MakeTransparent(m, false);
                SetColor(m, c);
                if (tex)
                {
                    if (m.HasProperty("_BaseMap"))
                    {
                        m.SetTexture("_BaseMap", tex);
                    }

                    if (m.HasProperty("_MainTex"))
                    {
                        m.SetTexture("_MainTex", tex);
                    }
                }

                if (m.HasProperty("_Smoothness"))
                {
                    m.SetFloat("_Smoothness", smooth);
                }

                if (m.HasProperty("_Metallic"))
                {
                    m.SetFloat("_Metallic", 0f);
                }

                return m;
            });
        }

        #endregion

        #region Small helpers

        /// <summary>
        /// Position, rotation and scale are written here only when `_fresh` is set or `keep` is
        /// false. Otherwise this method leaves the transform of the renderer from `MeshObj` as it
        /// is.
        /// </summary>
        MeshRenderer Solid(Transform parent, string objName, Mesh mesh, Material mat, Vector3 pos, Vector3 scale, Quaternion rot, bool keep = true)
        {
            var r = MeshObj(parent, objName, mesh, mat, scale, keep);
            if (_fresh || !keep)
            {
                r.transform.localPosition = pos;
                r.transform.localRotation = rot;
                r.transform.localScale = scale;
            }

            return r;
        }

        /// <summary>
        /// Stretches `t` to span from `a` to `b`: centred at the midpoint, local up turned along
        /// `a`→`b`, and Y scale set to the distance. For example, a=(0,0,0) and b=(0,2,0) give
        /// position (0,1,0), no rotation and scale (thick, 2, thick). When the two points almost
        /// coincide (squared length ≤ 1e-8), up is used instead of normalizing a near-zero vector,
        /// and the Y scale is near zero.
        /// </summary>
        void Rod(Transform t, Vector3 a, Vector3 b, float thick)
        {
            var dir = b - a;
            t.localPosition = (a + b) * 0.5f;
            t.localRotation = Quaternion.FromToRotation(Vector3.up, dir.sqrMagnitude > 0.00000001f ? dir.normalized : Vector3.up);
            t.localScale = new Vector3(thick, dir.magnitude, thick);
        }

        /// <summary>
        /// Colours a note's background `Image` (its parent) and the parent's "Stroke" child by
        /// tone. Tone 2 gives the dark red fill with a faded `CBad` stroke, tone 1 the dark green
        /// fill with a faded `CGood` stroke, and any other value `CAccentSoft` with `CRim`.
        /// </summary>
        void ToneNote(TextMeshProUGUI t, int tone)
        {
            if (!t)
            {
                return;
            }

            var parent = t.transform.parent ? t.transform.parent.GetComponent<Image>() : null;
            if (parent)
            {
                parent.color = tone == 2 ? Hex("3a1c1c", 1f) : tone == 1 ? Hex("17301f", 1f) : CAccentSoft;
            }

            var stroke = t.transform.parent ? t.transform.parent.Find("Stroke") : null;
            if (stroke)
            {
                stroke.GetComponent<Image>().color = tone == 2 ? Fade(CBad, 0.7f) : tone == 1 ? Fade(CGood, 0.7f) : CRim;
            }
        }

        /// <summary>
        /// An empty or null string hides the whole note card, because the text's parent is
        /// deactivated. Only toned, non-empty notes reach the 3D result label; a neutral tone 0
        /// note sends "" there, which clears it.
        /// </summary>
        void Note(TextMeshProUGUI t, string s, int tone = 0)
        {
            if (!t)
            {
                return;
            }

            var has = !string.IsNullOrEmpty(s);
            t.transform.parent.gameObject.SetActive(has);
            SetText(t, s);
            ToneNote(t, tone);
            ResultTo3D(has && tone != 0 ? s : "", tone);
        }

        /// <summary>
        /// Creates the in-world result label 1.2 units tall at the given width. It starts hidden,
        /// with centred, wrapping text.
        /// </summary>
        TextMeshPro ResultLabel(Transform parent, float y, float width)
        {
            var l = Label(parent, "", CGood, 2.3f, "Result Label");
            l.transform.localPosition = new Vector3(0f, y, 0f);
            l.textWrappingMode = TextWrappingModes.Normal;
            l.rectTransform.sizeDelta = new Vector2(width, 1.2f);
            l.alignment = TextAlignmentOptions.Center;
            l.gameObject.SetActive(false);
            return l;
        }

        // The message card mirrors a result into the 3D viewport. The card's own label keeps the full text, but the
        // in-world label shows only its first two sentences.
        void ResultTo3D(string s, int tone)
        {
            if (!_result3D)
            {
                return;
            }

            // Keep everything up to the second।
            var clean = s;
            // Example: "A। B। C।" keeps "A। B।". A string with zero or one mark stays whole,
            // because `nextEnd` is then -1.
            var firstEnd = clean.IndexOf("।");
            var nextEnd = firstEnd >= 0 ? clean.IndexOf("।", firstEnd + 1) : -1;
            if (nextEnd > 0)
            {
                clean = clean.Substring(0, nextEnd + 1);
            }

            // An empty result clears the text but leaves the colour unchanged.
            if (string.IsNullOrEmpty(clean))
            {
                _result3D.text = "";
                return;
            }

            _result3D.text = P(clean);
            // Tone 1 gets the green colour; every other tone, including 2, gets the red one.
            _result3D.color = tone == 1 ? Hex("8ce99a", 1f) : Hex("ff8a80", 1f);
        }

        // Labeled meter row: name, filled bar showing a 0–1 value, value text on the right
        Meter MakeMeter(Transform parent, string label, Color fill)
        {
            var row = HBox(parent, 10f, TextAnchor.MiddleLeft, "Meter");
            var name = Txt(row, label, 15f, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
            // Layout sizing and wrapping are set only on a `_fresh` build. A rebuilt row keeps the
            // values it already has.
            if (_fresh)
            {
                var nameLe = Get<LayoutElement>(name.gameObject);
                nameLe.minWidth = nameLe.preferredWidth = 122f;
                name.textWrappingMode = TextWrappingModes.Normal;
            }

            var bar = Plain(row, "Bar", new Color(1f, 1f, 1f, 0.12f), 0f, 14f, 7f);
            if (_fresh)
            {
                Flex(bar.gameObject, 1f);
            }

            var fillTr = UiRect("Fill", bar.transform, true);
            var first = _fresh;
            var fillImg = Get<Image>(fillTr.gameObject);
            // The fill is anchored to the whole bar with zero offsets. `SetMeter` then sets only
            // `anchorMax.x`, so the fill widens from the left edge.
            if (first)
            {
                fillTr.anchorMin = Vector2.zero;
                fillTr.anchorMax = Vector2.one;
                fillTr.offsetMin = fillTr.offsetMax = Vector2.zero;
                fillImg.sprite = Round;
                fillImg.type = Image.Type.Sliced;
                fillImg.pixelsPerUnitMultiplier = 768f / 168f;
                fillImg.color = fill;
                fillImg.raycastTarget = false;
            }

            var value = Txt(row, "", 15f, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Value");
            if (_fresh)
            {
                var valueLe = Get<LayoutElement>(value.gameObject);
                valueLe.minWidth = valueLe.preferredWidth = 54f;
                value.textWrappingMode = TextWrappingModes.NoWrap;
            }

            return new Meter {fill = fillTr, fillImg = fillImg, value = value};
        }

        /// <summary>
        /// The value is clamped to 0–1 and becomes the fill's right anchor. For example, f=0.5
        /// gives anchorMax (0.5, 1), which is half the bar. At 0.005 or less the fill object is
        /// hidden. A null meter or fill makes the call do nothing. A null value label only skips
        /// the text.
        /// </summary>
        static void SetMeter(Meter m, float f, string text)
        {
            if (m == null || m.fill == null)
            {
                return;
            }

            f = Mathf.Clamp01(f);
            m.fill.anchorMax = new Vector2(f, 1f);
            m.fill.gameObject.SetActive(f > 0.005f);
            if (m.value)
            {
                m.value.text = P(text);
            }
        }

        /// <summary>
        /// The fraction is clamped to 0–1, then scaled and rounded. For example, 0.456 gives 46 and
        /// 1.3 gives 100, formatted by `FossilContent.Bn` with "%" added.
        /// </summary>
        static string BnPct(float f)
        {
            return FossilContent.Bn(Mathf.RoundToInt(Mathf.Clamp01(f) * 100f)) + "%";
        }

        // Slider with a head row: label on the left, value on the right
        TextMeshProUGUI SliderRow(Transform parent, string label, out Slider s, float min, float max, Color fill, UnityAction<float> change)
        {
            // The head row holds the label, stretched by `Flex`, and the value text. The slider is
            // created under the same parent, after the head, so it sits below it. The caller gets
            // the slider through `s` and the value text as the return value, which it updates
            // itself.
            var head = HBox(parent, 8f, TextAnchor.MiddleLeft, "Slider Head");
            var name = Txt(head, label, 16f, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
            if (_fresh)
            {
                Flex(name.gameObject, 1f);
            }

            var value = Txt(head, "", 18f, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Value");
            if (_fresh)
            {
                value.textWrappingMode = TextWrappingModes.NoWrap;
            }

            s = MakeSlider(parent, "Slider", min, max, fill, change);
            return value;
        }

        RectTransform Block(Transform parent, string objName, string title)
        {
            var b = InfoBlock(parent, objName);
            // The section header is added only when a non-empty title is given.
            if (!string.IsNullOrEmpty(title))
            {
                SectionHeader(b, title, "");
            }

            return b;
        }

        // Applies a selector pill's on and disabled state
        void ButtonState(Pill p, bool on, bool disabled)
        {
            SetPillOn(p, on);
            SetPillDisabled(p, disabled);
        }

        #endregion

        #region Reset & persist

        // Clears every formation reference before a fresh build
        void ClearFormationRefs()
        {
            // The lists are cleared rather than replaced, so the same list instances carry into
            // the next build. `_ffPlanktonHome` must stay index-aligned with `_ffPlankton`, so
            // both are cleared together.
            _ffRoot = _ffLife = _ffCoal = _ffOil = _ffGas = _ffCap = _ffWater = null;
            _ffLayer.Clear();
            _ffPlants.Clear();
            _ffPlankton.Clear();
            _ffPlanktonHome.Clear();
            _ffLifeR.Clear();
            _ffTitle = _ffAge = _ffPress = null;
            _ffSrc = null;
            _ffSlider = null;
            _ffTimeT = _ffMsg = null;
            _ffP = _ffH = null;
            _ffAsk = null;
        }
        #endregion

        #region Part 1 — formation of fossil fuels
        void BuildFormationStage()
        {
            // Every object here starts at a fixed local position except the sediment layers.
            // `UpdateFormation` stacks those layers and switches all visibility each frame from
            // source and age.
            _ffRoot = Node("Fossil Model", _view, true).transform;

            // Bedrock and the sea the creatures live in
            Box(_ffRoot, "Bedrock", new Vector3(0f, -1.75f, 0f), new Vector3(6f, 0.3f, 1.4f), Hex("495057", 1f));
            _ffWater = Box(_ffRoot, "Sea", new Vector3(0f, -1.1f, 0f), new Vector3(6f, 1f, 1.3f), Hex("4dabf7", 0.35f)).transform;

            // Six sediment layers, bottom to top (scaled by thickness while ageing)
            string[] sc = {"c49a6c", "a8805a", "d4b483", "8d6e4c", "b08d5e", "c8a77a"};
            for (var i = 0; i < 6; i++)
            {
                // The layers are created at the origin with full thickness 0.38. `UpdateFormation`
                // reveals, thins and stacks them.
                _ffLayer.Add(Box(_ffRoot, "Sediment " + (i + 1), Vector3.zero, new Vector3(6f, 0.38f, 1.4f), Hex(sc[i], 1f)).transform);
            }

            // Life before burial: a forest for Source 1, plankton for Source 2
            _ffLife = Node("Organisms", _ffRoot, false).transform;
            for (var tr = 0; tr < 7; tr++)
            {
                // Tree X positions run from -2.6 in steps of 0.85, up to 2.5 for the seventh tree.
                var t = Node("Tree " + (tr + 1), _ffLife, false).transform;
                t.localPosition = new Vector3(-2.6f + tr * 0.85f, -1.6f, (tr * 3 % 3 - 1) * 0.3f);
                // `_ffLifeR` collects trunks, leaves and plankton. `UpdateFormation` picks each
                // renderer's base colour by its object name, so these names must match the ones
                // checked there.
                _ffLifeR.Add(Cyl(t, "Trunk", new Vector3(0f, 0.45f, 0f), 0.08f, 0.9f, Hex("8d5a2b", 1f)));
                _ffLifeR.Add(Orb(t, "Leaves", new Vector3(0f, 1.05f, 0f), 0.38f, Hex("2f9e44", 1f)));
                _ffPlants.Add(t);
            }

            for (var i = 0; i < 28; i++)
            {
                // Each plankton spawns at a random point in the sea volume. That point is saved as
                // its home, so the sway and sinking in `UpdateFormation` are offsets from where it
                // started.
                var d = Orb(_ffLife, "Plankton " + (i + 1), new Vector3(Random.Range(-2.8f, 2.8f), Random.Range(-1.55f, -0.7f), Random.Range(-0.5f, 0.5f)), 0.07f, Hex("63e6be", 1f), Hex("63e6be", 1f) * 0.3f);
                _ffPlankton.Add(d.transform);
                _ffPlanktonHome.Add(d.transform.localPosition);
                _ffLifeR.Add(d);
            }

            // The finished products
            _ffCoal = Box(_ffRoot, "Coal Seam", new Vector3(0f, -1.45f, 0f), new Vector3(5.6f, 0.25f, 1.42f), Hex("212529", 1f)).transform;
            _ffCap = Box(_ffRoot, "Cap Rock", new Vector3(0f, -0.55f, 0f), new Vector3(6f, 0.2f, 1.42f), Hex("6c757d", 1f)).transform;
            _ffOil = Part3D(_ffRoot, "Oil Pocket", SphereMesh, SolidMat, new Vector3(0f, -1.2f, -0.5f), new Vector3(2.6f, 0.5f, 0.5f), Hex("3d2b1f", 1f), Hex("3d2b1f", 1f) * 0.1f).transform;
            _ffGas = Part3D(_ffRoot, "Gas Pocket", SphereMesh, GlassMat, new Vector3(0f, -0.82f, -0.5f), new Vector3(2.2f, 0.35f, 0.4f), Hex("a5d8ff", 0.6f), default(Color)).transform;
            _ffAge = Tag3D(_ffRoot, "", new Vector3(2.4f, 1.5f, 0f), Hex("ffe066", 1f), 2.2f, "Age Label");
            _ffPress = Tag3D(_ffRoot, "", new Vector3(-2.2f, 1.5f, 0f), Hex("ffc9c9", 1f), 1.9f, "Pressure Label");

            _ffTitle = Label(_ffRoot, "", CLabel, 3.4f, "Name Label");
            _ffTitle.transform.localPosition = new Vector3(0f, 2.2f, 0f);
            _result3D = ResultLabel(_ffRoot, 1.85f, 9f);
        }

        void BuildFormationControls(Transform content)
        {
            var col = VBox(content, 10f, "Formation Panel");
            Section(col, "কী মাটিচাপা পড়ল?");
            // Picking a source records the "f_src" guide step. It then restarts the run, so time,
            // the slider, the completion latch and the message all reset.
            _ffSrc = PillFlow(col, "Source Buttons", 2, 1, 15f, i =>
            {
                Done("f_src");
                _ffSource = i;
                FormationRestart();
            });
            for (var i = 0; i < 2; i++)
            {
                SetPillText(_ffSrc[i], FossilContent.FSource[i]);
            }

            // The slider spans 0–300, the same range `FormationUI` divides by. Dragging it records
            // "f_time" and refreshes the UI only. The 3D scene follows through `UpdateFormation`.
            _ffTimeT = SliderRow(col, "সময় (মিলিয়ন বছর)", out _ffSlider, 0f, 300f, Hex("e8590c", 1f), v =>
            {
                Done("f_time");
                _ffTime = v;
                FormationUI();
            });

            var card = Card(col, "Conditions", CPanelCard, 12f, new RectOffset(12, 12, PmCount, 12), 8f);
            _ffP = MakeMeter(card.transform, "চাপ", Hex("ff8787", 1f));
            _ffH = MakeMeter(card.transform, "তাপমাত্রা", Hex("ffa94d", 1f));

            NoteCard(col, out _ffMsg);
            _ffAsk = MakeAsk(col, "Formation Ask", FossilContent.FQuiz, null);
            Pause(col);
            // Registers this column as the control root for `Part`, and `BuildFormationInfo`
            // registers its pane under the same key.
            _ctrlRoots[Part] = col.gameObject;
        }

        void BuildFormationInfo(Transform content)
        {
            var col = VBox(content, 12f, "Formation Info");
            InfoHeader(col, "জীবাশ্ম জ্বালানি", FossilContent.PartTags[0], "লক্ষ বছরের চাপ আর তাপের ফল");
            var intro = InfoBlock(col, "Intro");
            InfoText(intro, "বহু প্রাচীনকালের উদ্ভিদ ও প্রাণীর দেহাবশেষ মাটিচাপা পড়ে বায়ুর অনুপস্থিতিতে শত শত মিলিয়ন বছর ধরে উচ্চ চাপ ও তাপে বদলে তৈরি হয়েছে <b>কয়লা, পেট্রোলিয়াম ও প্রাকৃতিক গ্যাস</b>। এদের বলে <b>জীবাশ্ম জ্বালানি</b>; এদের মূল উপাদান কার্বন ও কার্বনের যৌগ।", 18f, CInk, "Body");
            Table(col, "Gas Table", "প্রাকৃতিক গ্যাসের উপাদান", FossilContent.FHead, FossilContent.FRows, 1.4f);
            PointCards(col, FossilContent.FPoints);
            ExampleCards(col, FossilContent.FExamples);
            _panes[Part] = col.gameObject;
        }

        void ResetFormation()
        {
            // Clears the quiz and goes back to the first source before the shared restart.
            AskReset(_ffAsk);
            _ffSource = 0;
            FormationRestart();
        }

        void FormationRestart()
        {
            _ffTime = 0f;
            _ffDone = false;
            if (_ffSlider)
            {
                // `SetValueWithoutNotify` moves the slider back to 0 without running its callback.
                // That callback would otherwise mark "f_time" as done and call `FormationUI` a
                // second time.
                _ffSlider.SetValueWithoutNotify(0f);
            }

            Note(_ffMsg, "", 0);
            FormationUI();
        }

        // Conditions derive from time: chemistry can't be dragged, only the waiting can
        void FormationUI()
        {
            if (_ffSrc != null)
            {
                for (var i = 0; i < 2; i++)
                {
                    SetPillOn(_ffSrc[i], i == _ffSource);
                }
            }

            // f is the share of the 300-unit span. Pressure fills at f×1.1 (full from about 273)
            // and heat at f×1.05 (full from about 286). Both word labels switch at f 0.2 and 0.6,
            // which is time 60 and 180. For example, time 150 gives f 0.5, a pressure fill of 0.55
            // and the middle word.
            var f = _ffTime / 300f;
            SetText(_ffTimeT, FossilContent.Bn(Mathf.RoundToInt(_ffTime)) + " মিলিয়ন বছর");
            SetMeter(_ffP, Mathf.Clamp01(f * 1.1f), f < 0.2f ? "কম" : f < 0.6f ? "বাড়ছে" : "খুব বেশি");
            SetMeter(_ffH, Mathf.Clamp01(f * 1.05f), f < 0.2f ? "স্বাভাবিক" : f < 0.6f ? "বাড়ছে" : "অনেক বেশি");
            SetLabel(_ffAge, FossilContent.Bn(Mathf.RoundToInt(_ffTime)) + " মিলিয়ন বছর", Hex("ffe066", 1f));
            // The pressure tag appears once f passes 0.15, which is time 45.
            SetLabel(_ffPress, f > 0.15f ? "চাপ ও তাপ বাড়ছে" : "", Hex("ffc9c9", 1f));

            string msg;
            // The message bands are: below 20 depends on source, then 20–120, then 120–220, and
            // from 220 on it depends on source. The same 20 and 220 thresholds drive the 3D scene.
            if (_ffTime < 20f)
            {
                msg = _ffSource == 0 ? "ঘন বনজঙ্গল আর নিচু জলাভূমি" : "সাগরে ভাসছে অসংখ্য প্লাঙ্কটন";
            }
            else if (_ffTime < 120f)
            {
                msg = "দেহাবশেষের উপর পলির আস্তরণ জমছে";
            }
            else if (_ffTime < 220f)
            {
                msg = "বায়ুর অভাবে উচ্চ চাপ ও তাপে রাসায়নিক পরিবর্তন";
            }
            else
            {
                msg = _ffSource == 0 ? "তৈরি হলো কয়লা" : "তৈরি হলো পেট্রোলিয়াম ও প্রাকৃতিক গ্যাস";
            }

            SetLabel(_ffTitle, msg, CLabel);

            // `_ffDone` is a latch, so crossing 220 gives the note, flash and celebration once.
            // Dragging back below 220 re-arms it, so crossing again repeats the reward. The note
            // uses tone 1, so it is mirrored to the 3D label in green.
            if (_ffTime >= 220f && !_ffDone)
            {
                _ffDone = true;
                Note(_ffMsg, "<b>" + FossilContent.FProduct[_ffSource] + "!</b> " + (_ffSource == 0 ? "বড় বড় উদ্ভিদ থেকে কার্বনসমৃদ্ধ কয়লা তৈরি হয়েছে।" : "প্লাঙ্কটন ও মৃত প্রাণী থেকে পেট্রোলিয়াম, আর তার উপরে আটকে থাকা প্রাকৃতিক গ্যাস।"), 1);
                ShowFlash(FossilContent.FProduct[_ffSource], "জীবাশ্ম জ্বালানি", 2.4f);
                Celebrate(new Vector3(0f, -1f, 0f));
            }
            else if (_ffTime < 220f && _ffDone)
            {
                _ffDone = false;
            }

            ShowTip(_ffTime < 220f ? "স্লাইডার টেনে সময় এগিয়ে নিন।" : "জীবাশ্ম জ্বালানি তৈরি হতে লাখো বছর লাগে, কিন্তু পোড়াতে লাগে কয়েক সেকেন্ড।");
            UpdateBadge();
        }

        void UpdateFormation(float dt, float raw)
        {
            // The scene is derived fresh every frame from `_ffTime` and `_ffSource` alone.
            // Scrubbing backward rebuilds the earlier state exactly.
            var t = Time.time;
            var age = _ffTime;
            var source = _ffSource == 0;

            // Sediment stacks as the burial deepens — layers thin slightly as they're compacted
            var y = -1.35f;
            for (var i = 0; i < _ffLayer.Count; i++)
            {
                // Layer i appears after age 20 + 30i, which is 20, 50, 80, 110, 140 and 170.
                var on = age > 20f + i * 30f;
                var layer = _ffLayer[i];
                if (!layer)
                {
                    continue;
                }

                if (layer.gameObject.activeSelf != on)
                {
                    layer.gameObject.SetActive(on);
                }

                // Over the 150 units after a layer appears, its thickness shrinks from 1 to 0.75
                // of 0.38. For example, at age 200, layer 0 gives (200−20)/150 = 1.2, clamped to
                // 1, so thickness 0.285. Hidden layers are rescaled too, but they are not
                // positioned and add nothing to `y`.
                var shrink = Mathf.Lerp(1f, 0.75f, Mathf.Clamp01((age - 20f - i * 30f) / 150f));
                var th = 0.38f * shrink;
                layer.localScale = new Vector3(6f, th, 1.4f);
                if (on)
                {
                    layer.localPosition = new Vector3(0f, y + th * 0.5f + 0.18f, 0f);
                    y += th;
                }
            }

            if (_ffWater)
            {
                // The sea shows only for the plankton source, and only before age 20.
                _ffWater.gameObject.SetActive(!source && age < 20f);
            }

            // The living world: topples and bleaches as it's buried, then disappears entirely
            var fallen = Mathf.Clamp01((age - 10f) / 40f);
            var bleach = Mathf.Clamp01((age - 120f) / 100f);
            var done = age >= 220f;
            foreach (var p in _ffPlants)
            {
                if (p)
                {
                    p.gameObject.SetActive(source && !done);
                    p.localRotation = Quaternion.Euler(0f, 0f, 85f * fallen);
                    p.localScale = new Vector3(1f, Mathf.Lerp(1f, 0.4f, fallen), 1f);
                }
            }

            for (var i = 0; i < _ffPlankton.Count; i++)
            {
                var p = _ffPlankton[i];
                if (p)
                {
                    p.gameObject.SetActive(!source && !done);
                    var h = _ffPlanktonHome[i];
                    // Plankton sway around their home X only before age 20. They then sink from
                    // their home Y toward -1.5 as `fallen` rises.
                    p.localPosition = new Vector3(h.x + (age < 20f ? Wave(t, 0.8f, 0.05f, i) : 0f), Mathf.Lerp(h.y, -1.5f, fallen), h.z);
                }
            }

            // The tint is at least half of `fallen`, so buried life darkens before 120. The slower
            // `bleach` then takes over up to the full dark brown. The result multiplies each
            // renderer's base colour, and any name other than "Trunk" or "Leaves" gets the
            // plankton colour. Emission is set to black.
            var bleachTo = Mathf.Max(fallen * 0.5f, bleach);
            var tint = Color.Lerp(Color.white, new Color(0.25f, 0.2f, 0.15f), bleachTo);
            for (var i = 0; i < _ffLifeR.Count; i++)
            {
                var r = _ffLifeR[i];
                if (r)
                {
                    var c = r.name == "Trunk" ? Hex("8d5a2b", 1f) : r.name == "Leaves" ? Hex("2f9e44", 1f) : Hex("63e6be", 1f);
                    Tint(r, c * tint, Color.black);
                }
            }

            // The finished product takes over once both source and time are there
            if (_ffCoal)
            {
                _ffCoal.gameObject.SetActive(source && done);
            }

            if (_ffOil)
            {
                _ffOil.gameObject.SetActive(!source && done);
            }

            if (_ffGas)
            {
                _ffGas.gameObject.SetActive(!source && done);
            }

            if (_ffCap)
            {
                _ffCap.gameObject.SetActive(!source && done);
            }

            // A slow breathe on the formed oil pocket
            if (_ffOil && done)
            {
                // The oil pocket's Y scale swings by ±0.02 around 0.5 in a sine of the current
                // time. It is written only while the pocket is shown.
                _ffOil.localScale = new Vector3(2.6f, 0.5f + 0.02f * Mathf.Sin(t * 2f), 0.5f);
            }
        }

        string FormationBadge()
        {
            // Shows the current source name and the rounded time.
            return FossilContent.FSource[_ffSource] + " · " + FossilContent.Bn(Mathf.RoundToInt(_ffTime)) + " মি. বছর";
        }

        void FormationGuide()
        {
            // Hint order: the time slider until 220 is reached. Next, the second source pill, if
            // only source 0 has been used and the source pills were never touched. Then the quiz
            // guide, falling back to "none" when `AskGuide` returns false.
            if (_ffTime < 220f)
            {
                // Once "f_time" has been recorded, the hint shown is "f_time2*" in place of
                // "f_time".
                Hint(_gDone.Contains("f_time") ? "f_time2*" : "f_time", null, _ffSlider ? (RectTransform)_ffSlider.transform : null);
                return;
            }

            if (_ffSource == 0 && !_gDone.Contains("f_src"))
            {
                Hint("f_src", new[] {_ffSrc[1]});
                return;
            }

            if (!AskGuide(_ffAsk))
            {
                Hint("none");
            }
        }
        #endregion

        #region Fuels & gas molecules

        // Ethene, ethanol, ethyne, ethanal, ethanoic acid and sodium ethanoate as flat ball-and-stick layouts.
        // `group` = the molecule's most visible part.
        static void FgMolecule(int id, List<SAtom> a, List<SBond> b, out Vector3 group)
        {
            // Clears both output lists, so they can be reused between calls. Bonds refer to atoms
            // by their index in `a`, so the order of `AddAtom` calls defines those indices. All
            // atoms lie in the z=0 plane.
            a.Clear();
            b.Clear();
            group = Vector3.zero;
            void AddAtom(string el, float x, float y) => a.Add(new SAtom { el = el, p = new Vector3(x, y, 0f) });
            void AddBond(int from, int to, int order) => b.Add(new SBond { a = from, b = to, order = order });
            switch (id)
            {
                case 0: // ethene, C=C
                    AddAtom("C", -0.55f, 0f); AddAtom("C", 0.55f, 0f);
                    AddAtom("H", -1.15f, 0.75f); AddAtom("H", -1.15f, -0.75f); AddAtom("H", 1.15f, 0.75f); AddAtom("H", 1.15f, -0.75f);
                    AddBond(0, 1, 2); AddBond(0, 2, 1); AddBond(0, 3, 1); AddBond(1, 4, 1); AddBond(1, 5, 1);
                    group = new Vector3(0f, 0f, 0f);
                    break;
                case 1: // ethanol CH3-CH2-OH
                    AddAtom("C", -1f, 0f); AddAtom("C", 0.05f, 0f); AddAtom("O", 1.1f, 0f);
                    // Atom indices are 0 and 1 for the carbons, 2 for the oxygen and 3 for the
                    // hydroxyl H. This is why the bond (2, 3) joins O to H.
                    AddAtom("H", 1.7f, 0.6f); AddAtom("H", -1f, 0.9f); AddAtom("H", -1f, -0.9f); AddAtom("H", -1.9f, 0f); AddAtom("H", 0.05f, 0.9f); AddAtom("H", 0.05f, -0.9f);
                    AddBond(0, 1, 1); AddBond(1, 2, 1); AddBond(2, 3, 1); AddBond(0, 4, 1); AddBond(0, 5, 1); AddBond(0, 6, 1); AddBond(1, 7, 1); AddBond(1, 8, 1);
                    group = new Vector3(1.35f, 0.25f, 0f);
                    break;
                case 2: // ethyne, linear
                    AddAtom("C", -0.55f, 0f); AddAtom("C", 0.55f, 0f);
                    AddAtom("H", -1.45f, 0f); AddAtom("H", 1.45f, 0f);
                    AddBond(0, 1, 3); AddBond(0, 2, 1); AddBond(1, 3, 1);
                    group = new Vector3(0f, 0f, 0f);
                    break;
                case 3: // ethanal CH3-CHO
                    AddAtom("C", -0.8f, 0f); AddAtom("C", 0.25f, 0f); AddAtom("O", 0.9f, 0.8f); AddAtom("H", 0.9f, -0.75f);
                    AddAtom("H", -0.8f, 0.9f); AddAtom("H", -0.8f, -0.9f); AddAtom("H", -1.7f, 0f);
                    AddBond(0, 1, 1); AddBond(1, 2, 2); AddBond(1, 3, 1); AddBond(0, 4, 1); AddBond(0, 5, 1); AddBond(0, 6, 1);
                    group = new Vector3(0.65f, 0f, 0f);
                    break;
                // Any id that is not 0–3 lands here, including negatives. Only id 4 gets the H at
                // index 4; every other id gets Na there, placed slightly farther out. The bond (3,
                // 4) joins that atom to the single-bonded oxygen.
                default: // ethanoic acid (id 4) / sodium ethanoate (otherwise)
                    AddAtom("C", -0.8f, 0f); AddAtom("C", 0.25f, 0f); AddAtom("O", 0.9f, 0.8f); AddAtom("O", 0.95f, -0.7f);
                    AddAtom(id == 4 ? "H" : "Na", id == 4 ? 1.75f : 1.9f, -0.7f);
                    AddAtom("H", -0.8f, 0.9f); AddAtom("H", -0.8f, -0.9f); AddAtom("H", -1.7f, 0f);
                    AddBond(0, 1, 1); AddBond(1, 2, 2); AddBond(1, 3, 1); AddBond(3, 4, 1); AddBond(0, 5, 1); AddBond(0, 6, 1); AddBond(0, 7, 1);
                    group = new Vector3(0.9f, 0f, 0f);
                    break;
            }
        }
        #endregion
    }
}
