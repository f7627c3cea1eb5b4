/*
 * Builds the fourth info pane, which holds text on ordinary versus nuclear reactions, separate
 * sections for fission, chain reaction and fusion, meters for the chain mode, and three question
 * flows. The completion checks of those flows read the lab's live simulation fields. The file also
 * keeps point lights whose brightness and colour come from callbacks polled every step, flat
 * shadow quads, and noise-deformed copies of the atom mesh cached by seed and amount. The light
 * list and the rock cache are shared state that ClearRealRefs empties, and StepFxLights drops
 * entries whose light has been destroyed.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace TorsaTra._SSC.Chemistry.Ch8.ChemNuclear
{
    public partial class PowerLab : MonoBehaviour
    {
        // ------------------------------------------------------------------
        //  Info panel: fission, fusion, chain reaction
        // ------------------------------------------------------------------
        void BuildNkInfo(Transform content)
        {
            // The root container built here is the object registered as pane 3 at the end,
            // matching the PartTags[3] tag passed to the header.
            var root = VBox(content, 12f, "Nuclear Info");
            InfoHeader(root, "৮.৫ · Nuclear reactions", PowerContent.PartTags[3], "ইলেকট্রন নয়, এবার বদলায় নিউক্লিয়াস");

            var intro = InfoBlock(root, "Body");
            InfoText(intro, "<b>রাসায়নিক বিক্রিয়ায়</b> শুধু বাইরের ইলেকট্রনের আদান-প্রদান হয়, নিউক্লিয়াস একই থাকে। " +
                            "<b>নিউক্লিয়ার বিক্রিয়ায়</b> নিউক্লিয়াসই বদলে নতুন মৌল তৈরি হয়, আর শক্তি বেরোয় বহু গুণ বেশি।", 16, CInk, "Body");

            // Each mode's section gets its own container kept in a field (_fiInfo, _chInfo,
            // _fuInfo), so the sections can be reached after this method returns.
            _fiInfo = VBox(root, 12f, "Fission Info");
            var fi = Block(_fiInfo, "Fission", "নিউক্লিয়ার ফিশন");
            InfoText(fi, "<sup>235</sup><sub>92</sub>U + <sup>1</sup><sub>0</sub>n → <sup>141</sup><sub>56</sub>Ba + <sup>92</sup><sub>36</sub>Kr + 3<sup>1</sup><sub>0</sub>n + প্রচুর শক্তি", 17, CYellow, "Equation");
            var check = Block(_fiInfo, "Check", "দুই পাশ মিলিয়ে দেখুন");
            // The first row passes true and the later rows false; the out values are discarded for
            // every row.
            GridRow(check, new[] { "", "বাঁ পাশ", "ডান পাশ" }, true, out _);
            GridRow(check, new[] { "ভরসংখ্যা", "২৩৫ + ১ = ২৩৬", "১৪১ + ৯২ + ৩ = ২৩৬" }, false, out _);
            GridRow(check, new[] { "পারমাণবিক সংখ্যা", "৯২ + ০ = ৯২", "৫৬ + ৩৬ + ০ = ৯২" }, false, out _);
            InfoText(check, "দুই পাশে ভরসংখ্যা আর পারমাণবিক সংখ্যা সমান, তবু সামান্য ভর হারিয়ে যায়: সেই ভরই E = mc<sup>2</sup> অনুযায়ী বিপুল শক্তি হয়।", 14, CMuted, "Note");

            _chInfo = VBox(root, 12f, "Chain Info");
            var ch = Block(_chInfo, "Chain", "চেইন বিক্রিয়া ও চুল্লি");
            InfoText(ch, "প্রতিটি ফিশনে ৩টি নিউট্রন বেরোয়, তারা আরও U-235 ভাঙে: এটাই <b>চেইন বিক্রিয়া</b>। " +
                         "চুল্লিতে <b>নিয়ন্ত্রণ দণ্ড</b> বাড়তি নিউট্রন শুষে নেয়, আর <b>মডারেটর</b> নিউট্রনের গতি কমিয়ে ফিশনের সম্ভাবনা বাড়ায়। " +
                         "তাপে বাষ্প, বাষ্পে টারবাইন, টারবাইনে বিদ্যুৎ।", 16, CInk, "Body");
            // The four meters go into fields rather than locals so their handles outlive this
            // build call.
            _chMN = MakeMeter(ch, "নিউট্রন সংখ্যা", Hex("a5d8ff", 1f));
            _chMK = MakeMeter(ch, "k (এক ফিশন থেকে পরের ফিশন)", Hex("ffd43b", 1f));
            _chMP = MakeMeter(ch, "উৎপন্ন বিদ্যুৎ", Hex("8ce99a", 1f));
            _chMS = MakeMeter(ch, "স্থির থাকার সময়", Hex("51cf66", 1f));
            var rp = Block(_chInfo, "Rooppur", "রূপপুর পারমাণবিক বিদ্যুৎ কেন্দ্র");
            InfoText(rp, "পাবনার রূপপুরে বাংলাদেশের প্রথম পারমাণবিক বিদ্যুৎ কেন্দ্র। দুটি ইউনিট, প্রতিটি ১২০০ মেগাওয়াট। " +
                         "২০২৬ সালের অক্টোবরে প্রথম ইউনিট বিদ্যুৎ উৎপাদন শুরুর ধাপে যাওয়ার অনুমোদন পেয়েছে, পরীক্ষামূলকভাবে জাতীয় গ্রিডে বিদ্যুৎ দেওয়ার প্রস্তুতি চলছে।", 15, CInk, "Body");

            _fuInfo = VBox(root, 12f, "Fusion Info");
            var fu = Block(_fuInfo, "Fusion", "নিউক্লিয়ার ফিউশন");
            InfoText(fu, "<sup>2</sup><sub>1</sub>H + <sup>3</sup><sub>1</sub>H → <sup>4</sup><sub>2</sub>He + <sup>1</sup><sub>0</sub>n + প্রচুর শক্তি", 17, CYellow, "Equation");
            InfoText(fu, "দুটি ছোট নিউক্লিয়াস জুড়ে বড় নিউক্লিয়াস হয়। সূর্য এভাবেই শক্তি পায়। " +
                         "দুই নিউক্লিয়াসই ধনাত্মক, তাই জোড়া লাগাতে প্রায় ১০ কোটি °C-এর বেশি তাপ লাগে: এত গরমে পদার্থ <b>প্লাজমা</b> অবস্থায় থাকে।", 16, CInk, "Body");

            Memo(root);

            // Each question's chk, dock, panel and after entries are lambdas, so they read the
            // fields when they are called, not now. The second question's panel returns null when
            // _nkModes is null, has fewer than two entries, or its second entry has no button.
            _fiQ = NewFlow(_fiAsk, _fiMsg,
                "যাচাই শেষ! নিচে ভরসংখ্যা আর পারমাণবিক সংখ্যা মিলিয়ে দেখুন।", NkUI, new[]
            {
                new Qs
                {
                    // The first check needs more than a finished shot: _fiDone must be set,
                    // _fiState must equal 3, and _fiT must exceed 1.4.
                    q = "একটি ধীর নিউট্রন U-235 নিউক্লিয়াসে ঢুকলে কী হবে?",
                    o = new[] { "নিউক্লিয়াস দুই ভাগ হয়ে যাবে", "নিউট্রন ধাক্কা খেয়ে ফিরে আসবে", "নিউক্লিয়াস থেকে ইলেকট্রন বেরোবে" }, c = 0,
                    how = "নিচের \"নিউট্রন ছুড়ুন\" চাপুন।",
                    chk = () => _fiDone && _fiState == 3 && _fiT > 1.4f,
                    dock = () => new[] { _fiShoot },
                    ex = "নিউট্রন ঢুকে U-235 হয় অস্থির U-236। সেটা কেঁপে লম্বাটে হয়ে দুটি মাঝারি নিউক্লিয়াসে (Ba আর Kr) ভেঙে যায়: এটাই ফিশন।"
                },
                new Qs
                {
                    q = "ফিশনে বেরোনো ৩টি নতুন নিউট্রন কী করতে পারে?",
                    o = new[] { "আশপাশের আরও U-235 ভাঙতে পারে", "কিছুই করে না, হারিয়ে যায়", "আবার জুড়ে U-235 বানায়" }, c = 0,
                    how = "ওপরের \"চেইন বিক্রিয়া\" মোডে গিয়ে নিউট্রন ছুড়ে দেখুন।",
                    chk = () => _chSeen && _chCount > 20,
                    panel = () => _nkModes == null || _nkModes.Count <= 1 || !_nkModes[1].button
                        ? null : new[] { (RectTransform)_nkModes[1].button.transform },
                    ex = "প্রতিটি নিউট্রন আরেকটি U-235 ভাঙতে পারে, সেখান থেকে আবার ৩টি করে: সংখ্যা দ্রুত বাড়ে। এটাই চেইন বিক্রিয়া। নিয়ন্ত্রণ না করলে পারমাণবিক বোমা, নিয়ন্ত্রণ করলে বিদ্যুৎ কেন্দ্র।"
                }
            });

            _chQ = NewFlow(_chAsk, _chMsg,
                "সব অনুমান যাচাই শেষ! দণ্ড এমনভাবে রাখুন যাতে নিউট্রন সংখ্যা মোটামুটি স্থির থাকে: সেটাই নিরাপদ চুল্লি।", NkUI, new[]
            {
                new Qs
                {
                    // The first check needs the rod at or below 0.1 together with at least 80
                    // counted. The second and third checks also need _chHad, so a count of zero
                    // before anything was fired cannot pass them. In the third question, dock
                    // offers _chModBtn while _chMod is true and _chShoot once it is false, and
                    // after sets _chMod back to true and refreshes through NkUI.
                    q = "নিয়ন্ত্রণ দণ্ড পুরো তুলে ফেললে (০%) নিউট্রন সংখ্যার কী হবে?",
                    o = new[] { "দ্রুত বাড়তে থাকবে", "কমে শূন্য হবে", "একই থাকবে" }, c = 0,
                    how = "স্লাইডার ০%-এ এনে \"নিউট্রন ছুড়ুন\" চাপুন।",
                    chk = () => _chRod <= 0.1f && _chCount >= 80,
                    dock = () => new[] { _chShoot },
                    panel = () => new[] { _chCtrl },
                    ex = "দণ্ড না থাকলে প্রায় কোনো নিউট্রন শোষিত হয় না, প্রতিটি ফিশন একাধিক নতুন ফিশন ঘটায় (k > ১)। সংখ্যা দ্রুত বাড়ে, চুল্লি অতিরিক্ত গরম হয়: খুব বিপজ্জনক।"
                },
                new Qs
                {
                    q = "নিয়ন্ত্রণ দণ্ড পুরো নামিয়ে দিলে (১০০%) কী হবে?",
                    o = new[] { "চেইন বিক্রিয়া থেমে যাবে", "আরও দ্রুত বাড়বে", "কোনো প্রভাব নেই" }, c = 0,
                    how = "নিউট্রন থাকা অবস্থায় স্লাইডার ১০০%-এ আনুন।",
                    chk = () => _chHad && _chRod >= 0.95f && _chCount == 0,
                    dock = () => new[] { _chShoot },
                    panel = () => new[] { _chCtrl },
                    ex = "দণ্ড (বোরন বা ক্যাডমিয়াম) নিউট্রন শুষে নেয়। পুরো নামালে প্রায় সব নিউট্রন শোষিত হয়, নতুন ফিশন হয় না, চুল্লি বন্ধ হয়ে যায়। জরুরি অবস্থায় এভাবেই চুল্লি থামানো হয়।"
                },
                new Qs
                {
                    q = "মডারেটর (পানি) সরিয়ে নিলে চেইনের কী হবে?",
                    o = new[] { "নিউট্রন বেশি দ্রুত, ফিশন কমে চেইন থেমে যাবে", "চেইন আরও বাড়বে", "কিছুই বদলাবে না" }, c = 0,
                    how = "দণ্ড ৩০%-এর কাছে রেখে নিউট্রন ছুড়ুন, তারপর \"মডারেটর সরান\" চাপুন।",
                    chk = () => _chHad && !_chMod && _chCount == 0,
                    dock = () => new[] { _chMod ? _chModBtn : _chShoot },
                    ex = "দ্রুতগতির নিউট্রন U-235-এ সহজে ধরা পড়ে না, পাশ কেটে বেরিয়ে যায়। মডারেটর নিউট্রনের গতি কমিয়ে ফিশনের সম্ভাবনা বাড়ায়; তা না থাকলে চেইন নিভে যায়।",
                    after = () => { _chMod = true; NkUI(); }
                }
            });

            // The closing message passed to this flow contrasts fission with fusion, so it also
            // ends the lab's sequence of questions.
            _fuQ = NewFlow(_fuAsk, _fuMsg,
                "যাচাই শেষ! ফিশনে বড় নিউক্লিয়াস ভাঙে, ফিউশনে ছোট নিউক্লিয়াস জোড়া লাগে; দুটোতেই প্রচুর শক্তি।", NkUI, new[]
            {
                new Qs
                {
                    // Both fusion checks read only the boolean flags _fuRepel and _fuFused, so the
                    // simulation must set them when the matching outcome happens.
                    q = "কম তাপমাত্রায় ডিউটেরিয়াম আর ট্রিটিয়ামকে কাছে আনলে কী হবে?",
                    o = new[] { "একে অপরকে ঠেলে সরিয়ে দেবে", "জুড়ে হিলিয়াম হবে", "দুটোই ভেঙে যাবে" }, c = 0,
                    how = "তাপমাত্রা কম (১০ কোটি °C-এর নিচে) রেখে \"সংঘর্ষ ঘটান\" চাপুন।",
                    chk = () => _fuRepel,
                    dock = () => new[] { _fuGo },
                    panel = () => new[] { _fuCtrl },
                    ex = "দুটো নিউক্লিয়াসেই প্রোটন আছে, তাই দুটোই ধনাত্মক। সমধর্মী আধান বিকর্ষণ করে, কম গতিতে তারা কখনো যথেষ্ট কাছে আসতে পারে না।"
                },
                new Qs
                {
                    q = "তাপমাত্রা ১০ কোটি °C-এর বেশি করলে কী হবে?",
                    o = new[] { "জুড়ে হিলিয়াম আর নিউট্রন হবে", "আরও দূরে ছিটকে যাবে", "কিছুই হবে না" }, c = 0,
                    how = "স্লাইডার অনেক বাড়িয়ে \"সংঘর্ষ ঘটান\" চাপুন।",
                    chk = () => _fuFused,
                    dock = () => new[] { _fuGo },
                    panel = () => new[] { _fuCtrl },
                    ex = "এত তাপে নিউক্লিয়াসের গতি এত বেশি যে বিকর্ষণ পেরিয়ে খুব কাছে চলে আসে, তখন নিউক্লীয় বল তাদের জুড়ে দেয়। তৈরি হয় <sup>4</sup>He, একটি নিউট্রন আর প্রচুর শক্তি: সূর্যে এটাই ঘটছে।"
                }
            });

            // The pane is registered only after every section and flow exists.
            _panes[3] = root.gameObject;
        }

        // ------------------------------------------------------------------
        //  Effect lights
        // ------------------------------------------------------------------
        void ClearRealRefs()
        {
            // Only the references are dropped; the lights and the cached meshes are not destroyed
            // here.
            _fxLights.Clear();
            _rocks.Clear();
            _keySpot = null;
        }

        void AddFxLight(Transform parent, Vector3 pos, float range, Func<float> power, Func<Color> color)
        {
            // The light node is created under the given parent with the given local position, so
            // it moves with that parent.
            var go = Node("Fx Light", parent, false);
            go.transform.localPosition = pos;
            var l = Get<Light>(go);
            l.type = LightType.Point;
            l.shadows = LightShadows.None;
            l.renderMode = LightRenderMode.ForcePixel;
            // A new light starts dark; StepFxLights sets its real intensity on the next step, once
            // the light is enabled.
            l.intensity = 0f;
            _fxLights.Add(new FxLight { l = l, range = range, power = power, color = color });
        }

        void StepFxLights(float world)
        {
            StepKeySpot(world);
            // Iterates from the end so that RemoveAt does not shift entries that have not been
            // visited yet.
            for (int i = _fxLights.Count - 1; i >= 0; i--)
            {
                var f = _fxLights[i];
                // Unity's overloaded bool is false for a destroyed Light, so entries whose object
                // was destroyed are pruned here.
                if (!f.l) { _fxLights.RemoveAt(i); continue; }
                // Outside play mode the power is forced to 0, which keeps every effect light
                // disabled in the editor. Negative callback values clamp to 0.
                float p = Application.isPlaying ? Mathf.Max(0f, f.power()) : 0f;
                // A light stays off when its power is 0.01 or less, or when its object is inactive
                // in the hierarchy. Range, intensity and colour are then left untouched.
                f.l.enabled = p > 0.01f && f.l.gameObject.activeInHierarchy;
                if (!f.l.enabled) continue;
                // The stored range is in unscaled units; for example, a range of 2 with a world
                // scale of 0.5 gives a light range of 1.
                f.l.range = f.range * world;
                f.l.intensity = p * lightIntensity;
                // The colour callback is optional; without it the light keeps its current colour.
                if (f.color != null) f.l.color = f.color();
            }
        }

        // ------------------------------------------------------------------
        //  Contact shadows: soft blobs on floors / walls / ceilings.
        // ------------------------------------------------------------------
        Material ShadowMat
        {
            get
            {
                // Black at 0.6 alpha over GlowTex, so the blob darkens whatever lies under it.
                return Unlit("shadow_blob", new Color(0f, 0f, 0f, 0.6f), false, GlowTex, true);
            }
        }

        void ShadowBlob(Transform parent, Vector3 pos, float w, float d)
        {
            // The 90° turn about X lays the quad flat, and w and d set its two extents.
            Solid(parent, "Contact Shadow", QuadMesh, ShadowMat, pos, new Vector3(w, d, 1f),
                Quaternion.Euler(90f, 0f, 0f), false);
        }

        // ------------------------------------------------------------------
        //  Misc
        // ------------------------------------------------------------------

        /// <summary>The atom sphere deformed by noise into a jagged rock.</summary>
        Mesh RockMesh(int seed, float amount)
        {
            // Packs seed and amount into one key; seed 7 with amount 0.35 gives 700 + 35 = 735.
            // Amounts are rounded to hundredths, so close values share one mesh.
            int key = seed * 100 + Mathf.RoundToInt(amount * 100);
            // A cached mesh is reused only if it still exists; a destroyed one falls through and
            // is rebuilt.
            if (_rocks.TryGetValue(key, out var cached) && cached) return cached;
            var src = AtomMesh;
            var v = src.vertices;
            // Shifting the noise sample point by the seed makes each seed produce a different
            // shape from the same sphere.
            Vector3 off = new Vector3(seed * 3.17f, seed * 1.91f, seed * 2.53f);
            for (int i = 0; i < v.Length; i++)
            {
                Vector3 n = v[i].normalized;
                // Two Perlin samples over the vertex direction are weighted 0.6 and 0.4, so nz
                // stays around 0 to 1 with 0.5 in the middle.
                float nz = Mathf.PerlinNoise(n.x * 2.1f + off.x, n.y * 2.1f + off.y) * 0.6f
                         + Mathf.PerlinNoise(n.z * 3.7f + off.z, n.x * 3.7f + off.y) * 0.4f;
                // Each vertex moves along its own direction by a factor of 1 + (nz −
                // 0.5)·2·amount. With amount 0.2, nz 1 gives 1.2, nz 0 gives 0.8 and nz 0.5 leaves
                // the vertex unchanged.
                v[i] = v[i] * (1f + (nz - 0.5f) * 2f * amount);
            }
            var m = Own(new Mesh { name = "Rock" + seed });
            m.vertices = v;
            // The index buffer and UVs are reused because the vertex count and order match the
            // source mesh.
            m.triangles = src.triangles;
            m.uv = src.uv;
            // Normals and bounds are recomputed because the source mesh's values no longer fit the
            // displaced vertices.
            m.RecalculateNormals();
            m.RecalculateBounds();
            _rocks[key] = m;
            return m;
        }

        void SetMesh(Renderer r, Mesh m)
        {
            // A missing renderer, or a renderer without a MeshFilter, is ignored silently.
            if (!r) return;
            var mf = r.GetComponent<MeshFilter>();
            // sharedMesh assigns the mesh itself instead of creating a per-object copy.
            if (mf) mf.sharedMesh = m;
        }

        static Nd N(string e, params Nd[] ch)
        {
            return new Nd(e, ch);
        }
    }
}
