/*
 * Builds and runs several parts of a periodic-table lab: a configuration info pane, a revision
 * game where the player reveals up to three clues and taps the matching element tile, pooled
 * spark, mote and confetti effects, proton–neutron nucleus models, and a Catmull-Rom spline
 * helper. The game keeps its state in fields: _dtI is the current puzzle, _dtShown the clues
 * revealed, _dtTries the wrong taps, _dtSolved the stars per puzzle (zero means unsolved), _dtWait
 * an input lock and _dtNextT a countdown to the next puzzle. A tap flows through DtClick and
 * DtTap. A correct answer starts the countdown, which UpdateDt runs down before calling DtNext.
 * DtUI re-syncs the buttons after each change. The effects follow one pattern: a Build method
 * creates inactive pooled objects once, Spawn, Burst or Celebrate activates them, and a per-frame
 * Step method moves, fades and deactivates them, so the Build call must come first.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TorsaTra._SSC.Chemistry.Ch4.Periodic
{
    public partial class TableLab : MonoBehaviour
    {
        // ============================================================
        //  ⑦ Configuration and Location (4.3 · 4.4)
        // ============================================================
        void BuildCfInfo(Transform content)
        {
            // Registered as info pane 2 at the end. The two text fields stored here are created
            // with empty text, and only their references are kept for later assignment.
            var c = VBox(content, 12, "Configuration Info");
            InfoHeader(c, "৪.৩ · ৪.৪ · Electron configuration", TableContent.PartTags[2], "ইলেকট্রন বিন্যাস দেখেই ঠিকানা বলুন");
            var b1 = Block(c, "Configuration", "ইলেকট্রন বিন্যাস"); _cfConf = InfoText(b1, "", 17, CInk, "Configuration");
            var b2 = Block(c, "Rule", "সারণিতে অবস্থান"); _cfRule = InfoText(b2, "", 16, CInk, "Rule");
            var b3 = Block(c, "Rules", "নিয়মগুলো");
            InfoText(b3, "<b>পর্যায়</b> = সবচেয়ে বাইরের প্রধান শক্তিস্তরের নম্বর।\n" +
                "<b>নিয়ম ১:</b> বাইরের স্তরে শুধু s থাকলে, গ্রুপ = s-এর ইলেকট্রন সংখ্যা।\n" +
                "<b>নিয়ম ২:</b> বাইরের স্তরে s ও p থাকলে, গ্রুপ = s + p + ১০।\n" +
                "<b>নিয়ম ৩:</b> বাইরে s আর আগের স্তরে d থাকলে, গ্রুপ = s + d।\n" +
                "<color=#AEB4D4>ব্যতিক্রম: He (1s<sup>2</sup>) গ্রুপ ১৮-এ, কারণ এর স্তর পূর্ণ। Cr আর Cu-তে একটি 4s ইলেকট্রন 3d-তে চলে যায়।</color>",
                15, CInk, "Body");
            Memo(c);
            _panes[2] = c.gameObject;
        }

        // ============================================================
        //  ⑨ Mendeleev's Detectives (revision)
        // ============================================================
        void ClearDtRefs() { _dtTiles.Clear(); _dtMore = _dtSkip = _dtAgain = null; }
        /// <summary>
        /// Maps a table row and column to a local position: columns are 1 unit apart and centred on
        /// x = 0, and rows are 1.05 apart with row 2.5 at y = 0. For example, row 1, column 1 gives
        /// (-8.5, 1.575) and column 18 gives x = 8.5.
        /// </summary>
        static Vector3 DtAt(float row, float col) { return new Vector3((col - 0.5f - 9f) * 1f, (2.5f - row) * 1.05f, 0f); }

        void BuildDtStage()
        {
            _dtRoot = Node("Detective Model", _view, false).transform;
            _dtRoot.localPosition = DtOff;
            Transform par = _dtRoot;
            TableBoard(par, new Vector3(0, -0.05f, 0), 19.8f, 5.6f);
            // Tiles are added in atomic-number order, so tile index z-1 always corresponds to
            // element z. DtClick and DtTap rely on this.
            for (int z = 1; z <= 36; z++)
            {
                TableContent.Pos(z, out _, out _, out float row, out float col);
                _dtTiles.Add(MakeTile(par, "Tile " + TableContent.Sym[z - 1], z, DtAt(row, col), TileGrey, 1, 1f));
            }
            // Period labels sit at column 0.15, just left of column 1 (x = -9.35).
            for (int r = 1; r <= 4; r++) AxisLabel(par, TableContent.Bn(r), Hex("ff8787", 1f), 3.4f, DtAt(r, 0.15f));
            // Holds the first occupied row of each group, indexed by group number, so entry 0 is
            // padding. Each group label is drawn 0.7 rows above it. For example, group 1 starts at
            // row 1, so its label sits at row 0.3, while groups 3–12 start at row 4, so theirs sit
            // at row 3.3.
            int[] gStart = { 0, 1, 2, 4, 4, 4, 4, 4, 4, 4, 4, 4, 4, 2, 2, 2, 2, 2, 1 };
            for (int g = 1; g <= 18; g++) AxisLabel(par, TableContent.Bn(g), Hex("74c0fc", 1f), 3f, DtAt(gStart[g] - 0.7f, g));
            AxisLabel(par, "মৌল গোয়েন্দা", Hex("f1f3f5", 1f), 4.6f, DtAt(1.6f, 7.5f));
            Realize(par);
        }

        void DtClick(Vector2 pos)
        {
            // Pick returns an index into the tile roots, and a negative value means nothing was
            // hit. Adding one turns the index back into an atomic number.
            int hit = Pick(pos, Roots(_dtTiles));
            if (hit >= 0) DtTap(hit + 1);
        }

        void DtDraw()
        {
            var p = DtPuzzles[_dtI];
            SetText(_dtHead, "রহস্য " + TableContent.Bn(_dtI + 1) + "/" + TableContent.Bn(DtPuzzles.Length) +
                          " · মোট তারা " + TableContent.Bn(_dtStars) + " · সূত্র " + TableContent.Bn(_dtShown) + "/৩");
            // Lists only the clues revealed so far, numbered from 1 and separated by line breaks.
            var sb = ""; for (int i = 0; i < _dtShown; i++) sb += (i > 0 ? "\n" : "") + "<color=#FFD43B>" + TableContent.Bn(i + 1) + ".</color> " + p.clues[i];
            // Once every puzzle is done, the clue area shows the final star total out of three
            // times the puzzle count.
            SetText(_dtClues, _dtAll ? "সব রহস্য শেষ! মোট তারা " + TableContent.Bn(_dtStars) + "/" + TableContent.Bn(DtPuzzles.Length * 3) : sb);
            var st = "";
            // Each solved puzzle is listed by symbol with one asterisk per star earned.
            for (int i = 0; i < DtPuzzles.Length; i++)
                if (_dtSolved[i] > 0) st += (st.Length > 0 ? "  ·  " : "") + TableContent.Sym[DtPuzzles[i].z - 1] + " " + new string('*', _dtSolved[i]);
            SetText(_dtList, st.Length > 0 ? st : "এখনো কিছু নেই");
        }

        void DtNext()
        {
            int next = -1;
            // Scans circularly, starting after the current puzzle and ending with the current
            // puzzle itself. With 5 puzzles and _dtI = 3, it checks 4, 0, 1, 2, 3. Only solved
            // puzzles are excluded, so a skipped puzzle comes round again.
            for (int s = 1; s <= DtPuzzles.Length && next < 0; s++) { int c = (_dtI + s) % DtPuzzles.Length; if (_dtSolved[c] == 0) next = c; }
            if (next < 0)
            {
                // No unsolved puzzle is left. The input lock stays on and the completion message
                // replaces the clues until DtAgain is called.
                _dtAll = true; _dtWait = true; DtDraw();
                Note(_dtMsg, "<b>দারুণ গোয়েন্দা!</b> " + TableContent.Bn(DtPuzzles.Length) + "টি রহস্যই সমাধান, মোট " +
                     TableContent.Bn(_dtStars) + "টি তারা। \"নতুন করে খেলুন\" চাপলে আবার শুরু।", 1);
                Celebrate(DtOff + new Vector3(0, 1, -0.5f)); DtUI(); return;
            }
            // Each new puzzle starts with one clue, no wrong tries and input unlocked.
            _dtI = next; _dtShown = 1; _dtTries = 0; _dtWait = false; DtDraw();
            Note(_dtMsg, "প্রথম সূত্রটা পড়ুন। নিশ্চিত হলে সারণিতে চাপ দিন, নইলে আরেকটা সূত্র নিন।", 0);
            DtUI();
        }

        void DtTap(int z)
        {
            // Ignores taps while a solved puzzle waits for its countdown or after the game is
            // over.
            if (_dtWait) return;
            var p = DtPuzzles[_dtI]; var t = _dtTiles[z - 1];
            if (z == p.z)
            {
                // Stars are 4 minus the clues shown, never below 1: one clue gives 3, two give 2,
                // three give 1. Storing the stars in _dtSolved also marks the puzzle as solved for
                // DtNext.
                int st = Mathf.Max(1, 4 - _dtShown); _dtStars += st; _dtSolved[_dtI] = st; _dtWait = true;
                TileLook(t, CatColor(z), false); t.pop = 1f;
                Burst(DtOff + t.home + new Vector3(0, 0, -0.5f), Hex("ffe066", 1f), 30, 1.6f, 0.12f, 0.6f);
                Note(_dtMsg, "<b>ধরেছেন! এটা " + TableContent.Name[z - 1] + " (" + TableContent.Sym[z - 1] + "), +" + TableContent.Bn(st) + " তারা</b>\n" + p.ex, 1);
                // Starts a 4.2-second countdown. UpdateDt calls DtNext when it runs out, so the
                // reveal stays on screen before the next puzzle.
                _dtNextT = 4.2f; DtDraw();
            }
            else
            {
                _dtTries++; t.shake = 0.5f;
                // A wrong tap reports the tapped element's period, group, category and outer-shell
                // electron count (the last entry of its shell list), so the player can compare it
                // with the clues.
                TableContent.Pos(z, out int per, out int grp, out _, out _);
                var sl = TableContent.Shells(z);
                Note(_dtMsg, "না, এটা <b>" + TableContent.Name[z - 1] + " (" + TableContent.Sym[z - 1] + ")</b>: পর্যায় " + TableContent.Bn(per) + ", গ্রুপ " +
                     TableContent.Bn(grp) + ", " + TableContent.CatName[TableContent.Cat(z)] + ", বাইরের স্তরে " + TableContent.Bn(sl[sl.Length - 1]) +
                     "টি ইলেকট্রন। সূত্রের সাথে কোনটা মেলেনি দেখুন।" + (_dtTries >= 2 && _dtShown < 3 ? " আরেকটা সূত্র নিয়ে দেখুন।" : ""), 2);
            }
            DtUI();
        }

        void DtAgain()
        {
            for (int i = 0; i < _dtSolved.Length; i++) _dtSolved[i] = 0;
            // Setting _dtI to the last index makes DtNext's scan start at index 0, so a new game
            // opens on the first puzzle. Setting _dtNextT to -1 cancels a pending advance.
            _dtStars = 0; _dtI = DtPuzzles.Length - 1; _dtAll = false; _dtNextT = -1;
            foreach (var t in _dtTiles) TileLook(t, TileGrey, false);
            DtNext();
        }

        void ResetDt()
        {
            // The note set here replaces the one DtNext just wrote inside DtAgain.
            DtAgain(); Note(_dtMsg, "সারণির সব ঘর এখন ধূসর: সূত্র মিলিয়ে ঠিক মৌলটা খুঁজুন। সমাধান হলে ঘরে আসল রং আসবে।", 0);
            SetExtents(10.3f, 3.8f); SetTitle(TableContent.PartLabels[8], Color.white); DtUI();
        }

        void UpdateDt(float dt)
        {
            // Does nothing until BuildDtStage has created the root.
            if (!_dtRoot) return;
            StepTiles(_dtTiles, dt);
            // The countdown is active only while positive and fires DtNext once as it crosses
            // zero.
            if (_dtNextT > 0) { _dtNextT -= dt; if (_dtNextT <= 0f) DtNext(); }
        }

        void DtUI()
        {
            // Disables the extra-clue button once all three clues are shown or while input is
            // locked.
            ButtonState(_dtMore, false, _dtShown >= 3 || _dtWait);
            ButtonState(_dtSkip, false, _dtWait);
            ShowActions(new[] { _dtMore, _dtSkip, _dtAgain });
            // Highlights guide step index 2 while waiting or once more than one clue is shown, and
            // index 0 otherwise.
            Guide(new[] { "সূত্র পড়ুন", "দরকার হলে আরেকটা সূত্র নিন", "সারণির সঠিক ঘরে চাপ দিন" }, _dtWait ? 2 : (_dtShown > 1 ? 2 : 0));
            // Points at the extra-clue button only when the player is still on the first clue
            // after two wrong taps.
            PointAll(_dtShown == 1 && _dtTries >= 2 ? new[] { _dtMore } : null, null);
            UpdateBadge();
        }

        string DtBadge() { return _dtAll ? "সব রহস্য শেষ" : "রহস্য " + TableContent.Bn(_dtI + 1) + " · তারা " + TableContent.Bn(_dtStars); }

        void BuildDtControls(Transform content)
        {
            var c = VBox(content, 10, "Detective Panel");
            var b = InfoBlock(c, "Clues"); _dtHead = InfoText(b, "", 14, CGold, "Head");
            _dtClues = InfoText(b, "", 17, CInk, "Clues");
            NoteCard(c, out _dtMsg); Pause(c);
            // Each handler rechecks the same conditions DtUI uses to disable its button before
            // acting.
            _dtMore = ActionButton("আরেকটা সূত্র দিন", () => { if (_dtShown >= 3 || _dtWait) return; _dtShown++; DtDraw(); DtUI(); });
            // The note set after DtNext replaces DtNext's own first-clue message.
            _dtSkip = ActionButton("পরের রহস্য", () => { if (_dtWait) return; DtNext(); Note(_dtMsg, "পরের রহস্য। আগেরটা পরে আবার আসবে।", 0); });
            _dtAgain = ActionButton("নতুন করে খেলুন", () => { DtAgain(); Note(_dtMsg, "নতুন খেলা শুরু! প্রথম সূত্রটা পড়ুন।", 0); });
            _ctrlRoots[8] = c.gameObject;
        }

        void BuildDtInfo(Transform content)
        {
            var c = VBox(content, 12, "Detective Info");
            InfoHeader(c, "বাড়তি · ৪.১–৪.৯ এর রিভিশন", TableContent.PartTags[8], "মৌল গোয়েন্দা: সূত্র মিলিয়ে সারণিতে মৌল খুঁজুন");
            var b1 = InfoBlock(c, "Body");
            InfoText(b1, "কম সূত্রে ধরলে বেশি তারা: ১ সূত্রে ৩ তারা, ২ সূত্রে ২ তারা, ৩ সূত্রে ১ তারা। সমাধান করা মৌলের ঘরেই কেবল আসল রং আসে।", 16, CInk, "Body");
            // _dtList is filled by DtDraw with the symbols and stars of solved puzzles.
            var b2 = Block(c, "Solved", "সমাধান হলো"); _dtList = InfoText(b2, "", 16, CInk, "List");
            var b3 = Block(c, "Hints", "মনে রাখার কৌশল");
            InfoText(b3, "শক্তিস্তরের সংখ্যা = পর্যায়। বাইরের স্তরের ইলেকট্রন থেকে গ্রুপ। শিখার রং, অবস্থা (কঠিন/তরল/গ্যাস) আর ব্যবহারও বড় সূত্র।", 15, CInk, "Body");
            Memo(c);
            _panes[8] = c.gameObject;
        }
        // ============================================================
        //  Sparkles (for the "home" seat and reward bursts)
        // ============================================================
        Material SparkMat { get { return Unlit("spark_white", Color.white, true, GlowTex, true); } }

        void BuildSparks()
        {
            // Creates the pool once: SparkCount inactive quads that share the spark material. Each
            // is registered in _billboards and tracked as a Spark entry.
            _sparkRoot = Node("Sparks", _view, false).transform;
            for (int i = 0; i < SparkCount; i++)
            {
                var o = Node("Spark", _sparkRoot, false);
                var f = Get<MeshFilter>(o); var r = Get<MeshRenderer>(o);
                f.sharedMesh = QuadMesh; r.sharedMaterial = SparkMat;
                r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; r.receiveShadows = false;
                o.SetActive(false);
                _billboards.Add(o.transform);
                _sparks.Add(new Spark { t = o.transform, r = r });
            }
        }

        void Spawn(Vector3 local, Vector3 vel, Color c, float size, float life, float drag = 0.96f)
        {
            // Returns without effect outside play mode or when the pool is empty.
            if (_sparks.Count == 0 || !Application.isPlaying) return;
            // Ring buffer. When all sparks are busy, the oldest slot is reused and its spark is
            // cut short.
            var s = _sparks[_sparkNext]; _sparkNext = (_sparkNext + 1) % _sparks.Count;
            s.t.gameObject.SetActive(true); s.t.localPosition = local; s.t.localScale = Vector3.one * size;
            // Life is clamped to at least 0.05 s. Max keeps the starting life so StepSparks can
            // compute the fraction remaining.
            s.v = vel; s.c = c; s.size = size; s.life = s.max = Mathf.Max(0.05f, life); s.drag = drag;
            TintColor(s.r, new Color(c.r, c.g, c.b, Mathf.Clamp01(glowStrength)));
        }

        void Burst(Vector3 local, Color c, int n, float speed, float size = 0.25f, float life = 0.8f)
        {
            for (int i = 0; i < n; i++)
                Spawn(local, Random.onUnitSphere * (speed * Random.Range(0.4f, 1f)), c, size, life * Random.Range(0.6f, 1f));
        }

        void StepSparks(float dt)
        {
            if (dt <= 0f) return;
            foreach (var s in _sparks)
            {
                if (s.life <= 0f) continue;
                s.life -= dt;
                if (s.life <= 0f) { s.t.gameObject.SetActive(false); continue; }
                s.t.localPosition += s.v * dt;
                // Raising drag to dt·60 makes the slowdown independent of frame rate. For example,
                // drag 0.96 at dt = 1/30 gives 0.96² ≈ 0.92 per frame, the same as two 60 fps
                // frames.
                s.v *= Mathf.Pow(s.drag, dt * 60f);
                // k falls from 1 to 0 over the spark's life. It shrinks the spark from full size
                // to 40 % and fades its alpha linearly.
                float k = s.life / s.max;
                s.t.localScale = Vector3.one * (s.size * (0.4f + 0.6f * k));
                TintColor(s.r, new Color(s.c.r, s.c.g, s.c.b, Mathf.Clamp01(k * glowStrength)));
            }
        }

        void ClearSparks()
        {
            foreach (var s in _sparks)
            { s.life = 0f; if (s.t) s.t.gameObject.SetActive(false); }
        }

        // ---------- 4.3e/f: electron-afterimage specks at the world scale around a model ----------
        void BuildMotes(int count, Vector3 box, Vector3 center, Color tint)
        {
            var par = Node("Motes", _view, false).transform;
            // The fixed seed makes the mote layout and motion parameters identical on every build.
            var rng = new System.Random(17);
            float R(float a, float b) { return a + (float)rng.NextDouble() * (b - a); }
            for (int i = 0; i < count; i++)
            {
                var o = Node("Mote", par, false);
                Get<MeshFilter>(o).sharedMesh = QuadMesh;
                var r = Get<MeshRenderer>(o);
                r.sharedMaterial = SparkMat;
                r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                _billboards.Add(o.transform);
                // Each mote's colour is the tint mixed with up to 50 % white.
                var c = Color.Lerp(tint, Color.white, R(0f, 0.5f));
                var m = new Mote
                {
                    t = o.transform, r = r, c = c,
                    home = center + new Vector3(R(-box.x, box.x), R(-box.y, box.y), R(-box.z, box.z)),
                    amp = new Vector3(R(0.2f, 0.6f), R(0.2f, 0.5f), R(0.2f, 0.6f)),
                    ph = R(0f, 6.28f), sp = R(0.15f, 0.45f), size = R(0.04f, 0.12f), a = R(0.15f, 0.45f)
                };
                o.transform.localPosition = m.home; o.transform.localScale = Vector3.one * m.size;
                // The starting alpha is half the mote's base alpha, until StepMotes takes over.
                TintColor(r, new Color(c.r, c.g, c.b, m.a * 0.5f));
                _motes.Add(m);
            }
        }

        void StepMotes(float t)
        {
            foreach (var m in _motes)
            {
                if (!m.t) continue;
                // t is an absolute time, not a step. Position and brightness are therefore pure
                // functions of time and each mote's own speed and phase.
                float u = t * m.sp + m.ph;
                // Three sine and cosine terms with different frequency factors trace a wandering
                // Lissajous-like path around home, bounded by amp on each axis.
                m.t.localPosition = m.home + new Vector3(Mathf.Sin(u) * m.amp.x, Mathf.Sin(u * 0.7f + 1.3f) * m.amp.y,
                    Mathf.Cos(u * 0.9f) * m.amp.z);
                // The brightness factor oscillates between 0.1 and 1.0, and is then scaled by the
                // mote's alpha and glowStrength.
                float a = 0.55f + 0.45f * Mathf.Sin(u * 3.1f);
                TintColor(m.r, new Color(m.c.r, m.c.g, m.c.b, m.a * a * glowStrength));
            }
        }

        // ------------------------------------------------------------
        //  Confetti reward
        // ------------------------------------------------------------
        Material ConfettiPaper(bool foil)
        {
            // Two shared materials exist, one for paper and one for foil, each requested from
            // Persist under its own key with a factory delegate.
            return Persist(foil ? "mat_confetti_foil" : "mat_confetti_paper", delegate
            {
                var mm = LitBase();
                mm.name = foil ? "ConfettiFoil" : "ConfettiPaper";
                SetColor(mm, Color.white);
                // The HasProperty checks let the same code run on shaders that lack any of these
                // properties.
                if (mm.HasProperty("_Smoothness")) mm.SetFloat("_Smoothness", foil ? LbBulb : 0.35f);
                if (mm.HasProperty("_Metallic")) mm.SetFloat("_Metallic", foil ? 0.75f : 0f);
                // A cull value of 0 turns back-face culling off, so both faces of a spinning quad
                // render.
                if (mm.HasProperty("_Cull")) mm.SetFloat("_Cull", 0f);
                mm.doubleSidedGI = true;
                return mm;
            });
        }

        void BuildConfetti()
        {
            _confettiRoot = Node("Confetti FX", _view, false).transform;
            string[] cols = { "f783ac", "ffd43b", "8ce99a", "74c0fc", "ffffff", "b197fc" };
            // Creates 56 paper quads cycling through six colours. Every fifth one (i = 0, 5 … 55,
            // 12 in all) is foil, split evenly between two tones by whether i is even.
            for (int i = 0; i < 56; i++)
            {
                var c = Hex(cols[i % cols.Length], 1f);
                bool foil = (i % 5 == 0);
                if (foil) c = (i % 2 == 0) ? Hex("f2c94c", 1f) : Hex("e3e8ef", 1f);
                var o = MeshObj(_confettiRoot, "Paper", QuadMesh, ConfettiPaper(foil), Vector3.one, false);
                o.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                o.gameObject.SetActive(false);
                _confetti.Add(new Piece { t = o.transform, r = o, c = c });
            }
            // A few bright glints that shrink and fade.
            for (int i = 0; i < 10; i++)
            {
                var c = (i % 3 == 0) ? Hex("ffe9a8", 1f) : Color.white;
                var o = MeshObj(_confettiRoot, "Glint", QuadMesh, Halo(c), Vector3.one, false);
                o.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                o.gameObject.SetActive(false);
                _confetti.Add(new Piece { t = o.transform, r = o, c = c, spark = true });
            }
        }

        void Celebrate(Vector3 at)
        {
            // Does nothing outside play mode.
            if (!Application.isPlaying) return;
            ContentExtents(out float halfW, out float halfH);
            // All physics scales with the content's half-extents, each clamped to at least 1. For
            // example, halfW = 10 and halfH = 4 give big = 10, gravity 4.4, terminal speed 1.68,
            // flutter 0.6 and a source at y = 3.28.
            halfW = Mathf.Max(1f, halfW);
            halfH = Mathf.Max(1f, halfH);
            float big = Mathf.Max(halfW, halfH);
            _cfGravity = halfH * 1.1f;
            _cfTerminal = halfH * 0.42f;
            _cfFlutter = halfW * 0.060f;
            Vector3 src = new Vector3(0f, halfH * 0.82f, 0f);
            foreach (var p in _confetti)
            {
                p.t.gameObject.SetActive(true);
                // Every piece restarts from a small random cloud at the source, even one still in
                // flight from an earlier burst.
                p.t.localPosition = src + Random.insideUnitSphere * big * 0.04f;
                if (p.spark)
                {
                    // Glints burst outwards at 25–60 % of big and live 0.4–0.7 s.
                    p.v = Random.onUnitSphere * big * (0.25f + Random.value * 0.35f);
                    p.max = p.life = 0.4f + Random.value * 0.3f;
                    p.size = Vector3.one * (big * (0.070f + Random.value * 0.050f));
                    p.t.localScale = p.size;
                }
                else
                {
                    // Paper goes sideways by up to ±1.05 halfW and upwards by 0.135–0.81 halfH,
                    // with a little depth spread.
                    p.v = new Vector3(Random.Range(-1f, 1f) * halfW * 1.05f, Random.Range(0.15f, 0.90f) * halfH * 0.9f,
                                      Random.Range(-0.4f, 0.4f) * big * 0.20f);
                    p.axis = Random.onUnitSphere;
                    // Spins at 240–620 degrees per second, with a random sign.
                    p.spin = Random.Range(240f, 620f) * (Random.value < 0.5f ? -1f : 1f);
                    p.phase = Random.value * 6.283f;
                    p.sway = 0.5f + Random.value;
                    p.max = p.life = 3.4f + Random.value * 1.2f;
                    float w = big * (0.024f + Random.value * 0.012f);
                    // Paper is 2.4–3.6 % of big wide and 50–70 % of that tall. The z scale stays
                    // 1.
                    p.size = new Vector3(w, w * (0.5f + Random.value * 0.2f), 1f);
                    p.rot = Random.rotation;
                    p.t.localRotation = p.rot;
                    p.t.localScale = p.size;
                    // A faint emission of 8 % of the colour keeps the paper visible in shadow.
                    Tint(p.r, p.c, p.c * 0.08f);
                }
            }
        }

        void StepConfetti(float dt)
        {
            if (dt <= 0f) return;
            // Exponential drag depends only on dt, so it stays consistent across frame rates.
            float drag = Mathf.Exp(-dt * 1.3f);
            foreach (var p in _confetti)
            {
                if (p.life <= 0f) continue;
                p.life -= dt;
                if (p.spark)
                {
                    p.t.localPosition += p.v * dt;
                    // Glints slow quickly. Their alpha fades with the square of the remaining
                    // fraction and their size drops to 30 %.
                    p.v *= Mathf.Exp(-dt * 4f);
                    float k = Mathf.Clamp01(p.life / p.max);
                    p.t.localScale = p.size * (0.3f + 0.7f * k);
                    TintColor(p.r, new Color(p.c.r, p.c.g, p.c.b, k * k * glowStrength));
                    if (p.life <= 0f) p.t.gameObject.SetActive(false);
                    continue;
                }
                p.v.y -= _cfGravity * dt;
                p.v.x *= drag; p.v.z *= drag;
                if (p.v.y < -_cfTerminal)
                    p.v.y = Mathf.Lerp(p.v.y, -_cfTerminal, 1f - Mathf.Exp(-dt * 5f));
                p.phase += dt * (2.6f + p.sway * 1.6f);
                var flut = new Vector3(Mathf.Cos(p.phase), 0f, Mathf.Sin(p.phase * 0.8f)) * (p.sway * _cfFlutter);
                // Flutter is scaled by how close the downward speed is to terminal. It is zero
                // while a piece is rising and full once it falls at terminal speed.
                p.t.localPosition += (p.v + flut * Mathf.Clamp01(-p.v.y / Mathf.Max(0.01f, _cfTerminal))) * dt;
                p.rot = Quaternion.AngleAxis(p.spin * dt, p.axis) * p.rot;
                p.t.localRotation = p.rot;
                // Pieces shrink to nothing over their last 0.7 s, along a smoothstep curve.
                float fade = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(p.life / 0.7f));
                p.t.localScale = new Vector3(p.size.x * fade, p.size.y * fade, 1f);
                if (p.life <= 0f) p.t.gameObject.SetActive(false);
            }
        }

        void ClearConfetti()
        {
            foreach (var p in _confetti)
            { p.life = 0f; if (p.t) p.t.gameObject.SetActive(false); }
        }
        // ============================================================
        //  6 Nucleus Assembly
        // ============================================================
        void NucleonMats()
        {
            // Built once into fields. MakeNucleus hands Ball a delegate that reads these fields,
            // and ResetNucleus reassigns them, so this call must come first.
            _pMat = Lit("proton", CProton, PxTilt, 0.08f, Hex("5a0012", 1f) * 0.6f);
            _nMat = Lit("neutron", CNeutron, 0.58f, 0.10f, Hex("101420", 1f) * 0.6f);
        }

        /// <summary>Fibonacci sphere of slot positions inside the nucleus core radius.</summary>
        static List<Vector3> Slots(int a, float r0)
        {
            var v = new List<Vector3>();
            // The cloud radius grows with the cube root of the nucleon count, like a packed
            // sphere. For example, a = 8 and r0 = 0.1 give R = 0.23.
            float R = r0 * 1.15f * Mathf.Pow(Mathf.Max(a, 1), 1f / 3f);
            for (int i = 0; i < a; i++)
            {
                // phi spreads polar angles evenly in cosine, and th steps by the golden angle, so
                // the directions cover the sphere without clumping.
                float phi = Mathf.Acos(1f - 2f * (i + 0.5f) / a);
                float th = Mathf.PI * (1f + Mathf.Sqrt(5f)) * i;
                // The radius uses the cube root of a golden-ratio low-discrepancy sequence, which
                // fills the volume at even density. A single nucleon sits at the centre, and a
                // count of zero or less yields an empty list.
                float rr = a == 1 ? 0f : R * Mathf.Pow(Mathf.Repeat((i + 0.5f) * (Mathf.Sqrt(5f) - 1f) * 0.5f, 1f), 1f / 3f);
                v.Add(rr * new Vector3(Mathf.Sin(phi) * Mathf.Cos(th), Mathf.Cos(phi), Mathf.Sin(phi) * Mathf.Sin(th)));
            }
            return v;
        }

        List<Nucleon> MakeNucleus(Transform parent, int protons, int count, float r)
        {
            var list = new List<Nucleon>();
            var slots = Slots(count, r);
            for (int i = 0; i < count; i++)
            {
                // Spreads the protons evenly through the slots by checking whether
                // floor(i·protons/count) steps up. For example, 2 protons in 4 slots gives N, P,
                // N, P.
                bool isP = Mathf.FloorToInt((i + 1f) * protons / count) > Mathf.FloorToInt((float)i * protons / count);
                // Names carry a two-digit index and start with "Proton" or "Neutron". ResetNucleus
                // relies on that prefix.
                var mr = Ball(parent, (isP ? "Proton " : "Neutron ") + (i + 1).ToString("00"), r, () => isP ? _pMat : _nMat, true);
                mr.transform.localPosition = slots[i];
                // ph offsets each nucleon's jiggle phase by 2.2 per index.
                list.Add(new Nucleon { r = mr, home = slots[i], p = isP, ph = i * 2.2f });
            }
            return list;
        }

        void ResetNucleus(List<Nucleon> list, float r)
        {
            foreach (var n in list)
            {
                if (!n.r) continue;
                // Proton status is re-derived from the object name, so renaming the objects would
                // change the colouring.
                n.p = n.r.name.StartsWith("Proton");
                n.gone = false; n.flash = 0f;
                n.r.gameObject.SetActive(true);
                n.r.sharedMaterial = n.p ? _pMat : _nMat;
                n.r.transform.localPosition = n.home;
                n.r.transform.localScale = Vector3.one * (r * 2f);
                Tint(n.r, n.p ? CProton : CNeutron, n.p ? Hex("5a0012", 1f) * 0.6f : Hex("101420", 1f) * 0.6f);
            }
        }

        void JiggleNucleus(List<Nucleon> list, float t, float amp, float dt)
        {
            foreach (var n in list)
            {
                if (!n.r || n.gone) continue;
                // t is absolute time. Three incommensurate frequencies give an irregular shake of
                // size amp around home.
                n.r.transform.localPosition = n.home + new Vector3(Mathf.Sin(t * 9f + n.ph),
                    Mathf.Cos(t * 11f + n.ph), Mathf.Sin(t * 7f + n.ph * 2f)) * amp;
                if (n.flash > 0f)
                {
                    // Flash decays at 1.4 per second, so a full flash fades in about 0.71 s,
                    // lerping the emission from normal towards a bright red boost.
                    n.flash = Mathf.Max(0f, n.flash - dt * 1.4f);
                    var c = n.p ? CProton : CNeutron;
                    Tint(n.r, c, Color.Lerp(n.p ? Hex("5a0012", 1f) * 0.6f : Hex("101420", 1f) * 0.6f, Hex("ff2b55", 1f) * 2.2f, n.flash));
                }
            }
        }
        // ============================================================
        //  Math
        // ============================================================
        static Vector3 Spline(IList<Vector3> p, float u, bool closed = false)
        {
            int n = p.Count;
            // Open curves repeat their end points for the missing neighbours, while closed curves
            // wrap. The double modulo keeps negative k, such as -1, in range.
            Vector3 P(int k) { return closed ? p[(k % n + n) % n] : p[Mathf.Clamp(k, 0, n - 1)]; }
            if (n == 0) return Vector3.zero;
            if (n == 1) return p[0];
            // u from 0 to 1 spans all segments: n-1 for open curves, and n for closed curves
            // including the one back to the start.
            int segs = closed ? n : (n - 1);
            u = closed ? Mathf.Repeat(u, 1f) : Mathf.Clamp01(u);
            float f = u * segs;
            // Clamping i lets u = 1 on an open curve land at the end of the last segment. For
            // example, n = 4 and u = 1 give f = 3, i = 2, t = 1, which returns p[3].
            int i = Mathf.Min(Mathf.FloorToInt(f), segs - 1);
            float t = f - i;
            var a = P(i - 1); var b = P(i); var c = P(i + 1); var d = P(i + 2);
            float tt = t * t, ttt = tt * t;
            // Uniform Catmull-Rom interpolation between b and c, using a and d as tangent
            // neighbours. The curve passes through every control point.
            return 0.5f * (2f * b + (-a + c) * t + (2f * a - 5f * b + 4f * c - d) * tt + (-a + 3f * b - 3f * c + d) * ttt);
        }
    }
}
