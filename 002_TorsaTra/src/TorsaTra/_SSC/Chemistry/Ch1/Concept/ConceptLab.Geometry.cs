/*
 * Builds and animates a one-shot confetti burst, lays out and animates atom nuclei made of proton
 * and neutron balls, generates procedural meshes (Catmull-Rom tubes and drooping leaves) and lit
 * materials, and builds small UI pieces: result notes mirrored into a 3D label, meters, slider
 * rows and a guide tag. Confetti pieces are created once and deactivated by BuildConfetti,
 * launched by Celebrate, advanced by StepConfetti and ended by ClearConfetti, all sharing the
 * _confetti list and the _cf* scale fields set at launch. Nuclei are placed by MakeNucleus on
 * Slots positions, restored by ResetNucleus and offset from their stored home positions each frame
 * by JiggleNucleus. Several UI builders apply sizing and styling only when _fresh is true.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace TorsaTra._SSC.Chemistry.Ch1.Concept {
  public partial class ConceptLab : MonoBehaviour {
    /// <summary>
    /// Creates 56 paper pieces and 10 glints, each deactivated and appended to _confetti; Celebrate
    /// later positions and activates them, so this must run first.
    /// </summary>
    void BuildConfetti(){
      _confettiRoot = Node("Confetti FX", _view, false).transform;
      // Tiny sheets of paper: a real physics sim, fixed field (no turbulence) so it resets identically.
      string[] cols = { "f783ac", "ffd43b", "8ce99a", "74c0fc", "ffffff", "b197fc" };
      for (int i = 0; i < 56; i++){
        // Paper colours cycle through the six entries by i % 6; every fifth piece (i = 0, 5, 10…)
        // instead becomes leaf, gold when i is even (0, 10…) and silver when odd (5, 15…), and
        // also gets the gold paper material.
        Color c = Hex(cols[i % cols.Length]);
        bool gold = i % 5 == 0;   // occasional gold / silver leaf - catches the light
        if (gold) c = (i % 2 == 0) ? Hex("f2c94c") : Hex("e3e8ef");
        var r = MeshObj(_confettiRoot, "Paper", QuadMesh, ConfettiPaper(gold), Vector3.one, false);
        r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        r.gameObject.SetActive(false);
        _confetti.Add(new Piece{ t = r.transform, r = r, c = c });
      }
      // A handful of little twinkling glints.
      for (int i = 0; i < 10; i++){
        // Every third glint (i = 0, 3, 6, 9) is warm-tinted and the rest are white; spark = true
        // routes these through the glint branch in Celebrate and StepConfetti.
        Color c = (i % 3 == 0) ? Hex("ffe9a8") : Color.white;
        var r = MeshObj(_confettiRoot, "Glint", QuadMesh, Halo(c), Vector3.one, false);
        r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        r.gameObject.SetActive(false);
        _confetti.Add(new Piece{ t = r.transform, r = r, c = c, spark = true });
      }
    }
    /// <summary>
    /// Does nothing outside play mode. Motion is sized from the content extents, each floored at 1
    /// so an empty room still gives nonzero speeds; e.g. fh = 10 gives gravity 11 and terminal
    /// speed 4.2, and fw = 8 gives flutter 0.48.
    /// </summary>
    void Celebrate(Vector3 at){
      if (!Application.isPlaying) return;
      ContentExtents(out float w, out float h);
      float fw = Mathf.Max(1f, w), fh = Mathf.Max(1f, h);
      float span = Mathf.Max(fw, fh);
      // Scale gravity, terminal speed and sway to the room.
      _cfGravity  = fh * 1.10f;
      _cfTerminal = fh * 0.42f;    // terminal fall speed for a flat leaf
      _cfFlutter  = fw * 0.06f;    // constant lateral sway (the flutter part!)
      // Spawn above the group.
      Vector3 high = new Vector3(0f, fh * 0.82f, 0f);
      foreach (var p in _confetti){
        p.t.gameObject.SetActive(true);
        p.t.localPosition = high + UnityEngine.Random.insideUnitSphere * span * 0.04f;
        if (p.spark){
          // Glints fly out in a random direction at 0.25–0.6 × span and live 0.4–0.7 s; max equals
          // life so their fade ratio starts at 1.
          p.v = UnityEngine.Random.onUnitSphere * span * (0.25f + UnityEngine.Random.value * 0.35f);
          p.max = p.life = 0.4f + UnityEngine.Random.value * 0.3f;
          p.size = Vector3.one * span * (0.07f + UnityEngine.Random.value * 0.05f);
          p.t.localScale = p.size;
        } else {
          // Big horizontal spread and an upward toss; gravity then brings every leaf
          // down, tumbling.
          p.v = new Vector3(UnityEngine.Random.Range(-1f, 1f) * fw * 1.05f,
                            UnityEngine.Random.Range(0.15f, 0.9f) * fh * 0.9f,
                            UnityEngine.Random.Range(-0.4f, 0.4f) * span * 0.2f);
          p.axis = UnityEngine.Random.onUnitSphere;
          // Spin is 240–620 degrees per second with a random sign.
          p.spin = UnityEngine.Random.Range(240f, 620f) * (UnityEngine.Random.value < 0.5f ? -1f : 1f);
          p.phase = UnityEngine.Random.value * 6.283f;
          p.sway  = 0.5f + UnityEngine.Random.value;
          p.max = p.life = 3.4f + UnityEngine.Random.value * 1.2f;  // visible for 3.4-4.6 s
          float sz = span * (0.024f + UnityEngine.Random.value * 0.012f);
          // The quad's height is 50–70% of its width.
          p.size = new Vector3(sz, sz * (0.5f + UnityEngine.Random.value * 0.2f), 1f); // oval
          p.rot = UnityEngine.Random.rotation;
          p.t.localRotation = p.rot;
          p.t.localScale = p.size;
          // The leaf is tinted with its colour plus 8% of that colour as the second tint colour.
          Tint(p.r, p.c, p.c * 0.08f);
        }
      }
    }
    // ---- Confetti physics ---------------------------------------------------
    // A real mid-air solver, but with a STATIC field: no turbulence, no time
    // wander. Release is a one-shot, so nothing here affects the look of the
    // scene once they have landed - and resetting wipes every trace at once.
    void StepConfetti(float dt){
      // A zero or negative step (e.g. paused time) leaves every piece untouched.
      if (dt <= 0f) return;
      // Air resistance is exponential, hence frame-rate independent.
      float vHoriz = Mathf.Exp(-dt * 1.3f);
      foreach (var p in _confetti){
        // Dead pieces are skipped; a piece whose life crosses zero in this step still moves once
        // and is then deactivated below.
        if (p.life <= 0f) continue;
        p.life -= dt;
        if (p.spark){
          p.t.localPosition += p.v * dt;
          // Glints slow by e^(-4·dt), shrink toward 30% of their size and fade with alpha
          // f²·glowStrength, so at half life alpha is a quarter of glowStrength.
          p.v *= Mathf.Exp(-dt * 4f);
          float f = Mathf.Clamp01(p.life / p.max);
          p.t.localScale = p.size * (0.3f + 0.7f * f);
          TintColor(p.r, new Color(p.c.r, p.c.g, p.c.b, f * f * glowStrength));
          if (p.life <= 0f) p.t.gameObject.SetActive(false);
          continue;
        }
        // 1) Gravity, damped toward a terminal speed so they settle rather than accelerate.
        p.v.y -= _cfGravity * dt;
        p.v.x *= vHoriz; p.v.z *= vHoriz;           // a touch of drag while airborne
        // Only when falling faster than terminal speed is the velocity blended toward it by 1 −
        // e^(-5·dt); rising or slower leaves are untouched by this.
        if (p.v.y < -_cfTerminal)
          p.v.y = Mathf.Lerp(p.v.y, -_cfTerminal, 1f - Mathf.Exp(-dt * 5f));
        // 2) The flutter: a small sinusoidal lateral velocity, never saturated,
        //    scaled by how fast the leaf is falling.
        p.phase += dt * (2.6f + p.sway * 1.6f);
        Vector3 sway = new Vector3(Mathf.Cos(p.phase), 0f, Mathf.Sin(p.phase * 0.8f)) * (p.sway * _cfFlutter);
        // The sway weight is clamp01(−v.y / terminal): 0 while the leaf rises, 1 at terminal
        // speed; Max(0.01) keeps the divisor nonzero if _cfTerminal was never set.
        p.t.localPosition += (p.v + sway * Mathf.Clamp01(-p.v.y / Mathf.Max(0.01f, _cfTerminal))) * dt;
        // 3) Constant spin about the leaf's own axis.
        p.rot = Quaternion.AngleAxis(p.spin * dt, p.axis) * p.rot;
        p.t.localRotation = p.rot;
        // 4) Fade out near the end so they do not pop off at the floor.
        float fade = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(p.life / 0.7f));
        p.t.localScale = new Vector3(p.size.x * fade, p.size.y * fade, 1f);
        if (p.life <= 0f) p.t.gameObject.SetActive(false);
      }
    }
    /// <summary>
    /// Zeroing life makes StepConfetti skip every piece until the next Celebrate; destroyed
    /// transforms are skipped.
    /// </summary>
    void ClearConfetti(){ foreach (var p in _confetti){ p.life = 0f; if (p.t) p.t.gameObject.SetActive(false); } }
    // ---- Atom nucleon builders ----------------------------------------------
    void NucleonMats(){ _pMat = Lit("proton", CProton, 0.62f, 0.08f, Hex("5a0012") * 0.6f); _nMat = Lit("neutron", CNeutron, 0.58f, 0.1f, Hex("101420") * 0.6f); }
    // Fibonacci-sphere slots so add/remove does not reshuffle everything.
    static System.Collections.Generic.List<Vector3> Slots(int a, float r0){
      var s = new System.Collections.Generic.List<Vector3>();
      float rr = r0 * 1.15f * Mathf.Pow(Mathf.Max(a, 1), 1f / 3f);
      for (int i = 0; i < a; i++){
        float theta = Mathf.Acos(1f - 2f * (i + 0.5f) / a), phi = Mathf.PI * (1f + Mathf.Sqrt(5f)) * i;
        float d = a == 1 ? 0 : rr * Mathf.Pow(Mathf.Repeat((i + 0.5f) * (Mathf.Sqrt(5f) - 1f) * 0.5f, 1f), 1f / 3f);
        s.Add(d * new Vector3(Mathf.Sin(theta) * Mathf.Cos(phi), Mathf.Cos(theta), Mathf.Sin(theta) * Mathf.Sin(phi)));
      }
      return s;
    }
    System.Collections.Generic.List<Nucleon> MakeNucleus(Transform parent, int protons, int count, float r){
      var list = new System.Collections.Generic.List<Nucleon>();
      var slots = Slots(count, r);
      for (int i = 0; i < count; i++){
        // A step in floor(i·protons/count) marks a proton, spreading exactly `protons` of them
        // evenly when 0 ≤ protons ≤ count; e.g. 2 of 4 gives neutron, proton, neutron, proton.
        // With count 0 the loop never runs, so there is no division.
        bool isP = Mathf.FloorToInt((i + 1) * (float)protons / count) > Mathf.FloorToInt(i * (float)protons / count);
        // The "Proton"/"Neutron" name prefix matters: ResetNucleus re-derives each nucleon's type
        // from it.
        var r1 = Ball(parent, (isP ? "Proton " : "Neutron ") + (i + 1).ToString("00"), r, () => isP ? _pMat : _nMat, true);
        r1.transform.localPosition = slots[i];
        // ph = i × 1.7 gives each nucleon its own jiggle phase.
        list.Add(new Nucleon { r = r1, home = slots[i], p = isP, ph = i * 1.7f });
      }
      return list;
    }
    /// <summary>
    /// Restores every live nucleon to its build state: type from its name, not gone, no flash,
    /// active, at home, scaled to diameter r × 2, with its base tint. Destroyed renderers are
    /// skipped.
    /// </summary>
    void ResetNucleus(System.Collections.Generic.List<Nucleon> list, float r){
      foreach (var n in list){
        if (!n.r) continue;
        n.p = n.r.name.StartsWith("Proton"); n.gone = false; n.flash = 0f;
        n.r.gameObject.SetActive(true);
        n.r.sharedMaterial = n.p ? _pMat : _nMat;
        n.r.transform.localPosition = n.home;
        n.r.transform.localScale = Vector3.one * (r * 2);
        Tint(n.r, n.p ? CProton : CNeutron, n.p ? Hex("5a0012") * 0.6f : Hex("101420") * 0.6f);
      }
    }
    void JiggleNucleus(System.Collections.Generic.List<Nucleon> list, float t, float amp, float dt){
      foreach (var n in list){
        if (!n.r || n.gone) continue;
        // The position is rebuilt from home every call, so offsets never accumulate and amp = 0
        // returns nucleons exactly home; gone nucleons keep their last position.
        n.r.transform.localPosition = n.home + new Vector3(Mathf.Sin(t * 9f + n.ph), Mathf.Cos(t * 11f + n.ph), Mathf.Sin(t * 7f + n.ph * 2f)) * amp;
        if (n.flash > 0f){
          // Flash decays at 1.4 per second (from 1 to 0 in about 0.71 s), lerping emission from
          // the base colour toward bright red; the step that reaches 0 reapplies the base
          // emission.
          n.flash = Mathf.Max(0f, n.flash - dt * 1.4f);
          Color baseC = n.p ? CProton : CNeutron;
          Tint(n.r, baseC, Color.Lerp(n.p ? Hex("5a0012") * 0.6f : Hex("101420") * 0.6f, Hex("ff2b55") * 2.2f, n.flash));
        }
      }
    }
    // ---- Procedural geometry -------------------------------------------------
    static Vector3 Spline(System.Collections.Generic.IList<Vector3> p, float u, bool closed = false){
      int n = p.Count;
      // (i % n + n) % n keeps negative indices such as k − 1 = −1 inside the list when wrapping.
      Vector3 At(int i){ return closed ? p[(i % n + n) % n] : p[Mathf.Clamp(i, 0, n - 1)]; }
      if (n == 0) return Vector3.zero;
      if (n == 1) return p[0];
      int segs = closed ? n : n - 1;
      u = closed ? Mathf.Repeat(u, 1f) : Mathf.Clamp01(u);
      float f = u * segs;
      int k = Mathf.Min(Mathf.FloorToInt(f), segs - 1);
      float t = f - k;
      Vector3 a = At(k - 1), b = At(k), c = At(k + 1), d = At(k + 2);
      float t2 = t * t, t3 = t2 * t;
      return 0.5f * (2 * b + (-a + c) * t + (2 * a - 5 * b + 4 * c - d) * t2 + (-a + 3 * b - 3 * c + d) * t3);
    }
    // Smooth tube along a spline, radius running from r0 to r1, with a stable frame.
    static Mesh TubeAlong(System.Collections.Generic.IList<Vector3> pts, float r0, float r1, int seg, int sides, bool closed = false){
      var vs = new System.Collections.Generic.List<Vector3>(); var ns = new System.Collections.Generic.List<Vector3>(); var tr = new System.Collections.Generic.List<int>();
      Vector3 prevUp = Vector3.up;
      for (int s = 0; s <= seg; s++){
        float u = s / (float)seg; Vector3 p = Spline(pts, u, closed);
        Vector3 tg = Spline(pts, Mathf.Min(1f, u + 0.01f), closed) - Spline(pts, Mathf.Max(0f, u - 0.01f), closed);
        if (closed) { tg = Spline(pts, u + 0.01f, true) - Spline(pts, u - 0.01f, true); }
        Vector3 t = tg.sqrMagnitude > 1e-10f ? tg.normalized : Vector3.up;
        // stable frame: project last up off t
        Vector3 rightD = Vector3.Cross(t, Vector3.Cross(prevUp, t));
        if (rightD.sqrMagnitude < 1e-6f) rightD = Vector3.Cross(t, Mathf.Abs(t.y) < 0.9f ? Vector3.up : Vector3.right);
        rightD.Normalize();
        prevUp = rightD;
        Vector3 b = Vector3.Cross(t, rightD);
        float rr = Mathf.Lerp(r0, r1, u);
        for (int i = 0; i <= sides; i++){
          float a = i / (float)sides * Mathf.PI * 2f;
          Vector3 radial = rightD * Mathf.Cos(a) + b * Mathf.Sin(a);
          vs.Add(p + radial * rr); ns.Add(radial);
        }
      }
      for (int s = 0; s < seg; s++){
        for (int i = 0; i < sides; i++){
          // a is vertex i on ring s and c the same vertex on the next ring; each quad between them
          // becomes two triangles. seg = 0 yields no triangles.
          int a = s * (sides + 1) + i, c = a + sides + 1;
          tr.Add(a); tr.Add(c); tr.Add(a + 1);
          tr.Add(a + 1); tr.Add(c); tr.Add(c + 1);
        }
      }
      Mesh m = new Mesh { name = "RadTube", indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
      m.SetVertices(vs); m.SetNormals(ns); m.SetTriangles(tr, 0);
      m.RecalculateBounds();
      return m;
    }
    /// <summary>
    /// A strip of seg + 1 vertex pairs running along local Y from 0 to len; the half-width tapers
    /// as 1 − (z/len)³ to zero at the tip, and the Z droop bend·z²/len reaches bend·len at the tip.
    /// </summary>
    static Mesh LeafMesh(float len, float width, float bend, int seg){
      var v = new System.Collections.Generic.List<Vector3>(); var n = new System.Collections.Generic.List<Vector3>(); var t = new System.Collections.Generic.List<int>();
      for (int s = 0; s <= seg; s++){
        float z = len * s / seg;
        float w = width * 0.5f * (1f - Mathf.Pow(z / len, 3f));   // tapers to a point
        float droop = bend * z * z / len;                          // gravity: tip droops
        float dydz = 2f * bend * z / len;
        // (0, −dy/dz, 1) is perpendicular to the strip's tangent (0, 1, 2·bend·z/len) and to X, so
        // it is the true surface normal.
        Vector3 nrm = new Vector3(0f, -dydz, 1f).normalized;
        v.Add(new Vector3(-w, z, droop)); v.Add(new Vector3(w, z, droop));
        n.Add(nrm); n.Add(nrm);
      }
      for (int s = 0; s < seg; s++){
        // Each quad is emitted twice with opposite winding so both faces render; both sides share
        // the same normals.
        int a = s * 2; t.Add(a); t.Add(a + 2); t.Add(a + 1); t.Add(a + 1); t.Add(a + 2); t.Add(a + 3);
        t.Add(a); t.Add(a + 1); t.Add(a + 2); t.Add(a + 1); t.Add(a + 3); t.Add(a + 2);
      }
      var m = new Mesh { name = "RadLeaf" };
      m.SetVertices(v); m.SetNormals(n); m.SetTriangles(t, 0); m.RecalculateBounds();
      return m;
    }
    // Double-sided lit material for cylinder faces & walls you look at from inside.
    Material TwoSided(string key, Color c, float smooth, Color emission){
      // Built through Persist under "mat_" + key. Each property is checked first so shaders
      // lacking it are skipped; _Cull 0 is Unity's CullMode.Off.
      return Persist("mat_" + key, () => {
        var m = LitBase(); m.name = key; SetColor(m, c);
        if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", smooth);
        if (m.HasProperty("_Metallic"))  m.SetFloat("_Metallic", 0f);
        if (m.HasProperty("_Cull")) m.SetFloat("_Cull", 0);            // two-sided
        m.doubleSidedGI = true;
        SetEmission(m, emission);
        return m;
      });
    }
    /// <summary>
    /// A transparent lit material keyed like TwoSided; a texture, when given, is set on both
    /// _BaseMap and _MainTex, whichever the shader has.
    /// </summary>
    Material TexGlass(string key, Color c, Texture tex, float smooth){
      return Persist("mat_" + key, () => {
        var m = LitBase(); m.name = key;
        MakeTransparent(m, false);
        SetColor(m, c);
        if (tex) { if (m.HasProperty("_BaseMap")) m.SetTexture("_BaseMap", tex); if (m.HasProperty("_MainTex")) m.SetTexture("_MainTex", tex); }
        if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", smooth);
        if (m.HasProperty("_Metallic"))  m.SetFloat("_Metallic", 0f);
        return m;
      });
    }
    // MeshRenderer Solid with a spec's size/position/rotation.
    MeshRenderer Solid(Transform parent, string objName, Mesh mesh, Material mat,
                       Vector3 pos, Vector3 scale, Quaternion rot, bool keep=true){
      // The given transform is applied only when _fresh is true or keep is false; otherwise a kept
      // object keeps its current transform.
      var r = MeshObj(parent, objName, mesh, mat, scale, keep);
      if (_fresh || !keep){ r.transform.localPosition = pos; r.transform.localRotation = rot; r.transform.localScale = scale; }
      return r;
    }
    // Re-orient a Cube so its local +Y runs from a -> b (topmost pipe etc).
    void Rod(Transform t, Vector3 a, Vector3 b, float thick){
      Vector3 d = b - a;
      t.localPosition = (a + b) * 0.5f;
      t.localRotation = Quaternion.FromToRotation(Vector3.up, d.sqrMagnitude > 1e-8f ? d.normalized : Vector3.up);
      t.localScale = new Vector3(thick, d.magnitude, thick);
    }
    /// <summary>
    /// tone 2 and 1 pick fixed card and stroke colours; any other value restores the accent card
    /// and rim stroke. Both the card Image and the "Stroke" child are looked up on t's parent.
    /// </summary>
    void ToneNote(TextMeshProUGUI t, int tone){
      if (!t) return;
      // The card behind the result line - cool when right, warm when not.
      var card = t.transform.parent ? t.transform.parent.GetComponent<Image>() : null;
      if (card) card.color = tone == 2 ? Hex("3a1c1c") : (tone == 1 ? Hex("17301f") : CAccentSoft);
      var hair = t.transform.parent ? t.transform.parent.Find("Stroke") : null;
      if (hair) hair.GetComponent<Image>().color = tone == 2 ? Fade(CBad, 0.7f) : (tone == 1 ? Fade(CGood, 0.7f) : CRim);
    }
    /// <summary>
    /// Empty text hides the whole card; only non-empty text with a nonzero tone reaches the 3D
    /// label, otherwise it is cleared.
    /// </summary>
    void Note(TextMeshProUGUI t, string s, int tone = 0){
      if (!t) return; bool has = !string.IsNullOrEmpty(s);
      t.transform.parent.gameObject.SetActive(has);   // the whole card hides with the text
      SetText(t, s); ToneNote(t, tone);
      ResultTo3D(has && tone != 0 ? s : "", tone);
    }

    // A large floating result line in the scene itself.
    TextMeshPro ResultLabel(Transform parent, float y, float width){
      var t = Label(parent, "", CGood, 2.3f, "Result Label", false);
      t.transform.localPosition = new Vector3(0f, y, 0f);
      t.textWrappingMode = TextWrappingModes.Normal;
      t.rectTransform.sizeDelta = new Vector2(width, 1.2f);
      t.alignment = TextAlignmentOptions.Center;
      t.gameObject.SetActive(false);
      return t;
    }
    // Shows at most the first two sentences of the result.
    void ResultTo3D(string s, int tone){
      // Sentences are split on the danda "।": with two or more, the text is cut just after the
      // second; with fewer it is shown whole. Empty text clears the label and leaves its colour;
      // tone 1 is green and any other tone red.
      if (!_result3D) return;
      string show = s;
      int d1 = show.IndexOf("।"), d2 = d1 >= 0 ? show.IndexOf("।", d1 + 1) : -1;
      if (d2 > 0) show = show.Substring(0, d2 + 1);   // cut after the second sentence
      if (string.IsNullOrEmpty(show)) { _result3D.text = ""; return; }
      _result3D.text = P(show);
      _result3D.color = tone == 1 ? Hex("8ce99a") : Hex("ff8a80");
    }
    // A labelled horizontal meter bar whose fill reads off a normalised value.
    Meter MakeMeter(Transform parent, string label, Color fill){
      // Row layout: a 122-wide wrapping label, a flexible bar track, and a 54-wide no-wrap value.
      // The fill starts stretched over the whole track; SetMeter narrows it by moving anchorMax.x.
      // fillFresh holds the value of _fresh read right after UiRect.
      var row = HBox(parent, 10f, TextAnchor.MiddleLeft, "Meter");
      var lb = Txt(row, label, 15f, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
      if (_fresh){ var le = Get<LayoutElement>(lb.gameObject); le.minWidth = le.preferredWidth = 122f; lb.textWrappingMode = TextWrappingModes.Normal; }
      var bgTrack = Plain(row, "Bar", new Color(1f, 1f, 1f, 0.12f), 0f, 14f, 7f);
      if (_fresh){ Flex(bgTrack.gameObject, 1f); }
      var fillRt = UiRect("Fill", bgTrack.transform, true); bool fillFresh = _fresh;
      var fillImg = Get<Image>(fillRt.gameObject);
      if (fillFresh){ fillRt.anchorMin = Vector2.zero; fillRt.anchorMax = new Vector2(1f, 1f); fillRt.offsetMin = fillRt.offsetMax = Vector2.zero; fillImg.sprite = Round; fillImg.type = Image.Type.Sliced; fillImg.pixelsPerUnitMultiplier = 4f/0.875f; fillImg.color = fill; fillImg.raycastTarget = false; }
      var val = Txt(row, "", 15f, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Value");
      if (_fresh){ var le2 = Get<LayoutElement>(val.gameObject); le2.minWidth = le2.preferredWidth = 54f; val.textWrappingMode = TextWrappingModes.NoWrap; }
      return new Meter{ fill = fillRt, fillImg = fillImg, value = val };
    }
    /// <summary>
    /// f is clamped, so 0.4 fills the left 40% of the track; below 0.5% the fill is hidden
    /// entirely.
    /// </summary>
    static void SetMeter(Meter m, float f, string text){
      if (m == null || !m.fill) return;
      f = Mathf.Clamp01(f);
      m.fill.anchorMax = new Vector2(f, 1f);
      m.fill.gameObject.SetActive(f > 0.005f);
      if (m.value) m.value.text = P(text);
    }
    /// <summary>
    /// E.g. 0.374 rounds to 37, passed to ConceptContent.Bn and suffixed with "%"; values outside
    /// 0..1 are clamped first.
    /// </summary>
    static string BnPct(float f){ return ConceptContent.Bn(Mathf.RoundToInt(Mathf.Clamp01(f) * 100f)) + "%"; }
    /// <summary>
    /// The header (flexible label plus no-wrap value) and the slider are siblings under parent; the
    /// value text is returned for the caller to update and the slider comes back through s.
    /// </summary>
    TextMeshProUGUI SliderRow(Transform parent, string label, out Slider s, float min, float max, Color fill, UnityEngine.Events.UnityAction<float> change){
      var head = HBox(parent, 8f, TextAnchor.MiddleLeft, "Slider Head");
      var lb = Txt(head, label, 16f, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
      if (_fresh) { Flex(lb.gameObject, 1f); }
      var val = Txt(head, "", 18f, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Value");
      if (_fresh) { val.textWrappingMode = TextWrappingModes.NoWrap; }
      s = MakeSlider(parent, "Slider", min, max, fill, change);
      return val;
    }
    // Optional title -> SectionHeader; else plain InfoBlock (uniform insets).
    RectTransform Block(Transform parent, string objName, string title){
      var box = InfoBlock(parent, objName);
      if (!string.IsNullOrEmpty(title)) SectionHeader(box, title, "");
      return box;
    }
    /// <summary>
    /// Applies the on and disabled looks together.
    /// </summary>
    void ButtonState(Pill p, bool on, bool disabled){ SetPillOn(p, on); SetPillDisabled(p, disabled); }
    // ---- Guide spotlight (tutorial) ---------------------------------------
    void ClearGuideRefs(){ _gOn.Clear(); _gTargets.Clear(); _gHalos.Clear(); _gFront.Clear(); _gTag = null; _gTagText = null; }
    /// <summary>
    /// The container is taken as the parent of the first pill's button; an empty list or missing
    /// button gives null. RowOf does the same from a stepper's minus button.
    /// </summary>
    static RectTransform FlowOf(System.Collections.Generic.List<Pill> pills){ return pills != null && pills.Count > 0 && pills[0].button ? pills[0].button.transform.parent as RectTransform : null; }
    static RectTransform RowOf(Stepper s){ return s != null && s.minus != null && s.minus.button ? s.minus.button.transform.parent as RectTransform : null; }
    // Floating guidance tag; canvasSortingOrder+31 sits on top of everything.
    void BuildGuideTag(){
      _gTag = UiRect("Guide Tag", _uiRoot, false);
      var bg = Get<Image>(_gTag.gameObject); bg.sprite = Round; bg.type = Image.Type.Sliced;
      bg.pixelsPerUnitMultiplier = 4f/1.75f; bg.color = CGold; bg.raycastTarget = false;
      _gTag.pivot = new Vector2(0.5f, 0f); _gTag.anchorMin = _gTag.anchorMax = new Vector2(0.5f, 0f);
      var layout = Get<HorizontalLayoutGroup>(_gTag.gameObject);
      layout.padding = new RectOffset(12, 12, 2, 4);
      layout.childControlWidth = true; layout.childControlHeight = false;
      layout.childForceExpandWidth = layout.childForceExpandHeight = false;
      layout.childAlignment = TextAnchor.MiddleCenter;
      var fit = Get<ContentSizeFitter>(_gTag.gameObject);
      fit.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
      fit.verticalFit   = ContentSizeFitter.FitMode.Unconstrained;
      _gTag.sizeDelta = new Vector2(_gTag.sizeDelta.x, 30);
      _gTagText = Txt(_gTag, "এখানে চাপুন", 15f, Hex("2b1d00"), FontStyles.Bold, TextAlignmentOptions.Center, "Text");
      _gTagText.textWrappingMode = TextWrappingModes.NoWrap;
      _gTagText.lineSpacing = 0f;
      _gTagText.margin = Vector4.zero;
      _gTagText.alignment = TextAlignmentOptions.Midline;
      _gTagText.rectTransform.sizeDelta = new Vector2(_gTagText.rectTransform.sizeDelta.x, 30);
      var tagC = Get<Canvas>(_gTag.gameObject);
      tagC.overrideSorting = true; tagC.sortingOrder = canvasSortingOrder + 31;
      _gTag.gameObject.SetActive(false);
    }
    /// <summary>
    /// Records a finished guide step and rebuilds the guide at once.
    /// </summary>
    void Done(string key){ _gDone.Add(key); RefreshGuide(); }
  }
}
