/*
 * Builds ball-and-stick molecules from species specs and animates a reaction inside a reactor:
 * each product atom flies in from the nearest unused reactant atom of the same element, changing
 * colour and size on the way, and then the real product molecules are revealed. A reactor must
 * first be filled by ReactorLoad, started by ReactorPlay, and advanced every frame by
 * ReactorUpdate, which drives the whole timeline from R.t and the broke/done flags. The same
 * partial class also builds the Bangla question card, the mode and choice pill rows, the text
 * labels pinned on an EnergyGraph, and simulated glassware (beaker, test tube, flame) whose meshes
 * and materials come from Persist or Lit under fixed keys.
 */
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch8.Energy {
	public partial class ChemEnergyLab : MonoBehaviour {

		// ---------------- molecule library (picture-less 3D) —————————

		static List<LA> LayoutSp(string sp) {
			// There are three layout paths: a fixed eight-carbon chain when poly is set, several
			// sub-trees merged when parts is set, and otherwise a single tree laid out from s.t.
			var s = Spec[sp]; var list = new List<LA>();
			if (s.poly) {
				// The carbons zigzag along x at 0.75 spacing, so x runs from -2.625 to 2.625. Each
				// carbon adds three entries (C, H, H), so (i - 1) * 3 is the index of the previous
				// carbon; for example, i = 2 gives pa = 3, which is carbon 1.
				for (var i = 0; i < 8; i++) {
					var x = (i - 3.5f) * 0.75f;
					var y = i % 2 == 1 ? 0.22f : -0.22f;
					list.Add(new LA { e = "C", p = new Vector3(x, y, 0), pa = i > 0 ? (i - 1) * 3 : -1 });
					var up = i % 2 == 1;
					var ci = list.Count - 1;
					for (var z = -1; z <= 1; z += 2) {
						// The two hydrogens sit at z = -0.55 and +0.55 and are pushed 0.42 away
						// from the chain on the same side as the carbon's zigzag.
						list.Add(new LA { e = "H", p = new Vector3(x, y + (up ? 0.42f : -0.42f), z * 0.55f), pa = ci });
					}
				}
			} else if (s.parts != null) {
				for (var i = 0; i < s.parts.Length; i++) {
					// Sub-layout parent indices are local to sub, so they are shifted by start to
					// point into list, while roots keep -1.
					var start = list.Count;
					var sub = new List<LA>();
					// Each part gets a fresh Sp and its own offset from offs when one is given, so
					// the parts do not overlap.
					LayoutTree(s.parts[i], new Sp(), s.offs != null ? s.offs[i] : Vector3.zero, sub);
					foreach (var a in sub) {
						list.Add(new LA { e = a.e, p = a.p, pa = a.pa < 0 ? -1 : a.pa + start });
					}
				}
			} else {
				LayoutTree(s.t, s, Vector3.zero, list);
			}

			// Subtracts the centroid so the molecule is centred on its node. Max(1, …) keeps an
			// empty layout from dividing by zero.
			var c = Vector3.zero;
			foreach (var a in list) {
				c += a.p;
			}
			c /= Mathf.Max(1, list.Count);
			for (var i = 0; i < list.Count; i++) {
				var a = list[i];
				a.p -= c;
				list[i] = a;
			}
			return list;
		}

		Material BondLight => Lit
		("bond_light", Hex("ced4da", 1f), 0.7f, 0.3f, Color.black);

		MeshRenderer AtomL(Transform parent, string sym, float r, out TextMeshPro label) {
			var a = Atom(parent, "Atom " + sym, sym, r);
			// The label is taken as the last entry in _letters, on the assumption that Atom has
			// just added it; it is null when _letters is empty.
			label = _letters.Count > 0 ? _letters[_letters.Count - 1].Key : null;
			return a;
		}

		/// Build a small molecule from a spec word.
		Mol MkMol(Transform parent, string sp, Dictionary<string, Color> cm = null) {
			var lay = LayoutSp(sp);
			var m = new Mol
			{ sp = sp, g = Node
			("Mol " + sp, parent).transform };
			// An entry in cm for this element replaces the element colour and is applied as a
			// tint. The chosen colour is also stored in MolAtom, where ReactorPlay reads it as a
			// morph colour.
			foreach (var a in lay) {
				var r = Atom(m.g, "Atom " + a.e, a.e, AR(a.e));
				r.transform.localPosition = a.p;
				var c = ElColor(a.e);
				if (cm != null && cm.TryGetValue(a.e, out var ov)) {
					c = ov;
					Tint(r, c, c * 0.05f);
				}

				m.atoms.Add(new MolAtom { e = a.e, r = r, c = c });
			}

			// One rod of radius 0.1 is drawn per atom that has a parent, running from the parent's
			// position to the atom's.
			for (var i = 0; i < lay.Count; i++) {
				if (lay[i].pa < 0) {
					continue;
				}
				var b = MeshObj(m.g, "Bond", CylMesh, BondLight, Vector3.one);
				Rod(b.transform, lay[lay[i].pa].p, lay[i].p, 0.1f);
			}

			// The bounding radius is the farthest atom centre plus that atom's radius. Arrange
			// uses it to space molecules.
			var rad = 0f;
			foreach (var a in lay) {
				rad = Mathf.Max(rad, a.p.magnitude + AR(a.e));
			}
			m.rad = rad;
			return m;
		}

		/// <summary>
		/// Parses text like "A:2,B" into (A,2) and (B,1). A missing count means 1, and int.Parse
		/// throws on a count that is not an integer.
		/// </summary>
		static List<KeyValuePair<string, int>> ParseSp(string s) {
			var l = new List<KeyValuePair<string, int>>();
			if (string.IsNullOrEmpty(s)) {
				return l;
			}
			foreach (var part in s.Split(',')) {
				var kv = part.Split(':');
				l.Add(new KeyValuePair<string, int>(kv[0].Trim(), kv.Length > 1 ? int.Parse(kv[1]) : 1));
			}
			return l;
		}

		// ---------------- the reaction apparatus + animation —————————

		/// <summary>One beaker + its molecules; reused across stages.</summary>
		Reactor MkReactor(Transform parent, float cx) => new Reactor {
			root = Node
			("Reactor", parent).transform, cx = cx
		};

		/// <summary>
		/// Destroys the built molecules, empties all three lists, and puts the timeline back to -1
		/// with both phase flags cleared.
		/// </summary>
		static void ReactorClear(Reactor R) {
			ClearChildren(R.root);
			R.re.Clear();
			R.pr.Clear();
			R.fly.Clear();
			R.t = -1;
			R.done = R.broke = false;
		}

		/// Grid-arrange a list of molecules inside the beaker mouth.
		static void Arrange(Reactor R, List<Mol> list, float x0) {
			// The grid is roughly square: for n = 5, cols = 3 and rows = 2. With maxR = 1 the
			// pitch is 2.5, the width fit is 4.2 / 7.5 = 0.56 and the height fit is 3.8 / 5 =
			// 0.76, so fit = 0.56. Fit is never above 1.5.
			var n = list.Count;
			if (n == 0) {
				return;
			}
			var cols = Mathf.CeilToInt(Mathf.Sqrt(n));
			var rows = Mathf.CeilToInt((float)n / cols);
			var maxR = 0f;
			foreach (var m in list) {
				maxR = Mathf.Max(maxR, m.rad);
			}
			var pitch = 2f * maxR + 0.5f;
			var fit = Mathf.Min(1.5f, Mathf.Min(4.2f / (cols * pitch), 3.8f / (rows * pitch)));
			for (var i = 0; i < n; i++) {
				var cx = i % cols;
				var cy = i / cols;
				var m = list[i];
				// Positions are centred on x0, with rows going downward. home is stored so the
				// jiggle and idle motion can refer back to it.
				m.g.localPosition = new Vector3(x0 + (cx - (cols - 1) / 2f) * pitch * fit, -(cy - (rows - 1) / 2f) * pitch * fit, 0);
				m.g.localScale = Vector3.one * fit;
				m.home = m.g.localPosition;
				m.g.localRotation = Quaternion.Euler(Rnd(-23f, 23f), Rnd(0f, 360f), Rnd(-17f, 17f));
			}
		}

		/// Load a reaction into a reactor: build both sides.
		void ReactorLoad(Reactor R, Rx rx) {
			// Takes every second molecule starting at off: off 0 gives indices 0, 2, 4 and so on,
			// and off 1 gives 1, 3 and so on.
			List<Mol> Even(List<Mol> each, int off) {
				var r = new List<Mol>();
				for (var i = off; i < each.Count; i += 2) {
					r.Add(each[i]);
				}
				return r;
			}
			ReactorClear(R);
			R.rx = rx;
			foreach (var sp in ParseSp(rx.re)) {
				for (var i = 0; i < sp.Value; i++) {
					R.re.Add(MkMol(R.root, sp.Key, rx.cre));
				}
			}

			foreach (var sp in ParseSp(rx.pr)) {
				for (var i = 0; i < sp.Value; i++) {
					R.pr.Add(MkMol(R.root, sp.Key, rx.cpr));
				}
			}

			// "merge" splits the reactants left and right of a centred product group, and "split"
			// does the reverse. "same" stacks both sides at the centre. Any other value puts the
			// reactants at -cx and the products at +cx.
			var gap = R.cx;
			if (rx.lay == "merge" && R.re.Count > 1) {
				Arrange(R, Even(R.re, 0), -gap - 0.3f);
				Arrange(R, Even(R.re, 1), gap + 0.3f);
				Arrange(R, R.pr, 0);
			} else if (rx.lay == "split" && R.pr.Count > 1) {
				Arrange(R, R.re, 0);
				Arrange(R, Even(R.pr, 0), -gap - 0.3f);
				Arrange(R, Even(R.pr, 1), gap + 0.3f);
			} else if (rx.lay == "same") {
				Arrange(R, R.re, 0);
				Arrange(R, R.pr, 0);
			} else {
				Arrange(R, R.re, -gap);
				Arrange(R, R.pr, gap);
			}
			// Products stay hidden until ReactorUpdate reveals them at the end of the animation.
			foreach (var m in R.pr) {
				m.g.gameObject.SetActive(false);
			}
		}

		void ReactorReset(Reactor R) {
			if (R.rx != null) {
				ReactorLoad(R, R.rx);
			}
		}

		/// Hit the button: one real element per product atom; replay from rest.
		bool ReactorPlay(Reactor R) {
			// Returns false while an animation is running. A finished reactor is rebuilt first, so
			// a replay starts from rest.
			if (R.Running) {
				return false;
			}
			if (R.done) {
				ReactorReset(R);
			}
			// pool holds every reactant atom with its position in reactor-root space. pscale holds
			// its world scale divided by the root's, which gives a scale usable locally. ls is
			// clamped to avoid dividing by zero.
			var pool = new List<KeyValuePair<MolAtom, Vector3>>();
			var used = new HashSet<int>();
			var pscale = new List<float>();
			var ls = Mathf.Max(0.0001f, R.root.lossyScale.x);
			foreach (var m in R.re) {
				foreach (var a in m.atoms) {
					pool.Add(new KeyValuePair<MolAtom, Vector3>(a, R.root.InverseTransformPoint(a.r.transform.position)));
					pscale.Add(a.r.transform.lossyScale.x / ls);
				}
			}

			R.fly.Clear();
			foreach (var pm in R.pr) {
				foreach (var pa in pm.atoms) {
					var to = R.root.InverseTransformPoint(pa.r.transform.position);
					var s1 = pa.r.transform.lossyScale.x / ls;
					// nearest unused reactant of the same element → morph source
					var bi = -1;
					var bd = 1e9f;
					for (var i = 0; i < pool.Count; i++) {
						if (used.Contains(i) || pool[i].Key.e != pa.e) {
							continue;
						}
						var d = (pool[i].Value - to).sqrMagnitude;
						if (d < bd) {
							bd = d;
							bi = i;
						}
					}
					if (bi >= 0) {
						used.Add(bi);
					}
					var c0 = bi >= 0 ? pool[bi].Key.c : pa.c;
					// The flying atom starts at its source position, scale and colour, and stays
					// hidden until the pop at 0.8 s.
					var rr = AtomL(R.root, pa.e, s1 * 0.5f, out var tl);
					var f = new Fly
					{ r = rr, l = tl, to = to, c1 = pa.c, c0 = c0, s1 = s1
						, from = bi >= 0 ? pool[bi].Value : to + new Vector3(0, 3, 0), s0 = bi >= 0 ? pscale[bi] : 0.02f };
					rr.transform.localPosition = f.from;
					rr.transform.localScale = Vector3.one * f.s0;
					Tint(rr, c0, c0 * 0.05f);
					rr.gameObject.SetActive(false);
					if (tl) {
						tl.gameObject.SetActive(false);
					}

					R.fly.Add(f);
				}
			}
			// Starts the timeline and clears the phase flags so ReactorUpdate runs every phase
			// from the beginning.
			R.t = 0;
			R.done = R.broke = false;
			return true;
		}

		Vector3 VL(Transform t) => _view.InverseTransformPoint(t.position);

		/// 2.6 s: jiggle → pop → morph every reactant element into its product
		/// slot while its colour changes → reveal the products.
		void ReactorUpdate(Reactor R, float dt) {
			// When no animation is running, loaded molecules only get their idle motion.
			if (R.rx == null || !R.Running) {
				if (R.rx != null) {
					foreach (var m in R.re) {
						Idle(m, dt);
					}

					foreach (var m in R.pr) {
						Idle(m, dt);
					}
				}
				return;
			}
			R.t += dt;
			var t = R.t;
			// From 0 to 0.8 s the reactants jitter around home, with the amplitude growing
			// linearly up to 0.05.
			if (t < 0.8f) {
				foreach (var m in R.re) {
					m.g.localPosition = m.home + RndV(-1, 1) * (0.05f * t / 0.8f);
				}
				return;
			}
			// The broke flag makes the pop happen once: a yellow burst per reactant, the reactants
			// hidden, and the flying atoms shown.
			if (!R.broke) {
				R.broke = true;
				foreach (var m in R.re) {
					Burst(VL(m.g), Hex("ffd43b", 1f), 8, 1.2f, 0.12f, 0.4f);
					m.g.gameObject.SetActive(false);
				}

				foreach (var f in R.fly) {
					f.r.gameObject.SetActive(true);
					if (f.l) {
						f.l.gameObject.SetActive(true);
					}
				}
			}
			if (t < 2.6f) {
				// e eases over 0.8 to 2.6 s. Position follows a quadratic Bézier curve whose
				// control point is 1.1 above the midpoint; at e = 0.5 it is 0.25·from + 0.5·top +
				// 0.25·to. Colour and scale blend linearly with the same e.
				var e = Smooth(Mathf.Clamp01((t - 0.8f) / 1.6f));
				foreach (var f in R.fly) {
					var top = Vector3.Lerp(f.from, f.to, 0.5f) + new Vector3(0, 1.1f, 0);
					f.r.transform.localPosition = f.from * ((1 - e) * (1 - e)) + top * (2 * e * (1 - e)) + f.to * (e * e);
					var col = Color.Lerp(f.c0, f.c1, e);
					Tint(f.r, col, col * 0.05f);
					f.r.transform.localScale = Vector3.one * Mathf.Lerp(f.s0, f.s1, e);
				}
				return;
			}
			// After 2.6 s the flying atoms are destroyed and the real products are shown with a
			// green burst.
			foreach (var f in R.fly) {
				if (f.l) {
					Zap(f.l.gameObject);
				}

				if (f.r) {
					Zap(f.r.gameObject);
				}
			}

			R.fly.Clear();
			// ppt lists precipitate species separated by spaces or commas. Products whose species
			// matches are flagged to sink toward y = -1.9.
			var prec = ParseSp(R.rx.ppt.Replace(' ', ','));
			foreach (var m in R.pr) {
				m.g.gameObject.SetActive(true);
				Burst(VL(m.g), Hex("8ce99a", 1f), 10, 1.4f, 0.12f, 0.5f);
				foreach (var p in prec) {
					if (p.Key == m.sp) {
						m.fall = true;
						m.fy = -1.9f;
					}
				}
			}

			// done is set before onDone runs, so the callback already sees a finished reactor.
			R.done = true;
			if (R.onDone != null) {
				R.onDone();
			}
		}

		/// Resting life: slow home turn, or a soft fall when this is the
		/// precipitate.
		void Idle(Mol m, float dt) {
			// Destroyed or hidden molecules are skipped.
			if (!m.g || !m.g.gameObject.activeSelf) {
				return;
			}
			if (m.fall) {
				var p = m.g.localPosition;
				// The fall closes min(1, 1.5·dt) of the remaining gap each frame; at dt = 0.02
				// that is 3%, giving a soft exponential settle.
				p.y += (m.fy - p.y) * Mathf.Min(1f, dt * 1.5f);
				m.g.localPosition = p;
			} else {
				// spinSpeed is treated as radians per second and turned into degrees around world
				// y.
				m.g.Rotate(0, dt * spinSpeed * Mathf.Rad2Deg, 0, Space.World);
			}
		}

		// ---------------- Bangla UI ————————————————————————————

		Ask MakeAsk(Transform parent, string objName, int count,
		System.Action<int> pick) {
			// A card holding an eyebrow label, a question text and count option pills; pick
			// receives the tapped option's index.
			var card = Card(parent, objName, CAccentSoft, 12, new RectOffset(12, 12, 10, 12), 8);
			var eb = Txt
			(card, "আগে অনুমান করুন", 15, CGold, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Eyebrow");
			if (_fresh) {
				eb.lineSpacing = 0f;
			}
			var q = InfoText(card, "", 17, CInk, "Question");
			var opts = PillFlow(card, "Options", count, font: 17, pick: pick);
			return new Ask { card = card, eyebrow = eb, q = q, opts = opts };
		}

		void ShowAsk(Ask a, string eyebrow, string q, string[] opts,
		int right, int picked) {
			if (a == null) {
				return;
			}
			// An empty question hides the whole card. Only the first opts.Length pills are shown,
			// and extra strings beyond the pill count are ignored.
			a.card.gameObject.SetActive(!string.IsNullOrEmpty(q));
			SetText(a.eyebrow, eyebrow);
			SetText(a.q, q);
			var n = opts == null ? 0 : opts.Length;
			for (var i = 0; i < a.opts.Count; i++) {
				var on = i < n;
				a.opts [i].button.gameObject.SetActive(on);
				if (on) {
					SetPillText(a.opts[i], opts [i]);
				}
			}
			// A pick of zero or more marks the answer and gives the stroke the rim colour;
			// otherwise the stroke keeps a faded accent.
			MarkPills(a.opts, picked >= 0, right, picked);
			var stroke = a.card.Find("Stroke");
			if (stroke) {
				stroke.GetComponent<Image>().color = picked >= 0 ? CRim : Fade(CAccent, 0.8f);
			}
		}

		/// Segmented question modes.
		List<Pill> Modes(Transform parent, string[] names, System.Action<int> pick) {
			Section(parent, "কী দেখবেন");
			var row = ModeRow(parent);
			var l = new List<Pill>();
			for (var i = 0; i < names.Length; i++) {
				// Copies i so each click handler captures its own index; a for-loop variable is
				// shared across iterations.
				var idx = i;
				l.Add(ModeCard(row, names [i],
				onClick: () => pick(idx)));
			}
			return l;
		}

		/// <summary>
		/// Turns on only the pill at m; an index out of range turns them all off.
		/// </summary>
		static void MarkModes(List<Pill> l, int m) {
			if (l == null) {
				return;
			}
			for (var i = 0; i < l.Count; i++) {
				SetPillOn(l[i], i == m);
			}
		}

		/// Reactant-pair / product-set picker: a section + button row.
		List<Pill> Choices(Transform parent, string title, string[] names,
			float size, System.Action<int> pick, out RectTransform box) {
			box = VBox(parent, 8, "Choices");
			Section(box, title);
			var l = PillFlow(box, "Choice Buttons", names.Length, font: size, pick: pick);
			for (var i = 0; i < names.Length; i++) {
				SetPillText(l[i], names [i]);
			}
			return l;
		}

		static void MarkChoice(List<Pill> l, int k) {
			if (l == null) {
				return;
			}
			for (var i = 0; i < l.Count; i++) {
				SetPillOn(l[i], i == k);
			}
		}

		RectTransform ChoiceAt(List<Pill> l, int k) {
			// Returns null for an index out of range or a pill whose button has been destroyed.
			if (l == null || k < 0 || k >= l.Count || !l [k].button) {
				return null;
			}
			return (RectTransform)l [k].button.transform;
		}

		EnergyGraph MakeGraph(Transform parent, string objName, float height) {
			var g = UiRect(objName, parent, true);
			var fresh = _fresh;
			Get<CanvasRenderer> (g.gameObject);
			var eg = Get<EnergyGraph> (g.gameObject);
			// The layout height and raycast setting are applied only when _fresh is true.
			if (fresh) {
				var le = Get<LayoutElement> (g.gameObject);
				le.minHeight = le.preferredHeight = height;
				eg.raycastTarget = false;
			}
			return eg;
		}

		TextMeshProUGUI GraphText(EnergyGraph g, string objName, float size, Color c) {
			var t = Txt(g.transform, "", size, c, FontStyles.Bold, TextAlignmentOptions.Center, objName);
			if (_fresh) {
				// Anchoring at the centre and ignoring layout lets PinLabel place the text freely
				// over the curve.
				Get<LayoutElement>(t.gameObject).ignoreLayout = true; // floats over the curve
				t.rectTransform.anchorMin = t.rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
				t.rectTransform.sizeDelta = new Vector2(220, 26);
				t.textWrappingMode = TextWrappingModes.NoWrap;
				t.lineSpacing = 0;
			}
			return t;
		}

		static void PlaceText(EnergyGraph g, TextMeshProUGUI t, Vector2 n,
		Vector2 offset, TextAlignmentOptions align) {
			if (!g || !t) {
				return;
			}
			t.alignment = align;
			// The pivot follows the alignment (left 0, right 1, otherwise 0.5), so the text
			// extends away from the pinned point.
			var pv = align == TextAlignmentOptions.MidlineLeft || align == TextAlignmentOptions.Left ? 0f :
			align == TextAlignmentOptions.MidlineRight || align == TextAlignmentOptions.Right ? 1f : 0.5f;
			t.rectTransform.pivot = new Vector2(pv, 0.5f);
			g.PinLabel(t.rectTransform, n, offset);
		}

		// ---------------- a simulated real experiment ————————

		Mesh BeakerMesh => Persist("mesh_beaker_thick", () => Lathe
		("RxBeaker", new[] { new Vector2(0, 0), new Vector2(1.72f, 0), new Vector2(1.8f, 3.2f),
			new Vector2(1.74f, 3.2f), new Vector2(1.66f, 0.08f), new Vector2(0, 0.08f) }, 96));

		/// <summary>
		/// The profile goes up an outer quarter arc of radius 0.42, straight up to 3.4, in to 0.385
		/// and back down an inner arc raised 0.0175. That forms a thin closed wall, which is lathed
		/// with 64 segments.
		/// </summary>
		Mesh TubeGlassMesh => Persist("mesh_test_tube", () => {
			var p = new List<Vector2>(); // glass wall, open at the top
			for (var i = 0; i <= 10; i++) {
				var t = -Mathf.PI / 2 + i / 10f * Mathf.PI / 2;
				p.Add(new Vector2(0.42f * Mathf.Cos(t), 0.42f + 0.42f * Mathf.Sin(t)));
			}

			p.Add(new Vector2(0.42f, 3.4f));
			p.Add(new Vector2(0.385f, 3.4f));
			for (var i = 10; i >= 0; i--) {
				var t = -Mathf.PI / 2 + i / 10f * Mathf.PI / 2;
				p.Add(new Vector2(0.385f * Mathf.Cos(t), 0.42f + 0.385f * Mathf.Sin(t) + 0.0175f));
			}

			return Lathe("RxTestTube", p.ToArray(), 64);
		});

		/// <summary>
		/// A radius-0.38 rounded bottom rises to height 1 and closes at the axis. Its unit height
		/// lets MakeTube set the fill with its y scale.
		/// </summary>
		Mesh TubeLiquidMesh => Persist("mesh_tube_liquid", () => {
			var p = new List<Vector2>(); // always-closed liquid dome
			for (var i = 0; i <= 10; i++) {
				var t = -Mathf.PI / 2 + i / 10f * Mathf.PI / 2;
				p.Add(new Vector2(0.38f * Mathf.Cos(t), 0.38f + 0.38f * Mathf.Sin(t)));
			}

			p.Add(new Vector2(0.38f, 1.0f));
			p.Add(new Vector2(0, 1.0f));
			return Lathe("RxTubeLiquid", p.ToArray(), 48);
		});

		Material RealGlass => Persist
		("mat_real_glass", () => new Material(LabShaders.Find("WellaLio/Lab Glass")) { name = "RealGlass" });
		Material RealWater => Persist
		("mat_real_water", () => new Material(LabShaders.Find("WellaLio/Lab Water")) { name = "RealWater" });
		/// Plain lit wood.
		Material Wood => Lit("wood", Hex("8d5524", 1f), 0.25f, 0f, Color.black);
		/// Plain lit steel.
		Material Steel => Lit("steel", Hex("868e96", 1f), 0.75f, 0.85f, Color.black);

		/// <summary>
		/// r = 1.66·scale matches the inner wall in BeakerMesh's profile, and h = 3.2·scale matches
		/// its height.
		/// </summary>
		Vessel MakeBeaker(Transform parent, string objName, float scale, float level, Color liquid) {
			var v = new Vessel
			{ g = Node
				(objName, parent).transform, r = 1.66f * scale, h = 3.2f * scale };
			Solid(v.g, "Glass", BeakerMesh, RealGlass, Vector3.zero, Vector3.one * scale);
			Ring(v.g, "Rim", 1.8f * scale, 0.025f * scale, Hex("e7f0ff", 0.5f)).transform.localPosition = new Vector3(0, 3.2f * scale, 0);
			v.liquid = Solid
			(v.g, "Liquid", CylMesh, RealWater, Vector3.zero, Vector3.one);
			SetLevel(v, level);
			TintColor(v.liquid, liquid);
			return v;
		}

		static void SetLevel(Vessel v, float level) {
			if (v == null || !v.liquid) {
				return;
			}
			// The height is never under 0.02, and the base rests on the 0.08 floor of the profile.
			// For example, level 0.5 at scale 1 gives h = 1.6 and centre y = 0.88.
			var h = Mathf.Max(0.02f, level * v.h);
			v.liquid.transform.localPosition = new Vector3(0, 0.08f + h * 0.5f, 0);
			v.liquid.transform.localScale = new Vector3(v.r * 1.96f, h, v.r * 1.96f);
		}

		/// Test tube: lathed glass wall + liquid dome.
		Vessel MakeTube(Transform parent, string objName, float level, Color liquid) {
			var v = new Vessel { g = Node(objName, parent).transform, r = 0.38f, h = 3.4f };
			Solid(v.g, "Glass", TubeGlassMesh, RealGlass, Vector3.zero, Vector3.one);
			Ring(v.g, "Rim", 0.42f, 0.02f, Hex("e7f0ff", 0.5f)).transform.localPosition = new Vector3(0, 3.4f, 0);
			// The y scale of level·3.2 stretches the unit-high liquid mesh, so level 0.5 fills
			// 1.6.
			v.liquid = Solid(v.g, "Liquid", TubeLiquidMesh, RealWater, new Vector3(0, 0.04f, 0), new Vector3(1, level * 3.2f, 1));
			TintColor(v.liquid, liquid);
			return v;
		}

		Flame MakeFlame(Transform parent, string objName, Vector3 pos, float size) {
			var f = new Flame { root = Node
				(objName, parent).transform, size = size };
			f.root.localPosition = pos;
			f.outer = Glow(f.root, Hex("ff922b", 1f), size, "Outer");
			f.core = Glow(f.root, Hex("ffe066", 1f), size * 0.5f, "Core");
			f.ro = f.outer.GetComponent<MeshRenderer>();
			f.rc = f.core.GetComponent<MeshRenderer>();
			// Stepping once with dt 0 applies the starting colour, scale and visibility right
			// away.
			StepFlame(f, 0, 0);
			return f;
		}

		void StepFlame(Flame f, float dt, float t) {
			if (f == null || !f.root) {
				return;
			}
			// on moves toward target at 3 per second. The product of two sines keeps fl between
			// 0.64·on and on, and the flame hides once on is 0.01 or less.
			f.on = Mathf.MoveTowards(f.on, f.target, dt * 3f);
			var fl = f.on * (0.82f + 0.18f * Mathf.Sin(t * 17f) * Mathf.Sin(t * 7.3f + 1f));
			TintColor(f.ro, new Color
			(1, 0.57f, 0.17f, 0.75f * fl * glowStrength));
			TintColor(f.rc, new Color
			(1, 0.9f, 0.4f, 0.9f * fl * glowStrength));
			f.outer.localScale = Vector3.one * (f.size * (0.6f + 0.4f * fl));
			f.core.localScale = Vector3.one * (f.size * 0.5f * (0.6f + 0.4f * fl));
			f.outer.localPosition = new Vector3(0, f.size * 0.18f, 0);
			f.core.localPosition = new Vector3(0, f.size * 0.08f, 0);
			f.root.gameObject.SetActive(f.on > 0.01f);
		}
	}
}
