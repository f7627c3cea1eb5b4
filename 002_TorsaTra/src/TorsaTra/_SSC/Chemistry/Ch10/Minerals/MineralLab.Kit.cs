using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.Rendering;
using UnityEngine.UI;
using TMPro;


namespace TorsaTra._SSC.Chemistry.Ch10.Minerals
{
    // ============================================================
    //  ধাতু, অধাতু, খনিজ, আকরিক, ধাতুসংকর — লজিক
    // ============================================================
    public partial class MineralLab : MonoBehaviour
    {
        // a test tube made by revolving a half-profile: a rounded base, straight walls,
        // and a rolled lip slightly wider than the body
        private UnityEngine.Mesh TestTubeMesh
        {
            get
            {
                return this.Persist<UnityEngine.Mesh>("mesh_common_testtube", (() =>
                {
                    // half-profile of one tube, revolved: a quarter circle for the rounded
                    // base, a straight wall up to the mouth, a rim 12% wider than the body.
                    System.Collections.Generic.List<UnityEngine.Vector2> ring = new() { new(0f, 0f) };
                    const int Seg = 8;
                    for (var i = 1; i <= Seg; i++)
                    {
                        // Sweeps a quarter circle of radius 0.5 from the bottom centre up to (0.5,
                        // 0.5). The profile is a unit-high tube that TestTube then scales by
                        // radius and height.
                        var a = i / (float)Seg * Mathf.PI * 0.5f;
                        ring.Add(new UnityEngine.Vector2(Mathf.Sin(a) * 0.5f, 0.5f - Mathf.Cos(a) * 0.5f));
                    }
                    ring.Add(new UnityEngine.Vector2(0.5f, 1f));      // straight wall up to the mouth
                    ring.Add(new UnityEngine.Vector2(0.56f, 1.02f));  // rim rolled outwards
                    return Lathe("CommonTestTube", ring.ToArray(), 40);
                }));
            }
        }

        // A test tube: a glass body with a lipped mouth and a liquid inside, filled to
        // the given level.
        private TubeKit TestTube(UnityEngine.Transform parent, System.String objName, UnityEngine.Vector3 pos, System.Single r, System.Single h, UnityEngine.Color liquid, System.Single fill)
        {
            TubeKit k = new() { radius = r, height = h };
            k.root = Node(objName, parent, false).transform;
            k.root.localPosition = pos;

            k.liquidR = Part3D(k.root, "Liquid", CylMesh, LiquidMat, UnityEngine.Vector3.zero, UnityEngine.Vector3.one, liquid, default);
            k.liquid = k.liquidR.transform;
            k.glass = Part3D(k.root, "Glass", TestTubeMesh, GlassMat, UnityEngine.Vector3.zero, new UnityEngine.Vector3(r * 2f, h, r * 2f), CGlassTint, default);
            // Level runs after the glass is built, so the fill takes effect on the finished tube.
            k.Level(fill);
            return k;
        }

        // recolours a tube's liquid, with a faint glow of the same colour
        private void TubeColor(TubeKit k, UnityEngine.Color c)
        {
            // Tolerates a missing kit or a destroyed liquid renderer.
            if (k != null && (UnityEngine.Object)k.liquidR != (UnityEngine.Object)null)
                Tint(k.liquidR, c, c * 0.08f);
        }

        // a wooden rack: a base, a top bar and two legs
        private void Rack(UnityEngine.Transform parent, UnityEngine.Vector3 pos, System.Single width)
        {
            Box(parent, "Rack Base", pos, new UnityEngine.Vector3(width, 0.08f, 0.6f), Hex("8d5a2b", 1f), default);
            Box(parent, "Rack Top", pos + new UnityEngine.Vector3(0f, 0.75f, 0f), new UnityEngine.Vector3(width, 0.06f, 0.6f), Hex("a0703c", 1f), default);
            Box(parent, "Rack Leg L", pos + new UnityEngine.Vector3(-width * 0.5f + 0.05f, 0.38f, 0f), new UnityEngine.Vector3(0.06f, 0.75f, 0.5f), Hex("8d5a2b", 1f), default);
            Box(parent, "Rack Leg R", pos + new UnityEngine.Vector3(width * 0.5f - 0.05f, 0.38f, 0f), new UnityEngine.Vector3(0.06f, 0.75f, 0.5f), Hex("8d5a2b", 1f), default);
        }

        // bubbles rising through a coloured liquid, so that a change of state is something
        // you can see happening rather than infer from the previous screen
        private System.Collections.Generic.List<Bubble> Bubbles(UnityEngine.Transform parent, System.String objName, System.Int32 count, System.Single size, UnityEngine.Color c)
        {
            System.Collections.Generic.List<Bubble> list = new();
            for (System.Int32 i = 0; i < count; i++)
            {
                UnityEngine.MeshRenderer m = Orb(parent, objName + " " + (i + 1), UnityEngine.Vector3.zero, size, c, c * 0.25f);
                // Each bubble starts at a random point of its rise with a random speed, so bubbles
                // do not move in lockstep. The stored size is twice the orb size and is used as
                // the scale base.
                list.Add(new Bubble { t = m.transform, k = UnityEngine.Random.value, speed = UnityEngine.Random.Range(0.6f, 1.2f),
                    phase = UnityEngine.Random.value * 6f, size = size * 2f });
                m.gameObject.SetActive(false);
            }
            return list;
        }

        private static void StepBubbles(System.Collections.Generic.List<Bubble> list, System.Boolean on, UnityEngine.Vector3 from, System.Single spread, System.Single rise, System.Single dt, System.Single rate = 1f)
        {
            if (list == null) return;
            for (System.Int32 i = 0; i < list.Count; i++)
            {
                Bubble b = list[i];
                // Bubbles whose objects have been destroyed are skipped rather than removed from
                // the list.
                if (!(UnityEngine.Object)b.t) continue;
                // SetActive is called only when the state actually changes, so calling this every
                // frame does not toggle objects needlessly.
                if (b.t.gameObject.activeSelf != on) b.t.gameObject.SetActive(on);
                if (!on) continue;
                // k is each bubble's progress up the rise, from 0 to 1. When it wraps past 1, the
                // bubble restarts at a new random spot within the spread. Depth is only half as
                // wide as the sideways spread.
                b.k += dt * b.speed * rate * 0.6f;
                if (b.k > 1f) { b.k -= 1f; b.origin = new UnityEngine.Vector3(
                    UnityEngine.Random.Range(-spread, spread), 0f, UnityEngine.Random.Range(-spread, spread) * 0.5f); }
                b.t.localPosition = from + b.origin + new UnityEngine.Vector3(
                    Mathf.Sin(b.phase + b.k * 9f) * 0.03f, b.k * rise, 0f);
                b.t.localScale = UnityEngine.Vector3.one * b.size * Mathf.Lerp(0.6f, 1.15f, b.k);
            }
        }

        // ---- molecular models: a ball-and-stick drawing of a short structural list ----
        // Each atom is a ball in its element's colour; each bond is a stick between two atoms.
        private UnityEngine.Transform BallStick(UnityEngine.Transform parent, System.String objName, System.Collections.Generic.IList<SAtom> atoms, System.Collections.Generic.IList<SBond> bonds, System.Single scale, UnityEngine.Vector3 pos)
        {
            UnityEngine.Transform mol = Node(objName, parent, false).transform;
            mol.localPosition = pos;
            mol.localScale = UnityEngine.Vector3.one * scale;
            for (System.Int32 i = 0; i < atoms.Count; i++)
            {
                System.String el = atoms[i].el;
                UnityEngine.Color col = ElColor(el);
                System.Single r = el == "H" ? 0.17f : (el == "Cl" || el == "Br" || el == "Na") ? 0.30f : 0.25f;
                Orb(mol, el + " " + (i + 1), atoms[i].p, r, col, col * 0.12f);
            }
            foreach (SBond b in bonds)
            {
                UnityEngine.Vector3 d = (atoms[b.b].p - atoms[b.a].p).normalized;
                // double and triple bonds get parallel sticks
                UnityEngine.Vector3 perp = UnityEngine.Vector3.Cross(d, UnityEngine.Vector3.forward);
                // If the bond runs along the forward axis, the cross product with forward is near
                // zero. Crossing with up instead gives a usable side direction for the parallel
                // sticks.
                if (perp.sqrMagnitude < 1e-4f) perp = UnityEngine.Vector3.Cross(d, UnityEngine.Vector3.up);
                perp = perp.normalized * 0.075f;
                // A bond order outside 1 to 3 is clamped, so a zero or negative order still draws
                // one stick.
                System.Int32 sticks = Mathf.Clamp(b.order, 1, 3);
                for (System.Int32 s = 0; s < sticks; s++)
                {
                    // Multiple sticks are spaced symmetrically about the bond axis. For a double
                    // bond the offsets are ±0.5 × 0.075 × 1.6 = ±0.06.
                    UnityEngine.Vector3 off = sticks == 1 ? UnityEngine.Vector3.zero : perp * (s - (sticks - 1) * 0.5f) * 1.6f;
                    UnityEngine.Transform st = Cyl(mol, "Bond", (atoms[b.a].p + atoms[b.b].p) * 0.5f + off,
                        0.035f, (atoms[b.b].p - atoms[b.a].p).magnitude, Hex("ced4da", 1f), default).transform;
                    st.localRotation = UnityEngine.Quaternion.FromToRotation(UnityEngine.Vector3.up, d);
                }
            }
            return mol;
        }

        private static void Hydrocarbon(System.Int32 n, System.Int32 multi, System.Collections.Generic.List<SAtom> atoms, System.Collections.Generic.List<SBond> bonds)
        {
            atoms.Clear();
            bonds.Clear();
            // The chain is centred on the origin with carbons 1.05 apart. For example, n = 3 gives
            // x = −1.05, 0 and 1.05.
            System.Single start = -(n - 1) * 1.05f * 0.5f;
            for (System.Int32 i = 0; i < n; i++) atoms.Add(new SAtom { el = "C", p = new UnityEngine.Vector3(start + i * 1.05f, 0f, 0f) });
            // Only the first carbon–carbon bond takes the requested order (multi); every later
            // bond is single.
            for (System.Int32 i = 0; i < n - 1; i++) bonds.Add(new SBond { a = i, b = i + 1, order = i == 0 ? multi : 1 });
            for (System.Int32 i = 0; i < n; i++)
            {
                System.Int32 used = 0;
                // Counts the bond order already used on this carbon from the carbon–carbon bonds
                // only. This works because hydrogens are appended after this loop index, and their
                // bonds always point to the current carbon, never back to an earlier one.
                foreach (SBond b in bonds) { if (b.a == i || b.b == i) used += b.order; }
                System.Int32 free = 4 - used;
                // A terminal carbon with three free valences also gets a hydrogen pointing
                // outward along the chain, besides the ones above and below.
                System.Boolean end = i == 0 || i == n - 1;
                // For a single carbon this direction is unused, since that case takes all four
                // axis directions.
                UnityEngine.Vector3 along = n == 1 ? UnityEngine.Vector3.left : (i == 0 ? UnityEngine.Vector3.left : UnityEngine.Vector3.right);
                List<UnityEngine.Vector3> dirs = new();
                if (n == 1)
                    dirs.AddRange(new[] { UnityEngine.Vector3.up, UnityEngine.Vector3.down, UnityEngine.Vector3.left, UnityEngine.Vector3.right });
                else if (free == 3)
                    dirs.AddRange(new[] { UnityEngine.Vector3.up, UnityEngine.Vector3.down, along });
                else if (free == 2 && (end) && used >= 2)
                    dirs.AddRange(new[] { (UnityEngine.Vector3.up + along).normalized, (UnityEngine.Vector3.down + along).normalized });
                else if (free == 2)
                    dirs.AddRange(new[] { UnityEngine.Vector3.up, UnityEngine.Vector3.down });
                else if (free == 1)
                    dirs.Add(end ? along : UnityEngine.Vector3.up);
                UnityEngine.Vector3 at = atoms[i].p;
                // Adds at most one hydrogen per direction, so if free exceeds the number of
                // directions, the extra valences are left empty. A negative free, from an order
                // above what four valences allow, adds no hydrogens.
                for (System.Int32 d = 0; d < free && d < dirs.Count; d++)
                {
                    atoms.Add(new SAtom { el = "H", p = at + dirs[d] * 0.85f });
                    bonds.Add(new SBond { a = i, b = atoms.Count - 1, order = 1 });
                }
            }
        }

        // the layout row a switch sits in
        private static RectTransform RowOf(SwitchRow s)
        {
            if (s == null || !s.track) return null;
            return (RectTransform)s.track.transform.parent;
        }

        // A rock: a squashed sphere turned at random, metallic when metal is above one half.
        private UnityEngine.MeshRenderer Rock(UnityEngine.Transform parent, System.String objName, UnityEngine.Vector3 pos, System.Single size, UnityEngine.Color c, System.Single metal = 0f)
        {
            UnityEngine.MeshRenderer m = Part3D(parent, objName, SphereMesh, metal > 0.5f ? MetalMat : SolidMat,
                pos, new UnityEngine.Vector3(size * 1.25f, size * 0.85f, size), c, c * 0.05f);
            m.transform.localRotation = UnityEngine.Quaternion.Euler(UnityEngine.Random.Range(-20f, 20f), UnityEngine.Random.Range(0f, 360f), UnityEngine.Random.Range(-15f, 15f));
            return m;
        }

        // A flat ingot — for a metal that is thinner in one direction, so the
        // reader sees a sheet or a bar rather than a ball.
        private UnityEngine.MeshRenderer Ingot(UnityEngine.Transform parent, System.String objName, UnityEngine.Vector3 pos, UnityEngine.Vector3 size, UnityEngine.Color c)
        {
            return Part3D(parent, objName, BoxMesh, MetalMat, pos, size, c, c * 0.06f);
        }

        // A label placed beside a 3-D thing, so the thing names itself
        private TMPro.TextMeshPro Tag3D(UnityEngine.Transform parent, string text, UnityEngine.Vector3 pos, UnityEngine.Color c, float size = 1.9f, string objName = "Tag")
        {
            TextMeshPro l = Label(parent, text, c, size, objName);
            l.transform.localPosition = pos;
            return l;
        }

        // ---------------- atoms: a ball with its element's own colour ----------------
        // oxygen's red, nitrogen's blue, nothing gained by drawing the whole world in one colour
        private static UnityEngine.Color ElColor(string s)
        {
            switch (s)
            {
                case "H": return Hex("f1f3f5", 1f);
                case "Li": return Hex("cc5de8", 1f);
                case "Be": return Hex("94d82d", 1f);
                case "B": return Hex("ffc078", 1f);
                case "C": return Hex("5c636a", 1f);
                case "N": return Hex("4dabf7", 1f);
                case "O": return Hex("ff4d6d", 1f);
                case "F": return Hex("8ce99a", 1f);
                case "Ne": return Hex("ffc9c9", 1f);
                case "Na": return Hex("b197fc", 1f);
                case "Mg": return Hex("63e6be", 1f);
                case "Al": return Hex("c0c8d4", 1f);
                case "Si": return Hex("e0c097", 1f);
                case "P": return Hex("ffa94d", 1f);
                case "S": return Hex("ffd43b", 1f);
                case "Cl": return Hex("51cf66", 1f);
                case "Ar": return Hex("d0bfff", 1f);
                case "K": return Hex("9775fa", 1f);
                case "Ca": return Hex("dee2e6", 1f);
                case "Fe": return Hex("e8590c", 1f);
                case "Cu": return Hex("d9773a", 1f);
                case "Zn": return Hex("9fb3c8", 1f);
                case "Ag": return Hex("e9ecef", 1f);
                case "Pb": return Hex("7d8590", 1f);
                default: return Hex("adb5bd", 1f);
            }
        }

        // atom radius by element: hydrogen smallest, second-row atoms middling, the rest larger
        private static float ElRad(string s)
        {
            switch (s)
            {
                case "H": return 0.30f;
                case "C": case "N": case "O": case "B": return 0.42f;
                case "F": return 0.40f;
                default: return 0.55f;
            }
        }

        private UnityEngine.Material ElMat(string s)
        {
            UnityEngine.Color c = ElColor(s);
            bool metal = s == "Ag" || s == "Al" || s == "Fe" || s == "Cu" || s == "Zn" || s == "Pb";
            return Lit("atom_" + s, c, metal ? 0.74f : 0.58f, metal ? 0.5f : 0.05f, c * 0.06f);
        }

        private UnityEngine.Material BondMat => Lit("bond_dark", Hex("3a4656", 1f), 0.6f, 0.1f, UnityEngine.Color.black);

        // An atom that says what it is. The colour never carries the whole meaning on
        // its own, so every atom is lettered, and the letter sits on the camera's side
        // of its ball wherever the model turns.
        private UnityEngine.MeshRenderer Atom(UnityEngine.Transform parent, System.String objName, System.String sym, System.Single r, System.Boolean keep = false)
        {
            UnityEngine.MeshRenderer m = Ball(parent, objName, r, () => ElMat(sym), keep);
            m.transform.localScale = UnityEngine.Vector3.one * (r * 2f);
            UnityEngine.Color ec = ElColor(sym);
            // Uses a luma-style weighting to decide the lettering colour: dark letters on light
            // balls, white on dark ones.
            bool pale = ec.r * 0.3f + ec.g * 0.59f + ec.b * 0.11f > 0.72f;
            // Two-letter symbols are set smaller than single letters so they still fit on the
            // ball.
            TextMeshPro t = Label(parent, sym, pale ? Hex("1b2430", 1f) : UnityEngine.Color.white, r * (sym.Length > 1 ? 7.8f : 9.2f), objName + " Symbol");
            t.fontStyle = FontStyles.Bold;
            t.transform.localPosition = m.transform.localPosition;
            _letters.Add(new KeyValuePair<TextMeshPro, UnityEngine.Transform>(t, m.transform));
            return m;
        }

        private void PlaceLetters()
        {
            UnityEngine.Camera c = Cam;
            if (!c) return;
            UnityEngine.Vector3 e = c.transform.position;
            // Iterates backwards so that entries whose label or ball has been destroyed can be
            // removed while looping.
            for (int i = _letters.Count - 1; i >= 0; i--)
            {
                TextMeshPro t = _letters[i].Key;
                UnityEngine.Transform dot = _letters[i].Value;
                if (!t || !dot) { _letters.RemoveAt(i); continue; }
                if (!t.gameObject.activeInHierarchy) continue;
                UnityEngine.Vector3 o = dot.position;
                float r = dot.lossyScale.x * 0.5f;
                // Places the letter just outside the ball's surface, at 1.15 times the radius,
                // toward the camera. It uses lossyScale.x, so this assumes the ball is scaled
                // evenly.
                t.transform.position = o + (e - o).normalized * (r * 1.15f);
            }
        }

        // A bond drawn as a rod between two points, in world space but under a parent
        private UnityEngine.Transform Bond(UnityEngine.Transform parent, UnityEngine.Vector3 a, UnityEngine.Vector3 b, System.Single thick, System.Boolean keep = false)
        {
            UnityEngine.MeshRenderer m = MeshObj(parent, "Bond", CylMesh, BondMat, UnityEngine.Vector3.one, keep);
            Rod(m.transform, a, b, thick);
            return m.transform;
        }

        // ---------------- 3₁ radicals: what is left of a molecule ----------------
        // each group is drawn from its atom LIST, not a blurb of colour: ammonium is four
        // hydrogens on one nitrogen, carbonate has three oxygens, bicarbonate adds one hydrogen
        private static void RadAtoms(string key, System.Collections.Generic.List<string> el,
                                     System.Collections.Generic.List<UnityEngine.Vector3> pos,
                                     System.Collections.Generic.List<UnityEngine.Vector2Int> bonds)
        {
            void A(string s, UnityEngine.Vector3 p) { el.Add(s); pos.Add(p); }
            void B(int a, int b) => bonds.Add(new UnityEngine.Vector2Int(a, b));
            switch (key)
            {
                case "NH4":
                    A("N", UnityEngine.Vector3.zero);
                    foreach (var d in T4) { A("H", d); B(0, el.Count - 1); }
                    break;
                case "PH4":
                    A("P", UnityEngine.Vector3.zero);
                    foreach (var d in T4) { A("H", d * 1.3f); B(0, el.Count - 1); }
                    break;
                case "CO3":
                    A("C", UnityEngine.Vector3.zero);
                    foreach (var d in PL3) { A("O", d * 1.25f); B(0, el.Count - 1); }
                    break;
                case "HCO3":
                    A("C", UnityEngine.Vector3.zero);
                    foreach (var d in PL3) { A("O", d * 1.25f); B(0, el.Count - 1); }
                    // The hydrogen is bonded to atom 1, the first oxygen. Its position assumes
                    // that oxygen lies along +x.
                    A("H", new UnityEngine.Vector3(2.15f, 0f, 0f)); B(1, el.Count - 1);
                    break;
                case "SO4":
                case "PO4":
                    A(key == "SO4" ? "S" : "P", UnityEngine.Vector3.zero);
                    foreach (var d in T4) { A("O", d * (key == "SO4" ? 1.45f : 1.5f)); B(0, el.Count - 1); }
                    break;
                case "HSO4":
                    A("S", UnityEngine.Vector3.zero);
                    foreach (var d in T4) { A("O", d * 1.45f); B(0, el.Count - 1); }
                    // The hydrogen on HSO4 sits beyond the first tetrahedral oxygen, atom 1, along
                    // the same direction.
                    A("H", T4[0] * 2.35f); B(1, el.Count - 1);
                    break;
                case "SO3":
                    A("S", UnityEngine.Vector3.zero);
                    foreach (var d in PYR) { A("O", d * 1.45f); B(0, el.Count - 1); }
                    break;
                case "NO3":
                    A("N", UnityEngine.Vector3.zero);
                    foreach (var d in PL3) { A("O", d * 1.2f); B(0, el.Count - 1); }
                    break;
                case "NO2":
                    A("N", UnityEngine.Vector3.zero);
                    A("O", new UnityEngine.Vector3(1.05f, -0.6f, 0f));
                    A("O", new UnityEngine.Vector3(-1.05f, -0.6f, 0f));
                    B(0, 1); B(0, 2);
                    break;
                // Any key that is not listed falls back to hydroxide.
                default: // OH
                    A("O", UnityEngine.Vector3.zero);
                    A("H", new UnityEngine.Vector3(0.95f, 0f, 0f));
                    B(0, 1);
                    break;
            }
        }

        private RadModel RadGroup(UnityEngine.Transform parent, string key, int q, bool aura)
        {
            RadModel rm = new() { root = Node(key, parent, false).transform };
            var list = new System.Collections.Generic.List<string>();
            var pos = new System.Collections.Generic.List<UnityEngine.Vector3>();
            var bonds = new System.Collections.Generic.List<UnityEngine.Vector2Int>();
            RadAtoms(key, list, pos, bonds);
            for (int i = 0; i < list.Count; i++)
            {
                UnityEngine.MeshRenderer m = Atom(rm.root, list[i] + " " + (i + 1), list[i], ElRad(list[i]) * 0.85f);
                m.transform.localPosition = pos[i];
                rm.atoms.Add(m.transform);
                rm.home.Add(pos[i]);
            }
            foreach (var b in bonds) rm.bonds.Add(Bond(rm.root, pos[b.x], pos[b.y], 0.12f));
            float ext = 0f;
            foreach (var p in pos) ext = Mathf.Max(ext, p.magnitude);
            // The extent is the farthest atom centre from the origin plus 0.55 of padding, which
            // is enough for the ball radius. Both the aura and the glow are sized from this value.
            rm.ext = ext + 0.55f;
            if (!aura) { return rm; }   // aura=false keeps the same atoms but no charged shell

            // A charge of zero is drawn with the negative colour.
            UnityEngine.Color col = q > 0 ? CPos : CNeg;
            int aq = Mathf.Abs(q);
            // one shell sized to every atom, not a bubble around a single ball
            rm.aura = Ball(rm.root, "Aura", rm.ext, () =>
                Glass("aura_" + (q > 0 ? "pos" : "neg") + aq, new UnityEngine.Color(col.r, col.g, col.b, 0.07f + 0.04f * aq), 0.9f,
                    col * (0.15f + 0.05f * aq)));
            rm.glow = Glow(rm.root, new UnityEngine.Color(col.r, col.g, col.b, 0.25f + 0.08f * aq), rm.ext * 2.6f, "Aura Glow");
            return rm;
        }

        // ---------------- a simplest-formula answer must be reduced ----------------
        private static int Gcd(int a, int b) { return b == 0 ? a : Gcd(b, a % b); }

        // ---------------- the frame fits the model ----------------
        // The frame's size is taken from what is actually drawn, plus a margin.
        bool MeasureModel(out UnityEngine.Vector3 centre, out UnityEngine.Vector2 half)
        {
            centre = UnityEngine.Vector3.zero;
            half = UnityEngine.Vector2.zero;
            UnityEngine.Vector3 lo = new(float.MaxValue, float.MaxValue, 0f);
            UnityEngine.Vector3 hi = new(float.MinValue, float.MinValue, 0f);
            bool any = false;
            UnityEngine.Vector3[] corners = new UnityEngine.Vector3[8];
            // Every enabled renderer under the view counts toward the frame except particle
            // systems and anything Skip rejects. All of it is gathered in the view's own space, so
            // the result stays correct however the view is placed in the world.
            foreach (UnityEngine.Renderer r in _view.GetComponentsInChildren<UnityEngine.Renderer>())
            {
                if (!r.enabled || r is UnityEngine.ParticleSystemRenderer || Skip(r.transform)) continue;
                // the mesh's own box carried through its transform, rather than the
                // world-aligned bounds around a turned shape
                UnityEngine.MeshFilter mf = r.GetComponent<UnityEngine.MeshFilter>();
                UnityEngine.Bounds bb;
                UnityEngine.Transform tf;
                if ((UnityEngine.Object)mf != (UnityEngine.Object)null && (UnityEngine.Object)mf.sharedMesh != (UnityEngine.Object)null)
                { bb = mf.sharedMesh.bounds; tf = r.transform; }
                else { bb = r.bounds; tf = null; }
                // Skips a renderer whose own box has no size, such as an empty holder object; its
                // zero-size box at the origin would otherwise stretch the measured frame out to
                // that point.
                if (bb.size.sqrMagnitude < 1e-8f) continue;   // a mesh HOLDER: an empty of the right parent, but no shape of its own
                // eight corners of the shape's own box, carried out to wherever it sits
                UnityEngine.Vector3 ex = bb.extents;
                int q = 0;
                for (int sx = -1; sx <= 1; sx += 2) for (int sy = -1; sy <= 1; sy += 2) for (int sz = -1; sz <= 1; sz += 2)
                {
                    UnityEngine.Vector3 p = bb.center + UnityEngine.Vector3.Scale(ex, new UnityEngine.Vector3(sx, sy, sz));
                    // A renderer with a mesh has its local box carried into world space corner by
                    // corner, which gives a tighter fit than the world-aligned bounds of a turned
                    // shape. Without a mesh, r.bounds is already in world space and is used as it
                    // is.
                    corners[q++] = (UnityEngine.Object)tf != (UnityEngine.Object)null ? tf.TransformPoint(p) : p;
                }
                for (int i = 0; i < 8; i++)
                {
                    UnityEngine.Vector3 p = _view.InverseTransformPoint(corners[i]); // into the view's own space
                    lo = UnityEngine.Vector3.Min(lo, p);
                    hi = UnityEngine.Vector3.Max(hi, p);
                    any = true;
                }
            }
            // Returns false when nothing measurable was found. centre and half are then left at
            // zero, so the caller must check the result before using them.
            if (!any) return false;
            UnityEngine.Vector3 size = hi - lo;
            // extra room around the model, as a fraction of its measured size
            float m = 1f + Mathf.Max(0f, autoMargin);
            // The half-extents have floors of 1.0 wide and 0.8 tall, so a tiny model still gets a
            // usable frame. For example, a model 1.2 across with autoMargin 0.25 gives 1.2 × 0.5 ×
            // 1.25 = 0.75, which is raised to 1.0.
            half = new UnityEngine.Vector2(
                Mathf.Max(1.0f, size.x * 0.5f * m),
                Mathf.Max(0.8f, size.y * 0.5f * m));
            centre = new UnityEngine.Vector3((lo.x + hi.x) * 0.5f, (lo.y + hi.y) * 0.5f, 0f);
            return true;
        }

        // effects and floating labels are left out of the measurement
        bool Skip(UnityEngine.Transform t)
        {
            // Walks from the renderer up to, but not including, _view. A match on any ancestor's
            // name skips the renderer, so a whole effect subtree drops out through its root's
            // name.
            for (UnityEngine.Transform n = t; (UnityEngine.Object)n != (UnityEngine.Object)null && n != _view; n = n.parent)
            {
                string nm = n.name;
                if (nm == "Motes" || nm == "Sparks" || nm == "Confetti FX" || nm.Contains("Glow") || nm.Contains("Halo") || nm == "Name Label" || nm == "Result Label") return true;
            }
            return false;
        }

        // a quiz card: its questions answered one by one
        private Ask MakeAsk(UnityEngine.Transform parent, string objName, MineralContent.Quiz[] list, System.Action<int, bool> onAnswer = null)
        {
            Ask a = new() { list = list, onAnswer = onAnswer, key = objName };
            a.card = Card(parent, objName, CAccentSoft, 12f, new UnityEngine.RectOffset(12, 12, 10, 12), 8f);
            var head = HBox(a.card, 8f, TextAnchor.MiddleLeft, "Ask Header");
            var eyebrow = Txt(head, "প্রশ্ন", 14f, CAccent, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Eyebrow");
            if (_fresh) Flex(eyebrow.gameObject, 1f);
            a.count = Txt(head, "", 14f, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineRight, "Count");
            a.q = InfoText(a.card, "", 16f, CInk, "Question");
            int most = 0;
            // Sizes the button set once, to the question with the most options across the whole
            // list.
            foreach (var q in list) most = Mathf.Max(most, q.opts.Length);
            // one answer button for each option of the longest question; AskShow hides the spare ones
            var choices = VBox(a.card, 6f, "Answers");
            for (int i = 0; i < most; i++)
            {
                int pickIndex = i;
                var p = MakePill(choices, "", 1, () => AskPick(a, pickIndex), 16f);
                WidePill(p);
                a.pills.Add(p);
            }
            a.next = MakePill(a.card, "পরের প্রশ্ন →", 0, () => AskNext(a), 16f);
            NoteCard(parent, out a.msg);
            _asks.Add(a);
            AskShow(a, 0);
            return a;
        }

        // answers taller than one line, so a long Bangla sentence is never shown as
        // four sentences crushed into one row
        private static void WidePill(Pill p)
        {
            if (p == null || !p.label) return;
            p.label.textWrappingMode = TextWrappingModes.Normal;   // long answers wrap; never crushed into three letters
            p.label.alignment = TextAlignmentOptions.MidlineLeft;
            Flex(p.label.gameObject, 1f);   // the answer takes what the row has
            var g = p.button.GetComponent<HorizontalLayoutGroup>();
            if (g) g.childAlignment = TextAnchor.MiddleLeft;
        }

        // shows one question: its text, its number, and a button for each of its options
        private void AskShow(Ask a, int index)
        {
            if (a == null || a.list == null || a.list.Length == 0) return;
            // The index is clamped, so moving past the end never indexes out of range. Showing a
            // question clears any earlier pick and reveal.
            a.index = Mathf.Clamp(index, 0, a.list.Length - 1);
            a.picked = -1;
            a.revealed = false;
            MineralContent.Quiz z = a.list[a.index];
            SetText(a.q, z.q);
            SetText(a.count, MineralContent.Bn(a.index + 1) + "/" + MineralContent.Bn(a.list.Length));
            for (int i = 0; i < a.pills.Count; i++)
            {
                Pill p = a.pills[i];
                bool on = i < z.opts.Length;
                p.button.gameObject.SetActive(on);
                if (!on) continue;
                SetPillText(p, z.opts[i]);
                SetPillOn(p, false);
                SetPillDisabled(p, false);
            }
            if (a.next != null) a.next.button.gameObject.SetActive(false);
            Note(a.msg, "", 0);
        }

        private void AskPick(Ask a, int i)
        {
            // Only the first pick on a question counts. Later taps are ignored until the next
            // question is shown.
            if (a == null || a.revealed) return;
            MineralContent.Quiz q = a.list[a.index];
            a.picked = i;
            a.revealed = true;
            bool right = i == q.ok;
            if (right) a.solved++;
            for (int k = 0; k < q.opts.Length && k < a.pills.Count; k++)
            {
                Pill p = a.pills[k];
                // After a pick, only the correct option and the picked one stay highlighted; the
                // rest are disabled. The correct option's colour is set last, so it wins when the
                // pick was right.
                SetPillOn(p, k == q.ok || k == i);
                SetPillDisabled(p, k != q.ok && k != i);
                if (k == i && !right) p.fill.color = CWrong;
                if (k == q.ok) p.fill.color = CRight;
            }
            Note(a.msg, (right ? "<b>ঠিক!</b> " : "<b>হয়নি।</b> সঠিক উত্তর: <b>" + q.opts[q.ok] + "</b>। ") + q.why,
                right ? 1 : 2);
            if (a.next != null)
            {
                a.next.button.gameObject.SetActive(true);
                // On the last question the button offers to start again instead of moving to the
                // next question.
                SetPillText(a.next, a.index < a.list.Length - 1 ? "পরের প্রশ্ন →" : "আবার শুরু");
            }
            if (right)
            {
                Burst(UnityEngine.Vector3.up * 1.2f, CPink, 26, 2.4f, 0.28f, 0.8f);
                // The celebration fires only on the last question, and only if every question was
                // answered correctly. solved is counted across the card's whole run.
                if (a.index == a.list.Length - 1 && a.solved == a.list.Length) Celebrate(UnityEngine.Vector3.zero);
            }
            // The completion key joins the card's name with the question index.
            Done(a.key + a.index);
            a.onAnswer?.Invoke(a.index, right);
            UpdateBadge();
        }
    }
}
