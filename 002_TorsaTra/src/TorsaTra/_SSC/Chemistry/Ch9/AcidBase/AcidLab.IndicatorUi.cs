#if !UNITY_SERVER
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch9.AcidBase
{
    public partial class AcidLab : MonoBehaviour
    {
        void StepIdStrong(float dt)
        {
            // ---------- switch and bulbs ----------
            _isK = Mathf.MoveTowards(_isK, _isOn ? 1 : 0, dt * 2.5f);
            if (_isSwArm)
            {
                var qt = Quaternion.Slerp(_isSwArm.localRotation,
                    Quaternion.Euler(0, 0, _isOn ? 0f : 28f), dt * 10);
                _isSwArm.localRotation = qt;
            }

            for (int k = 0; k < 2; k++)
            {
                float br = IsBright(k);
                // incandescent look: softer than a laser filament, with an emitter halo
                Tint(_isBulb[k], Hex("fff3bf", .35f + .40f * br), Hex("ffd43b") * (1.5f * br * glowStrength));
                Tint(_isFil[k], Color.Lerp(Hex("5c5f66"), Hex("ffa94d"), br), Hex("ffa94d") * (2f * br));
                if (_isGlow[k])
                    TintColor(_isGlow[k].GetComponent<MeshRenderer>(),
                        new Color(1f, .83f, .23f, .8f * br * glowStrength));

                // ---------- particles drifting inside the zoom view ----------
                if (_isZoomOn && _isZoomG[k])
                {
                    var pts = _isParts[k]; var vv = _isVel[k];
                    for (int p = 0; p < pts.Count; p++)
                    {
                        var t = pts[p];
                        if (!t) continue;
                        // velocity gets a random nudge each frame and clamps again
                        var vel = vv[p] + UnityEngine.Random.insideUnitSphere * (dt * 1.2f);
                        vel = Vector3.ClampMagnitude(vel, 0.45f);
                        var np = t.localPosition + vel * dt;
                        if (np.magnitude > 0.78f) { vel = Vector3.Reflect(vel, np.normalized); np = np.normalized * 0.78f; }
                        vv[p] = vel;
                        t.localPosition = np;
                        t.Rotate(0, dt * 40, 0, Space.Self);
                    }
                }
            }

            // report once, after the switch has fully closed
            if (_isOn && !_isWasOn && _isK > .95f)
            {
                _isWasOn = true;
                ShowResult("HCl-এ বাতি <b>উজ্জ্বল</b>, CH<sub>3</sub>COOH-এ <b>খুব নিভু</b>। দুটির ঘনমাত্রা সমান, তবু আয়নের সংখ্যা আলাদা।", 1);
            }

            SetMeter(_isI0, IsBright(0), AcidContent.Bn(Mathf.RoundToInt(IsBright(0) * 100f)) + "%");
            SetMeter(_isI1, IsBright(1), AcidContent.Bn(Mathf.RoundToInt(IsBright(1) * 100f)) + "%");
        }

        #region identification ui

        void IdUI()
        {
            bool busy = _idAnimS >= 0;
            if (_idMode == 0)
            {
                SetPillText(_idTest, busy ? "পরীক্ষা চলছে..." : "পরীক্ষা করুন");
                ButtonState(_idTest, false, busy);
                ShowActions(_idTest, _idFresh);
                if (_idQ != null && !_idQ.Over) QGuide(_idQ);
                else { Guide(new[] { "নমুনা বেছে নিন", "নির্দেশক বেছে নিন", "\"পরীক্ষা করুন\" চাপুন" }, 2); PointAll(new[] { _idTest }, null); }
            }
            else
            {
                SetPillText(_isSw, _isOn ? "সুইচ বন্ধ করুন" : "সুইচ চালু করুন"); SetPillOn(_isSw, _isOn);
                SetPillText(_isZoom, _isZoomOn ? "কণা লুকান" : "ভেতরের কণা দেখুন"); SetPillOn(_isZoom, _isZoomOn);
                ShowActions(_isSw, _isZoom);
                if (_isQ != null && !_isQ.Over) QGuide(_isQ);
                else { Guide(new[] { "সুইচ চালু করে বাতি দেখুন", "ভেতরের কণা দেখুন" }, _isOn ? 1 : 0); PointAll(new[] { _isOn ? _isZoom : _isSw }, null); }
            }
            UpdateBadge();
        }

        string IdBadge()
        {
            return _idMode == 0
                ? "নমুনা: " + IdSamples[_idSample] + " · নির্দেশক: " + IdInds[_idInd]
                : "তীব্র ও দুর্বল এসিড · সুইচ " + (_isOn ? "চালু" : "বন্ধ");
        }
        #endregion

        #region controls
        void BuildIdControls(Transform content)
        {
            var b = VBox(content, 10, "Indicator Panel");
            _idModes = Modes(b, new[] { "নির্দেশক পরীক্ষা", "তীব্র ও দুর্বল এসিড" }, SetIdMode);

            // ---- indicator identification ----
            _idCtrl0 = VBox(b, 10, "Indicator Controls");
            _idSamplePills = Choices(_idCtrl0, "নমুনা (বিকারে চাপ দিলেও হবে)", IdSamples, 15, IdPickSample, out _idSampleBox);
            _idIndPills = Choices(_idCtrl0, "নির্দেশক", IdInds, 15, IdPickInd, out _idIndBox);
            _idAsk = MakeAsk(_idCtrl0, "Indicator Ask", 3, k => QPick(_idQ, k));
            NoteCard(_idCtrl0, out _idMsg);

            // ---- strong vs weak ----
            _idCtrl1 = VBox(b, 10, "Strength Controls");
            var set = InfoBlock(_idCtrl1, "Setup");
            InfoText(set, "দুই বিকারে <b>সমান ঘনমাত্রার</b> (০.১ mol/L) দুটি এসিড। দুটিতেই গ্রাফাইট দণ্ড, বাতি আর ব্যাটারি একই।", 15, CInk, "Body");
            _isAsk = MakeAsk(_idCtrl1, "Strength Ask", 3, k => QPick(_isQ, k));
            NoteCard(_idCtrl1, out _isMsg);

            Pause(b);
            _idTest = ActionButton("পরীক্ষা করুন", IdRun);
            _idFresh = ActionButton("সব নতুন করে", () => { int m = _idMode; ResetId(); SetIdMode(m); });

            _isSw = ActionButton("সুইচ চালু করুন", () =>
            {
                _isOn = !_isOn;
                if (!_isOn) _isWasOn = false;
                IdUI();
            });
            _isZoom = ActionButton("ভেতরের কণা দেখুন", () =>
            {
                _isZoomOn = !_isZoomOn;
                for (int c = 0; c < 2; c++)
                    if (_isZoomG[c]) _isZoomG[c].gameObject.SetActive(_isZoomOn);
                SetExtents(5f, _isZoomOn ? 3.6f : 2.9f);
                if (_isZoomOn) ShowResult("<b>HCl:</b> প্রায় সব অণু H<sup>+</sup> আর Cl<sup>−</sup> আয়নে ভেঙেছে।\n<b>CH<sub>3</sub>COOH:</b> বেশির ভাগ অণু অটুট, খুব অল্প আয়ন।", 0);
                IdUI();
            });
            _ctrlRoots[0] = b.gameObject;
        }
        #endregion

        #region infopage
        void BuildIdInfo(Transform content)
        {
            var b = VBox(content, 12, "Indicator Info");
            InfoHeader(b, "৯.১ · Indicator", AcidContent.PartTags[0], "নির্দেশক দিয়ে এসিড ও ক্ষার চিনি");

            _idInfo0 = VBox(b, 12, "Indicator Info A");
            var i1 = InfoBlock(_idInfo0, "Body");
            InfoText(i1, "স্বাদ নিয়ে বা ছুঁয়ে কখনো এসিড-ক্ষার চেনা যায় না, তাতে বিপদ। <b>নির্দেশক</b> এমন পদার্থ যার রং এসিড ও ক্ষারে আলাদা হয়। লিটমাস, ফেনলফথালিন আর মিথাইল অরেঞ্জ ল্যাবে সবচেয়ে বেশি ব্যবহৃত হয়।", 16, CInk, "Body");
            var col = Block(_idInfo0, "Colours", "নির্দেশকের রং");
            GridRow(col, new[] { "নির্দেশক", "এসিডে", "নিরপেক্ষে", "ক্ষারে" }, true, out _);
            GridRow(col, new[] { "নীল লিটমাস", "<color=#FF8787>লাল</color>", "নীল", "নীল" }, false, out _);
            GridRow(col, new[] { "লাল লিটমাস", "লাল", "লাল", "<color=#74C0FC>নীল</color>" }, false, out _);
            GridRow(col, new[] { "ফেনলফথালিন", "বর্ণহীন", "বর্ণহীন", "<color=#F783AC>গোলাপি</color>" }, false, out _);
            GridRow(col, new[] { "মিথাইল অরেঞ্জ", "<color=#FF8787>লাল</color>", "<color=#FFD43B>হলুদ</color>", "<color=#FFD43B>হলুদ</color>" }, false, out _);
            var book = Block(_idInfo0, "Notebook", "পর্যবেক্ষণের খাতা");
            GridRow(book, new[] { "নমুনা", "যা দেখা গেল", "সিদ্ধান্ত" }, true, out _);
            for (int s = 0; s < 5; s++)
            { GridRow(book, new[] { IdSamples[s], "–", "?" }, false, out var r); _idRows.Add(r); }
            InfoText(book, "একটি লিটমাস বদলায়নি মানেই নিরপেক্ষ নয়। নিরপেক্ষ বলতে দুই রঙের লিটমাসই পরীক্ষা করতে হয়।", 13, CMuted, "Note");

            _idInfo1 = VBox(b, 12, "Indicator Info B");
            var i2 = InfoBlock(_idInfo1, "Strong");
            InfoText(i2, "সমান ঘনমাত্রার <b>HCl</b> পানিতে প্রায় পুরোটা আয়নিত হয়, তাই <b>তীব্র এসিড</b>। <b>CH<sub>3</sub>COOH</b> (ভিনেগারের এসিড) খুব অল্প অংশ আয়নিত হয়, তাই <b>দুর্বল এসিড</b>। আয়ন যত বেশি, তড়িৎ পরিবহন তত বেশি, বাতি তত উজ্জ্বল।", 16, CInk, "Body");
            InfoText(i2, "HCl → H<sup>+</sup> + Cl<sup>−</sup>  (প্রায় সম্পূর্ণ)\nCH<sub>3</sub>COOH ⇌ H<sup>+</sup> + CH<sub>3</sub>COO<sup>−</sup>  (আংশিক)", 15, CTeal, "Rx");
            var mt = Block(_idInfo1, "Meters", "মাপ");
            _isM0 = MakeMeter(mt, "HCl: আয়নিত অণু", Hex("ff8787"));
            _isM1 = MakeMeter(mt, "CH<sub>3</sub>COOH: আয়নিত অণু", Hex("74c0fc"));
            _isI0 = MakeMeter(mt, "HCl: বাতির উজ্জ্বলতা", Hex("ffd43b"));
            _isI1 = MakeMeter(mt, "CH<sub>3</sub>COOH: বাতির উজ্জ্বলতা", Hex("ffd43b"));
            SetMeter(_isM0, 1, "প্রায় ১০০%");
            SetMeter(_isM1, 0.013f, "প্রায় ১.৩%");
            InfoText(_idInfo1, "<b>ঘনমাত্রা</b> মানে প্রতি লিটারে কত মোল এসিড; <b>তীব্রতা</b> মানে তার কত অংশ আয়নিত হয়। লঘু তীব্র এসিড আর গাঢ় দুর্বল এসিড দুটোই হতে পারে।", 14, CMuted, "Note");

            Memo(b);
            _idQ = NewFlow(_idAsk, _idMsg, "নির্দেশকের তিনটি প্রশ্ন শেষ! অন্য নমুনা আর নির্দেশক মিলিয়ে নিজে পরীক্ষা চালিয়ে যান।", IdUI,
                new Qs { q = "লেবুর রসে নীল লিটমাস ডোবালে কী রং হবে?", o = new[] { "লাল হবে", "নীলই থাকবে", "সবুজ হবে" }, c = 0,
                         how = "লেবুর রস আর নীল লিটমাস বেছে \"পরীক্ষা করুন\" চাপুন।", chk = () => _idDone[0, 0],
                         dock = () => new[] { _idTest }, panel = () => new[] { (RectTransform)_idSampleBox, _idIndBox },
                         ex = "লেবুর রসে সাইট্রিক এসিড আছে, তা পানিতে H<sup>+</sup> দেয়। এসিড নীল লিটমাসকে লাল করে।" },
                new Qs { q = "সাবান পানিতে ফেনলফথালিন দিলে কী হবে?", o = new[] { "গোলাপি হবে", "বর্ণহীনই থাকবে", "লাল হবে" }, c = 0,
                         how = "সাবান পানি আর ফেনলফথালিন বেছে \"পরীক্ষা করুন\" চাপুন।", chk = () => _idDone[3, 2],
                         dock = () => new[] { _idTest }, panel = () => new[] { (RectTransform)_idSampleBox, _idIndBox },
                         ex = "সাবান পানি ক্ষারীয় (pH প্রায় ১০)। ফেনলফথালিন pH ৮.২-এর ওপরে গোলাপি হয়, এসিড বা নিরপেক্ষে বর্ণহীন থাকে।" },
                new Qs { q = "বিশুদ্ধ পানি যে নিরপেক্ষ, তা নিশ্চিত হতে কী দেখতে হবে?", o = new[] { "দুই রঙের লিটমাসই অপরিবর্তিত", "শুধু লাল লিটমাস অপরিবর্তিত", "শুধু ফেনলফথালিন বর্ণহীন" }, c = 0,
                         how = "বিশুদ্ধ পানিতে নীল ও লাল দুই লিটমাসই পরীক্ষা করুন।", chk = () => _idDone[2, 0] && _idDone[2, 1],
                         dock = () => new[] { _idTest }, panel = () => new[] { (RectTransform)_idIndBox },
                         ex = "লাল লিটমাস লাল থাকলে বোঝা যায় ক্ষার নয়, নীল লিটমাস নীল থাকলে বোঝা যায় এসিড নয়। দুটো একসাথে হলে তবেই নিরপেক্ষ।" });
            _isQ = NewFlow(_isAsk, _isMsg, "তীব্র ও দুর্বল এসিডের প্রশ্ন শেষ! মনে রাখুন: ঘনমাত্রা আর তীব্রতা আলাদা কথা।", IdUI,
                new Qs { q = "সমান ঘনমাত্রার HCl আর CH<sub>3</sub>COOH, কোনটিতে বাতি বেশি জ্বলবে?", o = new[] { "HCl-এ", "CH<sub>3</sub>COOH-এ", "দুটিতে সমান" }, c = 0,
                         how = "নিচের \"সুইচ চালু করুন\" চাপুন।", chk = () => _isWasOn,
                         dock = () => new[] { _isSw }, ex = "দ্রবণে তড়িৎ বহন করে আয়ন। HCl প্রায় পুরো আয়নিত, তাই আয়ন অনেক, বাতি উজ্জ্বল। CH<sub>3</sub>COOH খুব অল্প আয়নিত, তাই বাতি নিভু।" },
                new Qs { q = "CH<sub>3</sub>COOH-কে দুর্বল এসিড বলা হয় কেন?", o = new[] { "খুব কম অণু আয়নিত হয়", "এর ঘনমাত্রা কম", "এতে H পরমাণু নেই" }, c = 0,
                         how = "\"ভেতরের কণা দেখুন\" চেপে দুই বিকারের কণা তুলনা করুন।", chk = () => _isZoomOn && _isQ.tA > 2f,
                         dock = () => new[] { _isZoom }, ex = "দুটির ঘনমাত্রা একই (০.১ mol/L)। পার্থক্য আয়নীকরণে: CH<sub>3</sub>COOH-এর বেশির ভাগ অণু অটুট থাকে, তাই এটি দুর্বল এসিড।" });

            _panes[0] = b.gameObject;
        }
        #endregion

        #region shared look

        T Own<T>(T obj) where T : Object
        {
            if (!obj) return obj;
            obj.hideFlags = HideFlags.DontSave;
            _owned.Add(obj);
            return obj;
        }

        static Color Hex(string h, float a = 1) { ColorUtility.TryParseHtmlString("#" + h, out var c); c.a = a; return c; }
        static Color Fade(Color c, float a) { c.a *= a; return c; }
        static string Key(Color c) => ColorUtility.ToHtmlStringRGBA(c);
        static string P(string s) => global::Utilities.TextRenderSystem.MultiLangText.Process(s);

        // shared asset factory -- one instance for every identical user, torn down by us
        T Persist<T>(string key, System.Func<T> make) where T : Object
        {
            if (_assets.TryGetValue(key, out var hit) && hit is T found && found) return found;
            var obj = Own(make());
            _assets[key] = obj;
            return obj;
        }

        Sprite PersistSprite(string key, System.Func<Texture2D> makeTex, float border)
        {
            if (_assets.TryGetValue(key, out var hit) && hit is Sprite s && s) return s;
            var tex = makeTex();
            var sp = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(.5f, .5f), 100, 0,
                SpriteMeshType.FullRect, new Vector4(border, border, border, border));
            sp.name = key;
            Own(tex);
            _assets[key] = Own(sp);
            return sp;
        }

        // ---------------- shapes and materials ----------------
        Mesh SphereMesh => Persist("mesh_sphere", () => BuildSphere(64, 40));
        Mesh AtomMesh => Persist("mesh_atom", () => BuildSphere(32, 20));
        Mesh DomeMesh => Persist("mesh_dome", () => BuildSphere(48, 24, true));
        Mesh QuadMesh => Persist("mesh_quad", BuildQuad);
        Mesh ConeMesh => Persist("mesh_cone", BuildCone);
        Mesh BoxMesh => Persist("mesh_glassbox", () => RoundBox(1, 1, 1, 0.12f));
        Mesh CylMesh => Persist("mesh_cyl", () => Lathe("IsoCylinder",
            new[] { new Vector2(0, -.5f), new Vector2(.5f, -.5f), new Vector2(.5f, .5f), new Vector2(0, .5f) }, 48));
        Mesh PanMesh => Persist("mesh_pan", () => Lathe("IsoPan", new[]
        {
            new Vector2(0, 0), new Vector2(.30f, .015f), new Vector2(.44f, .09f), new Vector2(.50f, .20f),
            new Vector2(.47f, .205f), new Vector2(.41f, .11f), new Vector2(.28f, .05f), new Vector2(0f, 0.035f)
        }, 64));

        static Mesh Lathe(string meshName, Vector2[] prof, int seg)
        {
            var verts = new List<Vector3>(); var norms = new List<Vector3>(); var tris = new List<int>();
            for (int j = 0; j < prof.Length - 1; j++)
            {
                var a = prof[j]; var c = prof[j + 1];
                // normal of the profile segment, spun around the axis below
                var t = (c - a).normalized;
                var n = new Vector2(t.y, -t.x).normalized;
                int o = verts.Count;
                for (int i = 0; i <= seg; i++)
                {
                    float ang = i / (float)seg * Mathf.PI * 2;
                    float ca = Mathf.Cos(ang), sa = Mathf.Sin(ang);
                    verts.Add(new Vector3(a.x * ca, a.y, a.x * sa));
                    verts.Add(new Vector3(c.x * ca, c.y, c.x * sa));
                    var v = new Vector3(n.x * ca, n.y, n.x * sa);
                    norms.Add(v); norms.Add(v);
                }
                for (int i = 0; i < seg; i++)
                {
                    int k = o + i * 2; int n2 = k + 2;
                    tris.Add(k); tris.Add(k + 1); tris.Add(n2 + 1);
                    tris.Add(k); tris.Add(n2 + 1); tris.Add(n2);
                }
            }
            var mesh = new Mesh { name = meshName };
            mesh.SetVertices(verts); mesh.SetNormals(norms); mesh.SetTriangles(tris, 0);
            mesh.RecalculateBounds();
            return mesh;
        }

        // soft round mote; one texture serves every glow, tinted per use
        Texture2D GlowTex => Persist("tex_glow", () => BuildGlowTexture(96));
        Material LineMat => Persist("mat_line", () => new Material(LabShaders.Find("Sprites/Default")) { name = "IsoLine" });

        // Lit material, falling back to Standard outside URP
        static Material LitBase()
        {
            var sh = LabShaders.Find("Universal Render Pipeline/Lit");
            if (!sh) sh = LabShaders.Find("Standard");
            return new Material(sh);
        }

        // URP reads _BaseColor, the built-in pipeline _Color; set whichever is there
        static void SetColor(Material mat, Color c)
        {
            if (!mat) return;
            if (mat.HasProperty(ColorId)) mat.SetColor(ColorId, c);
            if (mat.HasProperty(LegacyColorId)) mat.SetColor(LegacyColorId, c);
        }

        // the emission colour only shows with its keyword switched on
        static void SetEmission(Material mat, Color c)
        {
            if (!mat || !mat.HasProperty(EmissionId)) return;
            mat.EnableKeyword("_EMISSION");
            mat.globalIlluminationFlags = MaterialGlobalIlluminationFlags.None;
            mat.SetColor(EmissionId, c);
        }

        static void MakeTransparent(Material mat, bool additive)
        {
            if (mat.HasProperty("_Surface")) mat.SetFloat("_Surface", 1); // Transparent
            if (mat.HasProperty("_Blend")) mat.SetFloat("_Blend", additive ? 2 : 0);
            mat.SetOverrideTag("RenderType", "Transparent");
            if (mat.HasProperty("_SrcBlend")) mat.SetFloat("_SrcBlend", (float)UnityEngine.Rendering.BlendMode.SrcAlpha);
            if (mat.HasProperty("_DstBlend")) mat.SetFloat("_DstBlend", (float)(additive
                ? UnityEngine.Rendering.BlendMode.One : UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha));
            if (mat.HasProperty("_SrcBlendAlpha")) mat.SetFloat("_SrcBlendAlpha", (float)UnityEngine.Rendering.BlendMode.One);
            if (mat.HasProperty("_DstBlendAlpha")) mat.SetFloat("_DstBlendAlpha", (float)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            if (mat.HasProperty("_ZWrite")) mat.SetFloat("_ZWrite", 0);
            mat.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            mat.DisableKeyword("_ALPHATEST_ON");
            mat.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;
        }

        static float Matte(float smooth, float metal)
        {
            return metal > 0.5f ? Mathf.Min(smooth * 0.62f, 0.52f) : Mathf.Min(smooth * 0.5f, 0.38f);
        }

        static float GlassSmooth(float smooth) => Mathf.Min(smooth, 0.80f);

        static Material Smooth(Material m, float smooth)
        {
            if (!m || !s_newAssets.Contains(m)) return m; // mats are shared across labs; never touch a foreign one
            if (!m.HasProperty("_Smoothness") || Mathf.Approximately(m.GetFloat("_Smoothness"), smooth)) return m;
            m.SetFloat("_Smoothness", smooth);
            return m;
        }

        Material Lit(string key, Color c, float smooth, float metal = 0f, Color emission = default)
        {
            metal = metal > 0.5f ? Mathf.Min(metal, 0.85f) : metal * 0.5f;
            smooth = Matte(smooth, metal);
            return Polish(Persist("mat_" + key, () =>
            {
                var m = LitBase();
                m.name = key;
                SetColor(m, c);
                if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", smooth);
                if (m.HasProperty("_Glossiness")) m.SetFloat("_Glossiness", smooth);
                if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", metal);
                SetEmission(m, emission);
                return m;
            }), smooth, metal, emission);
        }

        // Persist keeps only the first caller's values, so bring a reused material up to date
        static Material Polish(Material m, float smooth, float metal, Color emission)
        {
            if (!m || !s_newAssets.Contains(m)) return m;
            if (m.HasProperty("_Smoothness") && !Mathf.Approximately(m.GetFloat("_Smoothness"), smooth)) m.SetFloat("_Smoothness", smooth);
            if (m.HasProperty("_Metallic") && !Mathf.Approximately(m.GetFloat("_Metallic"), metal)) m.SetFloat("_Metallic", metal);
            if (m.HasProperty(EmissionId) && m.GetColor(EmissionId) != emission) SetEmission(m, emission);
            return m;
        }
        #endregion
    }
}
#endif
