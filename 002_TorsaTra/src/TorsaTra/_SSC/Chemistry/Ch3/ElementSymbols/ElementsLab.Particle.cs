/*
 * Builds and animates a 3D atom model from proton, neutron and electron counts, and runs a fill-in
 * task on mass and atomic numbers. SetAtom is the hub: it clamps the counts, resizes the particle
 * pools, lays out the nucleus, rebuilds electron shells when needed and refreshes every label,
 * stepper, message and table row. UpdateParticle then moves the nucleons toward their targets and
 * orbits the electrons each frame. SetPMode switches between the atom builder and a
 * mass-comparison view. TaskStep, TaskCheck and TaskShow keep the answer cells in step with the
 * task data.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch3.ElementSymbols
{
	public partial class ElementsLab : MonoBehaviour
	{

		// ===== 3D રૂપરચના : નાભિ અને ઇલેક્ટ્રોન =====

		private void LayoutNucleus(bool snap)
		{
			// Slots is indexed by k, so it must return at least _pp + _pn positions.
			int total = _pp + _pn;
			var slots = Slots(total);
			// પ્રોટોન અને ન્યુટ્રોન એકસરખી રીતે ભેળવાય છે
			int up = 0, un = 0;
			for (int k = 0; k < total; k++)
			{
				// Spreads the protons evenly through the slots, with one proton each time
				// floor(k·p/total) steps up. For p=3, n=4 (total 7), protons land in slots 2, 4
				// and 6, and neutrons fill the rest.
				bool wantProton = Mathf.FloorToInt((k + 1) * (float)_pp / total) > Mathf.FloorToInt(k * (float)_pp / total);
				Nucleon b;
				// If the preferred pool is used up, the other branches take from whichever pool
				// still has members. Each pool must hold at least _pp or _pn entries.
				if (wantProton && up < _pp) { b = _protons[up++]; }
				else if (un < _pn) { b = _neutrons[un++]; }
				else { b = _protons[up++]; }
				b.target = slots[k];
				// A snap places the nucleon at once. Otherwise StepPool lerps it to target over
				// later frames.
				if (snap) { b.r.transform.localPosition = slots[k]; }
			}
			// મૌલનું પ્રતીક ક્લસ્ટરની ઉપર
			if (_atomSym)
			{
				// Lifts the symbol above the cluster by the cube root of the nucleon count. With 8
				// nucleons the height is 0.425·2 + 0.95 = 1.8.
				_atomSym.transform.localPosition = new Vector3(0f, 0.425f * Mathf.Pow(total, 1f / 3f) + 0.95f, 0f);
			}
		}

		private void BuildElectrons()
		{
			// Fills the shells as 2, 8 and then the rest. For 11 electrons the counts are 2, 8, 1;
			// for 5 they are 2, 3, 0.
			_eCnt[1] = Mathf.Min(_pe, 2);
			_eCnt[2] = Mathf.Min(Mathf.Max(_pe - 2, 0), 8);
			_eCnt[3] = Mathf.Max(_pe - 10, 0);
			int k = 0;
			for (int s = 1; s <= 3; s++)
			{
				// Hides a shell's ring while that shell holds no electrons.
				if (_rings[s]) { _rings[s].SetActive(_eCnt[s] > 0); }
				for (int j = 0; j < _eCnt[s]; j++)
				{
					// Flattens the shells into per-electron lookups: electron k sits in shell
					// _eShell[k] at slot _eIdx[k]. PlaceElectron reads these.
					_eShell[k] = s;
					_eIdx[k] = j;
					k++;
				}
			}
			for (int i = 0; i < _elec.Count; i++)
			{
				// Pooled electrons beyond _pe are deactivated rather than destroyed.
				bool on = i < _pe;
				var go = _elec[i].root.gameObject;
				if (go.activeSelf != on) { go.SetActive(on); }
				if (on)
				{
					PlaceElectron(i);
					var tr = go.GetComponent<TrailRenderer>();
					// Clears the trail after the jump, so it does not draw a streak from the
					// electron's old position.
					if (tr) { tr.Clear(); }
				}
			}
		}

		private void PlaceElectron(int i)
		{
			int s = _eShell[i];
			// Outer shells turn more slowly: the speed factor is 1.2 for shell 1 and 0.4 for shell
			// 3. The even spacing 2π·j/count spreads the electrons round the ring, and the +s
			// offset keeps the shells from lining up.
			float a = _eRot * (1.2f / s) + Mathf.PI * 2f * _eIdx[i] / Mathf.Max(1, _eCnt[s]) + s;
			// The orbit lies flat in the local XZ plane at radius ShellR[s].
			_elec[i].root.localPosition = new Vector3(ShellR[s] * Mathf.Cos(a), 0f, ShellR[s] * Mathf.Sin(a));
		}

		// ===== પરમાણુ : A = p + n =====
		private void SetAtom(int p, int n, int e, int why)
		{
			// why selects the cause, as the callers use it: 1 = proton step, 2 = neutron step, 3 =
			// electron step, 0 = table pick, -1 = reset.
			int oldP = _pp, oldE = _pe;
			_pp = Mathf.Clamp(p, 1, 11);
			_pn = Mathf.Clamp(n, 0, MaxN);
			_pe = Mathf.Clamp(e, 0, 11);
			// Stepper changes animate during play; table picks, resets and edit mode snap into
			// place.
			bool animate = Application.isPlaying && why > 0;
			Adjust(_protons, _pp, animate);
			Adjust(_neutrons, _pn, animate);
			LayoutNucleus(!animate);
			// Electrons are rebuilt only when their count changes or on a pick or reset. Proton
			// and neutron steps therefore leave the current orbits undisturbed.
			if (oldE != _pe || why <= 0) { BuildElectrons(); }
			int A = _pp + _pn;
			int chg = _pp - _pe;
			string el = ElementsContent.AEL[_pp];
			// 2D: પારમાણ્વિક સંકેત
			SetNotation(_aNota, _pp, A, el);
			SetText(_aName, ElementsContent.AEN[_pp]);
			SetText(_aSub, "প্রকৃতিতে এর সবচেয়ে সাধারণ ভরসংখ্যা " + ElementsContent.Bn(ElementsContent.Common[_pp]));
			// Panel
			if (_faZ != null) { SetText(_faZ.value, _pp.ToString()); }
			if (_faA != null) { SetText(_faA.value, _pp + " + " + _pn + " = " + A); }
			if (_faN != null) { SetText(_faN.value, A + " − " + _pp + " = " + _pn); }
			if (_faC != null) { SetText(_faC.value, chg > 0 ? "+" + chg : chg.ToString()); }
			if (_meterMark)
			{
				// Maps charge, clamped to ±5, onto a 0.05–0.95 anchor. A charge of +2 gives 0.5 +
				// 0.18 = 0.68.
				float dx = 0.5f + Mathf.Clamp(chg, -5, 5) * 0.09f;
				_meterMark.anchorMin = _meterMark.anchorMax = new Vector2(dx, 0.5f);
			}
			// steppers
			if (_spP != null)
			{
				SetText(_spP.value, ElementsContent.Bn(_pp));
				SetPillDisabled(_spP.minus, _pp <= 1);
				SetPillDisabled(_spP.plus, _pp >= 11);
			}
			if (_spN != null)
			{
				SetText(_spN.value, ElementsContent.Bn(_pn));
				SetPillDisabled(_spN.minus, _pn <= 0);
				SetPillDisabled(_spN.plus, _pn >= MaxN);
			}
			if (_spE != null)
			{
				SetText(_spE.value, ElementsContent.Bn(_pe));
				SetPillDisabled(_spE.minus, _pe <= 0);
				SetPillDisabled(_spE.plus, _pe >= 11);
			}
			// 3D badges
			SetText(_rp, ElementsContent.Bn(_pp) + "টি");
			SetText(_rn, ElementsContent.Bn(_pn) + "টি");
			SetText(_re, ElementsContent.Bn(_pe) + "টি");
			SetText(_ra, ElementsContent.Bn(A));
			SetLabel(_atomSym, el, Hex("ffd6e2"));
			// message
			string msg;
			// The proton message needs an actual change. A press that SetAtom clamped at 1 or 11
			// falls through to the charge messages.
			if (why == 1 && oldP != _pp)
			{
				msg = "প্রোটন " + ElementsContent.Bn(_pp) + "টি হতেই মৌল বদলে <b>" + ElementsContent.AEN[_pp] + "</b> হলো। প্রোটন সংখ্যাই পারমাণবিক সংখ্যা, মৌলের পরিচয়।";
				if (chg != 0) { msg += " এখন ইলেকট্রন মিলিয়ে চার্জ শূন্য করুন।"; }
				if (Application.isPlaying) { ShowFlash("মৌল বদলে গেল: " + ElementsContent.AEL[oldP] + " → " + ElementsContent.AEL[_pp], "Z = প্রোটন সংখ্যা"); }
			}
			else if (why == 2)
			{
				msg = "নিউট্রন বদলালে মৌল (" + ElementsContent.AEN[_pp] + ") একই থাকে, শুধু ভরসংখ্যা A বদলায়। A = p + n = " + ElementsContent.Bn(A) + "।";
			}
			else if (chg == 0)
			{
				msg = "প্রোটন " + ElementsContent.Bn(_pp) + "টি, ইলেকট্রনও " + ElementsContent.Bn(_pe) + "টি, তাই মোট চার্জ শূন্য। পরমাণু সবসময় এভাবে চার্জ নিরপেক্ষ থাকে।";
			}
			else
			{
				msg = "প্রোটন " + ElementsContent.Bn(_pp) + "টি কিন্তু ইলেকট্রন " + ElementsContent.Bn(_pe) + "টি, তাই মোট চার্জ " + (chg > 0 ? "+" : "−") + ElementsContent.Bn(Mathf.Abs(chg)) + "। চার্জ নিরপেক্ষ পরমাণুতে ইলেকট্রন = প্রোটন, ইলেকট্রন " + (chg > 0 ? "বাড়ান" : "কমান") + "।";
			}
			SetText(_amsg, msg);
			// Uses tone 0 while the atom is charged or just after a proton step, and tone 1
			// otherwise.
			ToneNote(_amsg, chg != 0 || why == 1 ? 0 : 1);
			// 305 table highlight
			foreach (var row in _t305)
			{
				var t = ElementsContent.Table305[row.key];
				// A row is highlighted only when both Z and N match and the atom is neutral.
				bool hi = t[0] == _pp && t[1] == _pn && _pe == _pp;
				if (row.bg) { row.bg.color = hi ? CAccentSoft : new Color(1f, 1f, 1f, 0.03f); }
				if (row.stroke) { row.stroke.color = hi ? CAccent : new Color(1f, 1f, 1f, 0.06f); }
			}
			if (_tab == 4) { UpdateBadge(); }
		}

		private void PickRow305(int i)
		{
			var t = ElementsContent.Table305[Mathf.Clamp(i, 0, ElementsContent.Table305.Length - 1)];
			// Table picks always show the builder view, and they build a neutral atom with
			// electrons equal to protons.
			if (_pMode != 0) { SetPMode(0); }
			SetAtom(t[0], t[1], t[0], 0);
		}

		// ===== કણોના 3D મોડેલ =====

		private void SetPMode(int m)
		{
			_pMode = Mathf.Clamp(m, 0, 1);
			// Pill order in _pModes must match the mode numbers: 0 is the builder and 1 is the
			// mass view.
			for (int i = 0; i < _pModes.Count; i++) { SetPillOn(_pModes[i], i == _pMode); }
			if (_atomG) { _atomG.gameObject.SetActive(_pMode == 0); }
			if (_massG) { _massG.gameObject.SetActive(_pMode == 1); }
			if (_builderCtrl) { _builderCtrl.SetActive(_pMode == 0); }
			if (_massCtrl) { _massCtrl.SetActive(_pMode == 1); }
			if (_pMode == 1 && Application.isPlaying)
			{
				ShowFlash("১টি প্রোটন ≈ ১৮৪০টি ইলেকট্রন", "তাই ইলেকট্রনের আপেক্ষিক ভর শূন্য ধরা হয়");
			}
			RefitSoon();
			if (_tab == 4) { UpdateBadge(); }
		}

		private string ParticleBadge()
		{
			if (_pMode != 1)
			{
				return ElementsContent.AEN[_pp] + " · p " + ElementsContent.Bn(_pp) + ", n " + ElementsContent.Bn(_pn) + ", e " + ElementsContent.Bn(_pe);
			}
			return "ভরের তুলনা · ১ প্রোটন ≈ ১৮৪০ ইলেকট্রন";
		}

		private void UpdateParticle(float dt, float raw)
		{
			if (_pMode == 1)
			{
				// In mass view only the comparison objects spin. The early return freezes the
				// nucleus and electrons.
				if (_eBlock) { _eBlock.Rotate(dt * 6f, dt * spinSpeed * 40f, 0f, Space.Self); }
				if (_bigP) { _bigP.Rotate(0f, dt * 25f, 0f, Space.Self); }
				return;
			}
			// Exponential smoothing that does not depend on frame rate. At dt = 0.02 each frame
			// covers about 9.5% of the remaining distance.
			float k = 1f - Mathf.Exp(-dt * 5f);
			StepPool(_protons, dt, k, CProton, true);
			StepPool(_neutrons, dt, k, CNeutron, false);
			if (_nucG) { _nucG.Rotate(0f, dt * 0.3f * Mathf.Rad2Deg, 0f, Space.Self); }
			_eRot += dt * 0.8f;
			for (int i = 0; i < _pe && i < _elec.Count; i++) { PlaceElectron(i); }
		}

		private void StepPool(List<Nucleon> pool, float dt, float k, Color c, bool proton)
		{
			foreach (var b in pool)
			{
				if (!b.r) { continue; }
				var tr = b.r.transform;
				if (b.dying)
				{
					// A dying nucleon drifts outward and shrinks until it is past radius 10 or
					// below scale 0.05, and is then deactivated.
					tr.localPosition *= (1f + dt * 3f);
					tr.localScale *= (1f - dt * 1.5f);
					if (tr.localPosition.magnitude > 10f || tr.localScale.x < 0.05f)
					{
						b.dying = false;
						b.r.gameObject.SetActive(false);
					}
				}
				else if (b.on)
				{
					tr.localPosition = Vector3.Lerp(tr.localPosition, b.target, k);
					if (b.flash > 0f)
					{
						// The flash fades at 0.8 per second. Protons also keep a slight extra glow
						// while it fades.
						b.flash = Mathf.Max(0f, b.flash - dt * 0.8f);
						Tint(b.r, c, c * (1.2f * b.flash + (proton ? 0.12f : 0f)));
					}
					else if (b.flash == 0f)
					{
						Tint(b.r, c, proton ? Hex("3a0010") * glowStrength : Color.black);
						b.flash = -1f;
					}
				}
			}
		}

		private void ResetParticle()
		{
			foreach (var b in _protons) { Hide(b); }
			foreach (var b in _neutrons) { Hide(b); }
			_pp = 1; _pn = 0; _pe = 1;
			SetPMode(0);
			// why = -1 snaps the layout and forces the electrons to rebuild.
			SetAtom(1, 0, 1, -1);
			// Setting flash to 0 makes StepPool apply the resting tint on the next frame.
			foreach (var b in _protons) { b.flash = 0f; }
			foreach (var b in _neutrons) { b.flash = 0f; }
			// tasks
			foreach (var c in _task)
			{
				c.v = 0;
				SetText(c.value, "০");
				ToneCell(c, 0);
			}
			SetText(_tmsg, "");
			if (_tmsg) { _tmsg.transform.parent.gameObject.SetActive(false); }
		}

		private static void Hide(Nucleon b)
		{
			b.on = false;
			b.dying = false;
			if (b.r) { b.r.gameObject.SetActive(false); }
		}

		// ===== પ્રવૃત્તિ : ☆ શોધો =====

		private int TaskAnswer(int item, int col)
		{
			var q = ElementsContent.Tasks[item];
			switch (col)
			{
				// Column 0 is the mass number, columns 1 and 2 are Z (protons and electrons), and
				// column 3 is the neutron count A − Z.
				case 0: return q.a;
				case 1:
				case 2: return q.z;
				default: return q.a - q.z;
			}
		}

		private void TaskStep(int cell, int d)
		{
			var c = _task[cell];
			// Values are kept between 0 and 30. Any edit clears the right or wrong colouring.
			c.v = Mathf.Clamp(c.v + d, 0, 30);
			SetText(c.value, ElementsContent.Bn(c.v));
			ToneCell(c, 0);
		}

		private void ToneCell(TaskCell c, int tone)
		{
			// Tone 2 marks a wrong cell, tone 1 a correct one, and 0 is neutral.
			if (c.bg) { c.bg.color = tone == 2 ? Hex("3a1c1c") : tone == 1 ? Hex("17301f") : CPanelCard; }
			if (c.stroke) { c.stroke.color = tone == 2 ? CBad : tone == 1 ? CGood : CRim; }
		}

		private void TaskCheck()
		{
			bool all = true;
			bool empty = false;
			for (int i = 0; i < _task.Count; i++)
			{
				var c = _task[i];
				// A zero counts as unfilled, not wrong, but it still blocks the all-correct
				// result.
				if (c.v == 0) { empty = true; all = false; ToneCell(c, 0); continue; }
				// The cells run four per task item. Cell 6, for example, is item 1, column 2
				// (electrons).
				bool ok = c.v == TaskAnswer(i / 4, i % 4);
				ToneCell(c, ok ? 1 : 2);
				if (!ok) { all = false; }
			}
			_tmsg.transform.parent.gameObject.SetActive(true);
			if (all)
			{
				SetText(_tmsg, "<b>সব ঠিক!</b> ওপরের সংখ্যা ভরসংখ্যা, নিচের সংখ্যা প্রোটন = ইলেকট্রন, আর নিউট্রন = A − Z। টেবিলের সারিতে চেপে 3D-তেও দেখুন: Li (৩, ৪) আর Be (৪, ৫)।");
				ToneNote(_tmsg, 1);
				Celebrate(new Vector3(0f, 1.5f, 0f));
			}
			else
			{
				SetText(_tmsg, empty ? "সবগুলো ঘর পূরণ করুন।" : "লাল ঘরগুলো আবার দেখুন। মনে রাখুন: ওপরে A, নিচে Z; প্রোটন = ইলেকট্রন = Z; নিউট্রন = A − Z।");
				ToneNote(_tmsg, 2);
			}
		}

		private void TaskShow()
		{
			for (int i = 0; i < _task.Count; i++)
			{
				var c = _task[i];
				// Fills in every correct answer and marks it green.
				c.v = TaskAnswer(i / 4, i % 4);
				SetText(c.value, ElementsContent.Bn(c.v));
				ToneCell(c, 1);
			}
			_tmsg.transform.parent.gameObject.SetActive(true);
			SetText(_tmsg, "⁷₃Li: A = 7, প্রোটন = 3, ইলেকট্রন = 3, নিউট্রন = 4 · ⁹₄Be: A = 9, প্রোটন = 4, ইলেকট্রন = 4, নিউট্রন = 5।");
			ToneNote(_tmsg, 0);
		}

		// ================= નિયંત્રણ બાર =================

		private void BuildParticleControls(Transform content)
		{
			var stack = VBox(content, 10f, "Particle Panel");
			Section(stack, "দেখার ধরন");
			var row = ModeRow(stack);
			_pModes.Clear();
			_pModes.Add(ModeCard(row, "পরমাণু বানান", 22, () => SetPMode(0)));
			_pModes.Add(ModeCard(row, "ভরের তুলনা", 23, () => SetPMode(1)));

			var build = VBox(stack, 10f, "Builder Controls");
			_builderCtrl = build.gameObject;
			Section(build, "কণা যোগ করুন বা সরান");
			// The steppers pass raw ±1 values, and SetAtom clamps any that go out of range. The
			// why codes 1, 2 and 3 choose the message that is shown.
			_spP = MakeStepper(build, "প্রোটন", () => SetAtom(_pp - 1, _pn, _pe, 1), () => SetAtom(_pp + 1, _pn, _pe, 1));
			_spN = MakeStepper(build, "নিউট্রন", () => SetAtom(_pp, _pn - 1, _pe, 2), () => SetAtom(_pp, _pn + 1, _pe, 2));
			_spE = MakeStepper(build, "ইলেকট্রন", () => SetAtom(_pp, _pn, _pe - 1, 3), () => SetAtom(_pp, _pn, _pe + 1, 3));
			var info = InfoCard(build, "পরমাণুর হিসাব");
			_rp = InfoRow(info, CProton, "প্রোটন (Z)", "", Hex("ff8a9a"));
			_rn = InfoRow(info, CNeutron, "নিউট্রন (A − Z)", "", Hex("d0d6e2"));
			_re = InfoRow(info, CElectron, "ইলেকট্রন", "", Hex("8cc8ff"));
			Rule(info, new Color(1f, 1f, 1f, 0.08f));
			_ra = InfoRow(info, Color.clear, "<b>ভরসংখ্যা A = p + n</b>", "", CAccent);

			var mass = VBox(stack, 10f, "Mass Controls");
			_massCtrl = mass.gameObject;
			var mn = InfoCard(mass, "ইলেকট্রনের ভর কেন শূন্য ধরা হয়?");
			InfoText(mn, "3D-তে ডানের প্রতিটি ছোট বিন্দু একটি ইলেকট্রন, মোট ১৮৪০টি। এতগুলো মিলে তবে একটি প্রোটনের সমান ভারী। তাই একটি ইলেকট্রনের আপেক্ষিক ভর শূন্য ধরা হয়।", 17f, CInk, "Body");

			Pause(stack);
			// Slot 4 of the control roots matches the _tab == 4 checks that refresh the badge.
			_ctrlRoots[4] = stack.gameObject;
		}
	}
}
