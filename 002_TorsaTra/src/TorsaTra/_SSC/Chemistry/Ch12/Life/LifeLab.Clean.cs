/*
 * Runs a three-phase cleaning demonstration and keeps the shared effect pools and nucleus and
 * spline helpers this class animates with. _clPhase goes 0 (idle), 1 (added), 2 (rubbed). CleanAdd
 * and CleanRub each advance it one step and zero the _clT timer. CleanUI rebuilds pills, meters,
 * label and tip from _clPhase, _clA, _clW and ClFails, and UpdateClean reads the same fields each
 * frame to move the oil, molecules, scum and foam. Sparks and confetti are built once and hidden,
 * then reused: Spawn and Celebrate switch pieces on, and StepSparks and StepConfetti count their
 * life down and hide them again.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace TorsaTra._SSC.Chemistry.Ch12.Life
{
	public partial class LifeLab
	{
		// ---------- Clean containment ----------
		void BuildCleanInfo(Transform content)
		{
			// The pane built under this root is registered in _panes under the current Part at the
			// end of the method.
			var root = VBox(content, 12, "Clean Info");
			InfoHeader(root, "পরিষ্কারকরণ কৌশল", LifeContent.PartTags[3], "এক মাথা পানিতে, এক মাথা তেলে");

			var intro = InfoBlock(root, "Intro");
			InfoText(intro, "সাবান ও ডিটারজেন্টের অণু লম্বা কার্বন শিকলের। পানিতে এরা ঋণাত্মক আয়ন হয়, যার <b>চার্জযুক্ত মাথা পানি আকর্ষী (হাইড্রোফিলিক)</b> আর <b>লম্বা লেজ পানি বিকর্ষী (হাইড্রোফোবিক)</b>। লেজ তেলে ঢুকে যায়, মাথা পানির দিকে থাকে; ঘষলে তেলের কণা চার্জের বলয়ে ঢাকা পড়ে কাপড় থেকে উঠে আসে।", 18, CInk, "Body");

			Table(root, "Compare Table", "সাবান ও ডিটারজেন্টের পার্থক্য",
				new[] { "বিষয়", "সাবান", "ডিটারজেন্ট" },
				new[]
				{
					new[] { "রাসায়নিক পরিচয়", "ফ্যাটি এসিডের Na/K লবণ", "বেনজিন সালফোনিক এসিডের Na লবণ" },
					new[] { "খর পানিতে", "ভালো কাজ করে না", "ভালো কাজ করে" },
					new[] { "পরিষ্কারের ক্ষমতা", "কম", "বেশি" },
				}, 1);
			PointCards(root, LifeContent.CPoints);
			ExampleCards(root, LifeContent.CExamples);
			_panes[Part] = root.gameObject;
		}

		/// <summary>
		/// Unlike CleanRestart, this also clears the ask state and returns both the cleaner and the
		/// water selection to index 0.
		/// </summary>
		void ResetClean()
		{
			AskReset(_clAsk);
			_clA = 0;
			_clW = 0;
			CleanRestart();
		}

		void CleanRestart()
		{
			// Snapping every molecule's p back to home stops UpdateClean from easing it in from
			// wherever the last run left it.
			_clPhase = 0;
			_clT = 0;
			foreach (var m in _clMol) m.p = m.home;
			Note(_clMsg, "", 0);
			CleanUI();
		}

		void CleanAdd()
		{
			// Only valid from the idle phase. Done("c_add") records the step that CleanGuide
			// checks when it picks a hint.
			if (_clPhase != 0) return;
			Done("c_add");
			_clPhase = 1;
			_clT = 0;
			Note(_clMsg, ClFails
				? "খর পানির Ca<sup>2+</sup> ও Mg<sup>2+</sup> সাবানের সাথে মিশে ধূসর <b>গাদ</b> তৈরি করছে; সাবান নষ্ট হচ্ছে।"
				: "অণুগুলোর লেজ তেলের দিকে, মাথা পানির দিকে ঘুরে যাচ্ছে।", ClFails ? 2 : 0);
			CleanUI();
		}

		void CleanRub()
		{
			// Only valid right after adding. Phase 2 is terminal until CleanRestart. A successful
			// rub shows the flash with the chosen cleaner and water names and fires the confetti.
			if (_clPhase != 1) return;
			Done("c_rub");
			_clPhase = 2;
			_clT = 0;
			if (ClFails)
			{
				Note(_clMsg, "<b>দাগ উঠল না, ফেনাও কম!</b> খর পানিতে সাবান কাজ করে না। ডিটারজেন্ট বেছে আবার চেষ্টা করুন।", 2);
			}
			else
			{
				Note(_clMsg, "<b>তেলের দাগ উঠে গেল!</b> তেলের কণা চার্জযুক্ত মাথার বলয়ে ঢাকা পড়ে পানিতে ভেসে গেল; এই গুচ্ছকে মাইসেল বলে।", 1);
				ShowFlash("দাগ পরিষ্কার!", LifeContent.CCleaner[_clA] + " · " + LifeContent.CWater[_clW], 2.2f);
				Celebrate(new Vector3(0f, 0.3f, 0f));
			}
			CleanUI();
		}

		void CleanUI()
		{
			// Both loops assume exactly two pills per group, with the pill at the selected index
			// lit.
			if (_clAgent != null) for (int i = 0; i < 2; i++) SetPillOn(_clAgent[i], i == _clA);
			if (_clWater != null) for (int i = 0; i < 2; i++) SetPillOn(_clWater[i], i == _clW);
			SetPillDisabled(_clAdd, _clPhase != 0);
			SetPillDisabled(_clRub, _clPhase != 1);
			// Example: phase 1 on a failing mix gives 0.15, which lands in the middle label band
			// (above 0, not above 0.5). A working mix gives 0.9, the top band. Phase 0 gives 0.
			float sudsF = _clPhase == 0 ? 0 : (ClFails ? 0.15f : 0.9f);
			// The clean meter reaches 1 only after a successful rub and is 0 in every other state.
			float clean = _clPhase == 2 && !ClFails ? 1 : 0f;
			SetMeter(_clLather, sudsF, sudsF > 0.5f ? "প্রচুর" : sudsF > 0 ? "খুব কম" : "নেই");
			SetMeter(_clClean, clean, clean > 0.5f ? "পরিষ্কার" : "দাগ আছে");
			SetLabel(_clTitle, LifeContent.CCleaner[_clA] + " + " + LifeContent.CWater[_clW], CLabel);
			ShowTip(_clPhase == 0 ? "লাল মাথা পানি আকর্ষী, ধূসর লেজ তেল আকর্ষী।"
				: _clPhase == 1 ? "এবার ঘষুন; লেজগুলো তেলকে টেনে তুলবে।"
				: ClFails ? "খর পানিতে গাদ তৈরি হয়।" : "মাইসেল: তেলের কণা ঘিরে সাবানের বলয়।");
			UpdateBadge();
		}

		/// <summary>
		/// dt advances the shared _clT timer. raw only scales the per-frame easing of molecule
		/// positions.
		/// </summary>
		void UpdateClean(float dt, float raw)
		{
			float t = Time.time;
			_clT += dt;
			// Eases from 0 to 1 over 2.5 s after a successful rub. For example, _clT = 1.25 gives
			// Clamp01 0.5, and SmoothStep returns 0.5. It stays 0 before the rub and on any
			// failing mix.
			float engulf = _clPhase == 2 && !ClFails ? Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(_clT / 2.5f)) : 0f;
			// Oil
			Vector3 oilTarget = Vector3.Lerp(ClOilAt, new Vector3(0.4f, 0.55f, 0), engulf);
			// The oil moves toward (0.4, 0.55) and changes from a flat smear to a 0.7 ball as
			// engulf rises.
			if (_clOil)
			{
				_clOil.localPosition = oilTarget;
				_clOil.localScale = Vector3.Lerp(new Vector3(1.4f, 0.45f, 0.6f), Vector3.one * 0.7f, engulf);
			}

			// In phase 1 this ramps over 1.5 s, so _clT = 0.75 gives 0.5. In phase 2 the added 1
			// pins it at 1, keeping molecules on the oil. It is always 0 on a failing mix.
			float rub = _clPhase >= 1 && !ClFails ? Mathf.Clamp01(_clT / 1.5f + (_clPhase == 2 ? 1 : 0)) : 0;
			for (int i = 0; i < _clMol.Count; i++)
			{
				var m = _clMol[i];
				if (!m.t) continue;
				// On a failing mix, molecule i switches off once _clT passes 1 + 0.05i. Molecule 4
				// goes at 1.2 s, so they drop out one after another.
				bool on = !ClFails || _clPhase < 1 || _clT <= 1.0f + i * 0.05f;
				if (m.t.gameObject.activeSelf != on) m.t.gameObject.SetActive(on);
				if (!on) continue;
				// Slow tail swirl.
				Vector3 swirl = new Vector3(Wave(t, 0.7f, 0.15f, m.ph), Wave(t, 0.9f, 0.1f, m.ph * 2f), 0);
				Vector3 target;
				if (engulf > 0)
				{
					// While engulfing, molecules spread evenly around a full circle about the oil.
					float a = i * Mathf.PI * 2f / _clMol.Count;
					target = new Vector3(Mathf.Cos(a), Mathf.Sin(a), 0);
				}
				else
				{
					// Otherwise they fan across the upper half-circle from 0.15 to π − 0.15
					// radians.
					float a = Mathf.Lerp(0.15f, Mathf.PI - 0.15f, i / (float)(_clMol.Count - 1));
					target = new Vector3(Mathf.Cos(a), Mathf.Sin(a), 0);
				}
				// The ellipse radii shrink from wide and flat (0.95, 0.45) to round (0.62) as
				// engulf grows. The extra 0.25 along target pushes each molecule outward past the
				// ring.
				Vector3 r = Vector3.Lerp(new Vector3(0.95f, 0.45f, 0), new Vector3(0.62f, 0.62f, 0), engulf);
				Vector3 ellipse = new Vector3(target.x * r.x, target.y * r.y, 0) + target * 0.25f;
				Vector3 held = oilTarget + ellipse;
				// rub blends between the swirling home spot and the held spot. m.p then eases
				// toward dest, and Vector3.Lerp clamps raw*3 at 1, where it jumps straight there.
				Vector3 dest = Vector3.Lerp(m.home + swirl, held, rub);
				m.p = Vector3.Lerp(m.p, dest, raw * 3f);
				m.t.localPosition = m.p;
				// Align the molecule's long axis with where the tail points.
				Vector3 tailDir = rub > 0.1f ? target : Quaternion.Euler(0, 0, Wave(t, 1f, 40f, m.ph)) * Vector3.up;
				m.t.localRotation = Quaternion.FromToRotation(Vector3.up, tailDir);
			}

			// Scum on the water surface after a bad mix.
			for (int i = 0; i < _clScum.Count; i++)
			{
				var s = _clScum[i];
				if (!s) continue;
				// Scum piece i appears 1 + 0.08i s in. rise falls from 1.6 at 1 s to 0 at 3 s.
				// Example: i = 2 at _clT = 2 gives rise 0.8, x = −1.56, y = −1.2 + 0.8·0.74 =
				// −0.608, z = 0.
				bool on = ClFails && _clPhase >= 1 && _clT > 1.0f + i * 0.08f;
				s.gameObject.SetActive(on);
				if (on)
				{
					float rise = Mathf.Max(0f, 1.6f - (_clT - 1f) * 0.8f);
					s.localPosition = new Vector3(-2.4f + i * 0.42f, -1.2f + rise * (i * 0.37f % 1f), (i * 5 % 3 - 1) * 0.2f);
				}
			}

			if (_clFoam)
			{
				// The foam height only scales y: full on success, 0.2 on failure, hidden while
				// idle.
				float foam = _clPhase == 0 ? 0 : (ClFails ? 0.2f : 1f);
				_clFoam.gameObject.SetActive(foam > 0);
				_clFoam.localScale = new Vector3(1, foam, 1);
			}
			if (_clCloth) Tint(_clCloth.GetComponent<MeshRenderer>(), Hex("4263eb"), Color.black);
		}

		/// <summary>
		/// The outcome suffix is added only in phase 2.
		/// </summary>
		string CleanBadge() => LifeContent.CCleaner[_clA] + " · " + LifeContent.CWater[_clW]
			+ (_clPhase == 2 ? (ClFails ? " · দাগ রয়ে গেল" : " · পরিষ্কার") : "");

		void CleanGuide()
		{
			// Hints follow a fixed priority: add, rub, then point at the second water pill, then
			// the second agent pill while still failing. If AskGuide returns false, the hint is
			// "none". A repeat add uses "c_add2*" instead.
			if (_clPhase == 0) Hint(_gDone.Contains("c_add") ? "c_add2*" : "c_add", new[] { _clAdd });
			else if (_clPhase == 1) Hint("c_rub*", new[] { _clRub });
			else if (!_gDone.Contains("c_water")) Hint("c_water", new[] { _clWater[1] });
			else if (ClFails && !_gDone.Contains("c_agent")) Hint("c_agent", new[] { _clAgent[1] });
			else if (!AskGuide(_clAsk)) Hint("none", null);
		}

		// ======================================================== sparks
		UnityEngine.Material SparkMat => Unlit("spark_white", Color.white, true, GlowTex, true);

		void BuildSparks()
		{
			// SparkCount quads are created hidden and registered for billboarding. Spawn depends
			// on this list being non-empty.
			_sparkRoot = Node("Sparks", _view).transform;
			for (int i = 0; i < SparkCount; i++)
			{
				// The pool is fixed-size and reused.
				var go = Node("Spark", _sparkRoot);
				var f = Get<MeshFilter>(go);
				var r = Get<MeshRenderer>(go);
				f.sharedMesh = QuadMesh;
				r.sharedMaterial = SparkMat;
				r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
				r.receiveShadows = false;
				go.SetActive(false);
				_billboards.Add(go.transform);

				_sparks.Add(new Spark { t = go.transform, r = r });
			}
		}

		void Spawn(Vector3 local, Vector3 vel, Color c, float size, float life, float drag = 0.96f)
		{
			// Spawn does nothing in edit mode or before BuildSparks has run.
			if (_sparks.Count == 0 || !Application.isPlaying) return;
			var s = _sparks[_sparkNext];
			// This is a ring buffer. Once every spark is live, the oldest-assigned slot is
			// overwritten.
			_sparkNext = (_sparkNext + 1) % _sparks.Count;

			s.t.gameObject.SetActive(true);
			s.t.localPosition = local;
			s.t.localScale = Vector3.one * size;
			s.v = vel;
			s.c = c;
			s.size = size;
			// Life is floored at 0.05 s so StepSparks always has a positive max to divide by.
			s.life = s.max = Mathf.Max(0.05f, life);
			s.drag = drag;
			TintColor(s.r, new Color(c.r, c.g, c.b, Mathf.Clamp01(glowStrength)));
		}

		void Burst(Vector3 local, Color c, int n, float speed, float size, float life)
		{
			// Each spark gets 40–100% of speed and 60–100% of life. If n exceeds the pool, this
			// same burst recycles its own earlier sparks.
			for (int i = 0; i < n; i++)
			{
				Vector3 dir = UnityEngine.Random.onUnitSphere;
				float s = speed * UnityEngine.Random.Range(0.4f, 1f);
				Spawn(local, dir * s, c, size, life * UnityEngine.Random.Range(0.6f, 1f));
			}
		}

		void StepSparks(float dt)
		{
			if (dt <= 0f) return;
			foreach (var s in _sparks)
			{
				// Sparks with no life left stay hidden until Spawn reuses them.
				if (s.life <= 0f) continue;
				s.life -= dt;
				if (s.life <= 0f)
				{
					s.t.gameObject.SetActive(false);
					continue;
				}
				s.t.localPosition += s.v * dt;
				// Raising drag to dt·60 keeps the damping per 60 Hz frame independent of frame
				// rate. At dt = 1/30, 0.96 becomes 0.9216, the same as two 60 Hz steps.
				s.v *= Mathf.Pow(s.drag, dt * 60f);
				float f = s.life / s.max;
				// Size shrinks from full to 40% as life runs out, and alpha fades with f.
				s.t.localScale = Vector3.one * (s.size * (0.4f + 0.6f * f));
				TintColor(s.r, new Color(s.c.r, s.c.g, s.c.b, Mathf.Clamp01(f * glowStrength)));
			}
		}

		void ClearSparks()
		{
			foreach (var s in _sparks)
			{
				// Zero life makes StepSparks skip the spark until Spawn picks it again.
				s.life = 0f;
				if (s.t) s.t.gameObject.SetActive(false);
			}
		}

		// ======================================================== motes
		void BuildMotes(int count, Vector3 box, Vector3 center, Color tint)
		{
			var root = Node("Motes", _view).transform;
			// The fixed seed gives the same mote layout on every build.
			var rng = new System.Random(17);
			float R(float lo, float hi) { return lo + (float)rng.NextDouble() * (hi - lo); }

			for (int i = 0; i < count; i++)
			{
				var go = Node("Mote", root);
				Get<MeshFilter>(go).sharedMesh = QuadMesh;
				var r = Get<MeshRenderer>(go);
				r.sharedMaterial = SparkMat;
				r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
				_billboards.Add(go.transform);

				// Each mote's colour is lifted up to halfway toward white. Its starting alpha is
				// half of its own a.
				Color c = Color.Lerp(tint, Color.white, R(0f, 0.5f));
				var m = new Mote
				{
					t = go.transform,
					r = r,
					c = c,
					home = center + new Vector3(R(-box.x, box.x), R(-box.y, box.y), R(-box.z, box.z)),
					amp = new Vector3(R(0.2f, 0.6f), R(0.2f, 0.5f), R(0.2f, 0.6f)),
					ph = R(0f, 6.28f),
					sp = R(0.15f, 0.45f),
					size = R(0.04f, 0.12f),
					a = R(0.15f, 0.45f),
				};
				go.transform.localPosition = m.home;
				go.transform.localScale = Vector3.one * m.size;
				TintColor(r, new Color(c.r, c.g, c.b, m.a * 0.5f));
				_motes.Add(m);
			}
		}

		void StepMotes(float t)
		{
			foreach (var m in _motes)
			{
				if (!m.t) continue;
				// Position is computed from t each call rather than integrated, so nothing drifts.
				// The three axes use rates 1, 0.7 and 0.9.
				float a = t * m.sp + m.ph;
				m.t.localPosition = m.home + new Vector3(
					Mathf.Sin(a) * m.amp.x,
					Mathf.Sin(a * 0.7f + 1.3f) * m.amp.y,
					Mathf.Cos(a * 0.9f) * m.amp.z);
				// twinkle swings between 0.1 and 1.0.
				float twinkle = 0.55f + 0.45f * Mathf.Sin(a * 3.1f);
				TintColor(m.r, new Color(m.c.r, m.c.g, m.c.b, m.a * twinkle * glowStrength));
			}
		}

		// ======================================================== confetti
		UnityEngine.Material ConfettiPaper(bool foil)
		{
			// There are two keys, one per finish. Foil is smoother and metallic. Each property is
			// set only when the shader declares it, and _Cull 0 turns culling off so both faces of
			// a tumbling quad render.
			return this.Persist(foil ? "mat_confetti_foil" : "mat_confetti_paper", () =>
			{
				var m = LitBase();
				m.name = foil ? "ConfettiFoil" : "ConfettiPaper";
				SetColor(m, Color.white);
				if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", foil ? 0.85f : 0.35f);
				if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", foil ? 0.75f : 0f);
				if (m.HasProperty("_Cull")) m.SetFloat("_Cull", 0f);
				m.doubleSidedGI = true;
				return m;
			});
		}

		void BuildConfetti()
		{
			_confettiRoot = Node("Confetti FX", _view).transform;
			string[] hex = { "f783ac", "ffd43b", "8ce99a", "74c0fc", "ffffff", "b197fc" };
			// The 56 paper pieces cycle through six colours. Every fifth index is foil and takes
			// one of two colours by parity, so 0 and 10 share one and 5 takes the other.
			for (int i = 0; i < 56; i++)
			{
				Color c = Hex(hex[i % hex.Length]);
				bool foil = i % 5 == 0;
				if (foil) c = (i % 2 == 0) ? Hex("f2c94c") : Hex("e3e8ef");
				var r = MeshObj(_confettiRoot, "Paper", QuadMesh, ConfettiPaper(foil),
					Vector3.one, false);
				r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
				r.gameObject.SetActive(false);
				_confetti.Add(new Piece { t = r.transform, r = r, c = c });
			}

			// A few glints so the air reads as busy.
			for (int i = 0; i < 10; i++)
			{
				Color c = (i % 3 == 0) ? Hex("ffe9a8") : Color.white;
				var r = MeshObj(_confettiRoot, "Glint", QuadMesh, Halo(c), Vector3.one, false);
				r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
				r.gameObject.SetActive(false);
				_confetti.Add(new Piece { t = r.transform, r = r, c = c, spark = true });
			}
		}

		void Celebrate(Vector3 at)
		{
			if (!Application.isPlaying) return;

			// Extents are floored at 1 so a tiny stage still gets a visible burst.
			float halfW, halfH;
			ContentExtents(out halfW, out halfH);
			halfW = Mathf.Max(1f, halfW);
			halfH = Mathf.Max(1f, halfH);
			float size = Mathf.Max(halfW, halfH);

			// A flake falling vertically through a short stage crosses it in
			// a blink; scale the whole fall to the content's height instead.
			_cfGravity = halfH * 1.1f;
			// Example: halfH = 5 gives gravity 5.5 and a terminal speed of 2.1. Flutter amplitude
			// is 6% of halfW.
			_cfTerminal = halfH * 0.42f;
			_cfFlutter = halfW * 0.06f;

			// Every piece restarts from 82% of the way up, jittered within 4% of size, even if an
			// earlier burst is still in flight.
			Vector3 spawn = new Vector3(0f, halfH * 0.82f, 0f);
			foreach (var c in _confetti)
			{
				c.t.gameObject.SetActive(true);
				c.t.localPosition = spawn + UnityEngine.Random.insideUnitSphere * size * 0.04f;

				if (c.spark)
				{
					// Glints fly out in every direction and live only 0.4–0.7 s.
					c.v = UnityEngine.Random.onUnitSphere * (size * (0.25f + UnityEngine.Random.value * 0.35f));
					c.max = c.life = 0.4f + UnityEngine.Random.value * 0.3f;
					c.size = Vector3.one * (size * (0.07f + UnityEngine.Random.value * 0.05f));
					c.t.localScale = c.size;
					continue;
				}

				// Mostly sideways and up, with a little depth.
				c.v = new Vector3(
					UnityEngine.Random.Range(-1f, 1f) * halfW * 1.05f,
					UnityEngine.Random.Range(0.15f, 0.9f) * halfH * 0.9f,
					UnityEngine.Random.Range(-0.4f, 0.4f) * size * 0.2f);

				c.axis = UnityEngine.Random.onUnitSphere;
				c.spin = UnityEngine.Random.Range(240f, 620f) * (UnityEngine.Random.value < 0.5f ? -1f : 1f);
				c.phase = UnityEngine.Random.value * 6.283f;
				c.sway = 0.5f + UnityEngine.Random.value;

				// Long enough to finish the arc even from the highest point.
				c.max = c.life = 3.4f + UnityEngine.Random.value * 1.2f;
				// Paper width is 2.4–3.6% of size, and height is 50–70% of that width.
				float s = size * (0.024f + UnityEngine.Random.value * 0.012f);
				c.size = new Vector3(s, s * (0.5f + UnityEngine.Random.value * 0.2f), 1f);
				c.rot = UnityEngine.Random.rotation;
				c.t.localRotation = c.rot;
				c.t.localScale = c.size;
				Tint(c.r, c.c, c.c * 0.08f);
			}
		}

		void StepConfetti(float dt)
		{
			if (dt <= 0f) return;
			// Air drag so the burst opens and the paper flutters instead of
			// arriving at terminal speed in a straight line.
			float drag = Mathf.Exp(-dt * 1.3f);
			foreach (var c in _confetti)
			{
				if (c.life <= 0f) continue;
				c.life -= dt;

				if (c.spark)
				{
					c.t.localPosition += c.v * dt;
					c.v *= Mathf.Exp(-dt * 4f);
					float fs = Mathf.Clamp01(c.life / c.max);
					c.t.localScale = c.size * (0.3f + 0.7f * fs);
					TintColor(c.r, new Color(c.c.r, c.c.g, c.c.b, fs * fs * glowStrength));
					if (c.life <= 0f) c.t.gameObject.SetActive(false);
					continue;
				}

				// Gravity pulls down, terminal speed caps it, and the flutter is
				// strongest when it falls slowest: the real tumble of paper.
				c.v.y -= _cfGravity * dt;
				c.v.x *= drag;
				c.v.z *= drag;
				// Past terminal speed, v.y is eased back toward the limit rather than clamped,
				// which avoids a hard kink.
				if (c.v.y < -_cfTerminal) c.v.y = Mathf.Lerp(c.v.y, -_cfTerminal, 1f - Mathf.Exp(-dt * 5f));

				c.phase += dt * (2.6f + c.sway * 1.6f);
				Vector3 flutter = new Vector3(Mathf.Cos(c.phase), 0f, Mathf.Sin(c.phase * 0.8f)) *
					(c.sway * _cfFlutter);
				// Flutter weight is fall speed over terminal speed, clamped. A rising flake gets
				// none, and one at terminal speed gets full flutter.
				c.t.localPosition += (c.v + flutter * Mathf.Clamp01(-c.v.y / Mathf.Max(0.01f, _cfTerminal))) * dt;

				// Rotate the stored quaternion rather than adding Euler angles each
				// frame: increments land in a different Euler domain every step and
				// the hinge snaps; rotating a quaternion has one continuous path.
				c.rot = Quaternion.AngleAxis(c.spin * dt, c.axis) * c.rot;
				c.t.localRotation = c.rot;

				// Shrink away over the last moments.
				float f = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(c.life / 0.7f));
				// Over the last 0.7 s the paper shrinks along a smoothstep curve. At life 0.35 it
				// is half size.
				c.t.localScale = new Vector3(c.size.x * f, c.size.y * f, 1f);

				if (c.life <= 0f) c.t.gameObject.SetActive(false);
			}
		}

		void ClearConfetti()
		{
			foreach (var c in _confetti)
			{
				// Zeroing life stops StepConfetti until Celebrate relaunches the piece.
				c.life = 0f;
				if (c.t) c.t.gameObject.SetActive(false);
			}
		}

		// ---------- Nucleus --------------------------------------------------
		void NucleonMats()
		{
			// _pMat and _nMat must exist before MakeNucleus or ResetNucleus read them.
			_pMat = Lit("proton", CProton, 0.62f, 0.08f, Hex("5a0012") * 0.6f);
			_nMat = Lit("neutron", CNeutron, 0.58f, 0.1f, Hex("101420") * 0.6f);
		}

		// Nucleons are packed along a Fibonacci sphere. The ball grows as the
		// cube root of the count so a larger mass stays readable.
		static List<Vector3> Slots(int count, float r0)
		{
			// R grows with the cube root of the count. For count 8 and r0 0.2, R = 0.2·1.15·2 =
			// 0.46. The polar angles are even in cosine and th steps by the golden angle. The cube
			// root of the golden-ratio fraction spreads radii through the volume. One nucleon sits
			// at the centre, and zero gives an empty list.
			var pts = new List<Vector3>();
			float R = r0 * 1.15f * Mathf.Pow(Mathf.Max(count, 1), 1f / 3f);
			for (int i = 0; i < count; i++)
			{
				float polar = Mathf.Acos(1f - 2f * (i + 0.5f) / count);
				float th = Mathf.PI * (1 + Mathf.Sqrt(5)) * i;
				float rad = count == 1 ? 0f : R * Mathf.Pow(Mathf.Repeat((i + 0.5f) * (Mathf.Sqrt(5f) - 1f) * 0.5f, 1f), 1f / 3f);
				pts.Add(rad * new Vector3(Mathf.Sin(polar) * Mathf.Cos(th), Mathf.Cos(polar), Mathf.Sin(polar) * Mathf.Sin(th)));
			}
			return pts;
		}

		List<Nucleon> MakeNucleus(Transform parent, int protons, int count, float r)
		{
			var list = new List<Nucleon>();
			var slots = Slots(count, r);

			for (int i = 0; i < count; i++)
			{
				// Spread protons through the list rather than bunching them at one end.
				bool isP = Mathf.FloorToInt((i + 1) * (float)protons / count) >
						   Mathf.FloorToInt(i * (float)protons / count);

				// The name prefix is what ResetNucleus later reads to restore p. ph = 1.7i
				// staggers the jiggle phases.
				var mr = this.Ball(parent, (isP ? "Proton " : "Neutron ") + (i + 1).ToString("00"),
					r, () => isP ? _pMat : _nMat, true);
				mr.transform.localPosition = slots[i];
				list.Add(new Nucleon { r = mr, home = slots[i], p = isP, ph = i * 1.7f });
			}
			return list;
		}

		void ResetNucleus(List<Nucleon> list, float r)
		{
			foreach (var n in list)
			{
				if (!n.r) continue;
				// p is restored from the object name, undoing any change made to it during play.
				// Scale r·2 makes r the radius.
				n.p = n.r.name.StartsWith("Proton");
				n.gone = false;
				n.flash = 0f;
				n.r.gameObject.SetActive(true);
				n.r.sharedMaterial = n.p ? _pMat : _nMat;
				n.r.transform.localPosition = n.home;
				n.r.transform.localScale = Vector3.one * (r * 2f);
				Tint(n.r, n.p ? CProton : CNeutron, n.p ? Hex("5a0012") * 0.6f : Hex("101420") * 0.6f);
			}
		}

		// Cheap per-frame jiggle: nucleons sit on a lattice, not in a physics sim.
		void JiggleNucleus(List<Nucleon> list, float t, float amp, float dt)
		{
			foreach (var n in list)
			{
				// Each offset is absolute from home at rates 9, 11 and 7, so positions never
				// wander. Nucleons marked gone are left untouched.
				if (!n.r || n.gone) continue;
				n.r.transform.localPosition = n.home + new Vector3(
					Mathf.Sin(t * 9f + n.ph),
					Mathf.Cos(t * 11f + n.ph),
					Mathf.Sin(t * 7f + n.ph * 2f)) * amp;

				// A bright flash that fades out.
				if (n.flash > 0f)
				{
					// Flash decays 1.4 per second, so a flash of 1 fades out in about 0.71 s, with
					// emission blending back to the base colour.
					n.flash = Mathf.Max(0f, n.flash - dt * 1.4f);
					Color baseC = n.p ? CProton : CNeutron;
					Tint(n.r, baseC, Color.Lerp(
						n.p ? Hex("5a0012") * 0.6f : Hex("101420") * 0.6f,
						Hex("ff2b55") * 2.2f, n.flash));
				}
			}
		}

		// Catmull-Rom so the track runs through its points.
		static Vector3 Spline(IList<Vector3> p, float u, bool closed = false)
		{
			// u spans the whole track. A closed track wraps indices, and an open one clamps them,
			// repeating the end points. Example: four open points at u = 0.5 give segs 3, seg 1, t
			// 0.5, midway between p[1] and p[2]. At u = 1, seg is capped at 2 with t = 1,
			// returning p[3].
			int n = p.Count;
			Vector3 P(int k) { return closed ? p[(k % n + n) % n] : p[Mathf.Clamp(k, 0, n - 1)]; }

			if (n == 0) return Vector3.zero;
			if (n == 1) return p[0];
			int segs = closed ? n : n - 1;
			u = closed ? Mathf.Repeat(u, 1f) : Mathf.Clamp01(u);
			float f = u * segs;
			int seg = Mathf.Min(Mathf.FloorToInt(f), segs - 1);
			float t = f - seg;
			var a = P(seg - 1);
			var b = P(seg);
			var c = P(seg + 1);
			var d = P(seg + 2);
			float t2 = t * t;
			float t3 = t2 * t;
			return 0.5f * ((2 * b) + (-a + c) * t + (2 * a - 5 * b + 4 * c - d) * t2 + (-a + 3 * b - 3 * c + d) * t3);
		}
	}
}
