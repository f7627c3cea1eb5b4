/*
 * Builds and animates the lab view's decorative effects and supplies small shared helpers. The
 * effects are drifting billboard motes, a pooled confetti and glint burst, a jiggling ball
 * nucleus, and procedural tube and leaf meshes. UI helpers cover notes, meters, slider rows and
 * guide references. Build methods create objects under _view once and fill the _motes and
 * _confetti lists. StepMotes and StepConfetti then move those objects each frame. Celebrate
 * relaunches every pooled piece, StepConfetti deactivates each one as its life runs out, and
 * ClearConfetti stops them all. Many UI setup lines run only while _fresh is set, so otherwise the
 * existing layout values are kept.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;
using Random = UnityEngine.Random;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch2.Matter
{
    public partial class MatterLab : MonoBehaviour
	{
		// ======================================================================
		// GOLDEN MOTES
		// ======================================================================
		void BuildMotes(int count, Vector3 box, Vector3 center, Color tint)
		{
			Transform parent = Node("Motes", _view).transform;
			// The fixed seed gives the same mote layout on every build and leaves
			// UnityEngine.Random's sequence untouched.
			System.Random rng = new System.Random(17);
			// Maps NextDouble's [0,1) onto [a,b); for example, R(.2f, .6f) with a draw of 0.5
			// gives 0.4.
			float R(float a, float b) => a + (float)rng.NextDouble() * (b - a);
			for (int i = 0; i < count; i++)
			{
				GameObject go = Node("Mote", parent);
				MeshFilter mf = Get<MeshFilter>(go); mf.sharedMesh = QuadMesh;
				MeshRenderer r = Get<MeshRenderer>(go); r.sharedMaterial = SparkMat; r.shadowCastingMode = ShadowCastingMode.Off;
				_billboards.Add(go.transform);

				// Blends up to halfway toward white, so motes vary in paleness but keep the tint's
				// hue.
				Color c = Color.Lerp(tint, Color.white, R(0f, .5f));
				Mote m = new Mote
				{
					t = go.transform, r = r, c = c,
					home = center + new Vector3(R(-box.x, box.x), R(-box.y, box.y), R(-box.z, box.z)),
					amp = new Vector3(R(.2f, .6f), R(.2f, .5f), R(.2f, .6f)),
					ph = R(0, 6.28f), sp = R(.15f, .45f), size = R(.04f, .12f), a = R(.15f, .45f)
				};
				go.transform.localPosition = m.home;
				go.transform.localScale = Vector3.one * m.size;
				// Sets an initial alpha of half the base alpha; StepMotes overwrites the color
				// every frame with twinkle and glowStrength applied.
				TintColor(r, new Color(c.r, c.g, c.b, m.a * .5f));
				_motes.Add(m);
			}
		}

		void StepMotes(float t)
		{
			foreach (Mote m in _motes)
			{
				// Unity's null check skips destroyed transforms without removing their entries.
				if (!m.t) continue;
				float a = t * m.sp + m.ph;
				// The per-axis frequency factors 1, .7 and .9 and the 1.3 offset make the axes
				// drift out of step, so each mote wanders without leaving home ± amp.
				m.t.localPosition = m.home + new Vector3(Mathf.Sin(a) * m.amp.x, Mathf.Sin(a * .7f + 1.3f) * m.amp.y, Mathf.Cos(a * .9f) * m.amp.z);
				// Twinkle ranges from 0.1 to 1.0: when the sine is -1, 0.55 - 0.45 = 0.1.
				float tw = 0.55f + 0.45f * Mathf.Sin(a * 3.1f);
				TintColor(m.r, new Color(m.c.r, m.c.g, m.c.b, m.a * tw * glowStrength));
			}
		}

		// ======================================================================
		// CONFETTI
		// ======================================================================
		Material ConfettiPaper(bool foil) => Persist(foil ? "mat_confetti_foil" : "mat_confetti_paper", () =>
		{
			// Foil and paper use separate Persist keys, so the two variants never share a
			// material.
			Material m = LitBase(); m.name = foil ? "ConfettiFoil" : "ConfettiPaper";
			// The base stays white so each piece's own color can come from Tint in Celebrate.
			SetColor(m, Color.white);
			if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", foil ? .85f : .35f);
			if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", foil ? .75f : 0f);
			// A _Cull value of 0 corresponds to CullMode.Off, so both faces render while the quads
			// tumble.
			if (m.HasProperty("_Cull")) m.SetFloat("_Cull", 0f);
			m.doubleSidedGI = true;
			return m;
		});

		void BuildConfetti()
		{
			_confettiRoot = Node("Confetti FX", _view).transform;
			string[] palette = { "f783ac", "ffd43b", "8ce99a", "74c0fc", "ffffff", "b197fc" };
			// Creates 56 paper pieces whose colors cycle through the palette by index.
			for (int i = 0; i < 56; i++)
			{
				Color c = Hex(palette[i % palette.Length]);
				// Every fifth index is foil (12 of 56), and its color alternates by parity: i=0
				// takes the first value and i=5 the second.
				bool foil = i % 5 == 0;
				if (foil) c = i % 2 == 0 ? Hex("f2c94c") : Hex("e3e8ef");
				MeshRenderer mr = MeshObj(_confettiRoot, "Paper", QuadMesh, ConfettiPaper(foil), Vector3.one, false);
				mr.shadowCastingMode = ShadowCastingMode.Off;
				// Pieces wait inactive in the pool until Celebrate turns them on.
				mr.gameObject.SetActive(false);
				_confetti.Add(new Piece { t = mr.transform, r = mr, c = c });
			}
			for (int i = 0; i < 10; i++)
			{
				// Indices 0, 3, 6 and 9 are warm, which makes 4 of the 10 glints warm.
				bool warm = i % 3 == 0;
				Color c = warm ? Hex("ffe9a8") : Color.white;
				MeshRenderer mr = MeshObj(_confettiRoot, "Glint", QuadMesh, Halo(c), Vector3.one, false);
				mr.shadowCastingMode = ShadowCastingMode.Off;
				mr.gameObject.SetActive(false);
				// The spark flag routes a piece to the radial-burst branch in Celebrate and
				// StepConfetti instead of the falling-paper physics.
				_confetti.Add(new Piece { t = mr.transform, r = mr, c = c, spark = true });
			}
		}

		void Celebrate(Vector3 at)
		{
			// Returns in edit mode, so pieces are never activated outside play.
			if (!Application.isPlaying) return;

			ContentExtents(out float width, out float height);
			// Both sides are clamped to at least 1, so empty extents still give a visible burst;
			// scale is the larger side.
			width = Mathf.Max(1f, width);
			height = Mathf.Max(1f, height);
			float scale = Mathf.Max(width, height);
			// Physics scales with the content size; for example, a height of 5 gives gravity 5.5
			// and a terminal speed of 2.1, and a width of 10 gives flutter 0.6.
			_cfGravity = height * 1.1f; _cfTerminal = height * .42f; _cfFlutter = width * .06f;
			Vector3 spawn = new Vector3(0f, height * .82f, 0f);

			foreach (Piece p in _confetti)
			{
				// Every piece is relaunched, including pieces still in flight from an earlier
				// burst.
				p.t.gameObject.SetActive(true);
				p.t.localPosition = spawn + Random.insideUnitSphere * scale * .04f;

				if (p.spark)
				{
					// Glints fly out in a random direction at 0.25–0.6 × scale.
					p.v = Random.onUnitSphere * scale * (.25f + Random.value * .35f);
					// life starts equal to max, so the fade ratio in StepConfetti begins at 1.
					p.max = p.life = GraphX0 + Random.value * .3f;
					p.size = Vector3.one * scale * (.07f + Random.value * .05f);
					p.t.localScale = p.size;
				}
				else
				{
					// Horizontal speed spans ±1.05 × width and upward speed spans 0.135–0.81 ×
					// height, so paper arcs upward before gravity takes over.
					p.v = new Vector3(Random.Range(-1f, 1f) * width * 1.05f, Random.Range(.15f, .9f) * height * .9f,
						Random.Range(-.4f, GraphX0) * scale * .2f);
					p.axis = Random.onUnitSphere;
					// The spin rate is 240–620 degrees per second, with a random sign.
					p.spin = Random.Range(240f, 620f) * (Random.value < .5f ? -1f : 1f);
					p.phase = Random.value * 6.283f; p.sway = 0.5f + Random.value;
					// Paper lives 3.4–4.6 seconds.
					p.max = p.life = 3.4f + Random.value * 1.2f;
					float w = scale * (.024f + Random.value * .012f);
					// Width is 2.4–3.6% of scale and height is 50–70% of that width, which gives
					// strips; z stays 1 because the mesh is a flat quad.
					p.size = new Vector3(w, w * (.5f + Random.value * .2f), 1f);
					p.rot = Random.rotation; p.t.localRotation = p.rot; p.t.localScale = p.size;
					Tint(p.r, p.c, p.c * .08f);
				}
			}
		}

		void StepConfetti(float dt)
		{
			// A zero or negative dt returns early, so paused frames neither age nor move pieces.
			if (dt <= 0f) return;
			// The drag factor is exponential, so it does not depend on frame rate; at dt = 1/60 it
			// is about 0.979 per frame.
			float drag = Mathf.Exp(-dt * 1.3f);
			foreach (Piece p in _confetti)
			{
				// Dead pieces are skipped; only Celebrate gives a piece positive life again.
				if (p.life <= 0f) continue;
				p.life -= dt;

				if (p.spark)
				{
					p.t.localPosition += p.v * dt;
					// Glints feel no gravity and slow with e^(-4dt).
					p.v *= Mathf.Exp(-dt * 4f);
					float k = Mathf.Clamp01(p.life / p.max);
					// k runs from 1 to 0; at k = 0.5 the glint is at 0.65 of its size and its
					// alpha is 0.25 × glowStrength.
					p.t.localScale = p.size * (0.3f + 0.7f * k);
					TintColor(p.r, new Color(p.c.r, p.c.g, p.c.b, k * k * glowStrength));
					if (p.life <= 0f) p.t.gameObject.SetActive(false);
					continue;
				}

				p.v.y -= _cfGravity * dt;
				p.v.x *= drag; p.v.z *= drag;
				// Speed past terminal is eased back toward it rather than clamped, because gravity
				// is added again on every frame.
				if (p.v.y < -_cfTerminal)
					p.v.y = Mathf.Lerp(p.v.y, -_cfTerminal, 1f - Mathf.Exp(-dt * 5f));

				// With sway between 0.5 and 1.5, the flutter phase advances at 3.4–5.0 rad/s.
				p.phase += dt * (2.6f + p.sway * 1.6f);
				Vector3 wind = new Vector3(Mathf.Cos(p.phase), 0f, Mathf.Sin(p.phase * .8f)) * (p.sway * _cfFlutter);
				// Wind is weighted by fall speed over terminal speed: zero while rising, full at
				// terminal. The .01 floor keeps the division safe when the terminal speed is zero.
				p.t.localPosition += (p.v + wind * Mathf.Clamp01(-p.v.y / Mathf.Max(.01f, _cfTerminal))) * dt;
				// Left-multiplying applies this frame's spin about the fixed axis on top of the
				// accumulated rotation.
				p.rot = Quaternion.AngleAxis(p.spin * dt, p.axis) * p.rot;
				p.t.localRotation = p.rot;
				// Pieces shrink only in their last 0.7 s; at 0.35 s of life left, SmoothStep(0.5)
				// gives half size.
				float s = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(p.life / .7f));
				p.t.localScale = new Vector3(p.size.x * s, p.size.y * s, 1f);
				if (p.life <= 0f) p.t.gameObject.SetActive(false);
			}
		}

		void ClearConfetti()
		{
			// Zeroing life makes StepConfetti skip every piece until the next Celebrate.
			foreach (Piece p in _confetti) { p.life = 0f; if (p.t) p.t.gameObject.SetActive(false); }
		}

		// ======================================================================
		// NUCLEUS
		// ======================================================================
		void NucleonMats()
		{
			// ResetNucleus and JiggleNucleus repeat the Hex(...) * .6f values literally, so any
			// change here must be matched there.
			_pMat = Lit("proton", CProton, .62f, .08f, Hex("5a0012") * .6f);
			_nMat = Lit("neutron", CNeutron, .58f, .1f, Hex("101420") * .6f);
		}

		static List<Vector3> Slots(int n, float r0)
		{
			// fibonacci spiral: even volume fill
			List<Vector3> v = new List<Vector3>();
			// The outer radius grows with the cube root of the count, keeping the volume per
			// nucleon about constant; n = 8 gives 2.3 × r0.
			float maxR = r0 * 1.15f * Mathf.Pow(Mathf.Max(n, 1), 1f / 3f);
			for (int i = 0; i < n; i++)
			{
				// Evenly spaced cosines spread the polar angles uniformly over the sphere.
				float phi = Mathf.Acos(1f - 2f * (i + .5f) / n);
				// Each step turns by π(1+√5), which is 2π times the golden ratio, so the azimuths
				// never line up.
				float th = Mathf.PI * (1 + Mathf.Sqrt(5f)) * i;
				// The cube root of a golden-ratio fractional sequence fills the ball's volume
				// evenly; a single nucleon sits at the center.
				float rr = n == 1 ? 0f : maxR * Mathf.Pow(Mathf.Repeat((i + .5f) * (Mathf.Sqrt(5f) - 1f) * 0.5f, 1f), 1f / 3f);
				v.Add(rr * new Vector3(Mathf.Sin(phi) * Mathf.Cos(th), Mathf.Cos(phi), Mathf.Sin(phi) * Mathf.Sin(th)));
			}
			return v;
		}

		List<Nucleon> MakeNucleus(Transform parent, int protons, int count, float r)
		{
			List<Nucleon> list = new List<Nucleon>();
			List<Vector3> slots = Slots(count, r);
			for (int i = 0; i < count; i++)
			{
				// Adds a proton wherever floor(i × protons / count) steps up, spacing protons
				// evenly; for 2 protons in 4 slots the order is N, P, N, P.
				bool isP = Mathf.FloorToInt((i + 1) * (float)protons / count) > Mathf.FloorToInt(i * (float)protons / count);
				var mr = Ball(parent, (isP ? "Proton " : "Neutron ") + (i + 1).ToString("00"), r,
					() => isP ? _pMat : _nMat, true);
				mr.transform.localPosition = slots[i];
				// The phase offset i × 1.7 keeps neighbouring nucleons from jiggling in sync.
				list.Add(new Nucleon { r = mr, home = slots[i], p = isP, ph = i * 1.7f });
			}
			return list;
		}

		void ResetNucleus(List<Nucleon> list, float r)
		{
			foreach (Nucleon n in list)
			{
				if (!n.r) continue;
				// Proton status is re-read from the name prefix given in MakeNucleus, so that
				// prefix must not change.
				n.p = n.r.name.StartsWith("Proton");
				n.gone = false; n.flash = 0f;
				n.r.gameObject.SetActive(true);
				n.r.sharedMaterial = n.p ? _pMat : _nMat;
				n.r.transform.localPosition = n.home;
				// The scale is set to 2r, the diameter for radius r.
				n.r.transform.localScale = Vector3.one * (r * 2f);
				Tint(n.r, n.p ? CProton : CNeutron, n.p ? Hex("5a0012") * .6f : Hex("101420") * .6f);
			}
		}

		void JiggleNucleus(List<Nucleon> list, float t, float amp, float dt)
		{
			foreach (Nucleon n in list)
			{
				if (!n.r || n.gone) continue;
				n.r.transform.localPosition = n.home + new Vector3(
					Mathf.Sin(t * 9f + n.ph), Mathf.Cos(t * 11f + n.ph), Mathf.Sin(t * 7f + n.ph * 2f)) * amp;
				if (n.flash > 0f)
				{
					// The flash decays at 1.4 per second, so a flash of 1 fades out in about 0.71
					// s.
					n.flash = Mathf.Max(0f, n.flash - dt * 1.4f);
					Color col = n.p ? CProton : CNeutron;
					Tint(n.r, col, Color.Lerp(n.p ? Hex("5a0012") * .6f : Hex("101420") * .6f, Hex("ff2b55") * 2.2f, n.flash));
				}
			}
		}

		// ---------------- Catmull-Rom tube
		static Vector3 Spline(IList<Vector3> p, float u, bool closed = false)
		{
			int n = p.Count;
			// Wraps indices for closed curves and clamps them for open ones, which repeats the end
			// points as outer control points.
			Vector3 P(int i)
			{
				if (closed) return p[((i % n) + n) % n];
				return p[Mathf.Clamp(i, 0, n - 1)];
			}
			if (n == 0) return Vector3.zero;
			if (n == 1) return p[0];
			// A closed curve gets one extra segment that joins the last point back to the first.
			int segs = closed ? n : n - 1;
			u = closed ? Mathf.Repeat(u, 1f) : Mathf.Clamp01(u);
			float f = u * segs;
			// Min keeps u = 1 in the last segment with t = 1. For example, with 4 open points
			// there are 3 segments; u = .5 gives i0 = 1 and t = .5, and u = 1 gives i0 = 2 and t =
			// 1.
			int i0 = Mathf.Min(Mathf.FloorToInt(f), segs - 1);
			float t = f - i0;
			Vector3 a = P(i0 - 1), b = P(i0), q = P(i0 + 1), d = P(i0 + 2);
			float tt = t * t, ttt = tt * t;
			// This is the uniform Catmull-Rom blend: it returns b at t = 0 and q at t = 1.
			return .5f * ((2f * b) + (-a + q) * t + (2f * a - 5f * b + 4f * q - d) * tt + (-a + 3f * b - 3f * q + d) * ttt);
		}

		static Mesh TubeAlong(IList<Vector3> pts, float r0, float r1, int seg, int sides, bool closed = false)
		{
			List<Vector3> verts = new List<Vector3>(), norms = new List<Vector3>();
			List<int> tris = new List<int>();
			Vector3 prevRef = Vector3.up;
			for (int i = 0; i <= seg; i++)
			{
				float u = i / (float)seg;
				Vector3 p = Spline(pts, u, closed);
				// A central difference estimates the tangent; open curves clamp u, so the
				// difference is one-sided at their ends.
				Vector3 tan = Spline(pts, u + .01f, closed) - Spline(pts, u - .01f, closed);
				if (closed) tan = Spline(pts, u + .01f, true) - Spline(pts, u - .01f, true);
				Vector3 t = tan.sqrMagnitude > 1e-10f ? tan.normalized : Vector3.up;
				// parallel transport
				Vector3 refV = Vector3.Cross(t, Vector3.Cross(prevRef, t));
				// When the carried reference is parallel to the tangent, a fixed axis takes its
				// place.
				if (refV.sqrMagnitude < 1e-6f) refV = Vector3.Cross(t, Mathf.Abs(t.y) < .9f ? Vector3.up : Vector3.right);
				refV.Normalize();
				// Carrying the previous reference forward keeps the rings from twisting between
				// samples.
				prevRef = refV;
				Vector3 b = Vector3.Cross(t, refV);
				float rad = Mathf.Lerp(r0, r1, u);
				// Each ring has sides + 1 vertices, with the last on top of the first, so the ring
				// stride is sides + 1 and the seam gets its own vertices.
				for (int k = 0; k <= sides; k++)
				{
					float ang = (k / (float)sides) * Mathf.PI * 2f;
					Vector3 dir = refV * Mathf.Cos(ang) + b * Mathf.Sin(ang);
					verts.Add(p + dir * rad); norms.Add(dir);
				}
			}
			for (int i = 0; i < seg; i++)
			for (int k = 0; k < sides; k++)
			{
				// a0 is vertex k of ring i and a1 is the same column on ring i + 1; each quad
				// between them becomes two triangles.
				int a0 = i * (sides + 1) + k, a1 = a0 + sides + 1;
				tris.Add(a0); tris.Add(a1); tris.Add(a0 + 1);
				tris.Add(a0 + 1); tris.Add(a1); tris.Add(a1 + 1);
			}
			// 32-bit indices let the vertex count exceed 65535.
			Mesh m = new Mesh { name = "RadTube", indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
			m.SetVertices(verts); m.SetNormals(norms); m.SetTriangles(tris, 0); m.RecalculateBounds();
			return m;
		}

		static Mesh LeafMesh(float len, float width, float bend, int seg)
		{
			// tapered double-sided leaf blade
			List<Vector3> v = new List<Vector3>(), n = new List<Vector3>();
			List<int> tr = new List<int>();
			for (int i = 0; i <= seg; i++)
			{
				float y = len * i / seg;
				// The width is full at the base and zero at the tip; at half length it is 1 -
				// 0.125 = 0.875 of full.
				float w = width * .5f * (1f - Mathf.Pow(y / len, 3f)); // taper
				float curl = bend * y * y / len;
				float turn = 2f * bend * y / len;
				// The curl slope is 2 × bend × y / len, so the tangent is (0, 1, turn) and the
				// normal (0, -turn, 1) is perpendicular to it.
				Vector3 nrm = new Vector3(0, -turn, 1f).normalized;
				v.Add(new Vector3(-w, y, curl));
				v.Add(new Vector3(w, y, curl));
				n.Add(nrm); n.Add(nrm);
			}
			for (int i = 0; i < seg; i++)
			{
				int a = i * 2;
				tr.Add(a); tr.Add(a + 2); tr.Add(a + 1);
				tr.Add(a + 1); tr.Add(a + 2); tr.Add(a + 3);
				// The second pair repeats the quad with reversed winding, so the blade shows from
				// both sides under back-face culling; both faces share one normal.
				tr.Add(a); tr.Add(a + 1); tr.Add(a + 2);
				tr.Add(a + 1); tr.Add(a + 3); tr.Add(a + 2);
			}
			Mesh m = new Mesh { name = "RadLeaf" };
			m.SetVertices(v); m.SetNormals(n); m.SetTriangles(tr, 0); m.RecalculateBounds();
			return m;
		}

		// ----------------------------------------------------------------------
		// Materials / meshes
		// ----------------------------------------------------------------------
		Material TwoSided(string key, Color c, float smooth, Color emission) =>
			Persist("mat_" + key, () =>
			{
				Material m = LitBase(); m.name = key; SetColor(m, c);
				if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", smooth);
				if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", 0f);
				// A _Cull value of 0 corresponds to CullMode.Off, so both faces render.
				if (m.HasProperty("_Cull")) m.SetFloat("_Cull", 0f);
				m.doubleSidedGI = true;
				SetEmission(m, emission);
				return m;
			});

		Material TexGlass(string key, Color c, Texture tex, float smooth) =>
			Persist("mat_" + key, () =>
			{
				Material m = LitBase(); m.name = key; MakeTransparent(m); SetColor(m, c);
				// The texture is set under both property names, so whichever one the shader has
				// receives it.
				if (tex)
				{
					if (m.HasProperty("_BaseMap")) m.SetTexture("_BaseMap", tex);
					if (m.HasProperty("_MainTex")) m.SetTexture("_MainTex", tex);
				}
				if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", smooth);
				if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", 0f);
				return m;
			});

		MeshRenderer Solid(Transform parent, string objName, Mesh mesh, Material mat,
			Vector3 pos, Vector3 scale, Quaternion rot, bool keep = true)
		{
			MeshRenderer mr = MeshObj(parent, objName, mesh, mat, scale, keep);
			// Transforms of kept objects are set only on a fresh build; objects that are not kept
			// are placed on every call.
			if (_fresh || !keep)
			{
				mr.transform.localPosition = pos;
				mr.transform.localRotation = rot;
				mr.transform.localScale = scale;
			}
			return mr;
		}

		void Rod(Transform t, Vector3 a, Vector3 b, float thick)
		{
			Vector3 d = b - a;
			t.localPosition = (a + b) * .5f;
			// The rod sits at the midpoint with local up pointing from a to b, and its y scale
			// equals the length. If a and b coincide it points up with zero length.
			t.localRotation = Quaternion.FromToRotation(Vector3.up, d.sqrMagnitude > 1e-8f ? d.normalized : Vector3.up);
			t.localScale = new Vector3(thick, d.magnitude, thick);
		}

		// ======================================================================
		// Small helpers shared by the pages
		// ======================================================================
		void ToneNote(TextMeshProUGUI label, int tone)
		{
			if (!label) return;
			Image bg = label.transform.parent ? label.transform.parent.GetComponent<Image>() : null;
			// Tone 1 and tone 2 each have their own colors; any other tone uses the accent colors.
			if (bg) bg.color = tone == 1 ? Hex("17301f") : (tone == 2 ? Hex("3a1c1c") : CAccentSoft);
			Transform stroke = label.transform.parent ? label.transform.parent.Find("Stroke") : null;
			if (stroke) stroke.GetComponent<Image>().color = tone == 1 ? Fade(CGood, .7f) : (tone == 2 ? Fade(CBad, .7f) : CRim);
		}

		void Note(TextMeshProUGUI t, string s, int tone)
		{
			if (!t) return;
			bool show = !string.IsNullOrEmpty(s);
			// The parent container is hidden whenever the text is empty.
			t.transform.parent.gameObject.SetActive(show);
			SetText(t, s);
			ToneNote(t, tone);
			// Only non-empty notes with tone 1 or 2 reach the 3D label; tone 0 clears it.
			ResultTo3D(show && tone != 0 ? s : "", tone);
		}

		TextMeshPro ResultLabel(Transform parent, float y, float width)
		{
			TextMeshPro t = Label(parent, "", CGood, 2.3f, "Result Label", false);
			t.transform.localPosition = new Vector3(0, y, 0);
			t.textWrappingMode = TextWrappingModes.Normal;
			t.rectTransform.sizeDelta = new Vector2(width, 1.2f);
			t.alignment = TextAlignmentOptions.Center;
			t.gameObject.SetActive(false);
			return t;
		}

		void ResultTo3D(string s, int tone)
		{
			if (!_result3D) return;
			string shown = s;
			int first = shown.IndexOf("।");
			// Keeps the text only up to the second "।"; "A। B। C।" becomes "A। B।". With fewer
			// than two, the whole string is kept.
			int end = first >= 0 ? shown.IndexOf("।", first + 1) : -1;
			if (end > 0) shown = shown.Substring(0, end + 1);
			if (string.IsNullOrEmpty(shown))
			{
				_result3D.text = "";
				return;
			}
			_result3D.text = P(shown);
			_result3D.color = tone == 1 ? Hex("8ce99a") : Hex("ff8a80");
		}

		Meter MakeMeter(Transform parent, string label, Color fill)
		{
			RectTransform row = HBox(parent, 10f, TextAnchor.MiddleLeft, "Meter");
			TextMeshProUGUI l = Txt(row, label, 15, CMuted, FontStyles.Normal, TextAlignmentOptions.Left, "Label");
			// Sizes are applied only on a fresh build, so rebuilt rows keep their existing layout.
			if (_fresh)
			{
				LayoutElement le = Get<LayoutElement>(l.gameObject);
				le.minWidth = le.preferredWidth = 122f;
				l.textWrappingMode = TextWrappingModes.Normal;
			}
			Image track = Plain(row, "Bar", new Color(1, 1, 1, .12f), 0, 14f, 7f);
			if (_fresh) Flex(track.gameObject, 1f);
			RectTransform f = UiRect("Fill", track.transform, true);
			Image fi = Get<Image>(f.gameObject);
			if (_fresh)
			{
				f.anchorMin = Vector2.zero; f.anchorMax = new Vector2(1, 1);
				f.offsetMin = f.offsetMax = Vector2.zero;
				fi.sprite = Round; fi.type = Image.Type.Sliced;
				fi.pixelsPerUnitMultiplier = 64f / 14f; fi.color = fill; fi.raycastTarget = false;
			}
			TextMeshProUGUI v = Txt(row, "", 15, CInk, FontStyles.Bold, TextAlignmentOptions.Right, "Value");
			if (_fresh)
			{
				LayoutElement le = Get<LayoutElement>(v.gameObject);
				le.minWidth = le.preferredWidth = 54f;
				v.textWrappingMode = TextWrappingModes.NoWrap;
			}
			return new Meter { fill = f, fillImg = fi, value = v };
		}
		static void SetMeter(Meter m, float f, string text)
		{
			if (m == null || !m.fill) return;
			f = Mathf.Clamp01(f);
			// The fill width follows anchorMax.x; 0.4 fills 40% of the track.
			m.fill.anchorMax = new Vector2(f, 1);
			// The fill is hidden below 0.5%, so nothing is drawn for values near zero.
			m.fill.gameObject.SetActive(f > .005f);
			if (m.value) m.value.text = P(text);
		}

		/// <summary>
		/// Clamps to 0..1 and rounds to a whole percent, so 0.456 becomes 46, which
		/// MatterContent.Bn formats before "%" is appended.
		/// </summary>
		static string BnPct(float f) => MatterContent.Bn(Mathf.RoundToInt(Mathf.Clamp01(f) * 100f)) + "%";

		TextMeshProUGUI SliderRow(Transform parent, string label, out Slider s, float min, float max, Color fill, UnityEngine.Events.UnityAction<float> change)
		{
			RectTransform head = HBox(parent, 8f, TextAnchor.MiddleLeft, "Slider Head");
			TextMeshProUGUI l = Txt(head, label, 16, CMuted, FontStyles.Normal, TextAlignmentOptions.Left, "Label");
			if (_fresh) Flex(l.gameObject, 1f);
			TextMeshProUGUI v = Txt(head, "", 18, CInk, FontStyles.Bold, TextAlignmentOptions.Right, "Value");
			if (_fresh) v.textWrappingMode = TextWrappingModes.NoWrap;
			// The slider is added to parent after the head row, so it sits under the label; the
			// caller fills the returned value label.
			s = MakeSlider(parent, "Slider", min, max, fill, change);
			return v;
		}

		RectTransform Block(Transform parent, string objName, string title)
		{
			RectTransform b = InfoBlock(parent, objName);
			// A header is added only when the title is non-empty.
			if (!string.IsNullOrEmpty(title)) SectionHeader(b, title);
			return b;
		}

		// ======================================================================
		// BUTTON STATES & GUIDE HALO
		// ======================================================================
		void ButtonState(Pill p, bool on, bool disabled)
		{
			SetPillOn(p, on);
			SetPillDisabled(p, disabled);
		}

		void ClearGuideRefs()
		{
			// Clears the guide lists and tag references without destroying any objects.
			_gOn.Clear();
			_gTargets.Clear(); _gHalos.Clear(); _gFront.Clear();
			_gTag = null; _gTagText = null;
		}

		static RectTransform FlowOf(List<Pill> pills) =>
			pills != null && pills.Count > 0 && pills[0].button ? pills[0].button.transform.parent as RectTransform : null;
		static RectTransform RowOf(Stepper s) =>
			s != null && s.minus != null && s.minus.button ? s.minus.button.transform.parent as RectTransform : null;
    }
}
