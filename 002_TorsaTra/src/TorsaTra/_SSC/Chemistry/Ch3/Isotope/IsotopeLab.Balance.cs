/*
 * Builds and runs the isotope lab's balance scene: a 3D beam balance with one atom on the left pan
 * and unit weights on the right, plus the panels that control and explain it. BuildBalance,
 * BuildBalanceControls and BuildBalanceInfo create the objects and store them in fields.
 * SetBalAtom, the guess handlers and AddWeights change the shared state (_bi, _guess, _guessed,
 * _wts) and each ends in RenderBalance, which recomputes the target tilt, control states and
 * texts. UpdateBalance eases the beam toward that tilt every frame and lowers newly added weights
 * into place. PoseBalance then places the beam, pans and captions from the current angle.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace TorsaTra._SSC.Chemistry.Ch3.Isotope
{
	/// <summary>
	/// অধ্যায় ৩: আইসোটোপ ও পারমাণবিক ভর।
	/// </summary>
	public partial class IsotopeLab : MonoBehaviour
	{
		// ================================================================== নিক্তি
		void BuildBalance()
		{
			_balRoot = Node("Balance Model", _view, true).transform;
			// Local positions, rotations and scales here are written only when _fresh is set, so
			// objects that already exist keep their current layout.
			if (_fresh) _balRoot.localPosition = new Vector3(0, 0.7f, 0);
			Material metal = Lit("balance_metal", Hex("c9d1e6"), 0.9f, 0.85f, Color.black);
			Material baseMat = Lit("balance_base", Hex("2a3557"), 0.75f, 0.35f, Color.black);
			Material brass = Lit("balance_pan", Hex("e3b35c"), 0.88f, 0.9f, Hex("2a1a00"));
			MeshRenderer baseR = MeshObj(_balRoot, "Base", BoxMesh, baseMat, new Vector3(3.4f, 0.4f, 1.8f), true);
			if (_fresh) baseR.transform.localPosition = new Vector3(0, -3.7f, 0);
			MeshRenderer baseTop = MeshObj(_balRoot, "Base Top", BoxMesh, metal, new Vector3(1.4f, 0.24f, 1f), true);
			if (_fresh) baseTop.transform.localPosition = new Vector3(0, -3.4f, 0);
			MeshRenderer pillar = MeshObj(_balRoot, "Pillar", CylMesh, metal, new Vector3(0.24f, 5.6f, 0.24f), true);
			// The pillar is 5.6 tall and centred 2.8 below PivotY, so its top reaches the pivot.
			if (_fresh) pillar.transform.localPosition = new Vector3(0, PivotY - 2.8f, 0);
			_pivotR = Ball(_balRoot, "Pivot", 0.2f, () => Lit("balance_pivot", CAccent, 0.9f, 0.2f, CAccent * 0.4f), true);
			if (_fresh) _pivotR.transform.localPosition = new Vector3(0, PivotY, -0.05f);

			// ---- ডায়াল ----
			LineRenderer dial = Line(_balRoot, "Dial", new Color(0.79f, 0.84f, 1f, 0.55f), 0.035f, true);
			dial.positionCount = 25;
			for (int n = 0; n < 25; n++)
			{
				// Spreads 25 points evenly from −28° to +28° on a 1.25 radius arc below the pivot.
				// For example, n = 12 gives a = 0 and the point (0, PivotY − 1.25), inside the
				// 1.12–1.42 span of the zero mark drawn next.
				float a = Mathf.Lerp(-28f, 28f, n / 24f) * Mathf.Deg2Rad;
				dial.SetPosition(n, new Vector3(Mathf.Sin(a) * 1.25f, PivotY - Mathf.Cos(a) * 1.25f, -0.2f));
			}
			LineRenderer zero = Line(_balRoot, "Dial Zero", Hex("5fd394"), 0.05f, true);
			zero.positionCount = 2;
			zero.SetPosition(0, new Vector3(0, PivotY - 1.12f, -0.2f));
			zero.SetPosition(1, new Vector3(0, PivotY - 1.42f, -0.2f));

			// ---- দণ্ড ----
			_beam = Node("Beam", _balRoot, true).transform;
			// The beam node sits at the pivot so that rotating it (see PoseBalance) tilts the bar,
			// end balls and needle around the pivot.
			if (_fresh) _beam.localPosition = new Vector3(0, PivotY, 0);
			MeshRenderer bar = MeshObj(_beam, "Bar", CylMesh, metal, new Vector3(0.17f, 6.4f, 0.17f), true);
			// The cylinder mesh is laid on its side by a 90° turn about Z, so its 6.4 length runs
			// along the beam.
			if (_fresh) bar.transform.localRotation = Quaternion.Euler(0, 0, 90f);
			MeshRenderer endL = Ball(_beam, "End Left", 0.16f, () => metal, true);
			if (_fresh) endL.transform.localPosition = new Vector3(-BeamHalf, 0, 0);
			MeshRenderer endR = Ball(_beam, "End Right", 0.16f, () => metal, true);
			if (_fresh) endR.transform.localPosition = new Vector3(BeamHalf, 0, 0);
			// The needle is a child of the beam, so it swings over the dial together with the
			// beam.
			_needle = Node("Needle", _beam, true).transform;
			MeshRenderer needleBar = MeshObj(_needle, "Needle Bar", CylMesh, Lit("balance_needle", CAccent, 0.8f, 0.2f, CAccent * 0.5f), new Vector3(0.06f, 1.3f, 0.06f), true);
			if (_fresh) needleBar.transform.localPosition = new Vector3(0, -0.65f, -0.2f);

			// ---- পাল্লা ----
			_hangL = BuildHanger("Left Pan", brass);
			// Each hanger is positioned later by PoseBalance; only its children get fixed local
			// offsets.
			_hangR = BuildHanger("Right Pan", brass);

			// ---- পরমাণু ----
			_atomBall = Node("Atom", _hangL, true).transform;
			// The body is created at unit scale; SetBalAtom rescales it for each chosen atom.
			_atomBody = Ball(_atomBall, "Body", 0.5f, () => _pMat, true);
			if (_fresh) _atomBody.transform.localScale = Vector3.one;
			Glow(_atomBall, Hex("ff7a8a", 0.4f), 2.4f, "Glow", true);
			_atomSym = Label(_atomBall, "Al", Color.white, 5f, "Symbol", true);
			if (_fresh) _atomSym.transform.localPosition = new Vector3(0, 0, -0.75f);

			// ---- বাটখারা ----
			Transform weights = Node("Weights", _hangR, true).transform;
			Material unit = Lit("weight_unit", Hex("ff922b"), 0.8f, 0.55f, Hex("3a1800"));
			// Creates all MaxWeights blocks up front and hides them. AddWeights only toggles and
			// moves them, and _wDrop keeps one drop offset per block at the same index as
			// _wBlocks.
			for (int k = 0; k < MaxWeights; k++)
			{
				MeshRenderer w = MeshObj(weights, "Unit " + (k + 1).ToString("00"), BoxMesh, unit, Vector3.one * 0.32f, true);
				w.gameObject.SetActive(false);
				_wBlocks.Add(w.transform);
				_wDrop.Add(0f);
			}
			_labL = Label(_balRoot, "", Hex("c9d6ff"), 4f, "Left Caption", true);
			_labR = Label(_balRoot, "", Hex("c9d6ff"), 4f, "Right Caption", true);
		}

		/// <summary>
		/// Builds one pan hanger under the balance root. The pan hangs 2.3 below the hanger origin,
		/// which PoseBalance places at a beam end.
		/// </summary>
		Transform BuildHanger(string objName, Material brass)
		{
			Transform hanger = Node(objName, _balRoot, true).transform;
			MeshRenderer pan = MeshObj(hanger, "Pan", PanMesh, brass, new Vector3(2.4f, 1.4f, 2.4f), true);
			if (_fresh) pan.transform.localPosition = new Vector3(0, -2.3f, 0);
			for (int s = 0; s < 3; s++)
			{
				LineRenderer str = Line(hanger, "String " + (s + 1), new Color(0.85f, 0.88f, 0.95f, 0.75f), 0.025f, true);
				str.positionCount = 2;
				// Three strings at 90°, 210° and 330° run from the hanger origin to points on a
				// 1.14 radius ring 2.03 below, spaced evenly around the pan rim.
				float a = (90f + s * 120f) * Mathf.Deg2Rad;
				str.SetPosition(0, Vector3.zero);
				str.SetPosition(1, new Vector3(Mathf.Cos(a) * 1.14f, -2.03f, Mathf.Sin(a) * 1.14f));
				_strings.Add(str);
			}
			return hanger;
		}

		static Vector3 WeightSlot(int k)
		{
			// Stacks weights 15 to a layer in a 5 × 3 grid with 0.35 spacing, centred on the pan;
			// each layer rises by NR. For example, k = 17 gives layer 1, d = 2, c = 2, r = 0,
			// which is the position (0, −2.06 + NR, −0.35).
			int layer = k / 15, d = k % 15;
			int c = d % 5, r = d / 5;
			return new Vector3((c - 2f) * 0.35f, -2.06f + layer * NR, (r - 1f) * 0.35f);
		}

		// ================================================================== Balance logic

		double Ratio => IsotopeContent.BalanceAtoms[_bi].mass / 1.66e-24;

		/// <summary>
		/// Selects atom i (clamped to the table range) and starts a fresh attempt. It clears the
		/// weights, the guess and the balanced flag, hides the hint and every block, and sizes the
		/// atom by its mass ratio.
		/// </summary>
		void SetBalAtom(int i)
		{
			_bi = Mathf.Clamp(i, 0, IsotopeContent.BalanceAtoms.Length - 1);
			_wts = 0; _guess = 0; _guessed = false; _balanced = false;
			if (_gHint) _gHint.gameObject.SetActive(false);
			for (int k = 0; k < _wBlocks.Count; k++)
				if (_wBlocks[k]) _wBlocks[k].gameObject.SetActive(false);
			var A = IsotopeContent.BalanceAtoms[_bi];
			// Radius grows with the square root of the ratio and is capped at 0.78. For a ratio of
			// 27, 0.28 + 5.196 × 0.085 ≈ 0.72.
			float r = Mathf.Min(0.78f, 0.28f + Mathf.Sqrt((float)Ratio) * 0.085f);
			if (_atomBody) _atomBody.transform.localScale = Vector3.one * (r * 2);
			// Raising the atom by its radius above −2.1 keeps its bottom on the pan whatever its
			// size.
			if (_atomBall) _atomBall.localPosition = new Vector3(0, -2.1f + r, 0);
			if (_atomSym)  _atomSym.transform.localPosition = new Vector3(0, 0, -r - 0.05f);
			SetLabel(_atomSym, A.sym, Color.white);
			RenderBalance();
		}

		void AddWeights(int d)
		{
			// Weights are locked until a guess is submitted or skipped. A d of 0 removes every
			// weight; other values are added and the total is clamped to 0…MaxWeights.
			if (!_guessed) return;
			int oldWts = _wts;
			_wts = d == 0 ? 0 : Mathf.Clamp(_wts + d, 0, MaxWeights);
			for (int k = 0; k < _wBlocks.Count; k++)
			{
				bool shouldBe = k < _wts;
				GameObject go = _wBlocks[k].gameObject;
				if (shouldBe && !go.activeSelf)
				{
					go.SetActive(true);
					// A newly shown block starts above its slot and falls in UpdateBalance. Blocks
					// later in the same batch start 0.25 higher each, so they land one after
					// another. Going from 3 to 8 weights, blocks 3…7 start at 2.4, 2.65 … 3.4.
					// Outside play mode they appear in place.
					_wDrop[k] = Application.isPlaying ? 2.4f + (k - oldWts) * 0.25f : 0f;
					_wBlocks[k].localPosition = WeightSlot(k) + Vector3.up * _wDrop[k];
				}
				else if (!shouldBe && go.activeSelf) go.SetActive(false);
			}
			RenderBalance();
		}

		/// <summary>
		/// The guess stays within 0…MaxWeights and is frozen once submitted.
		/// </summary>
		void GuessStep(int d) { if (_guessed) return; _guess = Mathf.Clamp(_guess + d, 0, MaxWeights); if (_gStep != null) SetText(_gStep.value, IsotopeContent.Bn(_guess)); }
		void GuessSubmit() { if (_guessed) return; _guessed = true; RenderBalance(); SetText(_balMsg, "আপনার অনুমান " + IsotopeContent.Bn(_guess) + "টি। এবার বাটখারা দিয়ে মিলিয়ে দেখুন।"); }
		/// <summary>
		/// Skipping stores −1 as the guess. RenderBalance shows it as "–" and leaves out the guess
		/// comparison when the balance settles.
		/// </summary>
		void BalSkip() { if (_guessed) return; _guess = -1; _guessed = true; RenderBalance(); }
		void GuessHint()
		{
			var A = IsotopeContent.BalanceAtoms[_bi];
			if (!_gHint) return;
			_gHint.gameObject.SetActive(true);
			// The hint text depends on the mass exponent: masses below 1e-23 share the −24
			// exponent with the unit weight; others need 10⁻²³ rewritten as 10 × 10⁻²⁴.
			SetText(_gHint, "পরমাণুর ভরকে একটি বাটখারার ভর দিয়ে ভাগ করুন: " + IsotopeContent.Sci(A.mass, 3) + " ÷ 1.66 × 10⁻²⁴। প্রথমে 10-এর ঘাত মেলান: " + (A.mass < 1e-23 ? "দুটোরই ঘাত −24" : "10⁻²³ = 10 × 10⁻²⁴") + "।");
		}
		/// <summary>
		/// Recomputes everything that depends on the current atom, weight count and guess state,
		/// then poses the balance. Every state-changing handler calls it last.
		/// </summary>
		void RenderBalance()
		{
			var A = IsotopeContent.BalanceAtoms[_bi];
			double ratio = Ratio;
			int whole = (int)System.Math.Round(ratio);
			for (int i = 0; i < _balPills.Count; i++) SetPillOn(_balPills[i], i == _bi);

			// ---- ভারসাম্য ----
			double gap = _wts - ratio;
			// The pans count as level when the weight count is within 0.5 of the ratio, which is
			// when it equals the rounded value "whole". Otherwise the target tilt is 2.2° per unit
			// of difference, capped at ±16°. For a ratio of 27 with 20 weights, gap = −7 gives
			// −15.4°, with the left pan down.
			bool equal = System.Math.Abs(gap) < 0.5;
			_tAng = equal ? 0f : Mathf.Clamp((float)gap * 2.2f, -16f, 16f);

			// ---- আটকে দেওয়া হয়েছে কন্ট্রোল ----
			foreach (var pl in _wPills) SetPillDisabled(pl, !_guessed);
			// The first weight button (− 1) is also disabled while no weights are on the pan, so
			// it depends on _wPills keeping the order set in BuildBalanceControls.
			if (_wPills.Count > 0) SetPillDisabled(_wPills[0], !_guessed || _wts <= 0);
			SetPillDisabled(_gSubmit, _guessed);
			SetPillDisabled(_g5m, _guessed);
			SetPillDisabled(_g5p, _guessed);
			if (_gStep != null)
			{
				SetPillDisabled(_gStep.minus, _guessed);
				SetPillDisabled(_gStep.plus, _guessed);
				SetText(_gStep.value, _guess < 0 ? "–" : IsotopeContent.Bn(_guess));
			}
			if (_gSkip != null) _gSkip.button.gameObject.SetActive(!_guessed);
			if (_predictCard) Get<CanvasGroup>(_predictCard).alpha = _guessed ? 0.6f : 1f;
			if (_calcRow) _calcRow.SetActive(_guessed);

			// ---- হিসাবের তথ্য + গাণিতিক সমীকরণ ----
			SetText(_calcLeft, A.sym + ":");
			SetText(_calcTop, IsotopeContent.Sci(A.mass, 3) + " g");
			SetText(_calcBottom, "1.66 × 10⁻²⁴ g");
			SetText(_calcRight, "= <b>" + IsotopeContent.Num(ratio, 2) + "</b> ≈ " + whole.ToString());
			SetText(_mAtom, IsotopeContent.Sci(A.mass, 3) + " g");
			SetText(_mW, IsotopeContent.Bn(_wts) + "টি");
			// A negative gap means the atom outweighs the weights, so the left side is reported as
			// heavier.
			SetText(_mState, !_guessed ? "আগে অনুমান" : equal ? "ভারসাম্য" : gap < 0 ? "বাঁ দিক ভারী" : "ডান দিক ভারী");
			if (_mState) _mState.color = equal && _guessed ? CGood : CYellow;
			SetLabel(_labL, "১টি " + A.sym + " পরমাণু", Hex("c9d6ff"));
			SetLabel(_labR, IsotopeContent.Bn(_wts) + "টি একক", Hex("c9d6ff"));

			if (!_guessed)
				SetText(_balMsg, "আগে অনুমান করুন, তারপর বাটখারা দিয়ে মিলিয়ে দেখুন। " + A.sym + "-এর একটি পরমাণুর ভর " + IsotopeContent.Sci(A.mass, 3) + " গ্রাম, আর ১টি বাটখারা 1.66 × 10⁻²⁴ গ্রাম।");
			else if (equal)
			{
				string msg = "<b>ভারসাম্য!</b> ১টি " + A.name + " পরমাণু = " + IsotopeContent.Bn(_wts) + "টি একক। তাই " + A.sym + "-এর আপেক্ষিক পারমাণবিক ভর ≈ <b>" + IsotopeContent.Bn(whole) + "</b>।";
				if (_guess >= 0)
					msg += _guess == whole ? " <color=#5FD394><b>আপনার অনুমান (" + IsotopeContent.Bn(_guess) + ") একদম ঠিক!</b></color>" : " আপনি অনুমান করেছিলেন " + IsotopeContent.Bn(_guess) + ", আসলে " + IsotopeContent.Bn(whole) + "।";
				SetText(_balMsg, msg);
				// _balanced still holds the previous result here, so the flash shows only when the
				// balance first becomes level, not on every later re-render. It is updated after
				// this check.
				if (!_balanced && Application.isPlaying) ShowFlash("ভারসাম্য!", "আপেক্ষিক পারমাণবিক ভর ≈ " + IsotopeContent.Bn(whole), 2.6f);
			}
			else SetText(_balMsg, gap < 0
				? "বাঁ দিক ভারী। আরও একক বাটখারা দিন (এখন " + IsotopeContent.Bn(_wts) + "টি)।"
				: "ডান দিক ভারী। বাটখারা বেশি হয়ে গেছে (" + IsotopeContent.Bn(_wts) + "টি), কিছু নামান।");
			_balanced = equal && _guessed;
			if (_tab == 1) UpdateBadge();

			// Outside play mode no frame update runs, so the beam jumps straight to the target
			// angle.
			if (!Application.isPlaying) _ang = _tAng;
			PoseBalance();
		}

		/// <summary>
		/// Applies the current angle _ang. The beam rotates by −_ang about Z, and each hanger is
		/// moved to the matching beam end so the pans stay hanging straight down rather than
		/// turning with the beam.
		/// </summary>
		void PoseBalance()
		{
			if (!_beam) return;
			_beam.localRotation = Quaternion.Euler(0, 0, -_ang);
			float th = -_ang * Mathf.Deg2Rad;
			// With θ = −_ang, dir points from the pivot to the right end. A negative _ang lifts
			// the right end and lowers the left, matching "left heavier".
			Vector3 dir = new Vector3(Mathf.Cos(th), Mathf.Sin(th), 0) * BeamHalf;
			Vector3 piv = new Vector3(0, PivotY, 0);
			if (_hangL) _hangL.localPosition = piv - dir;
			if (_hangR) _hangR.localPosition = piv + dir;
			if (_labL && _hangL) _labL.transform.localPosition = _hangL.localPosition + new Vector3(0, -2.85f, 0);
			if (_labR && _hangR) _labR.transform.localPosition = _hangR.localPosition + new Vector3(0, -2.85f, 0);
			if (_pivotR) Tint(_pivotR, _balanced ? CGood : CAccent, (_balanced ? CGood : CAccent) * 0.45f);
		}

		void UpdateBalance(float dt, float raw)
		{
			// Moves a share 1 − e^(−7·raw) of the remaining angle each frame, so the motion slows
			// without overshooting. At raw = 1/60 that is about 11% of the gap.
			if (Mathf.Abs(_ang - _tAng) > 0.01f) _ang += (_tAng - _ang) * (1 - Mathf.Exp(-raw * 7)); // নরম, না বাউন্সের ব্যাঁকুনি
			PoseBalance();
			for (int k = 0; k < _wBlocks.Count; k++)
			{
				if (_wDrop[k] <= 0f || !_wBlocks[k].gameObject.activeSelf) continue;
				// Blocks fall 9 units per second of raw time until their drop offset reaches zero.
				_wDrop[k] = Mathf.Max(0f, _wDrop[k] - raw * 9f);
				_wBlocks[k].localPosition = WeightSlot(k) + Vector3.up * _wDrop[k];
			}
			// The atom spins 25° per second of dt about its own Y axis.
			if (_atomBall) _atomBall.Rotate(0, dt * 25f, 0, Space.Self);
		}

		/// <summary>
		/// Selects atom 5, clamped to the table range, and then snaps _ang to the new target, so
		/// the beam starts at its resting tilt instead of easing into it.
		/// </summary>
		void ResetBalance()
		{
			_ang = 0;
			SetBalAtom(5);
			_ang = _tAng;
		}

		// ================================================================== Balance controls
		void BuildBalanceControls(Transform content)
		{
			var stack = VBox(content, 10f, "Balance Panel");
			Section(stack, "পরমাণু বেছে নিন");
			_balPills.Clear();
			// Adds one button per balance atom. _balPills keeps them in table order, so
			// RenderBalance can light the button whose index equals _bi.
			var atPills = PillFlow(stack, "Atom Buttons", IsotopeContent.BalanceAtoms.Length, 1, 16f,
				SetBalAtom);
			for (int i = 0; i < atPills.Count; i++)
			{
				SetPillText(atPills[i], IsotopeContent.BalanceAtoms[i].sym + " · " + IsotopeContent.BalanceAtoms[i].name);
				_balPills.Add(atPills[i]);
			}

			// ---- ধাপ ১ · আগে অনুমান (.card.accent + step controls) ----
			var pred = Card(stack, "Predict Card", CPanelCard, 12f, new RectOffset(14, 14, 12, 14), 9f);
			_predictCard = pred.gameObject;
			SectionHeader(pred, "আগে অনুমান করুন", "ধাপ ১");
			InfoText(pred, "এই পরমাণুর সমান হতে কয়টা বাটখারা লাগবে?", 17f, CInk, "Question");
			_gStep = MakeStepper(pred, "আপনার অনুমান", () => GuessStep(-1), () => GuessStep(1));
			RectTransform qr = ModeRow(pred);
			_g5m = MakePill(qr, "− ৫", 1, () => GuessStep(-5), 17f);
			_g5p = MakePill(qr, "+ ৫", 1, () => GuessStep(5), 17f);
			_gSubmit = MakePill(pred, "অনুমান জমা দিন", 0, GuessSubmit, 18f);
			SetPillOn(_gSubmit, true);
			RectTransform hr = ModeRow(pred);
			_gHintBtn = MakePill(hr, "হিসাবের ইঙ্গিত", 1, GuessHint, 16f);
			_gSkip = MakePill(hr, "অনুমান ছাড়াই মাপুন", 1, BalSkip, 16f);
			_gHint = InfoText(pred, "", 16f, CMuted, "Hint");

			// ---- ধাপ ২ · বাটখারা দিন ----
			Section(stack, "বাটখারা দিন · ধাপ ২");
			// _wPills is built in the order −1, +1, +5, remove all. RenderBalance treats index 0
			// as the −1 button.
			_wPills.Clear();
			RectTransform wr = ModeRow(stack);
			_wPills.Add(MakePill(wr, "− ১ একক", 1, () => AddWeights(-1), 17f));
			var plus1 = MakePill(wr, "+ ১ একক", 1, () => AddWeights(+1), 17f);
			_wPills.Add(plus1);
			RectTransform wr2 = ModeRow(stack);
			_wPills.Add(MakePill(wr2, "+ ৫ একক", 1, () => AddWeights(+5), 17f));
			_wPills.Add(MakePill(wr2, "সব নামান", 1, () => AddWeights(0), 17f));
			SetPillOn(plus1, true);
			Pause(stack);

			// ---- মাপের তথ্য (.balcalc) ----
			RectTransform calc = InfoCard(stack, "মাপের হিসাব");
			// _mAtom, _mW and _mState are left empty here and filled by RenderBalance.
			_mAtom = InfoRow(calc, CProton, "১টি পরমাণুর ভর", "", Hex("ff8a9a"));
			InfoRow(calc, CIsoB, "১টি বাটখারা", "1.66 × 10⁻²⁴ g", Hex("ffc078"));
			_mW = InfoRow(calc, CIsoB, "দেওয়া বাটখারা", "", Hex("ffc078"));
			Rule(calc, new Color(1, 1, 1, 0.08f), 1f);
			_mState = InfoRow(calc, Color.clear, "<b>অবস্থা</b>", "", CYellow);

			// Registers this panel in slot 1 of _ctrlRoots, alongside _panes[1] set in
			// BuildBalanceInfo.
			_ctrlRoots[1] = stack.gameObject;
		}

		void BuildBalanceInfo(Transform content)
		{
			var stack = VBox(content, 12f, "Balance Info");
			InfoHeader(stack, "Relative Atomic Mass", "দাঁড়িপাল্লা", "পরমাণুকে দাঁড়িপাল্লায় মাপুন");

			// _balMsg receives the step-by-step status messages written by RenderBalance and
			// GuessSubmit.
			NoteCard(stack, out _balMsg);

			// ---- এত ছোট ভর কেন? + পিৎজার রূপক (.card > .intro > .emoji) ----
			RectTransform block = InfoBlock(stack, "Small Mass Card");
			SectionHeader(block, "এত ছোট ভর নিয়ে সমস্যা", "");
			InfoText(block, "ফ্লোরিনের একটি পরমাণুর ভর 3.16 × 10⁻²³ গ্রাম, অ্যালুমিনিয়ামের 4.482 × 10⁻²³ গ্রাম। এত ছোট সংখ্যা নিয়ে কাজ করা কঠিন। তাই একটা ছোট মাপকাঠি বা \"বাটখারা\" ঠিক করা হয়েছে।", 18f, CInk, "Body");
			RectTransform pizzaRow = HBox(block, 12f, TextAnchor.MiddleLeft, "Pizza Row");
			RectTransform pizza = UiRect("Pizza", pizzaRow, true);
			var pizzaImg = Get<Image>(pizza.gameObject);
			// Size and sprite setup runs only for fresh objects; the ¹²C label below is laid over
			// the icon.
			if (_fresh)
			{
				var emojiLe = Get<LayoutElement>(pizza.gameObject);
				emojiLe.minWidth = emojiLe.preferredWidth = emojiLe.minHeight = emojiLe.preferredHeight = 104f;
				emojiLe.flexibleWidth = 0f;
				pizzaImg.sprite = IconSprite(6); pizzaImg.preserveAspect = true; pizzaImg.raycastTarget = false;
			}
			var pizzaLabel = Txt(pizza, "¹²C", 20f, Color.white, FontStyles.Bold, TextAlignmentOptions.Center, "Label");
			if (_fresh)
			{
				Stretch(pizzaLabel.rectTransform, 0f, 0f, 0f, 0f);
				pizzaLabel.textWrappingMode = TextWrappingModes.NoWrap;
			}
			var pizzaTxt = InfoText(pizzaRow, "একটি <b>কার্বন-12</b> পরমাণুর ভরকে পিৎজার মতো ১২ ভাগ করুন। এক টুকরার ভর 1.66 × 10⁻²⁴ গ্রাম। এটাই <b>১ একক</b>, ডানের পাল্লার প্রতিটি বাটখারা।", 17f, CInk, "Text");
			if (_fresh) Flex(pizzaTxt.gameObject, 1f);

			// ---- সূত্র (.formula) ----
			RectTransform formulaCard = InfoBlock(stack, "Formula Card");
			SectionHeader(formulaCard, "সূত্র", "");
			InfoText(formulaCard, "আপেক্ষিক পারমাণবিক ভর =", 18f, CInk, "Left");
			Fraction(formulaCard, "Formula", out var fTop1, out var fBot1);
			SetText(fTop1, "মৌলের একটি পরমাণুর ভর");
			SetText(fBot1, "কার্বন-12-এর ভরের 1/12 অংশ");
			RectTransform calcRow = HBox(formulaCard, 8f, TextAnchor.MiddleLeft, "Calculation");
			// The calculation row is hidden until a guess is made (see RenderBalance), and its
			// four texts are filled there with the chosen atom's numbers.
			_calcRow = calcRow.gameObject;
			_calcLeft = Txt(calcRow, "", 19f, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Symbol");
			if (_fresh) _calcLeft.textWrappingMode = TextWrappingModes.NoWrap;
			Fraction(calcRow, "Fraction", out _calcTop, out _calcBottom);
			_calcRight = Txt(calcRow, "", 19f, CInk, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Result");
			if (_fresh) _calcRight.textWrappingMode = TextWrappingModes.NoWrap;
			InfoText(formulaCard, "ওপরে-নিচে দুটোই গ্রাম, তাই গ্রাম কেটে যায়। এজন্য আপেক্ষিক পারমাণবিক ভরের কোনো একক নেই।", 16f, CMuted, "Note");

			// ---- ৩টি ছোট যুক্তি (.point) ----
			PointCards(stack, IsotopeContent.MassPoints);
			// ---- ৩টি উদাহরণ (.ex) ----
			ExampleCards(stack, IsotopeContent.MassExamples);
			_panes[1] = stack.gameObject;
		}

		/// <summary>Fraction layout: top text, rule, bottom text.</summary>
		void Fraction(Transform parent, string objName, out TextMeshProUGUI top, out TextMeshProUGUI bottom)
		{
			// Builds a centred column of top text, a rule and bottom text, and returns the two
			// texts through out parameters for later SetText calls.
			RectTransform col = VBox(parent, 3f, objName);
			if (_fresh) col.GetComponent<VerticalLayoutGroup>().childAlignment = TextAnchor.MiddleCenter;
			top = Txt(col, "", 17f, CInk, FontStyles.Normal, TextAlignmentOptions.Center, "Top");
			Rule(col, Fade(CInk, 0.8f), 1.5f);
			bottom = Txt(col, "", 17f, CInk, FontStyles.Normal, TextAlignmentOptions.Center, "Bottom");
			if (!_fresh) return;
			top.lineSpacing = 0f;
			bottom.lineSpacing = 0f;
		}

		// ================================================================== Guides

		void GuideTick()
		{
			// The guide runs only in play mode with a UI root. It is created on first tick and
			// then reused.
			if (!Application.isPlaying || _uiRoot == null) return;
			if (_guide == null)
				_guide = new Ch3Guide("Isotope", Part, _uiRoot, _mid, banglaFont, P,
					canvasSortingOrder, GuideSteps());
			_guide.Tick();
		}

		void DropGuide()
		{
			// Disposes and clears the guide, so the next GuideTick in play mode builds a new one.
			_guide?.Dispose();
			_guide = null;
		}
	}
}
