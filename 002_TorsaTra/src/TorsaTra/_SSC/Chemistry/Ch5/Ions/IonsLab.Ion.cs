/*
 * Runs the spotlight guide and the ion lesson, in which the learner predicts an element's ion
 * charge and then removes or adds electrons until the atom reaches a full shell. PointAll and
 * AddTarget decide which controls get a pulsing halo, glow and floating tag, and StepGuide
 * animates them every frame. In the lesson, LoadIon resets the atom to neutral and BuildIon
 * redraws shells, labels, meters and the guide from the shared proton and electron counts _iz and
 * _ie. Clicks and buttons change _ie through IonRemove, or through IonAdd followed by IonArrive
 * once an in-flight shot lands. UpdateIon moves electrons and shots each frame, and IonCheck
 * records each ion the learner completes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using Utilities.TextRenderSystem;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace TorsaTra._SSC.Chemistry.Ch5.Ions
{
    public partial class IonsLab : MonoBehaviour
    {
        #region Guide spotlight

		/// <summary>
		/// Always undoes the previous spotlight first: scales, lifted canvases, halos and glows
		/// return to rest, and both lists are cleared. Repeated calls therefore replace the
		/// highlight instead of adding to it, and a muted guide ends with nothing highlighted.
		/// </summary>
		private void PointAll(Pill[] dock, RectTransform[] panel)
		{
			foreach (var b in _gOn)
			{
				if (b != null && b.button) b.button.transform.localScale = Vector3.one;
			}
			_gOn.Clear();
			foreach (var t in _gTargets)
			{
				if (!t) continue;
				t.localScale = Vector3.one;
				Lift(t, false);
				if (_gHalos.TryGetValue(t, out var h) && h) h.gameObject.SetActive(false);
				if (_gGlows.TryGetValue(t, out var g) && g) g.gameObject.SetActive(false);
			}
			_gTargets.Clear();

			if (_gMute)
			{
				if (_gTag) _gTag.gameObject.SetActive(false);
				return;
			}
			if (dock != null)
				foreach (var p in dock)
				{
					// Dock pills that are hidden or not interactable get no highlight. Only dock
					// pills go into _gOn, so only they get the pulsing scale in StepGuide; panel
					// targets get just the halo and glow.
					if (p == null || !p.button || !p.button.gameObject.activeSelf) continue;
					if (!p.button.interactable) continue;
					_gOn.Add(p);
					AddTarget(p.button.transform as RectTransform);
				}
			if (panel != null)
				foreach (var t in panel)
					if (t) AddTarget(t);

			if (!_gTag) return;
			_gTag.gameObject.SetActive(_gTargets.Count > 0);
			_gTag.SetAsLastSibling();
			// The tag text has one wording for several targets and another for a single target.
			if (_gTagText) SetText(_gTagText, _gTargets.Count > 1 ? "এগুলোর একটি চাপুন" : "এখানে চাপুন");
		}

		/// <summary>Rounded stroke sprite used by every guide.</summary>
		private Sprite GuideStroke => PersistSprite("sprite_guide_stroke", () => RoundTexture(32, 10f), 34);

		/// <summary>Pull a target above the rest of the UI. Canvases are created on demand.</summary>
		private void Lift(RectTransform t, bool on)
		{
			// Switching a target on adds a Canvas with overrideSorting so it draws above the rest
			// of the UI. The Canvas also gets a GraphicRaycaster so the lifted control can still
			// be clicked. Switching off only clears overrideSorting and leaves both components
			// attached for reuse.
			if (!t) return;
			var c = t.GetComponent<Canvas>();
			if (on)
			{
				if (!c)
				{
					c = t.gameObject.AddComponent<Canvas>();
					t.gameObject.AddComponent<GraphicRaycaster>();
				}
				c.overrideSorting = true;
				// Ten above the base sorting order is enough to draw above the regular UI canvas.
				c.sortingOrder = canvasSortingOrder + 10;
			}
			else if (c) c.overrideSorting = false;
		}

		/// <summary>
		/// The glow and halo images are created once per target, cached in _gGlows and _gHalos, and
		/// re-enabled on later calls. A cached image that Unity has destroyed fails the liveness
		/// check and is rebuilt.
		/// </summary>
		private void AddTarget(RectTransform t)
		{
			_gTargets.Add(t);
			Lift(t, true);
			// Outer glow: a 13px band of the guide colour at 30%, grown beyond the target.
			if (!_gGlows.TryGetValue(t, out var glow) || !glow)
			{
				var gw = UiRect("Guide Glow", t, false);
				glow = Get<Image>(gw.gameObject);
				gw.anchorMin = Vector2.zero;
				gw.anchorMax = Vector2.one;
				gw.pivot = new Vector2(0.5f, 0.5f);
				gw.offsetMin = new Vector2(-13, -13);
				gw.offsetMax = new Vector2(13, 13);
				// ignoreLayout stops a layout group on the target from moving or resizing the
				// overlay. The stretch anchors and negative offsets keep it 13 units outside every
				// edge.
				Get<LayoutElement>(gw.gameObject).ignoreLayout = true;
				glow.sprite = GuideStroke;
				glow.type = Image.Type.Sliced;
				// A larger pixelsPerUnitMultiplier draws the sliced border thinner. With 32/22 the
				// glow's border comes out wider than the halo's at 32/16.
				glow.pixelsPerUnitMultiplier = 32f / 22;
				glow.color = Fade(CGuide, 0.30f);
				glow.raycastTarget = false;
				_gGlows[t] = glow;
			}
			glow.gameObject.SetActive(true);
			// Making it the last sibling draws the overlay on top of the target's own children.
			glow.transform.SetAsLastSibling();
			// The halo: a ring a few pixels outside the target, above everything else.
			if (!_gHalos.TryGetValue(t, out var ring) || !ring)
			{
				var rr = UiRect("Guide Halo", t, false);
				ring = Get<Image>(rr.gameObject);
				rr.anchorMin = Vector2.zero;
				rr.anchorMax = Vector2.one;
				rr.pivot = new Vector2(0.5f, 0.5f);
				rr.offsetMin = new Vector2(-7, -7);
				rr.offsetMax = new Vector2(7, 7);
				Get<LayoutElement>(rr.gameObject).ignoreLayout = true;
				ring.sprite = GuideStroke;
				ring.type = Image.Type.Sliced;
				ring.pixelsPerUnitMultiplier = 32f / 16;
				ring.color = CGuide;
				ring.raycastTarget = false;
				_gHalos[t] = ring;
			}
			ring.gameObject.SetActive(true);
			ring.transform.SetAsLastSibling();
		}

		private void StepGuide()
		{
			if (_gTargets.Count == 0) return;
			var t = Time.unscaledTime;
			// pulse runs from 0 to 1 at 5.5 rad/s of unscaled time, so the guide keeps animating
			// while the game is paused. It drives halo alpha from 0.75 to 1, glow alpha from 0.15
			// to 0.45 and dock pill scale from 1 to 1.05.
			float pulse = 0.5f + 0.5f * Mathf.Sin(t * 5.5f);
			foreach (var target in _gTargets)
			{
				if (target && _gHalos.TryGetValue(target, out var ring) && ring)
				{
					ring.color = new Color(CGuide.r, CGuide.g, CGuide.b, 0.75f + 0.25f * pulse);
					if (_gGlows.TryGetValue(target, out var gl) && gl)
						gl.color = new Color(CGuide.r, CGuide.g, CGuide.b, 0.15f + 0.30f * pulse);
				}
			}
			foreach (var p in _gOn) if (p != null && p.button) p.button.transform.localScale = Vector3.one * (1f + 0.05f * pulse);

			if (!_gTag || !_gTag.gameObject.activeSelf) return;
			var first = _gTargets[0];
			if (!first || !first.gameObject.activeInHierarchy) { _gTag.gameObject.SetActive(false); return; }
			// GetWorldCorners returns bottom-left, top-left, top-right, bottom-right. The tag's x
			// is the midpoint between the first target's top-left and the last target's top-right,
			// and its y is the higher of their top edges, so it sits above the whole group.
			first.GetWorldCorners(_gCorners);
			(_gTargets[_gTargets.Count - 1] ? _gTargets[_gTargets.Count - 1] : first).GetWorldCorners(_gCorners2);
			var anchor = new Vector3((_gCorners[1].x + _gCorners2[2].x) * 0.5f,
				Mathf.Max(_gCorners[1].y, _gCorners2[1].y), 0);
			// The 6 to 11 unit bob is multiplied by the UI root's world scale so it keeps the same
			// on-screen size at any canvas scale.
			float k = _uiRoot ? _uiRoot.lossyScale.y : 1f;
			_gTag.position = anchor + Vector3.up * ((6f + 5f * pulse) * k);
		}

		/// <summary>Element button after index <c>cur</c>, wrapping round.</summary>
		private RectTransform NextPill(List<Pill> pills, int cur)
		{
			if (pills == null || pills.Count == 0) return null;
			// The index wraps: with 6 pills and cur 5 it picks pill 0. A cur of -1, as from
			// Array.IndexOf on a missing element, also gives pill 0.
			var p = pills[(cur + 1) % pills.Count];
			return p == null || !p.button ? null : p.button.transform as RectTransform;
		}

		/// <summary>Parent RectTransform of a child control, e.g. the card around a slider.</summary>
		private static RectTransform ParentRect(Component c)
		{
			return !c || !c.transform.parent ? null : c.transform.parent as RectTransform;
		}

		#endregion

		#region The ion lesson (5.9)

		private void ClearIonRefs()
		{
			_ib = null;
			_iShots.Clear();
			_iPills = _iOpts = null;
			_iPm = _iEm = null;
		}

		/// <summary>
		/// Only these six z values count as metals. Metals lose electrons, and every other element
		/// can only gain them.
		/// </summary>
		private static bool IonMetal(int z) => z == 3 || z == 11 || z == 19 || z == 12 || z == 20 || z == 13;

		/// <summary>Bohr shells from the inside out (K holds 2, then 8s).</summary>
		private static List<int> IShells(int e)
		{
			// Capacities are 2, 8, 8 and 2, so at most 20 electrons are placed. For example, e =
			// 11 gives [2, 8, 1] and e = 18 gives [2, 8, 8].
			int[] cap = { 2, 8, 8, 2 };
			var o = new List<int>();
			int left = e;
			foreach (int c in cap)
			{
				if (left <= 0) break;
				int k = Mathf.Min(c, left);
				o.Add(k);
				left -= k;
			}
			return o;
		}

		private static int OuterV(int z)
		{
			var s = IShells(z);
			// The last entry is the outermost, partly filled shell. For z = 12 the shells are [2,
			// 8, 2], so the result is 2.
			return s[s.Count - 1];
		}

		/// <summary>Signed charge an element reaches when its outer shell empties or fills.</summary>
		private static int TargetQ(int z) => IonMetal(z) ? OuterV(z) : -(8 - OuterV(z));
		/// <summary>
		/// 2, 10 and 18 are exactly the totals at which IShells has filled every shell it opened
		/// (2, 2+8, 2+8+8).
		/// </summary>
		private static bool NobleE(int e) => e == 2 || e == 10 || e == 18;

		private static string IonSym(int z, int q) => IonsContent.Sym[z] + IonsContent.Charge(q);

		private static string NobleName(int e) => e == 10 ? "নিয়ন (Ne)" : e == 2 ? "হিলিয়াম (He)" : "আর্গন (Ar)";

		private void BuildIonStage()
		{
			_iRoot = Node("Ion Model", _view, true).transform;
			_ib = MakeBohr(_iRoot, 22f, Hex("4dabf7"));

			// A soft halo tinted by the charge.
			_ib.aura = Ball(_ib.atom, "Charge Aura", 1f, () => Glass("ion_aura", Hex("ffffff", 0.08f), 0.9f, Hex("ffffff", 1f) * 0.15f), false);
			_iTop = Label(_iRoot, "", CLabel, 5.4f, "Ion Label", false);
			_iTop.fontStyle = FontStyles.Bold;
			_iTop.transform.localPosition = new Vector3(0, 3.95f, 0);

			_result3D = ResultLabel(_iRoot, 3.2f, 8.6f);
		}

		private void ResetIon()
		{
			_iPicked.Clear();
			_iMade.Clear();
			UpdateMade();
			LoadIon(11);
		}

		private void LoadIon(int z)
		{
			// The atom starts neutral, with electrons equal to protons. Flying shots are cleared
			// so none from the previous element can land on the new one.
			_iz = _ie = z;
			ClearShots(_iShots);
			SetCharge(_ib, z);
			ResultTo3D("", 0);
			HideResult();
			BuildIon();
			Note(_iMsg, "আগে অনুমান করুন, তারপর নিজে আয়ন বানান।", 0);
			IonUI();
		}

		private void BuildIon()
		{
			if (_ib == null) return;
			var sh = IShells(_ie);
			bool noble = NobleE(_ie);
			HideRings(_ib);
			int k = 0;
			// Electrons get pool indices from the inside out, so the outer-shell electrons always
			// take the highest indices. IonRemove and IonClick rely on this ordering. The outer
			// ring turns gold once the shell is full and is pink otherwise.
			for (int s = 0; s < sh.Count; s++)
			{
				bool outer = s == sh.Count - 1;
				Color c = outer ? (noble ? CGold : CPink) : CInner;
				BohrRing(_ib, IonR[s], new Color(c.r, c.g, c.b, outer ? 0.85f : 0.38f));
				for (int i = 0; i < sh[s]; i++)
				{
					var b = BohrE(_ib, k++);
					ColorBall(b, outer ? c : CPos, outer ? 1.3f : 0.55f);
					b.root.localScale = Vector3.one * (outer ? 1.1f : 0.78f);
				}
			}
			// Pool electrons beyond the current count stay allocated but are hidden.
			HideFrom(_ib, k);

			// A positive q means fewer electrons than protons, which is a cation. The aura shows
			// only while the atom is charged, and its scale is the diameter of the outer ring plus
			// 0.4 on each side.
			int q = _iz - _ie;
			var col = q > 0 ? CPos : CNeg;
			_ib.aura.gameObject.SetActive(q != 0);
			_ib.aura.transform.localScale = Vector3.one * ((IonR[sh.Count - 1] + 0.4f) * 2);
			TintColor(_ib.aura, new Color(col.r, col.g, col.b, noble ? 0.10f : 0.05f));
			SetLabel(_iTop, IonSym(_iz, q) + (noble && q != 0 ? " · স্থিতিশীল" : ""),
				q > 0 ? Hex("a5d8ff") : q < 0 ? Hex("ffc9c9") : CLabel);

			string tip = IonSym(_iz, q) + ": ";
			// Shells are named by letter from "KLMNOP", indexed by shell number.
			for (int s = 0; s < sh.Count; s++) tip += (s > 0 ? " · " : "") + "KLMNOP"[s] + " " + IonsContent.Bn(sh[s]);
			if (noble) tip += " · <color=#FFD43B><b>" + NobleName(_ie) + "-এর মতো পূর্ণ!</b></color>";
			ShowTip(tip);

			// Both meters are scaled against 20, the most electrons IShells can place.
			SetMeter(_iPm, _iz / 20f, IonsContent.Bn(_iz));
			SetMeter(_iEm, _ie / 20f, IonsContent.Bn(_ie));
			string kind = q > 0 ? "<color=#74C0FC><b>ক্যাটায়ন</b></color> (ধনাত্মক আয়ন)"
				: q < 0 ? "<color=#FF8A80><b>অ্যানায়ন</b></color> (ঋণাত্মক আয়ন)" : "নিরপেক্ষ পরমাণু";
			SetText(_iSum, "আধান = প্রোটন − ইলেকট্রন = " + IonsContent.Bn(_iz) + " − " + IonsContent.Bn(_ie)
				+ " = <b>" + (q > 0 ? "+" : q < 0 ? "−" : "") + IonsContent.Bn(Mathf.Abs(q)) + "</b> → " + kind);
			IonGuide();
			UpdateBadge();
		}

		/// <summary>The three-step spotlight for 5.9.</summary>
		private void IonGuide()
		{
			bool m = IonMetal(_iz);
			var steps = new[] { "বাম প্যানেলের প্রশ্নের উত্তর দিন", m ? "\"− ইলেকট্রন সরান\" চাপুন, আয়ন না হওয়া পর্যন্ত" : "\"+ ইলেকট্রন যোগ করুন\" চাপুন, আয়ন না হওয়া পর্যন্ত", "বাম দিক থেকে অন্য মৌল বাছুন" };
			// Each element has three steps. Step 0 waits for a prediction. Step 1 points at the
			// button that moves electrons the right way until a charged full shell is reached.
			// Step 2 points at the next element's pill.
			bool done = NobleE(_ie) && _iz != _ie;
			if (!_iPicked.ContainsKey(_iz))
			{
				Guide(steps, 0);
				PointPanel(ParentRect(_iQ));
			}
			else if (!done)
			{
				Guide(steps, 1);
				Point(m ? _iRem : _iAdd);
			}
			else
			{
				Guide(steps, 2);
				PointPanel(NextPill(_iPills, System.Array.IndexOf(IonEls, _iz)));
			}
		}

		private void IonUI()
		{
			if (_iPills != null)
				for (int i = 0; i < _iPills.Count; i++) SetPillOn(_iPills[i], IonEls[i] == _iz);

			bool picked = _iPicked.ContainsKey(_iz);
			SetText(_iQ, "<b>আগে অনুমান করুন:</b> " + IonsContent.Name[_iz] + " (" + IonsContent.Sym[_iz]
					+ ")-এর বাইরের স্তরে " + IonsContent.Bn(OuterV(_iz)) + "টি ইলেকট্রন। নিষ্ক্রিয় গ্যাসের মতো হতে গিয়ে এটি কোন আয়ন হবে?");
			if (_iOpts != null)
				for (int i = 0; i < _iOpts.Count; i++) SetPillText(_iOpts[i], IonSym(_iz, IonQs[i]));
			// The correct option is the index of TargetQ in IonQs. The learner's pick is marked
			// only after an answer has been stored.
			MarkPills(_iOpts, picked, System.Array.IndexOf(IonQs, TargetQ(_iz)), picked ? System.Array.IndexOf(IonQs, _iPicked[_iz]) : -1);
			IonGuide();
			UpdateBadge();
		}

		private void IonAnswer(int i)
		{
			// Only the first answer per element counts; later clicks are ignored until ResetIon
			// clears _iPicked. Reloading the same element keeps the answer.
			if (_iPicked.ContainsKey(_iz)) return;
			int dq = IonQs[i];
			_iPicked[_iz] = dq;
			int tq = TargetQ(_iz);
			bool ok = dq == tq;
			Note(_iMsg, (ok ? "<b>ঠিক!</b> " : "<b>হয়নি, উত্তর " + IonSym(_iz, tq) + "।</b> ")
				+ (tq > 0 ? IonsContent.Bn(tq) + "টি দিয়ে দেওয়া সহজ।" : "আর " + IonsContent.Bn(-tq) + "টি পেলেই ৮ পূর্ণ।")
				+ " এবার নিজে করুন: " + (tq > 0 ? "গোলাপি ইলেকট্রনে চাপ দিন বা \"− ইলেকট্রন সরান\"।" : "\"+ ইলেকট্রন যোগ করুন\" চাপুন।"), ok ? 1 : 2);
			if (ok) Burst(Vector3.zero, CLeaf, 24, 2.2f, 0.28f, 0.8f);
			IonUI();
		}

		/// <summary>Celebrate once the electron count matches a noble gas and the atom is charged.</summary>
		private void IonCheck()
		{
			int q = _iz - _ie;
			if (!NobleE(_ie) || q == 0) return;
			string s = IonSym(_iz, q);
			ShowFlash(s + " তৈরি!", NobleName(_ie) + "-এর মতো বিন্যাস", 2.4f);
			Burst(Vector3.zero, q > 0 ? CPos : CNeg, 40, 3f, 0.3f, 1f);
			Celebrate(Vector3.zero);
			Note(_iMsg, "<b>" + s + " তৈরি!</b> " + NobleName(_ie) + "-এর মতো স্থিতিশীল। ইলেকট্রন " + (q > 0 ? "কম" : "বেশি") + ", তাই " + (q > 0 ? "ক্যাটায়ন" : "অ্যানায়ন") + "।", 1);
			// The flash and burst play every time a charged full shell is reached. The ion's
			// symbol string is added to the made list only once.
			if (_iMade.Contains(s)) return;
			_iMade.Add(s);
			UpdateMade();
		}

		private void UpdateMade()
		{
			if (!_iMadeText) return;
			if (_iMade.Count == 0) { SetText(_iMadeText, "<color=#A7B4D6>এখনো কিছু বানাননি।</color>"); return; }
			string s = "";
			foreach (string a in _iMade)
				s += (s.Length > 0 ? "   " : "") + "<color=" + (a.Contains("+") ? "#74C0FC" : "#FF8A80") + "><b>" + a + "</b></color>";
			SetText(_iMadeText, s);
		}

		private bool Busy()
		{
			// Only inbound shots block. An electron flying in must land before another add or
			// remove, while outgoing electrons never hold the learner up.
			foreach (var s in _iShots) if (s.inbound) return true;
			return false;
		}

		private void IonRemove(int idx)
		{
			if (Busy()) return;
			if (!IonMetal(_iz))
			{
				_shake = 0.5f;
				Note(_iMsg, IonsContent.Sym[_iz] + " অধাতু, দিতে চায় না, নিতে চায়। \"+ ইলেকট্রন যোগ করুন\" চাপুন।", 2);
				return;
			}
			if (NobleE(_ie))
			{
				_shake = 0.6f;
				Note(_iMsg, "আর বের হচ্ছে না! স্তর এখন পূর্ণ, " + IonSym(_iz, _iz - _ie) + "-তেই থামে।", 2);
				return;
			}
			var sh = IShells(_ie);
			// first is the pool index of the first outer-shell electron. With _ie = 11 and shells
			// [2, 8, 1], first is 10. Any idx outside 10 to 10, including −1 from the button,
			// falls back to the last electron, _ie − 1.
			int first = _ie - sh[sh.Count - 1];
			int i = idx >= first && idx < _ie ? idx : _ie - 1;
			var it = _ib.pool[i].root;
			var local = _iRoot.InverseTransformPoint(it.position);
			var b = FlyBall(_ib, CPink);
			b.root.localPosition = local;
			// The flying electron starts where the removed one was and moves outward mostly in the
			// horizontal plane, at speed 6. A position near the centre falls back to moving right,
			// since normalizing a near-zero vector would give no direction.
			var dir = new Vector3(local.x, local.y * 0.3f, local.z);
			_iShots.Add(new Shot { b = b, inbound = false,
				v = (dir.sqrMagnitude > 1e-4f ? dir.normalized : Vector3.right) * 6f });
			// The count drops before BuildIon so the pool electron is hidden as soon as its flying
			// copy appears.
			_ie--;
			BuildIon();
			Burst(local, CPink, 16, 1.6f, 0.24f, 0.6f);
			Note(_iMsg, "একটি গেল! প্রোটন " + IonsContent.Bn(_iz) + ", ইলেকট্রন " + IonsContent.Bn(_ie) + "।", 0);
			IonCheck();
		}

		private void IonAdd()
		{
			if (Busy()) return;
			var b = FlyBall(_ib, Hex("74c0fc"));
			b.root.localPosition = new Vector3(5f, 2.4f, 1.6f);
			// Whether the shot will be absorbed is decided at launch. A metal or an already full
			// shell still launches a shot, but IonArrive rejects it on arrival.
			bool fits = !IonMetal(_iz) && !NobleE(_ie);
			_iShots.Add(new Shot { b = b, inbound = true, accept = fits });
			if (IonMetal(_iz))
			{
				_shake = 0.5f;
				Note(_iMsg, IonsContent.Sym[_iz] + " ধাতু, নিতে চায় না, দিতে চায়।", 2);
			}
			else if (!fits) Note(_iMsg, "জায়গা নেই! স্তর এখন পূর্ণ।", 2);
		}

		private bool IonArrive(Shot s)
		{
			// A rejected shot shakes the atom and leaves the electron count unchanged. The return
			// value reports whether the shot was absorbed.
			if (!s.accept) { _shake = 0.3f; return false; }
			_ie++;
			BuildIon();
			Burst(s.b.root.localPosition, Hex("74c0fc"), 18, 1.6f, 0.24f, 0.6f);
			if (!NobleE(_ie)) Note(_iMsg, "একটি ঢুকল! প্রোটন " + IonsContent.Bn(_iz) + ", ইলেকট্রন " + IonsContent.Bn(_ie) + "। এখনো ৮ হয়নি।", 0);
			IonCheck();
			return true;
		}

		private void IonClick(Vector2 pos)
		{
			if (_ib == null) return;
			var tips = new List<Transform>();
			// Only pool entries below _ie are visible electrons, so hidden pool entries can't be
			// hit.
			for (int i = 0; i < _ie && i < _ib.pool.Count; i++) tips.Add(_ib.pool[i].root);
			int hit = Pick(pos, tips);
			if (hit < 0) return;
			var sh = IShells(_ie);
			// Indices at or above _ie minus the outer shell's count belong to the outer shell and
			// can be removed; inner electrons only shake the atom.
			if (hit >= _ie - sh[sh.Count - 1]) IonRemove(hit);
			else { _shake = 0.4f; Note(_iMsg, "ভেতরেরটা শক্ত করে ধরা। শুধু বাইরের (গোলাপি) ইলেকট্রন সরানো যায়।", 2); }
		}

		private void UpdateIon(float dt, float raw)
		{
			if (_ib == null) return;
			float now = Time.time;
			_ib.atom.Rotate(0, dt * spinSpeed * 0.6f * Mathf.Rad2Deg, 0, Space.Self);
			// _shake decays by raw each frame. While it lasts, the atom jitters along x at 60
			// rad/s with an amplitude of 0.08 × _shake.
			_shake = Mathf.Max(0, _shake - raw);
			_ib.atom.localPosition = new Vector3(_shake > 0 ? Mathf.Sin(now * 60) * 0.08f * _shake : 0, 0, 0);
			if (_ib.nuc) _ib.nuc.transform.localScale = Vector3.one * (0.9f * (1 + 0.04f * Mathf.Sin(now * 3f)));

			var sh = IShells(_ie);
			int k = 0;
			for (int s = 0; s < sh.Count; s++)
			{
				// Angular speed falls with shell depth: 0.9 for K, 0.45 for L and 0.3 for M.
				// Within a shell, electrons are spread evenly around the circle, and adding s
				// offsets each shell's phase.
				float w = (0.9f / (s + 1));
				for (int i = 0; i < sh[s]; i++)
				{
					if (k >= _ib.pool.Count) break;
					float a = now * w + Mathf.PI * 2 * i / sh[s] + s;
					_ib.pool[k++].root.localPosition = new Vector3(IonR[s] * Mathf.Cos(a), 0, IonR[s] * Mathf.Sin(a));
				}
			}

			// A charged full shell makes the aura pulse, replacing the fixed tint that BuildIon
			// set.
			if (NobleE(_ie) && _iz != _ie)
			{
				var c = _iz > _ie ? CPos : CNeg;
				TintColor(_ib.aura, new Color(c.r, c.g, c.b, 0.08f + 0.04f * Mathf.Sin(now * 3)));
			}

			// Shots use a radius of the outer ring plus 0.3, and landing inbound shots are passed
			// to IonArrive.
			StepShots(_ib, _iShots, dt, IonR[sh.Count - 1] + 0.3f, s => IonArrive(s));
		}

		private string IonBadge() => "মৌল · " + IonsContent.Name[_iz] + " (" + IonsContent.Sym[_iz] + ")" + (IonMetal(_iz) ? " · ধাতু" : " · অধাতু");

		private void BuildIonControls(Transform content)
		{
			var v = VBox(content, 10, "Ion Panel");
			Section(v, "মৌল বাছুন");
			_iPills = PillFlow(v, "Element Buttons", IonEls.Length, 1, 18f, i => LoadIon(IonEls[i]));
			for (int i = 0; i < IonEls.Length; i++)
				SetPillText(_iPills[i], IonsContent.Sym[IonEls[i]] + " <size=70%>" + (IonMetal(IonEls[i]) ? "ধাতু" : "অধাতু") + "</size>");

			var ask = Card(v, "Ask Card", CAccentSoft, 12, new RectOffset(12, 12, 10, 12), 8);
			_iQ = InfoText(ask, "", 16, CInk, "Question");
			_iOpts = PillFlow(ask, "Answer Buttons", IonQs.Length, 0, 18f, IonAnswer);

			NoteCard(v, out _iMsg);

			var readout = Card(v, "Count Card", CPanelCard, 12, new RectOffset(12, 12, 10, 12), 8);
			Section(readout, "হিসাব");
			_iPm = MakeMeter(readout, "প্রোটন (+)", CPos);
			_iEm = MakeMeter(readout, "ইলেকট্রন (−)", CNeg);
			_iSum = InfoText(readout, "", 16, CInk, "Summary");

			Pause(v);
			// The remove button passes −1, which IonRemove turns into the last outer electron. The
			// restart button reloads the current element without clearing its stored answer.
			var a = _iRem = ActionButton("− ইলেকট্রন সরান", () => IonRemove(-1));
			var b = _iAdd = ActionButton("+ ইলেকট্রন যোগ করুন", IonAdd);
			var c = ActionButton("আবার শুরু", () => LoadIon(_iz));
			ShowActions(a, b, c);
			// Slot 4 in _ctrlRoots and _panes holds this lesson's panel.
			_ctrlRoots[4] = v.gameObject;
		}

		private void BuildIonInfo(Transform content)
		{
			var v = VBox(content, 12, "Ion Info");
			InfoHeader(v, "৫.৯ · ক্যাটায়ন ও অ্যানায়ন", IonsContent.PartTags[4], "ইলেকট্রন দিলে ক্যাটায়ন, নিলে অ্যানায়ন");

			var intro = InfoBlock(v, "Intro");
			InfoText(intro, "ধাতব পরমাণু সর্বশেষ শক্তিস্তরের ইলেকট্রন <b>ত্যাগ</b> করে ধনাত্মক আয়ন, অর্থাৎ <b>ক্যাটায়ন</b> হয় (Li<sup>+</sup>, Mg<sup>2+</sup>)। অধাতু ইলেকট্রন <b>গ্রহণ</b> করে ঋণাত্মক আয়ন, অর্থাৎ <b>অ্যানায়ন</b> হয় (Cl<sup>−</sup>)। দুই ক্ষেত্রেই উদ্দেশ্য নিকটতম নিষ্ক্রিয় গ্যাসের বিন্যাস।",
				18f, CInk, "Body");

			var made = Block(v, "Made Ions", "আপনার বানানো আয়ন");
			_iMadeText = InfoText(made, "", 22, CInk, "Ions");
			UpdateMade();

			var gap = Block(v, "Story", "পুরো গল্পটা এক নজরে");
			InfoText(gap, "<b>লক্ষ্য:</b> নিষ্ক্রিয় গ্যাসের মতো পূর্ণ স্তর (৮টি, H-এর ২টি)\n"
				+ "<b>উপায় ১, ভাগাভাগি:</b> H<sub>2</sub>, CH<sub>4</sub>, H<sub>2</sub>O (অণু ও বন্ধন)\n"
				+ "<b>উপায় ২, দেওয়া-নেওয়া:</b> Na<sup>+</sup>, Cl<sup>−</sup> (আয়ন)",
				17f, CInk, "Body");

			ExampleCards(v, IonsContent.IExamples);
			_panes[4] = v.gameObject;
		}

		#endregion

		/// <summary>
		/// Marks the object DontSave and records it in _owned. A null or destroyed object is
		/// returned as is and not recorded.
		/// </summary>
		private T Own<T>(T obj) where T : Object
		{
			if (!obj) return obj;
			obj.hideFlags = HideFlags.DontSave;
			_owned.Add(obj);
			return obj;
		}

		private static Color Hex(string h, float a = 1)
		{
			// The parse result is ignored, and the given alpha always replaces whatever alpha the
			// string had.
			ColorUtility.TryParseHtmlString("#" + h, out var c);
			c.a = a;
			return c;
		}

		private static Color Fade(Color c, float a)
		{
			// Multiplies the existing alpha rather than replacing it. Fade(CGuide, 0.3) keeps 30%
			// of the guide colour's alpha.
			c.a *= a;
			return c;
		}

		private static string Key(Color c) => ColorUtility.ToHtmlStringRGBA(c);

		private static string P(string s) => MultiLangText.Process(s);

		private T Persist<T>(string key, Func<T> make) where T : Object
		{
			// Assets are cached by key. An entry of another type, or one Unity has destroyed, is
			// rebuilt with make and overwrites the old entry.
			if (_assets.TryGetValue(key, out var got) && got is T hit && hit) return hit;
			var o = Own(make());
			_assets[key] = o;
			return o;
		}
	}
}
